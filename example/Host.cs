/*
 * Drives the game from typed text commands instead of live devices. The constructor resets the
 * engine, points saved preferences at the data folder, seeds Unity's random generator, registers
 * and starts the scene, then runs one frame. Execute splits a line into a command word and the
 * rest, and applies it as an input phase change, a handler call or a UI event. It then advances
 * the engine by a frame or by seconds and returns any printed text followed by StateLine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Steam;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

// The host's part of the editor and player: starts a scene, runs frames and delivers typed input.
public class Host
{
  /// <summary>
  /// The field is looked up once by name. If World's _lives is renamed, GetField returns null and
  /// Lives then throws.
  /// </summary>
  static readonly FieldInfo LivesField = typeof(World).GetField("_lives", BindingFlags.NonPublic | BindingFlags.Instance);

  /// <summary>
  /// Random is seeded before the scene starts, so anything it draws while starting follows the
  /// seed. The closing frame lets the scene run once before the first state line is read.
  /// </summary>
  public Host(string scene, GameModeType mode, int seed, string dataFolder)
  {
    Engine.Clear();
    PlayerPrefs.Folder = dataFolder;
    UnityEngine.Random.InitState(seed);
    Scenes.Register();
    Scenes.Start(scene, mode);
    Engine.Frame();
  }

  public World World => UnityEngine.Object.FindObjectOfType<World>();

  public bool Quit => Application.QuitRequested;

  /// <summary>
  /// Returns 0 when no World is present; the cast unboxes, so the field must hold an int.
  /// </summary>
  public int Lives => World == null ? 0 : (int)LivesField.GetValue(World);

  public string StateLine()
  {
    World world = World;
    if (world == null)
      return "scene=" + Engine.SceneName;
    // Upgrades print as 0 in a Menu world, so NumActiveUpgrades is never read there.
    return string.Format(CultureInfo.InvariantCulture,
      "scene={0} state={1} score={2} lives={3} money={4} round={5} stopped={6} upgrades={7}",
      Engine.SceneName, world.State, world.Score, Lives, world.Money, world.Round, world.TimeStopped,
      world.type == WorldType.Menu ? 0 : world.NumActiveUpgrades);
  }

  // Runs one typed command and returns what it prints, the state line last.
  public string Execute(string line)
  {
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
      return StateLine();
    // Trim has already removed leading spaces, so the first word starts at index 0: "click  Play
    // Button " gives the command click and the rest "Play Button".
    string rest = line.Trim().Substring(words[0].Length).Trim();
    string output = "";
    World world = World;

    switch (words[0])
    {
      case "wait":
        Engine.Run(Seconds(words, 1));
        break;
      case "press":
      case "release":
        world.slingshot.inputAction.phase = words[0] == "press" ? InputActionPhase.Started : InputActionPhase.Waiting;
        Engine.Frame();
        break;
      // Holds the draw for the given seconds, 1 by default, then releases; the extra frame lets
      // the release take effect before the state line is built.
      case "fire":
        world.slingshot.inputAction.phase = InputActionPhase.Started;
        Engine.Run(Seconds(words, 1));
        world.slingshot.inputAction.phase = InputActionPhase.Waiting;
        Engine.Frame();
        break;
      case "click":
        // Takes the first active button whose GameObject name equals the rest of the line exactly.
        GameObject button = Active<ButtonUI>().Select(b => b.gameObject).FirstOrDefault(g => g.name == rest);
        if (button == null)
          return "no active button " + rest + "\n" + StateLine();
        ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Engine.Frame();
        break;
      case "type":
        TMP_InputField field = Active<TMP_InputField>().FirstOrDefault();
        if (field == null)
          return "no active input field\n" + StateLine();
        field.text = rest;
        Engine.Frame();
        break;
      case "back": Action(world.OnBackAction); break;
      case "submit":
        // The UI input module submits the selected button after the World's own handler has run.
        Action(world.OnSubmitAction);
        UiModule(new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        break;
      case "pageleft": Action(world.OnPageLeftAction); break;
      case "pageright": Action(world.OnPageRightAction); break;
      case "secondary": Action(world.OnMenuSecondary); break;
      case "tertiary": Action(world.OnMenuTertiary); break;
      case "sound": Action(world.OnSoundAction); break;
      case "music": Action(world.OnMusicAction); break;
      case "navigate":
        // Missing numbers read as 0, so "navigate 1" gives (1, 0), a move to the right.
        Vector2 direction = new Vector2(Number(words, 1), Number(words, 2));
        world.OnNavigateAction(new InputAction.CallbackContext(InputActionPhase.Performed, direction));
        UiModule(new AxisEventData(EventSystem.current) { moveVector = direction, moveDir = Direction(direction) }, ExecuteEvents.moveHandler);
        break;
      case "screen":
        output = Screen();
        break;
      case "steam":
        // "steam press NAME [seconds]" holds a named input for that long, then releases it; the
        // frame at the end of this case runs after the release.
        if (words.Length > 1 && words[1] == "press" && words.Length > 2)
        {
          SteamClient.Press(words[2]);
          Engine.Run(words.Length > 3 ? Number(words, 3) : 0);
          Engine.Frame();
          SteamClient.Release(words[2]);
        }
        else
        {
          // Any second word other than on, or no second word at all, turns both the client and the
          // controller off.
          SteamClient.Running = SteamClient.ControllerConnected = words.Length > 1 && words[1] == "on";
          // As if Steam had run since the screen opened: the action set the screen asks for
          SteamManager.SetActionSet(world.type != WorldType.Menu && world.State == WorldState.Playing ? ActionSetType.InGame : ActionSetType.MainMenu);
        }
        Engine.Frame();
        break;
      case "overlay":
        SteamClient.OverlayOpen = words.Length > 1 && words[1] == "on";
        Engine.Frame();
        break;
      case "disconnect":
        Gamepad.Disconnect();
        SteamClient.ControllerConnected = false;
        Engine.Frame();
        break;
      default:
        output = "unknown command " + words[0] + "\n";
        break;
    }
    return output + StateLine();
  }

  // Every active text as `name: text`, then the active buttons.
  public string Screen()
  {
    StringBuilder screen = new StringBuilder();
    foreach (TextMeshProUGUI text in Active<TextMeshProUGUI>())
    {
      // Empty texts are skipped and newlines become " / ", so each text stays on one output line.
      if (!string.IsNullOrEmpty(text.text))
        screen.Append(text.gameObject.name).Append(": ").Append(text.text.Replace("\n", " / ")).Append('\n');
    }
    screen.Append("buttons: ").Append(string.Join(" ", Active<ButtonUI>().Select(b => b.gameObject.name))).Append('\n');
    return screen.ToString();
  }

  static IEnumerable<T> Active<T>() where T : Component
  {
    // ToList snapshots the object list first, so callers that create or destroy objects while
    // walking the results do not disturb the loop. Only the first T on each object counts.
    // Disabled Behaviours are skipped, while components without an enabled flag count whenever
    // their object is active.
    foreach (GameObject go in Engine.Objects.ToList())
    {
      if (!go.activeInHierarchy)
        continue;
      T component = go.GetComponent<T>();
      if (component != null && (!(component is Behaviour behaviour) || behaviour.enabled))
        yield return component;
    }
  }

  static void Action(Action<InputAction.CallbackContext> handler)
  {
    handler(new InputAction.CallbackContext(InputActionPhase.Performed, null));
    Engine.Frame();
  }

  static void UiModule<T>(BaseEventData data, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
  {
    // With nothing selected, or with the selection inactive, the event is dropped, but the frame
    // still runs.
    GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
    if (selected != null && selected.activeInHierarchy)
      ExecuteEvents.Execute(selected, data, handler);
    Engine.Frame();
  }

  static MoveDirection Direction(Vector2 v)
  {
    // The larger axis wins and ties go to the vertical one: (-2, 1) is Left, (1, 1) is Up and (0,
    // 0) is None.
    if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
      return v.x > 0 ? MoveDirection.Right : MoveDirection.Left;
    return v.y > 0 ? MoveDirection.Up : v.y < 0 ? MoveDirection.Down : MoveDirection.None;
  }

  static float Seconds(string[] words, int index)
  {
    return words.Length > index ? Number(words, index) : 1;
  }

  static float Number(string[] words, int index)
  {
    // The invariant culture makes "0.5" parse the same under any locale; text that is not a number
    // throws.
    return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : 0;
  }
}
