using UnityEngine;
using UnityEngine.Pool;

public class Grass : MonoBehaviour
{
  [Header("Geometry")]
  public float width;
  public Vector2 rotation;
  public float zDepth;

  [Header("Render")]
  public Material materialNormal;
  public Material materialLow;
  public Mesh[] mesh;
  public float[] qualityScale;
  public float[] qualityScaleMobile;
  public float[] clusterSizeScale;  //how many sprites per cluster
  public float[] clusterRadiusScale;  //how wide cluster spreads

  private Settings _settings;
  private World _world;
  private Matrix4x4[] _transforms;
  private Vector4[] _colors;
  private RenderParams _renderParams;
  private MaterialPropertyBlock _materialProperties;
  private Mesh _mesh;
  private int _foliageCount;
  private int _varColor;
  private int _varColors;

  //========================================================================
  public void Configure(World world, FoliageType type, bool rebuild)
  {
    _world = world;

    if (type == FoliageType.Grass)
      _foliageCount = world.CurrentTheme.grassCount; //90 count of grass
    else
      _foliageCount = world.CurrentTheme.flowerCount; //15 count of flower

    QualityLevel level = _settings.RenderQuality;

    // Arrays are indexed by quality level, so they need one entry per QualityLevel value.
    float scale = qualityScale[(int)level]; //0, 0.5f, 1

    if (Platform.IsMobilePlatform())
      scale = qualityScaleMobile[(int)level]; //0, 0.5f, 0.75f //mobile platforms have less grass?

    // A scale of 0 disables foliage entirely; Generate and LateUpdate then do nothing and no
    // buffers are allocated.
    _foliageCount = (int)(_foliageCount * scale);

    if (_foliageCount != 0)
    {
      _materialProperties = new MaterialPropertyBlock();
      _renderParams.matProps = _materialProperties;

      _transforms = new Matrix4x4[_foliageCount];
      _colors = new Vector4[_foliageCount];

      _mesh = mesh[(int)level];
      if (level == QualityLevel.Low)
        _renderParams.material = materialLow;
      else
        _renderParams.material = materialNormal;
    }
  }

  //========================================================================
  public void Reset(FoliageType type)
  {
    Generate(_world.CurrentTheme, type);
  }

  //========================================================================
  private void Generate(Theme theme, FoliageType type)
  {
    if (_foliageCount <= 0)
      return;

    QualityLevel level = _settings.RenderQuality;

    Vector3 position = transform.position;
    Vector3 scale = Vector3.one;
    
    // i advances only inside the cluster loop, so every cluster keeps at least one instance and the
    // loop ends once _foliageCount instances are filled.
    for (int i = 0; i < _foliageCount; )
    {
      position.x = Random.Range(-width, width);

      // The color is chosen once per cluster, so a whole cluster shares one color.
      int type_color = Random.Range(0, theme.grassColors.Length); //2

      int cluster_size = 0;
      float cluster_radius = 0;

      //getting grass type cluster ranges
      if (type == FoliageType.Grass)
      {
        cluster_size = Random.Range(theme.grassClusterSize.x, theme.grassClusterSize.y); //3,12
        cluster_radius = Random.Range(theme.grassClusterRadius.x, theme.grassClusterRadius.y); //0.2f, 0.7f

      }
      //getting flower type cluster ranges
      else
      {
        cluster_size = Random.Range(theme.flowerClusterSize.x, theme.flowerClusterSize.y); // 1,3
        cluster_radius = Random.Range(theme.flowerClusterRadius.x, theme.flowerClusterRadius.y); // 0.15f, 0.15f
      }

      //based on grass quality settings
      cluster_size = Mathf.Max(1, (int)(cluster_size * clusterSizeScale[(int)level])); //[0] 0.2f, [1] 0.4f, [2] 0.6f
      cluster_radius *= clusterRadiusScale[(int)level]; //[0] 0.1f, [1] 0.5f, [2] 0.75f

      //scaling the height of the grass based on type
      if (type == FoliageType.Grass)
        scale.y = Random.Range(theme.grassClusterStretch.x, theme.grassClusterStretch.y); //0.8f, 1.4f
      else
        scale.y = Random.Range(theme.flowerClusterStretch.x, theme.flowerClusterStretch.y); //1f, 1f

      //looping generation the grass based on the size of the cluster desired
      while (cluster_size-- > 0)
      {
        // The square root spreads points evenly over the disc area; only the x offset is used,
        // giving a band along x.
        float radius = cluster_radius * Mathf.Sqrt(Random.value);
        float angle = Random.value * Mathf.PI * 2;
        Vector3 cluster_position = position;
        cluster_position.x += radius * Mathf.Cos(angle);
        cluster_position.z = transform.position.z + zDepth;  //3.5f

        //matrix for position and scale
        float cluster_scale = 0;
        if (type == FoliageType.Grass)
        {
          //scale randomized on grass sprite
          cluster_scale = Random.Range(theme.grassScale.x, theme.grassScale.y); //0.4f, 1.0f

          //randomized scaled multipled by 2 = z depth
          cluster_position.z += (cluster_scale - theme.grassScale.x) * 2;
        }
        else
        {
          //scale randomized on flower sprite
          cluster_scale = Random.Range(theme.flowerScale.x, theme.flowerScale.y);

          //randomized scaled multipled by 2 = z depth
          cluster_position.z += (cluster_scale - theme.flowerScale.x) * 2;
        }

        float cluster_angle = Random.Range(rotation.x, rotation.y); //-10, 10

        //applying random matrix transforms to sprite - height and angle
        _transforms[i] = Matrix4x4.TRS(cluster_position, Quaternion.AngleAxis(cluster_angle, Vector3.forward), scale * cluster_scale);
        _colors[i] = theme.grassColors[type_color];

        if (++i >= _foliageCount)
          break;
      }
    }
    
    //flower colors instanced materials
    if (type == FoliageType.Flower)
      _materialProperties.SetColor(_varColor, theme.flowerColor);
    // Per-instance colors go in a vector array indexed by instance in the shader.
    _materialProperties.SetVectorArray(_varColors, _colors);
  }

  //========================================================================
  void LateUpdate()
  {
    if (_foliageCount > 0)
      Graphics.RenderMeshInstanced(_renderParams, _mesh, 0, _transforms);
  }

  //========================================================================
  void Awake()
  {
    _renderParams = new RenderParams(materialNormal);
    _renderParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
    _renderParams.layer = gameObject.layer;

    _varColor = Shader.PropertyToID("_Color");
    _varColors = Shader.PropertyToID("_Colors");

      _settings = Settings.Instance;
  }
}
