// Stands in for the Unity engine's rendering, particles and animation (and the URP Volume/Bloom package): they keep what is set and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
  public partial class Mesh : Object
  {
  }

  public partial class Shader : Object
  {
    static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

    public static int PropertyToID(string name)
    {
      if (!_ids.TryGetValue(name, out int id))
        _ids[name] = id = _ids.Count + 1;
      return id;
    }
  }

  public partial class Material : Object
  {
    readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
    readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

    public Shader shader;

    public Material(Shader shader) { this.shader = shader; }

    public Material(Material source)
    {
      shader = source.shader;
      name = source.name;
      _colors = new Dictionary<int, Color>(source._colors);
      _floats = new Dictionary<int, float>(source._floats);
    }

    public void SetColor(int id, Color value) => _colors[id] = value;
    public Color GetColor(int id) => _colors.TryGetValue(id, out Color c) ? c : Color.clear;
    public void SetFloat(int id, float value) => _floats[id] = value;
    public float GetFloat(int id) => _floats.TryGetValue(id, out float f) ? f : 0f;
  }

  public partial class MaterialPropertyBlock
  {
    readonly Dictionary<int, object> _values = new Dictionary<int, object>();

    public void SetColor(int id, Color value) => _values[id] = value;
    /// <summary>
    /// Each call stores a copy of whatever length is passed; Unity fixes a block's array length at
    /// the first set and caps longer arrays set later.
    /// </summary>
    public void SetVectorArray(int id, Vector4[] values) => _values[id] = values.Clone();
    public Color GetColor(int id) => _values.TryGetValue(id, out object v) && v is Color c ? c : Color.clear;
    public Vector4[] GetVectorArray(int id) => _values.TryGetValue(id, out object v) ? v as Vector4[] : null;
  }

  public partial struct RenderParams
  {
    public Material material;
    public MaterialPropertyBlock matProps;
    public ShadowCastingMode shadowCastingMode;
    public int layer;

    public RenderParams(Material mat)
    {
      material = mat;
      matProps = null;
      shadowCastingMode = ShadowCastingMode.On;
      layer = 0;
    }
  }

  public static partial class Graphics
  {
    // Instances handed to the renderer this frame.
    public static int Rendered { get; internal set; }

    public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld)
    {
      if (mesh != null)
        Rendered++;
    }

    public static void RenderMeshInstanced<T>(in RenderParams rparams, Mesh mesh, int submeshIndex, T[] instanceData, int instanceCount = -1, int startInstance = 0) where T : unmanaged
    {
      if (mesh != null)
        Rendered += instanceCount < 0 ? instanceData.Length - startInstance : instanceCount;
    }
  }

  public partial class Renderer : Component
  {
    public bool enabled = true;
    public Material sharedMaterial;
  }

  public partial class MeshRenderer : Renderer
  {
  }

  public partial class MeshFilter : Component
  {
    public Mesh sharedMesh;
  }

  public partial class LineRenderer : Renderer
  {
    Vector3[] _positions = new Vector3[0];

    public int positionCount
    {
      get => _positions.Length;
      set => System.Array.Resize(ref _positions, value);
    }

    public void SetPositions(Vector3[] positions)
    {
      for (int i = 0; i < positions.Length && i < _positions.Length; i++)
        _positions[i] = positions[i];
    }

    public Vector3 GetPosition(int index) => _positions[index];
  }

  public partial class Light : Behaviour
  {
    public Color color = Color.white;
    public float intensity = 1f;
    public bool useColorTemperature;
    public float colorTemperature = 6570f;
  }

  public partial class Camera : Behaviour
  {
    public Color backgroundColor;

    public static Camera main
    {
      get
      {
        // The first active, enabled camera found is returned whatever its tag, whereas Unity's
        // Camera.main looks for one tagged MainCamera.
        foreach (GameObject go in Engine.Objects)
          if (go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled)
            return c;
        return null;
      }
    }
  }

  public partial class Texture : Object
  {
    public int width { get; protected set; }
    public int height { get; protected set; }
  }

  public partial class Texture2D : Texture
  {
    public Texture2D(int width, int height)
    {
      this.width = width;
      this.height = height;
    }
  }

  public partial class Sprite : Object
  {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }

    /// <summary>
    /// pivot keeps the value passed in, while Unity's Sprite.pivot reports the pivot in pixels
    /// within the rect.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
  }

  public enum ParticleSystemStopBehavior
  {
    StopEmittingAndClear,
    StopEmitting
  }

  public partial class ParticleSystem : Component
  {
    public bool isPlaying { get; private set; }
    public bool isPaused { get; private set; }

    public void Play(bool withChildren = true)
    {
      isPlaying = true;
      isPaused = false;
    }

    public void Pause(bool withChildren = true)
    {
      if (isPlaying)
        isPaused = true;
      isPlaying = false;
    }

    public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
    {
      // stopBehavior and withChildren are ignored and isPlaying drops at once; in Unity,
      // StopEmitting lets the live particles finish.
      isPlaying = false;
      isPaused = false;
    }
  }

  public partial class Animator : Behaviour
  {
    public float speed = 1f;

    // The state name last played.
    public string StateName { get; private set; }

    public void Play(string stateName) => StateName = stateName;
  }
}

namespace UnityEngine.Rendering
{
  public enum ShadowCastingMode
  {
    Off,
    On,
    TwoSided,
    ShadowsOnly
  }

  public partial class VolumeComponent : ScriptableObject
  {
    public bool active = true;
  }

  public partial class VolumeProfile : ScriptableObject
  {
    public List<VolumeComponent> components = new List<VolumeComponent>();

    public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
    {
      // overrides is ignored and a second component of the same type is added, where Unity's
      // VolumeProfile.Add throws.
      T component = new T();
      components.Add(component);
      return component;
    }

    public bool TryGet<T>(out T component) where T : VolumeComponent
    {
      foreach (VolumeComponent c in components)
      {
        if (c is T t)
        {
          component = t;
          return true;
        }
      }
      component = null;
      return false;
    }
  }

  public partial class Volume : Behaviour
  {
    public VolumeProfile profile;
  }
}

namespace UnityEngine.Rendering.Universal
{
  public partial class Bloom : VolumeComponent
  {
  }
}
