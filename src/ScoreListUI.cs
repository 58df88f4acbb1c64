/*
 * Shows online scores after a game and pages through them, acting as the handler of Scoreboard's
 * coroutines. PostScore takes the coroutine of a post already started; the handler calls then fill
 * the rows or show a status, and PageLeft or PageRight start Scoreboard.LoadScores for a
 * neighbouring page. _request marks a post or load still waiting, so only one runs at a time, and
 * Clear resets the waiting state when the list is hidden.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// The game-over list of online scores: the posted page around the player, then pages loaded by
/// paging left and right.
/// </summary>
public class ScoreListUI : MonoBehaviour, IScoreboardHandler
{
  [Header("Components")]
  public TextMeshProUGUI status;
  public TextMeshProUGUI[] rows;

  private Coroutine _request;   // Post or load waiting for its answer
  /// <summary>
  /// Set by every handler answer and checked right after a start, because a Scoreboard routine
  /// without an address answers inside StartCoroutine, before the coroutine is returned.
  /// </summary>
  private bool _answered;
  /// <summary>
  /// Mode of the last successful post; it stays null until then, which keeps Load from paging.
  /// </summary>
  private string _mode;
  private int _page;
  private int _playerPage;
  /// <summary>
  /// Rows on the shown page; 0 after a status, which stops PageRight.
  /// </summary>
  private int _count;

  //========================================================================
  public void PostScore(Coroutine route)
  {
    gameObject.SetActive(true);

    // A post that fails at once has answered before its route is handed over
    if (_answered)
      return;

    _request = route;
    ShowStatus("Posting…");
  }

  //========================================================================
  public void Clear()
  {
    _request = null;
    _answered = false;
    gameObject.SetActive(false);
  }

  //========================================================================
  public void PageLeft()
  {
    if (_page > 0)
      Load(_page - 1);
  }

  //========================================================================
  public void PageRight()
  {
    // Only a full page can have one after it
    if (_count == Scoreboard.PageSize)
      Load(_page + 1);
  }

  //========================================================================
  public void ScoreboardPostFail()
  {
    // A failed post shows the same Offline status as a failed load, and leaves _mode unset so
    // paging stays off.
    ScoreboardLoadFail();
  }

  //========================================================================
  public void ScoreboardPostSuccess(string mode, HighScore[] scores, int page)
  {
    Answer();
    _mode = mode;
    _playerPage = page;
    Show(GlobalScorePosition.Initial, scores, page);
  }

  //========================================================================
  public void ScoreboardLoadFail()
  {
    Answer();
    ShowStatus("Offline");
  }

  //========================================================================
  public void ScoreboardLoadSuccess(HighScore[] scores, int page)
  {
    Answer();
    // Example: with _playerPage 3, page 0 is titled Top scores, page 3 Your page 4, and page 5
    // Page 6.
    Show(page == 0 ? GlobalScorePosition.Home : (page == _playerPage ? GlobalScorePosition.Initial : GlobalScorePosition.Explicit), scores, page);
  }

  //========================================================================
  private void Load(int page)
  {
    // Refuses while a request waits, before any post succeeded, or while the list is hidden, where
    // a coroutine cannot be started.
    if (_request != null || _mode == null || !gameObject.activeInHierarchy)
      return;

    // Reset first so an answer given during StartCoroutine is noticed and the finished routine is
    // not stored as waiting.
    _answered = false;
    Coroutine request = StartCoroutine(Scoreboard.LoadScores(this, _mode, page));
    if (!_answered)
      _request = request;
  }

  //========================================================================
  private void Answer()
  {
    _answered = true;
    _request = null;
  }

  //========================================================================
  private void Show(GlobalScorePosition position, HighScore[] scores, int page)
  {
    _page = page;
    _count = scores.Length;

    status.text = position == GlobalScorePosition.Home ? "Top scores" :
      (position == GlobalScorePosition.Initial ? "Your page " : "Page ") + (page + 1);

    for (int i = 0; i < rows.Length; i++)
    {
      // Rows past the page's scores are hidden; the number is the overall rank, so page 2 row 0
      // reads 21.
      rows[i].gameObject.SetActive(i < scores.Length);
      if (i < scores.Length)
        rows[i].text = (page * Scoreboard.PageSize + i + 1) + ". " + scores[i].name + " " + scores[i].score;
    }
  }

  //========================================================================
  private void ShowStatus(string text)
  {
    _count = 0;
    status.text = text;
    for (int i = 0; i < rows.Length; i++)
      rows[i].gameObject.SetActive(false);
  }
}
