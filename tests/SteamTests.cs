/*
 * Drives the game through the static SteamClient, which `steam on` enables and `steam press
 * <action> [seconds]` feeds with actions. The tests check screen lines, game state, the action
 * set, the selected menu item, and what the game hands to SteamClient as achievements, stats,
 * uploads and rich presence. Play.Start resets most SteamClient state but not RichPresence or
 * ControllerType, so tests that rely on those two set or clear them themselves. `Line` returns
 * null when no screen line has the name, which the achievement test relies on.
 */
using System.Collections.Generic;
using System.Linq;
using Steam;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

// The game driven through the Steam stand-in, as the host's `steam`, `overlay` and `disconnect` commands drive it.
public class SteamTests
{
  static Host SteamOn(string scene)
  {
    Host host = Play.Start(scene);
    host.Run("steam on");
    return host;
  }

  static string Line(Host host, string name)
  {
    return host.Screen().Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
  }

  static string State(Host host)
  {
    return host.World.State.ToString();
  }

  /// <summary>
  /// This throws when no object is selected, so use it only while a menu has a selection.
  /// </summary>
  static string Selected => EventSystem.current.currentSelectedGameObject.name;

  [Fact]
  public void HoldingAndReleasingFireFiresTheSlingshot()
  {
    Host host = SteamOn("Game");
    Assert.Equal("InGame", SteamClient.ActionSet);
    // Substring(9) strips the nine characters "NextNut: ", leaving the name of the queued nut.
    string next = Line(host, "NextNut").Substring(9);
    host.Run("steam press Fire 0.5");
    Assert.StartsWith("Nut: " + next, Line(host, "Nut"));
  }

  [Fact]
  public void MenuActionsMoveSelectAndGoBackOnTheGameScreen()
  {
    Host host = SteamOn("Game");
    host.Run("steam press Sound", "steam press Music");
    Assert.Equal("SoundSetting: Minimal", Line(host, "SoundSetting"));
    Assert.Equal("MusicSetting: Off", Line(host, "MusicSetting"));

    host.Run("steam press Pause");
    // Pausing switches the action set to MainMenu and selects Resume.
    Assert.Equal(("Paused", "MainMenu", "Resume"), (State(host), SteamClient.ActionSet, Selected));
    host.Run("steam press MenuDown");
    Assert.Equal("Restart", Selected);
    host.Run("steam press MenuUp", "steam press MenuSelect");
    Assert.Equal(("Playing", "InGame"), (State(host), SteamClient.ActionSet));
    // MenuBack from the pause menu resumes play.
    host.Run("steam press Pause", "steam press MenuBack");
    Assert.Equal("Playing", State(host));
  }

  [Fact]
  public void TheMenuAndTheTutorialArePlayedWithSteamIntoAGameThatShowsTheControllersFirePrompt()
  {
    Host host = SteamOn("Menu");
    // Play.Start does not reset ControllerType, so the last line of this test sets it back to
    // Default.
    SteamClient.ControllerType = "PlayStation";
    host.Run("steam press MenuSelect");   // Share yes; the Steam account needs no name
    Assert.Equal("Player: Steam Player", Line(host, "Player"));

    host.Run("steam press MenuPageRight", "steam press MenuTertiary");
    Assert.Equal(("Page: Settings", "WeatherSetting: Off"), (Line(host, "Page"), Line(host, "WeatherSetting")));
    host.Run("steam press MenuDown", "steam press MenuSelect", "steam press MenuSecondary");
    Assert.Equal(("WeatherSetting: On", "ThemeSetting: France"), (Line(host, "WeatherSetting"), Line(host, "ThemeSetting")));
    host.Run("steam press MenuPageLeft");
    Assert.Equal("Page: Play", Line(host, "Page"));

    host.Run("steam press MenuSelect");   // Endless, the tutorial first
    Assert.True(host.Until(() => Engine.SceneName == "Tutorial", 5));
    // The wait lets the tutorial scene start before Pause. MenuLeft then moves to the yes choice
    // of skipping.
    host.Run("wait 0.1", "steam press Pause", "steam press MenuLeft", "steam press MenuSelect");   // skip: yes
    host.Run("steam press MenuRight", "steam press MenuSelect");   // Scavenger
    Assert.True(host.Until(() => Engine.SceneName == "Game", 5));
    host.Run("wait 0.1");
    // The chosen mode starts in the Shop state with the MainMenu action set.
    Assert.Equal((GameModeType.Scavenger, WorldState.Shop, "MainMenu"), (host.World.CurrentMode.type, host.World.State, SteamClient.ActionSet));
    // The gamepad prompt sprite follows the PlayStation ControllerType set earlier.
    Assert.Equal("PlayStation Fire", host.World.slingshot.promptGamepad.sprite.name);
    SteamClient.ControllerType = "Default";
  }

  [Fact]
  public void TheOverlayPausesPlayAndADisconnectPausesWithItsMessage()
  {
    Host host = SteamOn("Game");
    // Execute returns the state line. An open overlay shows Modal, and closing it returns the game
    // to Playing.
    Assert.StartsWith("scene=Game state=Modal", host.Execute("overlay on"));
    Assert.StartsWith("scene=Game state=Playing", host.Execute("overlay off"));
    host.Run("disconnect");
    Assert.Equal(("Paused", "Disconnected: Controller disconnected"), (State(host), Line(host, "Disconnected")));

    // A Unity gamepad, Steam off
    host = Play.Start("Game");
    // Steam is off here, so the disconnect reaches the pause through a Unity Gamepad instead.
    Gamepad.current = new Gamepad();
    host.Run("disconnect");
    Assert.Equal(("Paused", "Disconnected: Controller disconnected"), (State(host), Line(host, "Disconnected")));
  }

