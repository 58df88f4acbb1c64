//------------------------------------------------------------------------------------------------------------------
[System.Serializable]
public class HighScore
{
  /// <summary>
  /// Name shown with the score; the class is serializable, so both public fields are stored
  /// together.
  /// </summary>
  public string name;
  public int score;

  //========================================================================
  public HighScore(string name, int score)
  {
    this.name = name;
    this.score = score;
  }
}
