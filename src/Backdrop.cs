/*
 * Awake prepares the render parameters, colour blocks and skyline matrix. Configure sizes the
 * per-layer arrays from the current theme and colours each layer. Reset then picks new random
 * waves and lays out hill columns, trees and ground clutter, and LateUpdate submits them every
 * frame once the world is set. Configure leaves the tree arrays null, so Reset must run after
 * every Configure and before the next LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The theme's scenery behind the playfield: layers of hills built from instanced columns, trees
/// standing on them, clutter along the ground and the skyline, drawn with Graphics.RenderMesh*.
/// </summary>
public class Backdrop : MonoBehaviour
{
  [Header("Geometry")]
  public float width;
  public int hillResolution;     // Columns per hill layer
  public float hillDepth;        // z of the nearest layer
  public float layerDepth;       // z between layers
  public float clutterDepth;
  public Vector3 skylinePosition;
  public Vector3 skylineScale;

  [Header("Render")]
  public Material material;
  public Mesh hillMesh;          // Unit column standing on its base

  private World _world;
  private Theme _theme;
  private RenderParams _params;
  private Matrix4x4[][] _hills;
  private Matrix4x4[][] _trees;
  private Mesh[] _treeMeshes;
  private MaterialPropertyBlock[] _hillProperties;
  private MaterialPropertyBlock[] _treeProperties;
  private MaterialPropertyBlock _skylineProperties;
  private MaterialPropertyBlock _glowProperties;
  private Matrix4x4 _skyline;
  private Matrix4x4[] _clutter;
  private Mesh[] _clutterMeshes;
  private int _clutterCount;
  private float[] _frequencies;
  private float[] _phases;
  private int _varColor;

  //========================================================================
  public void Configure(World world, bool rebuild)
  {
    _world = world;
    _theme = world.CurrentTheme;

    int layers = _theme.hillLayers;
    _hills = new Matrix4x4[layers][];
    _trees = new Matrix4x4[layers][];
    _treeMeshes = new Mesh[layers];
    _hillProperties = new MaterialPropertyBlock[layers];
    _treeProperties = new MaterialPropertyBlock[layers];
    // Each layer owns five wave slots: layer L uses slots 5L to 5L + 4.
    _frequencies = new float[layers * 5];
    _phases = new float[layers * 5];
    _clutter = new Matrix4x4[_theme.clutterMax];
    _clutterMeshes = new Mesh[_theme.clutterMax];

    // Layer 0 is the nearest and takes the start of each gradient
    for (int layer = 0; layer < layers; layer++)
    {
      // t spreads layers over the gradients: with 4 layers, layer 2 gets 2/3. A single layer gets
      // 0 instead of dividing by zero.
      float t = layers > 1 ? (float)layer / (layers - 1) : 0;
      _hills[layer] = new Matrix4x4[hillResolution];
      _hillProperties[layer] = new MaterialPropertyBlock();
      _hillProperties[layer].SetColor(_varColor, _theme.hillGradient.Evaluate(t));
      _treeProperties[layer] = new MaterialPropertyBlock();
      _treeProperties[layer].SetColor(_varColor, _theme.treeGradient.Evaluate(t));
    }

    Color glow = _theme.skylineColor;
    // The glow is the skyline colour at half alpha, so an alpha of 1 becomes 0.5.
    glow.a *= 0.5f;
    // These blocks and _varColor come from Awake, so Configure must run after it.
    _skylineProperties.SetColor(_varColor, _theme.skylineColor);
    _glowProperties.SetColor(_varColor, glow);
  }

  //========================================================================
  public void Reset()
  {
    Vector2[] ranges = { _theme.hillA, _theme.hillB, _theme.hillC, _theme.hillD, _theme.hillE };
    for (int i = 0; i < _frequencies.Length; i++)
    {
      // Slot i takes its range from hillA to hillE by i % 5, so the k-th wave of every layer uses
      // the same range.
      _frequencies[i] = Random.Range(ranges[i % 5].x, ranges[i % 5].y);
      _phases[i] = Random.value * Mathf.PI * 2;
    }

    // With width 30 and 48 columns, each column is 60 / 48 = 1.25 wide. Column 0 centres at −30 +
    // 0.5 × 1.25 = −29.375, and the last at 29.375.
    float column = width * 2 / hillResolution;
    List<Matrix4x4> trees = new List<Matrix4x4>();
    for (int layer = 0; layer < _hills.Length; layer++)
    {
      float z = hillDepth + layer * layerDepth;
      for (int i = 0; i < hillResolution; i++)
      {
        float x = -width + (i + 0.5f) * column;
        _hills[layer][i] = Matrix4x4.TRS(new Vector3(x, 0, z), Quaternion.identity, new Vector3(column, HillHeight(layer, x), 1));
      }

      // Trees fill slots past the gap; treeBlend moves the chance toward certain with distance
      trees.Clear();
      // Random.Range with ints excludes its maximum, so count runs from treeCount.x to treeCount.y
      // − 1.
      int count = Random.Range(_theme.treeCount.x, _theme.treeCount.y);
      // Mathf.Lerp clamps its factor, so layer 0 keeps treeProbability and the chance never passes
      // 1.
      float probability = Mathf.Lerp(_theme.treeProbability, 1f, _theme.treeBlend * layer / _hills.Length);
      // Max guards the division when count is 0; in that case the loop places no trees.
      float slot = width * 2 / Mathf.Max(count, 1);
      for (int i = _theme.treeGap; i < count; i++)
      {
        if (Random.value >= probability)
          continue;

        float x = -width + (i + Random.value) * slot;
        // Trees shrink by 15% per layer, so layer 2 uses 0.7 of the drawn scale.
        float scale = Random.Range(_theme.treeScale.x, _theme.treeScale.y) * (1f - 0.15f * layer);
        // Trees stand on the hill height at their x, 0.1 nearer the camera than their layer's
        // columns.
        trees.Add(Matrix4x4.TRS(new Vector3(x, HillHeight(layer, x), z - 0.1f), Quaternion.identity, Vector3.one * scale));
      }
      _trees[layer] = trees.ToArray();
      // One tree mesh serves the whole layer; an empty treeMeshes array would make this index
      // fail.
      _treeMeshes[layer] = _theme.treeMeshes[Random.Range(0, _theme.treeMeshes.Length)];
    }

    GenerateClutter();
  }

  //========================================================================
  private void GenerateClutter()
  {
    // One slot per unit: the chance grows by clutterIncrement over every empty slot and drops back
    // to clutterBase after a piece, which then keeps its size plus clutterGap slots free.
    MeshInfo[] infos = _theme.clutterMeshes;
    bool[] used = new bool[infos.Length];
    int lastClass = -1;
    float chance = _theme.clutterBase;
    _clutterCount = 0;

    // The loop stops at the right edge, at clutterMax pieces, or at once when the theme has no
    // clutter meshes.
    for (float x = -width; x < width && _clutterCount < _theme.clutterMax && infos.Length > 0; x++)
    {
      int index = Random.Range(0, infos.Length);
      MeshInfo info = infos[index];
      // A piece is refused below its minimum x, when it shares the previous piece's
      // classification, or when it is unique and already placed.
      bool allowed = x >= info.minimum && info.classification != lastClass && !(info.unique && used[index]);
      if (!allowed || Random.value >= chance)
      {
        chance += _theme.clutterIncrement;
        continue;
      }

      // A piece is centred over its span, so size 2 at x = −30 sits at −29, at clutterDepth plus
      // the mesh's own depth.
      Vector3 position = new Vector3(x + info.size * 0.5f, 0, clutterDepth + info.depth);
      _clutter[_clutterCount] = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
      _clutterMeshes[_clutterCount++] = info.mesh;
      used[index] = true;
      lastClass = info.classification;
      chance = _theme.clutterBase;
      // With the loop's own x++, the next try lands at x + size + clutterGap: size 2 and gap 1
      // from −30 move on to −27.
      x += info.size + _theme.clutterGap - 1;
    }
  }

  //========================================================================
  private float HillHeight(int layer, float x)
  {
    // Five summed waves, one per frequency range, with far layers standing taller
    float sum = 0;
    for (int k = 0; k < 5; k++)
      sum += Mathf.Sin(_frequencies[layer * 5 + k] * x + _phases[layer * 5 + k]);
    // The sine sum lies between −5 and 5, so the middle factor spans 0.2 to 1.0; layer 2's factor
    // of 2 doubles it.
    return _theme.hillScale * (0.6f + 0.08f * sum) * (1f + 0.5f * layer);
  }

  //========================================================================
  void LateUpdate()
  {
    // Nothing is drawn until Configure has set the world.
    if (_world == null)
      return;

    for (int layer = 0; layer < _hills.Length; layer++)
    {
      _params.matProps = _hillProperties[layer];
      Graphics.RenderMeshInstanced(_params, hillMesh, 0, _hills[layer]);
      _params.matProps = _treeProperties[layer];
      if (_trees[layer].Length > 0)
        Graphics.RenderMeshInstanced(_params, _treeMeshes[layer], 0, _trees[layer]);
    }

    // Clutter draws with the material's own colour and no property block.
    _params.matProps = null;
    for (int i = 0; i < _clutterCount; i++)
      Graphics.RenderMesh(_params, _clutterMeshes[i], 0, _clutter[i]);

    // Glow and skyline share one matrix. The glow is submitted first, and either one is skipped
    // when the theme lacks that mesh.
    _params.matProps = _glowProperties;
    if (_theme.skylineGlowMesh != null)
      Graphics.RenderMesh(_params, _theme.skylineGlowMesh, 0, _skyline);
    _params.matProps = _skylineProperties;
    if (_theme.skylineMesh != null)
      Graphics.RenderMesh(_params, _theme.skylineMesh, 0, _skyline);
  }

  //========================================================================
  void Awake()
  {
    // RenderParams is built from material as it stands at Awake and draws on this object's layer.
    _params = new RenderParams(material);
    _params.layer = gameObject.layer;
    _skylineProperties = new MaterialPropertyBlock();
    _glowProperties = new MaterialPropertyBlock();
    _skyline = Matrix4x4.TRS(skylinePosition, Quaternion.identity, skylineScale);

    // This is the ID of the shader's _Color property, which every colour block sets.
    _varColor = Shader.PropertyToID("_Color");
  }
}
