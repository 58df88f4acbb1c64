using System;
using System.IO;
using System.Reflection;
using Steam;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts a scene through the host, as `dotnet run --project example` does, on a clean player.
public static class Play
{
  public static readonly string Data = Path.Combine(Path.GetTempPath(), "slingshot-tests-" + Environment.ProcessId);

  public static Host Start(string scene, GameModeType mode = GameModeType.Endless, int seed = 1)
  {
    PlayerPrefs.Folder = Data;
    PlayerPrefs.DeleteAll();
    Settings settings = Settings.Instance;
    foreach (FieldInfo field in typeof(Settings).GetFields())
      field.SetValue(settings, field.GetValue(new Settings()));
    Stats.Instance.Reset();
    SteamClient.Running = SteamClient.ControllerConnected = SteamClient.OverlayOpen = false;
    SteamClient.Held.Clear();
    SteamClient.Achievements.Clear();
    SteamClient.Stats.Clear();
    SteamClient.Uploads.Clear();
    Platform.HasGamepadDisconnected = false;
    Environment.SetEnvironmentVariable("SCOREBOARD_URL", null);
    return new Host(scene, mode, seed, Data);
  }

  // Runs each command, one a line, and returns the last state line.
  public static string Run(this Host host, params string[] commands)
  {
    string output = host.StateLine();
    foreach (string command in commands)
      output = host.Execute(command);
    return output;
  }

  // Frames until the condition holds or the seconds run out.
  public static bool Until(this Host host, Func<bool> condition, float seconds)
  {
    for (float time = 0; time < seconds && !condition(); time += Engine.FrameTime)
      Engine.Frame();
    return condition();
  }
}
