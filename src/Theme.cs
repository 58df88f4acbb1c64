/*
 * Holds per-theme settings edited in the Unity inspector: sky and ground colors, hill, tree,
 * foliage, clutter, skyline and cloud parameters, critter accessory meshes and the slingshot stump
 * mesh. Its only behaviour is a set of helpers that each return one random element from an array,
 * some of which Slingshot.Reset uses to dress the critter.
 */
using UnityEngine;

[System.Serializable]
public class Theme
{
  [Header("Info")]
  public ThemeType type;
  public string name;
  public ThemeWeatherType weather;
  public Sprite[] covers;
  public bool bloom;
  public bool enabled;        // Gamejams

  [Header("Colors")]
  public Color skyColor;
  public Color skylineColor;
  public Gradient cloudGradient;
  public Gradient hillGradient;
  public Gradient treeGradient;
  public Color[] grassColors;
  public Color flowerColor;
  public Color groundTopColor;
  public Color groundBottomColor;
  public float sunTemperature;       // Kelvin
  public float sunIntensity;

  [Header("Hills")]
  public Vector2 hillA;              // Frequency range for layers
  public Vector2 hillB;
  public Vector2 hillC;
  public Vector2 hillD;
  public Vector2 hillE;
  public float hillScale;            // Y Range
  public int hillLayers;             // 0, 1, 2, 3, 4

  [Header("Trees")]
  public Mesh[] treeMeshes;
  public Vector2Int treeCount;       // For each layer
  public Vector2 treeScale;
  public float treeProbability;
  public int treeGap;                // Gap at start of each range
  public float treeBlend;            // Interpolan factor between distance probabilities

  [Header("Foliage")]
  // Grass
  public int grassCount;
  public Vector2 grassScale;
  public Vector2Int grassClusterSize;
  public Vector2Int grassClusterRadius;
  public Vector2 grassClusterStretch;

  // Flowers
  public int flowerCount;
  public Vector2 flowerScale;
  public Vector2Int flowerClusterSize;
  public Vector2 flowerClusterRadius;
  public Vector2 flowerClusterStretch;

  [Header("Clutter")]
  public int clutterMax;
  public float clutterBase;
  public float clutterIncrement;
  public int clutterGap;
  public MeshInfo[] clutterMeshes;

  [Header("Skyline")]
  public Mesh skylineMesh;
  public Mesh skylineGlowMesh;

  [Header("Clouds")]
  public int cloudCount;
  public Vector2 cloudSpeed;        // Min/max
  public Vector2 cloudScale;        // Min/max
  public Vector2 cloudRange;        // Min/max cloud y-axis spawn position

  [Header("Critters")]
  public Mesh[] critterHatMeshes;
  /// <summary>
  /// Slingshot.Reset only tests the hat and scarf probabilities against zero to decide whether to
  /// show one.
  /// </summary>
  public float critterHatProbability;
  public Mesh[] critterScarfMeshes;
  public float critterScarfProbability;
  public Mesh[] critterBootMeshes;
  public float critterBootProbability;
  public Mesh[] critterGoggleMeshes;

  [Header("Slingshot")]
  public Mesh stumpMesh;

  /// <summary>
  /// Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 is picked
  /// with equal odds; the array must not be empty, since Range(0, 0) returns 0 and indexing an
  /// empty array throws.
  /// </summary>
  public Mesh CritterHatMesh()
  {
    return (critterHatMeshes[Random.Range(0, critterHatMeshes.Length)]);
  }

  public Mesh CritterScarfMesh()
  {
    return (critterScarfMeshes[Random.Range(0, critterScarfMeshes.Length)]);
  }

  public Mesh CritterBootMesh()
  {
    return (critterBootMeshes[Random.Range(0, critterBootMeshes.Length)]);
  }

  public Mesh CritterGoggleMesh()
  {
    return critterGoggleMeshes[Random.Range(0, critterGoggleMeshes.Length)];
  }

  /// <summary>
  /// Picks one cover sprite the same way, so covers needs at least one entry.
  /// </summary>
  public Sprite Cover()
  {
    return (covers[Random.Range(0, covers.Length)]);
  }
}
