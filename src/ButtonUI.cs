/*
 * Makes a GameObject a button for Unity's event system. Clicks and submits invoke onClick only
 * while interactable. Moves follow the up, down, left and right links, pass over buttons that
 * cannot be selected, and select the target by clearing and then resetting the selection. Select
 * and deselect events set a flag that decides, together with the prompt mode and gamepad input,
 * whether the prompt image shows. The static StartPulse scales any transform through keyframes,
 * and GameUI uses it too.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A clickable, selectable button: pointer clicks and submits invoke onClick, moves select the
/// neighbour in that direction.
/// </summary>
public class ButtonUI : MonoBehaviour, IPointerClickHandler, ISubmitHandler, IMoveHandler, ISelectHandler, IDeselectHandler
{
  [Header("Events")]
  public UnityEvent onClick = new UnityEvent();
  public bool interactable = true;

  [Header("Navigation")]
  public ButtonUI up;
  public ButtonUI down;
  public ButtonUI left;
  public ButtonUI right;

  [Header("Prompt")]
  public ButtonUIPrompt prompt;
  public ActionType promptAction;
  public Image promptImage;

  [Header("Animation")]
  public PulseFrame[] pulse;

  private Coroutine _pulse;
  private bool _selected;

  /// <summary>
  /// OnMove uses this to skip neighbours: a button counts only when it is both interactable and
  /// active in the hierarchy.
  /// </summary>
  private bool Selectable => interactable && gameObject.activeInHierarchy;

  //========================================================================
  public static Coroutine StartPulse(MonoBehaviour owner, Transform target, PulseFrame[] frames)
  {
    // Coroutines only run on active objects
    if (!owner.gameObject.activeInHierarchy)
      return null;

    // Returns null for an inactive owner, so callers that store the result can hold null.
    return owner.StartCoroutine(Pulse(target, frames));
  }

  //========================================================================
  public void SelectAndClear()
  {
    // Clearing first makes the select handlers run even when it is already selected
    EventSystem.current.SetSelectedGameObject(null);
    EventSystem.current.SetSelectedGameObject(gameObject);
  }

  //========================================================================
  public void Animate(bool play, bool select)
  {
    // Selection happens even when play is false, so Animate(false, true) only selects.
    if (select)
      SelectAndClear();

    if (!play)
      return;

    // Stopping the running pulse keeps two coroutines from writing localScale at once, so the new
    // pulse starts cleanly from the first frame.
    if (_pulse != null)
      StopCoroutine(_pulse);
    _pulse = StartPulse(this, transform, pulse);
  }

  //========================================================================
  public void OnPointerClick(PointerEventData data)
  {
    // A non-interactable button can still be selected and moved through, but it does not invoke
    // onClick.
    if (interactable)
      onClick.Invoke();
  }

  //========================================================================
  public void OnSubmit(BaseEventData data)
  {
    if (interactable)
      onClick.Invoke();
  }

  //========================================================================
  public void OnMove(AxisEventData data)
  {
    // Any direction other than the four arrows, such as MoveDirection.None, gives null, and
    // nothing changes.
    ButtonUI next = Neighbour(data.moveDir);

    // Hidden or disabled buttons are passed over, a few at most
    for (int i = 0; i < 4 && next != null && !next.Selectable; i++)
      next = next.Neighbour(data.moveDir);

    // Four extra hops at most means five candidates. If all five can't be selected, the move is
    // dropped and the current selection stays.
    if (next != null && next.Selectable)
      next.SelectAndClear();
  }

  //========================================================================
  public void OnSelect(BaseEventData data)
  {
    // UpdatePrompt reads _selected for the Indicator mode.
    _selected = true;
    UpdatePrompt();
  }

  //========================================================================
  public void OnDeselect(BaseEventData data)
  {
    _selected = false;
    UpdatePrompt();
  }

  //========================================================================
  private ButtonUI Neighbour(MoveDirection direction)
  {
    switch (direction)
    {
      case MoveDirection.Up: return up;
      case MoveDirection.Down: return down;
      case MoveDirection.Left: return left;
      case MoveDirection.Right: return right;
    }
    return null;
  }

  //========================================================================
  private static IEnumerator Pulse(Transform target, PulseFrame[] frames)
  {
    // Time starts at zero and advances only after each yield, so the first rendered frame uses
    // time 0. With frames (0, 1) and (0.2, 1.2), time 0.1 gives t = 0.5 and a scale of 1.1.
    float time = 0;

    // Scale is interpolated between consecutive frames by their times
    for (int i = 1; i < frames.Length; i++)
    {
      while (time < frames[i].time)
      {
        float t = (time - frames[i - 1].time) / (frames[i].time - frames[i - 1].time);
        target.localScale = Vector3.one * Mathf.Lerp(frames[i - 1].scale, frames[i].scale, t);
        yield return null;
        time += Time.deltaTime;
      }
    }

    // The while loops exit once time passes the last frame's time without writing that frame's
    // scale, so this snaps to it exactly.
    target.localScale = Vector3.one * frames[frames.Length - 1].scale;
  }

  //========================================================================
  private void UpdatePrompt()
  {
    if (promptImage == null)
      return;

    // Always ignores selection, Indicator needs _selected, and any other mode hides the image.
    // Every mode also needs gamepad input.
    bool show = prompt == ButtonUIPrompt.Always || (prompt == ButtonUIPrompt.Indicator && _selected);
    show &= Platform.HasGamepadInput;

    promptImage.gameObject.SetActive(show);
    if (show)
    {
      // The sprite is replaced only when the lookup returns one, otherwise the previous sprite
      // stays.
      Sprite sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, promptAction, false);
      if (sprite != null)
        promptImage.sprite = sprite;
    }
  }

  //========================================================================
  private void OnEnable()
  {
    // Re-evaluates the prompt whenever the button becomes active.
    UpdatePrompt();
  }

  //========================================================================
  private void OnDisable()
  {
    // A pulse stops with the object, so its scale is put back
    _pulse = null;
    // A re-enabled button shows no Indicator prompt until it is selected again.
    _selected = false;
    transform.localScale = Vector3.one;
  }
}
