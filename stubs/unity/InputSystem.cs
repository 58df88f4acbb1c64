// Stands in for the Unity Input System package: actions whose phase the host sets, devices and device changes.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
  public enum InputActionPhase
  {
    Disabled,
    Waiting,
    Started,
    Performed,
    Canceled
  }

  public enum InputActionType
  {
    Value,
    Button,
    PassThrough
  }

  public enum InputDeviceChange
  {
    Added,
    Removed,
    Disconnected,
    Reconnected
  }

  public partial class InputAction
  {
    public string name { get; }
    public InputActionType type { get; }
    public InputActionPhase phase { get; set; }
    public bool enabled => phase != InputActionPhase.Disabled;

    /// <summary>
    /// The binding argument is ignored here, while Unity adds it to the action's bindings.
    /// </summary>
    public InputAction(string name = null, InputActionType type = default, string binding = null)
    {
      this.name = name;
      this.type = type;
    }

    public void Enable()
    {
      if (phase == InputActionPhase.Disabled)
        phase = InputActionPhase.Waiting;
    }

    public void Disable() => phase = InputActionPhase.Disabled;

    public partial struct CallbackContext
    {
      readonly object _value;

      public CallbackContext(InputActionPhase phase, object value)
      {
        this.phase = phase;
        _value = value;
      }

      public InputActionPhase phase { get; }
      public bool performed => phase == InputActionPhase.Performed;

      /// <summary>
      /// A stored value of another type yields default here, while Unity throws
      /// InvalidOperationException on a type mismatch.
      /// </summary>
      public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;
    }
  }

  public partial class InputDevice
  {
    static int _nextId;

    public int deviceId { get; } = ++_nextId;
  }

  public partial class Pointer : InputDevice
  {
  }

  public partial class Mouse : Pointer
  {
    public static Mouse current { get; set; }
  }

  public partial class Touchscreen : Pointer
  {
    public static Touchscreen current { get; set; }
  }

  public partial class Gamepad : InputDevice
  {
    public static Gamepad current { get; set; }

    public static void Disconnect()
    {
      Gamepad gone = current;
      current = null;
      InputSystem.Notify(gone, InputDeviceChange.Removed);
    }
  }

  public partial class Keyboard : InputDevice
  {
    public static Keyboard current { get; set; } = new Keyboard();

    public KeyControl escapeKey { get; } = new KeyControl();
  }

  public static partial class InputSystem
  {
    public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

    internal static void Notify(InputDevice device, InputDeviceChange change) => onDeviceChange?.Invoke(device, change);

    internal static void Reset()
    {
      Mouse.current = null;
      Touchscreen.current = null;
      Gamepad.current = null;
      Keyboard.current = new Keyboard();
    }
  }
}

namespace UnityEngine.InputSystem.Controls
{
  public partial class KeyControl
  {
    int _pressedFrame = -1;

    public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;

    // Host-facing: the key goes down in the next frame.
    public void Press() => _pressedFrame = Time.frameCount + 1;
  }
}
