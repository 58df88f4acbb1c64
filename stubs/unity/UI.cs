// Stands in for the Unity UI packages (UnityEngine.UI, TextMeshPro) and UnityEngine.Events: they keep what is set and draw nothing.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
  [RequireComponent(typeof(RectTransform))]
  public partial class Canvas : Behaviour
  {
  }

  public partial class CanvasGroup : Behaviour
  {
    public float alpha = 1f;
    public bool interactable = true;
  }
}

namespace UnityEngine.Events
{
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  public partial class UnityEvent
  {
    readonly List<UnityAction> _calls = new List<UnityAction>();

    public void AddListener(UnityAction call) => _calls.Add(call);
    public void RemoveAllListeners() => _calls.Clear();

    public void Invoke()
    {
      foreach (UnityAction call in _calls.ToArray())
        call();
    }
  }

  public partial class UnityEvent<T0>
  {
    readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();

    public void AddListener(UnityAction<T0> call) => _calls.Add(call);
    public void RemoveAllListeners() => _calls.Clear();

    public void Invoke(T0 arg0)
    {
      foreach (UnityAction<T0> call in _calls.ToArray())
        call(arg0);
    }
  }
}

namespace UnityEngine.UI
{
  [RequireComponent(typeof(RectTransform))]
  public partial class Graphic : MonoBehaviour
  {
    public Color color = Color.white;
  }

  public partial class Image : Graphic
  {
    public Sprite sprite;
    public float fillAmount = 1f;
  }
}

namespace TMPro
{
  public partial class TMP_Text : UnityEngine.UI.Graphic
  {
    public string text = "";
    public float fontSize = 36f;
  }

  public partial class TextMeshProUGUI : TMP_Text
  {
  }

  [UnityEngine.RequireComponent(typeof(UnityEngine.RectTransform))]
  public partial class TMP_InputField : UnityEngine.MonoBehaviour
  {
    string _text = "";

    public UnityEvent<string> onValueChanged = new UnityEvent<string>();
    /// <summary>
    /// Nothing here raises onEndEdit; in Unity the input field raises it when editing ends, so here
    /// only a direct Invoke fires it.
    /// </summary>
    public UnityEvent<string> onEndEdit = new UnityEvent<string>();

    public string text
    {
      get => _text;
      set
      {
        string next = value ?? "";
        if (next == _text)
          return;
        _text = next;
        onValueChanged.Invoke(_text);
      }
    }
  }
}
