/*
 * Puts the device, account and progress calls the game needs behind static members: which input
 * devices are present, who the player is, achievements, per-game stats and leaderboard uploads.
 * The account comes from the Steam client while it runs, otherwise from a local id and name kept
 * in PlayerPrefs. An achievement report is remembered in PlayerPrefs so it unlocks once, goes to
 * SteamManager, then to each handler added through AddAchievementHandler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

// The device and account facade: input devices, the player's account, achievements, stats and leaderboards.
//------------------------------------------------------------------------------------------------------------------
public static class Platform
{
  /// <summary>
  /// Grand is granted only when a score crosses this line: prev 9800 and score 10200 grant it,
  /// while prev 10100 and score 12000 do not.
  /// </summary>
  private const int GrandScore = 10000;
  private const int ParatrooperCount = 25;

  private static List<IAchievementHandler> _handlers = new List<IAchievementHandler>();

  public static bool HasSteamInput { get { return SteamManager.ControllerConnected; } }
  public static bool HasUnityGamepadInput { get { return Gamepad.current != null; } }
  public static bool HasGamepadInput { get { return HasSteamInput || HasUnityGamepadInput; } }
  public static bool HasTouchInput { get { return Touchscreen.current != null; } }
  public static ControllerType ActiveControllerType { get { return SteamManager.ControllerType; } }

  /// <summary>
  /// This class only ever sets it to true, when a Unity gamepad is removed; SteamManager also sets
  /// it when its controller goes away.
  /// </summary>
  public static bool HasGamepadDisconnected { get; set; }

  //========================================================================
  static Platform()
  {
    // The subscription is made when Platform is first touched, so a gamepad removed before then is
    // not noticed.
    InputSystem.onDeviceChange += (device, change) =>
    {
      if (device is Gamepad && change == InputDeviceChange.Removed)
        HasGamepadDisconnected = true;
    };
  }

  //========================================================================
  public static bool IsMobilePlatform()
  {
    return Application.isMobilePlatform;
  }

  //========================================================================
  public static AuthenticationResult Authenticate(IAuthenticationHandler handler)
  {
    // The share question is settled before the name, and the handler is called only once both are.
    if (!Settings.Instance.ShareAnswered)
      return AuthenticationResult.ScoreSharing;

    Account account = CurrentAccount();
    if (!account.Authenticated)
      return AuthenticationResult.Name;

    handler.AuthenticationCompleted(account);
    return AuthenticationResult.Complete;
  }

  //========================================================================
  public static Account CurrentAccount()
  {
    if (Steam.SteamClient.Running)
      return new Account(Steam.SteamClient.UserName, Steam.SteamClient.UserId, AccountType.Steam, true);

    // The local id is made once and saved at once, so later calls and later runs see the same
    // 32-digit hex Guid.
    if (!PlayerPrefs.HasKey("AccountID"))
    {
      PlayerPrefs.SetString("AccountID", System.Guid.NewGuid().ToString("N"));
      PlayerPrefs.Save();
    }
    string name = PlayerPrefs.GetString("AccountName", "");
    // A local account counts as authenticated only after SetName stored a non-empty name; a name
    // of only spaces trims to empty and stays unauthenticated.
    return new Account(name, PlayerPrefs.GetString("AccountID"), AccountType.Local, name.Length > 0);
  }

  //========================================================================
  public static void SetName(string name)
  {
    PlayerPrefs.SetString("AccountName", name.Trim());
    PlayerPrefs.Save();
  }

  //========================================================================
  public static void AddAchievementHandler(IAchievementHandler handler)
  {
    if (!_handlers.Contains(handler))
      _handlers.Add(handler);
  }

  //========================================================================
  public static void ClearHandlers()
  {
    _handlers.Clear();
  }

  //========================================================================
  // Unlocks the achievement once, when completed
  public static void ReportAchievement(AchievementType type, bool completed)
  {
    string key = "Achievement" + type;
    // A false completed does nothing, and an achievement already stored as 1 is neither unlocked
    // nor announced again.
    if (!completed || PlayerPrefs.GetInt(key, 0) == 1)
      return;

    PlayerPrefs.SetInt(key, 1);
    PlayerPrefs.Save();
    SteamManager.UnlockAchievement(type);

    Achievement achievement = new Achievement(type);
    // A copy is walked, so a handler may add handlers or call ClearHandlers while being told.
    foreach (IAchievementHandler handler in _handlers.ToArray())
      handler.AchievementCompleted(achievement);
  }

  //========================================================================
  public static void ReportScore(int prev, int score)
  {
    if (prev < GrandScore && score >= GrandScore)
      ReportAchievement(AchievementType.Grand, true);
  }

  //========================================================================
  public static void ReportGame(int nuts, int parachuters, bool themed, HighScore score, string leaderboard, bool share)
  {
    if (themed)
      ReportAchievement(AchievementType.Tourist, true);
    if (parachuters >= ParatrooperCount)
      ReportAchievement(AchievementType.Paratrooper, true);

    // Each value is a delta added to Steam's running totals, so games grows by one per report.
    SteamManager.AddStats(new SteamStat[]
    {
      new SteamStat { name = "games", value = 1 },
      new SteamStat { name = "nuts", value = nuts },
      new SteamStat { name = "parachuters", value = parachuters },
      new SteamStat { name = "score", value = score.score }
    });
    // Stats are sent whether or not the player shares; only the leaderboard upload needs share.
    if (share)
      SteamManager.UploadScore(leaderboard, score.score);
  }
}
