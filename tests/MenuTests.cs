/*
 * Drives the menu and the tutorial, checks the Stats ranking, and runs the built program as a
 * separate process. Menu() gets past the first-run prompts. Line returns the text after "Name: ",
 * or null when the label is absent, so tests can assert that a panel is gone. Loads waits for a
 * scene change and checks the mode. The tutorial tests aim with ShootAt, which computes a hold
 * time from the throw's motion. Hit retries shots while the tutorial's private _state, read by
 * reflection in State, stays on the same step. Program passes a data directory so that settings
 * and stats can be checked across restarts.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Steam;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MenuTests
{
  // The menu of a returning player: sharing answered and a name given, as the start asks
  static Host Menu()
  {
    Host host = Play.Start("Menu");
    // "type Ann" fills in the name box, and NameOk accepts it.
    host.Run("click ShareNo", "type Ann", "click NameOk");
    return host;
  }

  static string Line(Host host, string name)
  {
    // For example, with name "Page", the line "Page: Play" gives Substring(6) = "Play".
    return host.Screen().Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);
  }

  static string Selected() => EventSystem.current.currentSelectedGameObject?.name;

  /// <summary>
  /// Dying critters are left out, so only living ones count as targets or wanderers.
  /// </summary>
  static Critter[] Critters() => Engine.Objects.Select(o => o.GetComponent<Critter>()).Where(c => c != null && c.gameObject.activeInHierarchy && c.State != CritterState.Dying).ToArray();

  static void Loads(Host host, string scene, GameModeType mode)
  {
    Assert.True(host.Until(() => Engine.SceneName == scene, 2), scene + " loads after the fade");
    // One more frame runs on the loaded scene before host.World is read for its mode.
    Engine.Frame();
    Assert.Equal(mode, host.World.CurrentMode.type);
  }

  [Fact]
  public void MenuIsTheParkWithCrittersAndPagesSwitchedAndSelected()
  {
    Host host = Menu();
    Assert.Equal(host.World.themes[0].skyColor, Camera.main.backgroundColor);
    Assert.True(host.Until(() => Critters().Any(c => c.transform.position.x > -5), 20), "critters wander across the park");
    Assert.Equal("Play", Line(host, "Page"));
    Assert.Equal("Endless Scavenger Tutorial", Line(host, "buttons"));
    // "navigate 0 0" selects the first button of the current page: Endless on Play and Theme on
    // Settings.
    host.Run("navigate 0 0");
    Assert.Equal("Endless", Selected());
    host.Run("pageright", "navigate 0 0");
    Assert.Equal("Settings", Line(host, "Page"));
    Assert.Equal("Theme", Selected());
    host.Run("pageleft", "navigate 0 0");
    Assert.Equal("Endless", Selected());
  }

  [Fact]
  public void PlayFadesOutAndLoadsTheGameInThatMode()
  {
    Host host = Menu();
    // With the tutorial marked as seen, a play button goes straight to the game scene.
    Settings.Instance.TutorialSeen = true;
    host.Run("click Scavenger");
    Assert.True(host.World.mainMenuUI.fadeImage.gameObject.activeSelf, "the screen fades out");
    Loads(host, "Game", GameModeType.Scavenger);
  }

  [Fact]
  public void PlayGoesToTheTutorialUntilSeenAndTheTutorialButtonAlways()
  {
    Host host = Menu();
    // TutorialSeen is still false here, so Endless sends the player to the tutorial first.
    host.Run("click Endless");
    Loads(host, "Tutorial", GameModeType.Endless);

    host = Menu();
    Settings.Instance.TutorialSeen = true;
    host.Run("click Tutorial");
    Loads(host, "Tutorial", GameModeType.Endless);
  }

  [Fact]
  public void ThemeMovesToTheNextEnabledThemeAtOnceAndKeepsIt()
  {
    Host host = Menu();
    World world = host.World;
    // The result is not asserted. The wait only lets enough critters appear for the hat check
    // below.
    host.Until(() => Critters().Length >= 4, 20);
    host.Run("pageright", "click Theme");
    Theme france = world.themes[1];
    Assert.Equal("France", Line(host, "ThemeSetting"));
    Assert.Equal(france.skyColor, Camera.main.backgroundColor);
    Assert.True(world.rainWeather.isPlaying, "France rains");
    // The hats change at once: some critter already wears one of France's hat meshes.
    Assert.Contains(Critters(), c => france.critterHatMeshes.Contains(c.hat.sharedMesh));

    // Disabled themes are passed over, and the last wraps to the first
    world.themes[2].enabled = world.themes[4].enabled = world.themes[5].enabled = world.themes[6].enabled = false;
    // From France at index 1, disabled index 2 is skipped to reach Japan; the next step skips 4 to
    // 6 and wraps to Park at 0.
    host.Run("secondary");
    Assert.Equal(ThemeType.Japan, world.CurrentTheme.type);
    host.Run("secondary");
    Assert.Equal(ThemeType.Park, world.CurrentTheme.type);
    // The third step goes from Park back to France. The reload below shows that this choice was
    // saved.
    host.Run("secondary");

    Engine.LoadScene("Menu");
    Engine.Frame();
    Assert.Equal(ThemeType.France, host.World.CurrentTheme.type);
  }

  [Fact]
  public void WeatherTurnsOnAndOff()
  {
    Host host = Menu();
    // "secondary" steps to the next theme, France, which rains, and "tertiary" switches the
    // weather off and saves it.
    host.Run("secondary");
    Assert.True(host.World.rainWeather.isPlaying);
    host.Run("tertiary");
    Assert.False(host.World.rainWeather.isPlaying);
    Assert.False(Settings.Instance.Weather);
    host.Run("pageright", "click Weather");
    // The Weather button turns the rain back on while France is still the theme.
    Assert.True(host.World.rainWeather.isPlaying);
    Assert.Equal("On", Line(host, "WeatherSetting"));
  }

  [Fact]
  public void QualityStepsForTheNextScene()
  {
    Host host = Menu();
    // The foliage count is private, so it is read through reflection.
    FieldInfo grass = typeof(Grass).GetField("_foliageCount", BindingFlags.NonPublic | BindingFlags.Instance);
    int high = (int)grass.GetValue(host.World.grass);
    host.Run("pageright", "click Quality");
    Assert.Equal("Low", Line(host, "QualitySetting"));
    // The grass keeps the starting level's foliage count; a new quality takes effect only on the
    // next scene load.
    Assert.Equal(high, (int)grass.GetValue(host.World.grass));
    host.Run("click Quality");
    Assert.Equal("Medium", Line(host, "QualitySetting"));
    Assert.Equal(QualityLevel.Medium, Settings.Instance.RenderQuality);

    host.Run("pageleft", "click Tutorial");
    Loads(host, "Tutorial", GameModeType.Endless);
    // At Medium, the tutorial's grass holds fewer plants than at the starting level, but at least
    // one.
    Assert.InRange((int)grass.GetValue(host.World.grass), 1, high - 1);
  }

  [Fact]
  public void ShareAsksAndKeepsTheAnswer()
  {
    Host host = Menu();
    host.Run("pageright", "click Share");
    Assert.Equal("ShareYes ShareNo", Line(host, "buttons"));
    host.Run("click ShareYes");
    Assert.True(Settings.Instance.ShareScores);
    Assert.Equal("Settings", Line(host, "Page"));
  }

  [Fact]
  public void NameEntryRefusesAnEmptyName()
  {
    Host host = Menu();
    // "type  " types a single space, which counts as an empty name.
    host.Run("pageright", "click Name", "type  ", "click NameOk");
    Assert.Equal("Enter your name", Line(host, "NameText"));
    // A refused name leaves the account name unchanged.
    Assert.Equal("Ann", Platform.CurrentAccount().Name);
    host.Run("type Bea", "click NameOk");
    // A null result means the name prompt has closed.
    Assert.Null(Line(host, "NameText"));
    Assert.Equal("Bea", Line(host, "Player"));
  }

  [Fact]
  public void ResetAsksThenClearsTheStats()
  {
    Host host = Menu();
    Stats.Instance.AddGame("endless", new HighScore("Ann", 12), 5, 2, 1, 30);
    // ResetNo leaves the stats untouched; only ResetYes clears them.
    host.Run("pageright", "click Reset", "click ResetNo");
    Assert.Equal(1, Stats.Instance.games);
    host.Run("click Reset", "click ResetYes");
    Assert.Equal(0, Stats.Instance.games);
    Assert.Empty(Stats.Instance.scores);
  }

  [Fact]
  public void InfoShowsAndCloses()
  {
    Host host = Menu();
    host.Run("pageright", "click Info");
    Assert.Equal("InfoOk", Line(host, "buttons"));
    host.Run("click InfoOk");
    Assert.Equal("Settings", Line(host, "Page"));
  }

  [Fact]
  public void BackClosesTheModalElseGoesToTheFirstPageElseAsksToQuit()
  {
    Host host = Menu();
    // Back first closes the open Info dialog and stays on Settings.
    host.Run("pageright", "click Info", "back");
    Assert.Equal("Settings", Line(host, "Page"));
    host.Run("back");
    Assert.Equal("Play", Line(host, "Page"));
    // On the first page, with nothing open, back asks to quit.
    host.Run("back");
    Assert.Equal("QuitYes QuitNo", Line(host, "buttons"));
    host.Run("click QuitNo");
    Assert.Equal("Play", Line(host, "Page"));
    Assert.False(host.Quit);
    // Only QuitYes sets host.Quit.
    host.Run("back", "click QuitYes");
    Assert.True(host.Quit);
  }

  [Fact]
  public void StartAsksForSharingThenANameThenShowsThePlayer()
  {
    Host host = Play.Start("Menu");
    Assert.Equal("ShareYes ShareNo", Line(host, "buttons"));
    host.Run("click ShareNo");
    Assert.Equal("NameOk", Line(host, "buttons"));
    // Sharing is answered first and the name second; after that, a reload shows the player and the
    // Play buttons.
    host.Run("type Cy", "click NameOk");
    Engine.LoadScene("Menu");
    Engine.Frame();
    Assert.Equal("Cy", Line(host, "Player"));
    Assert.Equal("Endless Scavenger Tutorial", Line(host, "buttons"));

    // A Steam player is named by Steam
    PlayerPrefs.DeleteKey("AccountName");
    SteamClient.Running = true;
    Engine.LoadScene("Menu");
    Engine.Frame();
    Assert.Equal(SteamClient.UserName, Line(host, "Player"));
    Assert.Null(Line(host, "NameText"));
  }

  static TutorialState State(Host host)
  {
    return (TutorialState)typeof(Tutorial).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.World.tutorial);
  }

  // Holds fire so the nut, thrown at (v, v) from (-8, 1.25), comes down where the target will be
  static void ShootAt(Host host, Transform target)
  {
    Slingshot sling = host.World.slingshot;
    float x = target.position.x;
    Engine.Frame();
    // Target speed is measured over one frame: the x change divided by FrameTime.
    float speed = (target.position.x - x) / Engine.FrameTime, best = 0, miss = float.MaxValue;
    // Every hold from 0 to 2 is tried in frame-sized steps, and the one whose landing point misses
    // the target by the least is kept.
    for (float hold = 0; hold < 2; hold += Engine.FrameTime)
    {
      // Launch speed grows with the hold at velocityGain from velocityRange.x and is capped at
      // velocityRange.y.
      float v = Mathf.Min(sling.velocityRange.x + sling.velocityGain * hold, sling.velocityRange.y);
      // This is the positive root of v·t - 4.9·t² = -1, the time to fall one unit below the start.
      // For v = 10, t = (10 + √119.6) / 9.8 ≈ 2.14.
      float flight = (v + Mathf.Sqrt(v * v + 2 * 9.8f)) / 9.8f;
      // The landing x is -8 + v·flight; the target keeps moving through both the hold and the
      // flight. For v = 10, the nut lands near x = 13.4.
      float off = Mathf.Abs(-8 + v * flight - target.position.x - speed * (hold + flight));
      if (off < miss)
        (miss, best) = (off, hold);
    }
    // InvariantCulture writes the hold with a '.' decimal point in any locale.
    host.Run("fire " + best.ToString(CultureInfo.InvariantCulture));
  }

  static void Hit(Host host, TutorialState step, Func<Transform> target)
  {
    // Up to four shots are fired, stopping as soon as the tutorial leaves this step.
    for (int shot = 0; shot < 4 && State(host) == step; shot++)
    {
      Transform aim = null;
      // The target is stored as the predicate finds it, so the shot aims at the object that
      // satisfied the wait.
      Assert.True(host.Until(() => (aim = target()) != null, 30), step + " target");
      ShootAt(host, aim);
      host.Until(() => State(host) != step, 4);
    }
    Assert.NotEqual(step, State(host));
  }

  /// <summary>
  /// Only active powerups below y = 2.5 are offered as targets.
  /// </summary>
  static Transform Powerup() => Engine.Objects.Select(o => o.GetComponent<Powerup>()).Where(p => p != null && p.gameObject.activeInHierarchy && p.transform.position.y < 2.5f).Select(p => p.transform).FirstOrDefault();

  [Fact]
  public void TutorialIsPlayedThroughByShots()
  {
    Host host = Play.Start("Tutorial");
    // The first full-second shot moves the tutorial on to its Critter step.
    host.Run("fire 1", "wait 2");
    Assert.Equal(TutorialState.Critter, State(host));
    // The Critter step's target is a living critter standing at ground level, y < 0.1.
    Hit(host, TutorialState.Critter, () => Critters().FirstOrDefault(c => c.transform.position.y < 0.1f)?.transform);
    // The walking and running steps aim at critters already right of x = -8.
    Hit(host, TutorialState.Walking, () => Critters().FirstOrDefault(c => c.transform.position.x > -8)?.transform);
    Hit(host, TutorialState.Running, () => Critters().FirstOrDefault(c => c.transform.position.x > -8)?.transform);
    // The nut steps need no target: they must come in this order, and each passes after one
    // half-second shot.
    foreach (TutorialState nut in new[] { TutorialState.Acorn, TutorialState.Coconut, TutorialState.Walnut, TutorialState.Pistachio })
    {
      Assert.Equal(nut, State(host));
      host.Run("fire 0.5");
      host.Until(() => State(host) != nut, 15);
    }
    Hit(host, TutorialState.Powerup, Powerup);
    Hit(host, TutorialState.Coin, Powerup);
    Assert.Equal(TutorialState.Scavenger, State(host));
    Assert.True(host.Until(() => State(host) == TutorialState.Done, 10));
    // "Sound Music " is removed from the button list, so what remains are the play buttons, and
    // Tutorial is not among them.
    Assert.Equal("Endless Scavenger", Line(host, "buttons").Replace("Sound Music ", ""));
    host.Run("click Endless");
    Loads(host, "Game", GameModeType.Endless);
    Assert.True(Settings.Instance.TutorialSeen);
  }

  [Fact]
  public void TutorialSkipPausesAsksAndEnds()
  {
    Host host = Play.Start("Tutorial");
    host.Run("click Skip");
    // Skip pauses the world while the question is open; SkipNo resumes play and hides the
    // question.
    Assert.Equal(WorldState.Paused, host.World.State);
    Assert.Equal("Skip the tutorial?", Line(host, "SkipQuestion"));
    host.Run("click SkipNo");
    Assert.Equal(WorldState.Playing, host.World.State);
    Assert.Null(Line(host, "SkipQuestion"));
    host.Run("click Skip", "click SkipYes");
    Assert.Equal(TutorialState.Done, State(host));
    host.Run("click Scavenger");
    Loads(host, "Game", GameModeType.Scavenger);
    Assert.True(Settings.Instance.TutorialSeen);
  }

  [Fact]
  public void StatsRankEachModesTenBestScores()
  {
    Stats stats = Stats.Instance;
    stats.Reset();
    // AddGame returns the new score's 1-based place within its own mode.
    Assert.Equal(1, stats.AddGame("endless", new HighScore("a", 50), 4, 2, 3, 10));
    Assert.Equal(1, stats.AddGame("scavenger", new HighScore("b", 20), 4, 1, 1, 10));
    Assert.True(stats.IsBeginner());
    // A second 50 in endless ranks 2, behind the equal earlier score.
    Assert.Equal(2, stats.AddGame("endless", new HighScore("c", 50), 4, 1, 2, 10));
    Assert.False(stats.IsBeginner());
    // Three games of 4 and 10 add up to the 12 and 30 totals; the hits total is 2 + 1 + 1.
    Assert.Equal((3, 12, 4, 3, 30), (stats.games, stats.nuts, stats.hits, stats.bounces, stats.time));
    for (int i = 0; i < 8; i++)
      stats.AddGame("endless", new HighScore("d", 30), 0, 0, 0, 0);
    // Endless now holds ten scores (50, 50 and eight 30s), so a 10 gets no place and the result is
    // -1.
    Assert.Equal(-1, stats.AddGame("endless", new HighScore("e", 10), 0, 0, 0, 0));
    Assert.Equal(1, stats.AddGame("endless", new HighScore("f", 90), 0, 0, 0, 0));
    // The 90 ranks first, yet endless still holds exactly ten entries.
    Assert.Equal(10, stats.modes.Count(m => m == "endless"));
    // modes and scores are read as parallel lists, so scavenger's index in modes finds its score.
    Assert.Equal(20, stats.scores[stats.modes.IndexOf("scavenger")].score);
  }

  // The built program, started as its own process with typed commands on stdin
  static string Program(string data, string scene, params string[] commands)
  {
    ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
    foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "example.dll"), "--scene", scene, "--seed", "1", "--data", data })
      start.ArgumentList.Add(arg);
    using Process process = Process.Start(start);
    // Commands are sent one per line, followed by "quit". Closing stdin ends the input.
    process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
    process.StandardInput.Close();
    // All output is read before WaitForExit so the child cannot block on a full output pipe.
    string output = process.StandardOutput.ReadToEnd();
    process.WaitForExit();
    return output;
  }

  [Fact]
  public void SettingsAndStatsAreKeptWhenTheProgramStartsAgain()
  {
    string data = Path.Combine(Play.Data, "restart");
    // The data directory is removed first, so the runs below start with no saved settings or
    // stats.
    if (Directory.Exists(data))
      Directory.Delete(data, true);
    // This run sets up a player named Di with sharing on, the next theme, weather off and one
    // quality step, which is Low.
    Program(data, "Menu", "click ShareYes", "type Di", "click NameOk", "pageright", "secondary", "tertiary", "click Quality");
    Assert.Contains("Place: #1", Program(data, "Game", "wait 40", "screen"));

    string again = Program(data, "Game", "wait 40", "screen", "click Menu", "wait 1", "pageright", "screen");
    // Place #2 can only come from the first game's score, read back from the data directory.
    Assert.Contains("Place: #2", again);
    foreach (string line in new[] { "Player: Di", "ThemeSetting: France", "WeatherSetting: Off", "QualitySetting: Low" })
      Assert.Contains(line, again);
    // Sharing was answered in the first run, so the share question no longer appears.
    Assert.DoesNotContain("ShareText", again);
  }
}
