/*
 * Holds the player's settings as one instance loaded from PlayerPrefs JSON on first use, or made
 * with these defaults when nothing is saved; Save writes it back.
 */
using UnityEngine;

// Player settings, kept in PlayerPrefs as JSON.
//------------------------------------------------------------------------------------------------------------------
[System.Serializable]
public class Settings
{
  public SoundLevel Sound = SoundLevel.Full;
  public bool SoundMusic = true;
  public QualityLevel RenderQuality = QualityLevel.High;
  public bool Weather = true;
  public ThemeType Theme = ThemeType.Park;
  public bool ShareScores;
  /// <summary>
  /// Platform.Authenticate stops at the score-sharing step until this is true, whatever ShareScores
  /// holds.
  /// </summary>
  public bool ShareAnswered;
  public bool TutorialSeen;

  private const string Key = "Settings";
  private static Settings _instance;

  public static Settings Instance
  {
    get
    {
      // Loaded once per run; later changes live only in memory until Save.
      if (_instance == null)
        _instance = PlayerPrefs.HasKey(Key) ? JsonUtility.FromJson<Settings>(PlayerPrefs.GetString(Key)) : new Settings();
      return _instance;
    }
  }

  //========================================================================
  public void Save()
  {
    PlayerPrefs.SetString(Key, JsonUtility.ToJson(this));
    PlayerPrefs.Save();
  }
}
