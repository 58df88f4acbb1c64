// Stands in for the Unity UI package's UnityEngine.EventSystems: selection, event data and handler dispatch.
namespace UnityEngine.EventSystems
{
  public enum MoveDirection
  {
    Left,
    Up,
    Right,
    Down,
    None
  }

  public partial class EventSystem : MonoBehaviour
  {
    GameObject _selected;

    public static EventSystem current { get; set; }

    public GameObject currentSelectedGameObject => _selected;

    // Host-facing: the UI object the pointer is over, if any.
    public GameObject PointerOver { get; set; }

    public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
    {
      if (selected == _selected)
        return;
      ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.deselectHandler);
      _selected = selected;
      ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.selectHandler);
    }

    public bool IsPointerOverGameObject() => PointerOver != null && PointerOver.activeInHierarchy;

    /// <summary>
    /// pointerId is ignored here, unlike Unity, which checks that particular pointer.
    /// </summary>
    public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

    /// <summary>
    /// The last system enabled becomes current; Unity keeps a list and reports the first one
    /// enabled, so disabling one here can leave current null while another system is still enabled.
    /// </summary>
    void OnEnable() => current = this;

    void OnDisable()
    {
      if (current == this)
        current = null;
    }
  }

  public partial class BaseEventData
  {
    readonly EventSystem _eventSystem;

    public BaseEventData(EventSystem eventSystem) { _eventSystem = eventSystem; }

    public bool used { get; private set; }

    public void Use() => used = true;
    public void Reset() => used = false;

    public GameObject selectedObject
    {
      get => _eventSystem.currentSelectedGameObject;
      set => _eventSystem.SetSelectedGameObject(value, this);
    }
  }

  public partial class AxisEventData : BaseEventData
  {
    public MoveDirection moveDir;
    public Vector2 moveVector;

    public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
  }

  public partial class PointerEventData : BaseEventData
  {
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
  }

  public interface IEventSystemHandler { }
  public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
  public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
  public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
  public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

  public static partial class ExecuteEvents
  {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static EventFunction<ISubmitHandler> submitHandler => (h, e) => h.OnSubmit(e);
    public static EventFunction<ICancelHandler> cancelHandler => (h, e) => h.OnCancel(e);
    public static EventFunction<IMoveHandler> moveHandler => (h, e) => h.OnMove((AxisEventData)e);
    public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
    public static EventFunction<ISelectHandler> selectHandler => (h, e) => h.OnSelect(e);
    public static EventFunction<IDeselectHandler> deselectHandler => (h, e) => h.OnDeselect(e);

    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
    {
      if (target == null)
        return false;
      bool handled = false;
      foreach (T handler in target.Components<T>())
      {
        if (handler is Behaviour b && !b.isActiveAndEnabled)
          continue;
        // An exception thrown by a handler propagates out of Execute here, while Unity logs it and
        // goes on to the remaining handlers.
        functor(handler, eventData);
        handled = true;
      }
      return handled;
    }
  }
}
