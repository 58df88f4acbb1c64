/// <summary>
/// Callbacks for scoreboard post and load results; each success carries a HighScore array and page.
/// </summary>
public interface IScoreboardHandler {
    void ScoreboardPostFail();
    void ScoreboardPostSuccess(string mode, HighScore[] scores, int page);
    void ScoreboardLoadFail();
    void ScoreboardLoadSuccess(HighScore[] scores, int page);
}
