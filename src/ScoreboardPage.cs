// One page of a mode's online scores, as the scoreboard server answers it.
//------------------------------------------------------------------------------------------------------------------
[System.Serializable]
public class ScoreboardPage
{
  public int page;
  public HighScore[] scores;
}
