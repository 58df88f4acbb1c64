/*
 * Plays Endless to game over with score sharing on, then reads the game-over screen's lines that
 * start with "Global" to check posting, ranks, paging and the offline state against a ScoreServer.
 * Each test starts that server on port 0 over its own temporary JSON store, which it sometimes
 * seeds with `Twenty` first. `GameOver` starts the scene and only afterwards points the game at
 * the server. `List` runs one host command and returns the status line followed by the rank rows.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game-over list against the scoreboard stand-in that each test starts on a free loopback port.
public class ScoreboardTests : IDisposable
{
  /// <summary>
  /// xUnit makes a new instance for each test, so every test gets its own store file, and `Dispose`
  /// removes it.
  /// </summary>
  readonly string _store = Path.Combine(Path.GetTempPath(), "scoreboard-" + Guid.NewGuid() + ".json");

  // Twenty players P1..P20 (ids p1..p20) scoring 200 down to 10
  static readonly string Twenty = "{\"endless\":[" + string.Join(",", Enumerable.Range(1, 20).Select(i =>
    "{\"id\":\"p" + i + "\",\"name\":\"P" + i + "\",\"score\":" + (210 - 10 * i) + "}")) + "]}";

  public void Dispose()
  {
    Environment.SetEnvironmentVariable("SCOREBOARD_URL", null);
    // File.Delete raises no error when the file does not exist, so tests that never write the
    // store still dispose cleanly.
    File.Delete(_store);
  }

  // A player who shares under a name plays Endless until game over
  static Host GameOver(string url, string name, string id = null)
  {
    Host host = Play.Start("Game");
    // Play.Start clears SCOREBOARD_URL and resets settings and prefs, so the URL, both sharing
    // flags, the name and the id must all be set after it. A null url leaves the game with no
    // server.
    Environment.SetEnvironmentVariable("SCOREBOARD_URL", url);
    Settings.Instance.ShareScores = Settings.Instance.ShareAnswered = true;
    Platform.SetName(name);
    // A given id lets the player match an entry already in the store, as p15 does in the
    // best-score test.
    if (id != null)
      PlayerPrefs.SetString("AccountID", id);
    // The player fires nothing, so the game ends with a score of 0.
    Assert.True(host.Until(() => host.World.State == WorldState.Over, 120));
    return host;
  }

  static string[] List(Host host, string command = "wait 0.1")
  {
    // The default `wait 0.1` gives the game time to receive the server's reply before the screen
    // is read.
    host.Execute(command);
    return host.Screen().Split('\n').Where(l => l.StartsWith("Global")).ToArray();
  }

  [Fact]
  public void TheSecondPlayerSeesTheirPlaceAmongBothScores()
  {
    using (ScoreServer server = new ScoreServer(0, _store))
    {
      Host first = GameOver(server.Url, "Ann");
      // Straight after game over the status still reads Posting; the page appears only after
      // `List` waits.
      Assert.Contains("GlobalStatus: Posting…", first.Screen());
      Assert.Equal(new[] { "GlobalStatus: Your page 1", "Global1: 1. Ann 0" }, List(first));

      // An equal score ranks after the one posted before it
      Host second = GameOver(server.Url, "Bob");
      Assert.Equal(new[] { "GlobalStatus: Your page 1", "Global1: 1. Ann 0", "Global2: 2. Bob 0" }, List(second));
    }
  }

  [Fact]
  public void PagesTurnToTheTopAndBackToThePlayersPage()
  {
    // With 20 stored scores, Ann's 0 ranks 21st. At ten rows a page, ranks 1–10, 11–20 and 21 make
    // page 3 a single row.
    File.WriteAllText(_store, Twenty);
    using (ScoreServer server = new ScoreServer(0, _store))
    {
      Host host = GameOver(server.Url, "Ann");
      string[] own = { "GlobalStatus: Your page 3", "Global1: 21. Ann 0" };
      Assert.Equal(own, List(host));
      Assert.Equal(own, List(host, "pageright"));   // a page that is not full is the last

      string[] second = List(host, "pageleft");
      // Eleven lines: the status line plus ten rows, for ranks 11–20.
      Assert.Equal(11, second.Length);
      Assert.Equal(new[] { "GlobalStatus: Page 2", "Global1: 11. P11 100" }, second.Take(2));
      string[] top = List(host, "pageleft");
      Assert.Equal(new[] { "GlobalStatus: Top scores", "Global1: 1. P1 200" }, top.Take(2));
      // Paging left from the top page stays on the top page.
      Assert.Equal(top, List(host, "pageleft"));

      Assert.Equal(second, List(host, "pageright"));
      Assert.Equal(own, List(host, "pageright"));
    }
  }

  [Fact]
  public void APlayerKeepsTheirBestScoreAndItsPage()
  {
    File.WriteAllText(_store, Twenty);
    using (ScoreServer server = new ScoreServer(0, _store))
    {
      // Id p15 already holds 60. The new 0 is lower, so 60 stays at rank 15, which is the fifth
      // row of page 2 (ranks 11–20), still under the name P15.
      string[] list = List(GameOver(server.Url, "Ann", "p15"));
      Assert.Equal("GlobalStatus: Your page 2", list[0]);
      Assert.Contains("Global5: 15. P15 60", list);
      Assert.DoesNotContain(list, l => l.Contains("Ann"));
    }
  }

  [Fact]
  public void WithoutAServerTheListIsOffline()
  {
    Host host = GameOver(null, "Ann");
    Assert.Equal(new[] { "GlobalStatus: Offline" }, List(host));

    string url;
    // The server is disposed before the game uses its URL, so the game reaches a closed port, and
    // both the list and paging still show Offline.
    using (ScoreServer server = new ScoreServer(0, _store))
      url = server.Url;
    host = GameOver(url, "Ann");
    Assert.Equal(new[] { "GlobalStatus: Offline" }, List(host));
    Assert.Equal(new[] { "GlobalStatus: Offline" }, List(host, "pageleft"));
  }
}