  [Fact]
  public void AnAchievementUnlocksOnceAndShowsItsName()
  {
    Host host = SteamOn("Game");
    host.World.UpdateLives(3, false);
    Assert.Equal(new[] { "Robust" }, SteamClient.Achievements);
    Assert.Equal("Achievement: Robust", Line(host, "Achievement"));
    // After four seconds the first achievement message has gone, so a null line shows the later
    // lives update brought up none.
    host.Run("wait 4");
    host.World.UpdateLives(1, false);
    Assert.Null(Line(host, "Achievement"));
  }

  [Fact]
  public void RichPresenceFollowsTheGameAndAGameReportsStatsAndItsLeaderboardScore()
  {
    Host host = SteamOn("Game");
    // Sharing must be on for the game to upload its score to the leaderboard.
    Settings.Instance.ShareScores = true;
    host.Run("click Pause", "click Restart");
    Assert.Equal("Playing Endless in Park", SteamClient.RichPresence["status"]);

    Assert.True(host.Until(() => host.World.State == WorldState.Over, 120));
    // With Steam on, a game that ends at 0 reports one game, a score stat of 0 and a single
    // endless_steam upload.
    Assert.Equal((1, 0), (SteamClient.Stats["games"], SteamClient.Stats["score"]));
    Assert.Equal(new[] { new KeyValuePair<string, int>("endless_steam", 0) }, SteamClient.Uploads);

    host.Run("click Menu");
    Assert.True(host.Until(() => Engine.SceneName == "Menu", 5));
    host.Run("wait 0.1");
    Assert.Equal("In the main menu", SteamClient.RichPresence["status"]);
  }

  [Fact]
  public void WithSteamOffAGamepadPlaysAndSteamHearsNothing()
  {
    // Play.Start leaves RichPresence as earlier tests set it, so it is cleared here for the final
    // Empty check.
    SteamClient.RichPresence.Clear();
    Host host = Play.Start("Game");
    Gamepad.current = new Gamepad();
    string next = Line(host, "NextNut").Substring(9);
    host.Run("steam press Fire 0.5");
    // With Steam off, the Steam press fires nothing and the nut is still Acorn. The Unity `fire`
    // then shoots, and the queued nut comes up.
    Assert.StartsWith("Nut: Acorn", Line(host, "Nut"));
    host.Run("fire 0.5");
    Assert.StartsWith("Nut: " + next, Line(host, "Nut"));

    host.World.UpdateLives(3, false);
    // The on-screen achievement still shows, yet SteamClient records nothing.
    Assert.Equal("Achievement: Robust", Line(host, "Achievement"));
    Assert.True(host.Until(() => host.World.State == WorldState.Over, 120));
    Assert.Empty(SteamClient.Achievements);
    Assert.Empty(SteamClient.Stats);
    Assert.Empty(SteamClient.RichPresence);
  }

  [Fact]
  public void DirectionsRepeatWhileHeldOtherActionsCountOnce()
  {
    Host host = SteamOn("Game");
    host.Run("steam press Pause");
    SteamClient.Press("MenuDown");
    SteamClient.Press("MenuPageLeft");
    List<int> down = new List<int>(), page = new List<int>();
    for (int frame = 0; frame < 60; frame++)
    {
      Engine.Frame();
      if (SteamManager.CheckAction(ActionType.MenuDown, false))
        down.Add(frame);
      if (SteamManager.CheckAction(ActionType.MenuPageLeft, false))
        page.Add(frame);
    }
    // A held direction fires on its first frame, again after 24 frames, then every 6 frames: 0,
    // 24, 30, 36, 42, 48, 54.
    Assert.Equal(new[] { 0, 24, 30, 36, 42, 48, 54 }, down);
    Assert.Equal(new[] { 0 }, page);
    // On the same frame where the false form last gave false, the true form gives true while
    // MenuDown stays held.
    Assert.True(SteamManager.CheckAction(ActionType.MenuDown, true));
  }

  [Fact]
  public void AnActionHeldAcrossASetChangeWaitsForItsReleaseAndAnUnchangedSetBlocksNothing()
  {
    Host host = SteamOn("Game");
    SteamClient.Press("Pause");
    SteamClient.Press("MenuSelect");
    host.Run("wait 0.5");
    SteamClient.Release("Pause");
    SteamClient.Release("MenuSelect");
    host.Run("wait 0.1");
    // Select was held from before Pause switched the set, so neither holding nor releasing it
    // counts.
    Assert.Equal("Paused", State(host));   // not resumed by the Select held since before the pause
    host.Run("steam press MenuSelect");
    Assert.Equal("Playing", State(host));

    // The menu scene starts in the set the paused game left; a Select in its first frame counts
    host.Run("steam press Pause", "click Menu");
    Assert.True(host.Until(() => Engine.SceneName == "Menu", 5));
    // The Menu scene keeps the MainMenu set, so this Select counts in its first frame and answers
    // the share question yes.
    host.Run("steam press MenuSelect");
    Assert.Equal("Player: Steam Player", Line(host, "Player"));
  }
}
