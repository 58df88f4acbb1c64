using UnityEngine;

/// <summary>
/// The theme's clouds: instanced meshes drifting right at their own speeds and wrapping back to
/// the left edge once they pass the right one.
/// </summary>
public class Clouds : MonoBehaviour
{
  [Header("Geometry")]
  public float width;
  public float depth;
  public float stretch;          // Width over height of a cloud

  [Header("Render")]
  public Material material;
  public Mesh mesh;

  private World _world;
  private RenderParams _params;
  private MaterialPropertyBlock _properties;
  private Matrix4x4[] _transforms;
  private Vector4[] _colors;
  private Vector3[] _positions;
  private Vector3[] _scales;
  private float[] _speeds;
  private int _varColors;

  //========================================================================
  public void Configure(World world, bool rebuild)
  {
    _world = world;
    Theme theme = world.CurrentTheme;
    int count = theme.cloudCount;

    // A theme change keeps the clouds where they are when the count allows, so the sky does not
    // jump; a fresh build scatters them over the whole width.
    bool keep = rebuild && _positions != null && _positions.Length == count;
    if (!keep)
    {
      _transforms = new Matrix4x4[count];
      _colors = new Vector4[count];
      _positions = new Vector3[count];
      _scales = new Vector3[count];
      _speeds = new float[count];
    }

    for (int i = 0; i < count; i++)
    {
      if (!keep)
        _positions[i].x = Random.Range(-width, width);
      _positions[i].y = Random.Range(theme.cloudRange.x, theme.cloudRange.y);
      _positions[i].z = depth + i * 0.1f;

      float scale = Random.Range(theme.cloudScale.x, theme.cloudScale.y);
      _scales[i] = new Vector3(scale * stretch, scale, 1);
      _speeds[i] = Random.Range(theme.cloudSpeed.x, theme.cloudSpeed.y);
      _colors[i] = theme.cloudGradient.Evaluate(Random.value);
    }

    _properties.SetVectorArray(_varColors, _colors);
  }

  //========================================================================
  void Update()
  {
    // Clouds hold still while time is stopped
    if (_world == null || _world.TimeStopped)
      return;

    for (int i = 0; i < _positions.Length; i++)
    {
      _positions[i].x += _speeds[i] * Time.deltaTime;
      if (_positions[i].x > width)
        _positions[i].x -= width * 2;
    }
  }

  //========================================================================
  void LateUpdate()
  {
    if (_world == null || _positions.Length == 0)
      return;

    for (int i = 0; i < _positions.Length; i++)
      _transforms[i] = Matrix4x4.TRS(_positions[i], Quaternion.identity, _scales[i]);

    Graphics.RenderMeshInstanced(_params, mesh, 0, _transforms);
  }

  //========================================================================
  void Awake()
  {
    _properties = new MaterialPropertyBlock();
    _params = new RenderParams(material);
    _params.matProps = _properties;
    _params.layer = gameObject.layer;

    _varColors = Shader.PropertyToID("_Colors");
  }
}
