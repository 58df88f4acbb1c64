// Stands in for the Unity engine's player loop: scenes, lifecycle calls, coroutines, time, application and logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public static partial class Engine
  {
    public const float FrameTime = 1f / 60f;

    static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
    static readonly List<GameObject> _objects = new List<GameObject>();
    static readonly List<Object> _destroyQueue = new List<Object>();
    static readonly List<Coroutine> _coroutines = new List<Coroutine>();
    static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
    static string _pendingScene;
    static bool _suppress;

    internal static int Building;
    internal static List<Behaviour> Pending = new List<Behaviour>();

    public static string SceneName { get; private set; } = "";
    public static IEnumerable<GameObject> Objects => _objects;

    public static void RegisterScene(string name, Action build) => _scenes[name] = build;

    public static void LoadScene(string name)
    {
      if (!_scenes.TryGetValue(name, out Action build))
        throw new ArgumentException("No scene registered as " + name);
      _pendingScene = null;
      DropScene();
      SceneName = name;
      Build(() => { build(); return null; });
    }

    internal static void RequestScene(string name) => _pendingScene = name;

    public static GameObject Prefab(string name, Func<GameObject> build)
    {
      _suppress = true;
      try
      {
        return new GameObject(name) { _factory = build };
      }
      finally
      {
        _suppress = false;
      }
    }

    internal static GameObject Instantiate(GameObject original, Transform parent)
    {
      if (original._factory == null)
        throw new InvalidOperationException("Instantiate needs a template made by Engine.Prefab: " + original.name);
      GameObject go = Build(() =>
      {
        GameObject made = original._factory();
        made.name = original.name + "(Clone)";
        if (parent != null)
          made.transform.SetParent(parent, false);
        return made;
      });
      return go;
    }

    static GameObject Build(Func<GameObject> build)
    {
      Building++;
      GameObject result;
      try
      {
        result = build();
      }
      finally
      {
        Building--;
      }
      if (Building == 0)
      {
        while (Pending.Count > 0)
        {
          List<Behaviour> pending = Pending;
          Pending = new List<Behaviour>();
          foreach (Behaviour b in pending)
            b.Sync();
        }
      }
      return result;
    }

    internal static void Register(GameObject go)
    {
      if (!_suppress)
        _objects.Add(go);
    }

    public static void Frame()
    {
      Time.Advance();
      Graphics.Rendered = 0;
      List<MonoBehaviour> behaviours = Live();
      foreach (MonoBehaviour b in behaviours)
        Tick(b, null);
      // FixedUpdate runs exactly once per frame here, after Start; Unity runs it zero or more
      // times per frame on its own fixed timestep.
      foreach (MonoBehaviour b in behaviours)
        Tick(b, "FixedUpdate");
      foreach (MonoBehaviour b in Live())
        Tick(b, "Update");
      foreach (GameObject go in _objects.ToArray())
        foreach (AudioSource source in go.Components<AudioSource>())
          if (source.isActiveAndEnabled)
            source.Advance(Time.deltaTime);
      ResumeCoroutines();
      foreach (MonoBehaviour b in Live())
        Tick(b, "LateUpdate");
      foreach (Object obj in _destroyQueue.ToArray())
        DestroyNow(obj);
      _destroyQueue.Clear();
      if (_pendingScene != null)
        LoadScene(_pendingScene);
    }

    public static void Run(float seconds)
    {
      int frames = (int)Math.Ceiling(seconds / FrameTime - 0.001);
      for (int i = 0; i < frames; i++)
        Frame();
    }

    public static void Clear()
    {
      DropScene();
      _scenes.Clear();
      _pendingScene = null;
      SceneName = "";
      Time.Reset();
      Application.QuitRequested = false;
      Application.isMobilePlatform = false;
      InputSystem.InputSystem.Reset();
    }

    static void DropScene()
    {
      foreach (GameObject go in _objects.ToArray())
        DestroyNow(go);
      _objects.Clear();
      _destroyQueue.Clear();
      _coroutines.Clear();
      Pending.Clear();
    }

    static List<MonoBehaviour> Live()
    {
      List<MonoBehaviour> result = new List<MonoBehaviour>();
      foreach (GameObject go in _objects.ToArray())
        if (go.activeInHierarchy)
          result.AddRange(go.Components<MonoBehaviour>());
      return result;
    }

    static void Tick(MonoBehaviour b, string method)
    {
      if (!b._live || b._destroyed)
        return;
      if (!b._started)
      {
        b._started = true;
        Call(b, "Start");
        if (!b._live || b._destroyed)
          return;
      }
      if (method != null)
        Call(b, method);
    }

    internal static void SyncTree(GameObject go)
    {
      foreach (Behaviour b in go.Components<Behaviour>())
        b.Sync();
      foreach (Transform child in go.transform._children.ToArray())
        SyncTree(child.gameObject);
    }

    internal static void Call(Behaviour b, string name)
    {
      if (b is not MonoBehaviour mb)
        return;
      Type type = b.GetType();
      if (!_methods.TryGetValue((type, name), out MethodInfo method))
      {
        for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
          method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        _methods[(type, name)] = method;
      }
      if (method == null)
        return;
      try
      {
        if (method.Invoke(b, null) is IEnumerator routine)
          mb.StartCoroutine(routine);
      }
      catch (TargetInvocationException e)
      {
        Debug.LogException(e.InnerException);
      }
    }

    internal static void QueueDestroy(Object obj)
    {
      if (!_destroyQueue.Contains(obj))
        _destroyQueue.Add(obj);
    }

    static void DestroyNow(Object obj)
    {
      if (obj._destroyed)
        return;
      if (obj is GameObject go)
      {
        foreach (Transform child in go.transform._children.ToArray())
          DestroyNow(child.gameObject);
        foreach (Component c in go._components.ToArray())
          DestroyComponent(c);
        go.transform.parent?._children.Remove(go.transform);
        _objects.Remove(go);
      }
      else if (obj is Component c)
      {
        // A Transform is quietly skipped here, while Unity refuses to destroy one and logs an
        // error.
        if (c is Transform)
          return;
        DestroyComponent(c);
        c.gameObject._components.Remove(c);
      }
      obj._destroyed = true;
    }

    static void DestroyComponent(Component c)
    {
      if (c is Behaviour b)
      {
        if (b._live)
        {
          b._live = false;
          Call(b, "OnDisable");
        }
        if (b._awoken)
          Call(b, "OnDestroy");
        if (b is MonoBehaviour mb)
          StopCoroutines(mb);
      }
      c._destroyed = true;
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
      if (!owner.gameObject.activeInHierarchy)
      {
        Debug.LogError("Coroutine couldn't be started because " + owner.name + " is inactive");
        return null;
      }
      Coroutine c = new Coroutine(owner, routine);
      _coroutines.Add(c);
      Step(c);
      return c;
    }

    internal static void StopCoroutines(MonoBehaviour owner)
    {
      foreach (Coroutine c in _coroutines)
        if (c.owner == (object)owner)
          c.done = true;
    }

    static void ResumeCoroutines()
    {
      foreach (Coroutine c in _coroutines.ToArray())
      {
        if (c.done || Time.frameCount <= c.waitFrame)
          continue;
        bool ready = c.wait switch
        {
          WaitForSeconds _ => Time.timeAsDouble >= c.resumeAt - 1e-6,
          Coroutine other => other.done,
          AsyncOperation op => op.isDone,
          _ => true,
        };
        if (ready)
          Step(c);
      }
      _coroutines.RemoveAll(c => c.done);
    }

    static void Step(Coroutine c)
    {
      try
      {
        while (!c.done)
        {
          IEnumerator top = c.stack.Peek();
          if (!top.MoveNext())
          {
            c.stack.Pop();
            c.done = c.stack.Count == 0;
            continue;
          }
          if (top.Current is IEnumerator nested)
          {
            c.stack.Push(nested);
            continue;
          }
          c.wait = top.Current;
          c.waitFrame = Time.frameCount;
          if (c.wait is WaitForSeconds w)
            c.resumeAt = Time.timeAsDouble + w.seconds;
          return;
        }
      }
      catch (Exception e)
      {
        c.done = true;
        Debug.LogException(e);
      }
    }
  }

  public partial class YieldInstruction
  {
  }

  public sealed partial class WaitForSeconds : YieldInstruction
  {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed partial class Coroutine : YieldInstruction
  {
    internal readonly MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal object wait;
    internal int waitFrame;
    internal double resumeAt;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
      this.owner = owner;
      stack.Push(routine);
    }
  }

  public partial class AsyncOperation : YieldInstruction
  {
    public bool isDone { get; protected set; }
    /// <summary>
    /// progress is only 0 or 1 here, while Unity reports values in between as the operation
    /// advances.
    /// </summary>
    public float progress => isDone ? 1f : 0f;
  }

  public static partial class Time
  {
    static int _frames;

    /// <summary>
    /// Every frame lasts exactly 1/60 s here and there is no time scale; in Unity deltaTime follows
    /// the real frame time and Time.timeScale.
    /// </summary>
    public static float deltaTime => Engine.FrameTime;
    public static float unscaledDeltaTime => Engine.FrameTime;
    public static int frameCount => _frames;
    public static double timeAsDouble => _frames * (double)Engine.FrameTime;
    public static float time => (float)timeAsDouble;

    internal static void Advance() => _frames++;
    internal static void Reset() => _frames = 0;
  }

  public static partial class Application
  {
    /// <summary>
    /// Settable here; read-only in Unity.
    /// </summary>
    public static bool isMobilePlatform { get; set; }
    public static bool QuitRequested { get; internal set; }

    /// <summary>
    /// Only records the request, while Unity's Quit closes the player.
    /// </summary>
    public static void Quit() => QuitRequested = true;
  }

  public static partial class Debug
  {
    /// <summary>
    /// Log and LogWarning print only when UNITY_LOG is 1, while Unity always writes them to its
    /// log.
    /// </summary>
    static bool Verbose => Environment.GetEnvironmentVariable("UNITY_LOG") == "1";

    public static void Log(object message)
    {
      if (Verbose)
        Console.Error.WriteLine(message);
    }

    public static void LogWarning(object message)
    {
      if (Verbose)
        Console.Error.WriteLine("Warning: " + message);
    }

    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

    public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
  }
}

namespace UnityEngine.SceneManagement
{
  public partial struct Scene
  {
    public string name { get; internal set; }
  }

  public static partial class SceneManager
  {
    public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

    public static Scene GetActiveScene() => new Scene { name = Engine.SceneName };
  }
}
