// Stands in for the Unity engine: objects, components, transforms, behaviours and inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public partial class Object
  {
    string _name = "";
    internal bool _destroyed;

    public virtual string name { get => _name; set => _name = value; }

    /// <summary>
    /// Two distinct destroyed objects compare equal here; Unity treats a destroyed object as equal
    /// to null but compares two non-null references by identity, so it reports them as different.
    /// </summary>
    public static bool operator ==(Object a, Object b)
    {
      bool aDead = a is null || a._destroyed;
      bool bDead = b is null || b._destroyed;
      if (aDead || bDead)
        return aDead && bDead;
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => o is not null && !o._destroyed;

    public override string ToString() => name;

    public static void Destroy(Object obj)
    {
      if (obj is not null)
        Engine.QueueDestroy(obj);
    }

    public static GameObject Instantiate(GameObject original) => Engine.Instantiate(original, null);

    public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Instantiate(original, parent);

    public static T FindObjectOfType<T>() where T : Object
    {
      foreach (GameObject go in Engine.Objects)
      {
        if (!go.activeInHierarchy)
          continue;
        if (go is T self)
          return self;
        T component = go.GetComponent<T>();
        if (component != null)
          return component;
      }
      return null;
    }
  }

  public partial class GameObject : Object
  {
    internal readonly List<Component> _components = new List<Component>();
    internal Func<GameObject> _factory;
    bool _active = true;

    public int layer;
    public string tag = "Untagged";

    public GameObject() : this("") { }

    public GameObject(string name, params Type[] components)
    {
      this.name = name;
      bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
      Transform t = rect ? new RectTransform() : new Transform();
      t._gameObject = this;
      _components.Add(t);
      Engine.Register(this);
      foreach (Type type in components)
        AddComponent(type);
    }

    public Transform transform => (Transform)_components[0];
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && !_destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
      if (_active == value)
        return;
      _active = value;
      Engine.SyncTree(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
      if (type == typeof(Transform))
        return transform;
      if (type == typeof(RectTransform))
        return MakeRect();
      foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
      {
        foreach (Type needed in new[] { require.m_Type0, require.m_Type1 })
        {
          if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
            AddComponent(needed);
        }
      }
      Component c = (Component)Activator.CreateInstance(type, true);
      c._gameObject = this;
      _components.Add(c);
      if (c is Behaviour b)
        b.Sync();
      return c;
    }

    RectTransform MakeRect()
    {
      if (transform is RectTransform existing)
        return existing;
      Transform old = transform;
      RectTransform rect = new RectTransform();
      rect._gameObject = this;
      rect.CopyFrom(old);
      _components[0] = rect;
      old._destroyed = true;
      return rect;
    }

    public T GetComponent<T>()
    {
      foreach (Component c in _components)
        if (c is T t)
          return t;
      return default;
    }

    public Component GetComponent(Type type)
    {
      foreach (Component c in _components)
        if (type.IsInstanceOfType(c))
          return c;
      return null;
    }

    internal IEnumerable<T> Components<T>()
    {
      foreach (Component c in _components.ToArray())
        if (c is T t)
          yield return t;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
      foreach (T t in GetComponentsInChildren<T>(includeInactive))
        return t;
      return default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
      List<T> result = new List<T>();
      Collect(this, includeInactive, result);
      return result.ToArray();
    }

    static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
    {
      if (!includeInactive && !go.activeInHierarchy)
        return;
      result.AddRange(go.Components<T>());
      foreach (Transform child in go.transform._children)
        Collect(child.gameObject, includeInactive, result);
    }

    /// <summary>
    /// This matches the whole name only; Unity treats a name containing '/' as a path through the
    /// hierarchy, which here finds nothing unless an object's own name holds the slash.
    /// </summary>
    public static GameObject Find(string name)
    {
      foreach (GameObject go in Engine.Objects)
        if (go.name == name && go.activeInHierarchy)
          return go;
      return null;
    }
  }

  public partial class Component : Object
  {
    internal GameObject _gameObject;

    public GameObject gameObject => _gameObject;
    public Transform transform => _gameObject.transform;
    public override string name { get => _gameObject.name; set => _gameObject.name = value; }

    public T GetComponent<T>() => _gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
  }

  public partial class Transform : Component
  {
    internal readonly List<Transform> _children = new List<Transform>();
    Transform _parent;

    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    internal void CopyFrom(Transform old)
    {
      localPosition = old.localPosition;
      localRotation = old.localRotation;
      localScale = old.localScale;
      _parent = old._parent;
      if (_parent is not null)
        _parent._children[_parent._children.IndexOf(old)] = this;
      _children.AddRange(old._children);
      foreach (Transform child in _children)
        child._parent = this;
    }

    public Transform parent { get => _parent; set => SetParent(value, true); }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
      Vector3 world = position;
      _parent?._children.Remove(this);
      _parent = parent;
      parent?._children.Add(this);
      if (worldPositionStays)
        position = world;
      Engine.SyncTree(gameObject);
    }

    public Vector3 position
    {
      // Parent rotation and scale are ignored: world position is the sum of local positions up the
      // chain, whereas Unity transforms localPosition by the parent's full matrix. For example, a
      // child at (1, 0, 0) under a parent at (5, 0, 0) rotated 90 degrees about Y is at (6, 0, 0)
      // here but at (5, 0, -1) in Unity.
      get => _parent is null ? localPosition : _parent.position + localPosition;
      set => localPosition = _parent is null ? value : value - _parent.position;
    }

    public Quaternion rotation
    {
      get => _parent is null ? localRotation : _parent.rotation * localRotation;
      set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 up
    {
      get => rotation * Vector3.up;
      set => rotation = Quaternion.FromToRotation(Vector3.up, value);
    }

    /// <summary>
    /// This uses this transform's own localScale, not the scale accumulated from its parents as
    /// Unity does.
    /// </summary>
    public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, localScale);

    public int childCount => _children.Count;

    public Transform GetChild(int index) => _children[index];

    public Transform Find(string path)
    {
      Transform current = this;
      foreach (string part in path.Split('/'))
      {
        current = current._children.Find(c => c.name == part);
        if (current is null)
          return null;
      }
      return current;
    }
  }

  public partial class RectTransform : Transform
  {
    public Vector2 sizeDelta;

    public Vector2 anchoredPosition
    {
      get => new Vector2(localPosition.x, localPosition.y);
      // No anchors or pivot are modelled, so anchoredPosition is just the x and y of
      // localPosition, which in Unity holds only for particular anchor and pivot settings.
      set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
  }

  public partial class Behaviour : Component
  {
    bool _enabled = true;
    internal bool _awoken, _live, _started;

    public bool enabled
    {
      get => _enabled;
      set
      {
        _enabled = value;
        Sync();
      }
    }

    public bool isActiveAndEnabled => _live;

    internal void Sync()
    {
      if (_destroyed)
        return;
      bool active = gameObject.activeInHierarchy;
      if (!active && this is MonoBehaviour mb)
        Engine.StopCoroutines(mb);
      if (!_awoken)
      {
        if (!active)
          return;
        if (Engine.Building > 0)
        {
          Engine.Pending.Add(this);
          return;
        }
        _awoken = true;
        Engine.Call(this, "Awake");
        active = !_destroyed && gameObject.activeInHierarchy;
      }
      bool live = active && _enabled;
      if (live != _live)
      {
        _live = live;
        Engine.Call(this, live ? "OnEnable" : "OnDisable");
      }
    }
  }

  public partial class MonoBehaviour : Behaviour
  {
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

    public void StopCoroutine(Coroutine routine)
    {
      if (routine != null)
        routine.done = true;
    }

    public void StopAllCoroutines() => Engine.StopCoroutines(this);
  }

  public partial class ScriptableObject : Object
  {
    /// <summary>
    /// This only constructs the object; Unity also calls Awake and OnEnable on a newly created
    /// ScriptableObject.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
  public partial class RequireComponent : Attribute
  {
    /// <summary>
    /// Two required types are held here; Unity's attribute also accepts a third.
    /// </summary>
    public Type m_Type0, m_Type1;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
  }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public partial class HeaderAttribute : Attribute
  {
    public readonly string header;
    public HeaderAttribute(string header) { this.header = header; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public partial class SerializeField : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Field)]
  public partial class RangeAttribute : Attribute
  {
    public readonly float min, max;
    public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public partial class TooltipAttribute : Attribute
  {
    public readonly string tooltip;
    public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public partial class TextAreaAttribute : Attribute
  {
    public readonly int minLines, maxLines;
    public TextAreaAttribute() : this(3, 3) { }
    public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
  }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public partial class SpaceAttribute : Attribute
  {
    public readonly float height;
    public SpaceAttribute() : this(8) { }
    public SpaceAttribute(float height) { this.height = height; }
  }
}
