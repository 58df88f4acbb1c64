// Stand-in for the Steam client (Steamworks): plain state that the host drives and the game reads and writes.
using System.Collections.Generic;

namespace Steam
{
  public static class SteamClient
  {
    public static bool Running;
    public static bool OverlayOpen;
    public static bool ControllerConnected;
    public static string ControllerType = "Default";   // "Default" | "XBox" | "PlayStation"
    public static string ActionSet = "MainMenu";       // the game's active action set
    public static readonly HashSet<string> Held = new HashSet<string>();   // actions held down, by name
    public static string UserName = "Steam Player";
    public static string UserId = "76561197960265729";
    public static readonly HashSet<string> Achievements = new HashSet<string>();
    public static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
    public static readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
    public static readonly List<KeyValuePair<string, int>> Uploads = new List<KeyValuePair<string, int>>();  // leaderboard, score

    public static void Press(string action) { Held.Add(action); }
    public static void Release(string action) { Held.Remove(action); }
  }
}
