/*
 * Runs the two scoreboard requests as coroutines: PostScore sends a score with the account id,
 * LoadScores asks for one page, and each gives its handler one answer, a failure or the page read.
 * A missing SCOREBOARD_URL, a failed request or a reply without scores all count as failure, and
 * without an address the answer comes before the first yield.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// The online scoreboard; its address is the environment variable SCOREBOARD_URL.
//------------------------------------------------------------------------------------------------------------------
public static class Scoreboard
{
  public const int PageSize = 10;   // the server's page size; page 0 holds the best

  //========================================================================
  // Answers the page that holds the posted score
  public static IEnumerator PostScore(IScoreboardHandler handler, string mode, string id, HighScore score)
  {
    ScoreboardPage page = null;
    string url = Address(mode);
    if (url != null)
    {
      // The id goes escaped into the query string and the HighScore as the JSON body.
      using (UnityWebRequest request = UnityWebRequest.Post(url + "?id=" + System.Uri.EscapeDataString(id), JsonUtility.ToJson(score), "application/json"))
      {
        // The request is disposed on leaving the using block, only after its result was read.
        yield return request.SendWebRequest();
        page = Read(request);
      }
    }

    if (page == null)
      handler.ScoreboardPostFail();
    else
      handler.ScoreboardPostSuccess(mode, page.scores, page.page);
  }

  //========================================================================
  public static IEnumerator LoadScores(IScoreboardHandler handler, string mode, int page)
  {
    ScoreboardPage result = null;
    string url = Address(mode);
    if (url != null)
    {
      using (UnityWebRequest request = UnityWebRequest.Get(url + "?page=" + page))
      {
        yield return request.SendWebRequest();
        result = Read(request);
      }
    }

    if (result == null)
      handler.ScoreboardLoadFail();
    else
      handler.ScoreboardLoadSuccess(result.scores, result.page);
  }

  //========================================================================
  private static string Address(string mode)
  {
    string url = System.Environment.GetEnvironmentVariable("SCOREBOARD_URL");
    if (string.IsNullOrEmpty(url))
      return null;
    // A trailing slash on the base is dropped so base and path join with one slash, and the mode
    // is escaped as a single path segment.
    return url.TrimEnd('/') + "/scores/" + System.Uri.EscapeDataString(mode);
  }

  //========================================================================
  private static ScoreboardPage Read(UnityWebRequest request)
  {
    if (request.result != UnityWebRequest.Result.Success)
      return null;
    ScoreboardPage page = JsonUtility.FromJson<ScoreboardPage>(request.downloadHandler.text);
    // JSON without a scores array counts as failure, so a success handler never gets a null array.
    return page != null && page.scores != null ? page : null;
  }
}
