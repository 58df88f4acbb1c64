/*
 * Turns Steam Input, rich presence, stats, achievements and leaderboard uploads into static calls;
 * presence, stats, uploads and achievements are skipped while the Steam client is not running.
 * Input works through the one instance set in Awake: UpdateInput, called each frame, turns held
 * actions into press counts with key-repeat timing, and CheckAction reads those states.
 * SetActionSet switches the active set and blocks actions still held, so they count again only
 * after release. Update watches the controller and raises Platform.HasGamepadDisconnected when it
 * goes away.
 */
using Steam;
using UnityEngine;

// Steam Input actions, rich presence, stats and leaderboards; static members act on the scene's instance.
//------------------------------------------------------------------------------------------------------------------
public class SteamManager : MonoBehaviour
{
  [Header("Input")]
  public SteamInputAction[] actions;  //index = (int)ActionType

  /// <summary>
  /// Example for a held repeatable action: a press counts on the first frame, the second after 0.4
  /// s, then one more every 0.1 s.
  /// </summary>
  private const float RepeatDelay = 0.4f;
  private const float RepeatRate = 0.1f;

  private static SteamManager _instance;
  /// <summary>
  /// Shared across instances and scenes; it starts as the enum's zero value.
  /// </summary>
  private static ActionSetType _actionSet;

  private SteamInputState[] _states;  //count = presses given while held, time = since the last one
  /// <summary>
  /// Frame of the last refresh, so several callers in one frame refresh once.
  /// </summary>
  private int _updated = -1;
  /// <summary>
  /// Connection seen last frame; only a change from true to false counts.
  /// </summary>
  private bool _connected;

  public static bool OverlayOpen
  {
    get
    {
      return SteamClient.Running && SteamClient.OverlayOpen;
    }
  }

  public static bool ControllerConnected
  {
    get
    {
      return _instance != null && SteamClient.Running && SteamClient.ControllerConnected;
    }
  }

  public static ControllerType ControllerType
  {
    get
    {
      ControllerType type;
      // A controller type name the enum does not have falls back to Default.
      if (ControllerConnected && System.Enum.TryParse(SteamClient.ControllerType, out type))
        return type;
      return ControllerType.Default;
    }
  }

  //========================================================================
  public static void SetActionSet(ActionSetType set)
  {
    // Setting the current set again changes nothing and blocks nothing.
    if (!SteamClient.Running || set == _actionSet)
      return;

    _actionSet = set;
    SteamClient.ActionSet = set.ToString();
    // Without an instance the set still changes; only the blocking needs the states.
    if (_instance == null)
      return;

    // Whatever is held now must be let go before it counts in the new set
    for (int i = 0; i < _instance.actions.Length; i++)
      if (SteamClient.Held.Contains(_instance.actions[i].name))
        _instance._states[i].blocked = true;
  }

  //========================================================================
  public static void SetStatusInGame(string theme, string mode)
  {
    SetStatus("Playing " + mode + " in " + theme);
  }

  //========================================================================
  public static void SetStatusInGame(string theme, string mode, int round)
  {
    SetStatus("Playing " + mode + " in " + theme + ", round " + round);
  }

  //========================================================================
  public static void SetStatusMenu()
  {
    SetStatus("In the main menu");
  }

  //========================================================================
  private static void SetStatus(string status)
  {
    if (SteamClient.Running)
      SteamClient.RichPresence["status"] = status;
  }

  //========================================================================
  public static void AddStats(SteamStat[] stats)
  {
    if (!SteamClient.Running)
      return;

    foreach (SteamStat stat in stats)
    {
      int value;
      // When the name is missing, TryGetValue leaves value at 0, so the first add stores the delta
      // itself.
      SteamClient.Stats.TryGetValue(stat.name, out value);
      SteamClient.Stats[stat.name] = value + stat.value;
    }
  }

  //========================================================================
  public static void UploadScore(string leaderboard, int score)
  {
    if (SteamClient.Running)
      SteamClient.Uploads.Add(new System.Collections.Generic.KeyValuePair<string, int>(leaderboard, score));
  }

  //========================================================================
  public static void UnlockAchievement(AchievementType type)
  {
    if (SteamClient.Running)
      SteamClient.Achievements.Add(type.ToString());
  }

  //========================================================================
  // Refreshes the state of every action, once a frame
  public static bool UpdateInput()
  {
    if (!SteamClient.Running || _instance == null)
      return false;
    // A second call in the same frame returns true without adding time again.
    if (_instance._updated == Time.frameCount)
      return true;
    _instance._updated = Time.frameCount;

    for (int i = 0; i < _instance.actions.Length; i++)
    {
      ref SteamInputState state = ref _instance._states[i];
      // A released or unavailable action is reset fully, which also lifts a block.
      if (!IsDown(i))
      {
        state = new SteamInputState();
        continue;
      }
      if (state.blocked)
        continue;

      state.time += Time.deltaTime;
      bool repeat = _instance.actions[i].repeatable && state.time >= (state.count == 1 ? RepeatDelay : RepeatRate);
      // count 0 means newly down, so it counts on the first frame held; a non-repeatable action
      // counts once per hold.
      if (state.count == 0 || repeat)
      {
        state.count++;
        state.time = 0;
      }
    }
    return true;
  }

  //========================================================================
  // held: is the action down now; else was it pressed (or repeated) this frame
  public static bool CheckAction(ActionType action, bool held)
  {
    if (!SteamClient.Running || _instance == null)
      return false;

    SteamInputState state = _instance._states[(int)action];
    if (state.blocked)
      return false;
    // held ignores the repeat counting and reads the controller directly.
    if (held)
      return IsDown((int)action);
    // time is 0 only on the frame a press was counted, so UpdateInput must have run earlier in the
    // same frame.
    return state.count > 0 && state.time == 0;
  }

  //========================================================================
  // fallback: use the Default controller's prompt when the type has none
  public static Sprite GetPrompt(ControllerType type, ActionType action, bool fallback)
  {
    if (_instance == null)
      return null;

    Sprite[] prompts = _instance.actions[(int)action].prompts;
    // Prompts are indexed by the ControllerType value; a missing entry or short array gives null.
    Sprite prompt = prompts != null && (int)type < prompts.Length ? prompts[(int)type] : null;
    // With fallback, the Default slot is used when the type's prompt is null or missing.
    if (prompt == null && fallback && prompts != null && prompts.Length > 0)
      prompt = prompts[(int)ControllerType.Default];
    return prompt;
  }

  //========================================================================
  private static bool IsDown(int index)
  {
    SteamInputAction action = _instance.actions[index];
    // Only actions of the active set count, and only while a Steam controller is connected.
    return action.actionSet == _actionSet && SteamClient.ControllerConnected && SteamClient.Held.Contains(action.name);
  }

  //========================================================================
  private void Awake()
  {
    // The last Awake wins; OnDestroy clears the static only while it still points here, so a newer
    // instance is kept.
    _instance = this;
    // One state per action, in the same order as actions.
    _states = new SteamInputState[actions.Length];
  }

  //========================================================================
  private void Update()
  {
    // The Steam controller going away counts as a disconnected gamepad
    bool connected = ControllerConnected;
    if (_connected && !connected)
      Platform.HasGamepadDisconnected = true;
    _connected = connected;
  }

  //========================================================================
  private void OnDestroy()
  {
    if (_instance == this)
      _instance = null;
  }
}
