/*
 * Keeps one object pool per obstacle type and a coarse occupancy grid over the ground line. The
 * span from -size to +size is cut into half-unit cells, size*4 in total. For each type, the grid
 * counts how many active obstacles cover each cell, and it separately counts wall origins per
 * cell. SpawnObstacle raises those counts and records the obstacle's origin and thickness in a
 * 64-slot table. ReleaseObstacle lowers exactly the same cells, and the Check methods read the
 * grid. Configure must run before spawning or Reset.
 */
using UnityEngine;
using UnityEngine.Pool;

public class Obstacles : MonoBehaviour
{
  [Header("Puddles")]
  public float puddleMaxSpeed;
  public float puddleSlow;

  [Header("Walls")]
  public int sandwichWidth;
  public float knockbackSpeed;
  public float knockbackDecay;

  [Header("Obstacles")]
  public ObstacleDefinition[] definitions;
  public int poolSize;

  private World _world;

  private ObjectPool<Obstacle>[] _pools;
  private ActiveObstacle[] _obstacles;
  private int[] _sandwich;
  private int[,] _counts;
  private int _countResolution;
  /// <summary>
  /// Seconds remaining; while positive, every puddle query returns true.
  /// </summary>
  private float _globalSlow;

  public void Configure(World world, bool rebuild)
  {
    _world = world;
    // With size 10 there are 40 cells: x=-10 maps to cell 0, x=9.7 maps to cell 39, and x=10 gives
    // 40, which the range checks reject.
    _countResolution = world.size * 4;
    // One count row per obstacle type.
    _counts = new int[(int)ObstacleType.Count, _countResolution];
    _sandwich = new int[_countResolution];

    for (int j = 0; j < (int)ObstacleType.Count; j++)
    {
      for (int i = 0; i < _countResolution; i++)
      {
        _counts[j, i] = 0;
      }
    }

    for (int i = 0; i < _countResolution; i++)
    {
      _sandwich[i] = 0;
    }

    _pools = new ObjectPool<Obstacle>[(int)ObstacleType.Count];
    for (int i = 0; i < _pools.Length; i++)
    {
      _pools[i] = CreatePool(i);
    }
  }

  /// <summary>
  /// Releasing through ReleaseObstacle keeps counts balanced; the zeroing afterwards clears
  /// anything left.
  /// </summary>
  public void Reset()
  {
    for (int i = 0; i < _obstacles.Length; i++)
    {
      if (_obstacles[i].obstacle != null)
      {
        ReleaseObstacle(i);
        _obstacles[i].obstacle = null;
      }
    }

    for (int j = 0; j < (int)ObstacleType.Count; j++)
    {
      for (int i = 0; i < _countResolution; i++)
      {
        _counts[j, i] = 0;
      }
    }

    for (int i = 0; i < _countResolution; i++)
    {
      _sandwich[i] = 0;
    }
  }

  public bool CheckObstacle(ObstacleType type, float x)
  {
    if (type == ObstacleType.Puddle && _globalSlow > 0)
    {
      return true;
    }

    int ctype = (int)type;
    // The int cast truncates toward zero, so an x just below -size still maps to cell 0.
    int index = (int)((x + _world.size) * 2);
    if (index < 0 || index >= _countResolution) return false;

    return _counts[ctype, index] > 0;
  }

  /// <summary>
  /// Returns true when two walls share the cell, when a wall sits in the cell and another lies
  /// within sandwichWidth-1 cells, or when walls lie on both sides in that range. With width 3,
  /// walls at index-2 and index+1 return true at i=2. Width 1 checks only the cell itself.
  /// </summary>
  public bool CheckSandwich(float x)
  {
    int index = (int)((x + _world.size) * 2);
    if (index < 0 || index >= _countResolution) return false;

    if (_sandwich[index] > 1)
    {
      return true;
    }

    bool mid = _sandwich[index] > 0;
    bool left = false;
    bool right = false;

    for (int i = 1; i < sandwichWidth; i++)
    {
      if (index - i >= 0)
      {
        left |= _sandwich[index - i] > 0;
      }
      if (index + i < _countResolution)
      {
        right |= _sandwich[index + i] > 0;
      }

      if (left && right)
      {
        return true;
      }

      if ((left || right) && mid)
      {
        return true;
      }
    }

    return false;
  }

  public void SpawnObstacle(ObstacleType type, float x)
  {
    int ctype = (int)type;
    int index = (int)((x + _world.size) * 2);

    Vector2Int thickness = definitions[ctype].thickness;
    // With ParkingTicket, a puddle spreads three more cells each way; the widened range is stored so
    // release undoes the same cells.
    if (type == ObstacleType.Puddle && _world.HasUpgrade(UpgradeType.ParkingTicket))
    {
      thickness.x -= 3;
      thickness.y += 3;
    }

    // Offsets are inclusive around the origin cell; thickness (-1,1) at cell 10 covers 9 to 11,
    // widened to 6 to 14 with ParkingTicket.
    for (int i = thickness.x; i <= thickness.y; i++)
    {
      int place = index + i;
      if (place >= 0 && place < _countResolution)
      {
        _counts[ctype, place]++;
      }
    }
    if (index >= 0 && index < _countResolution)
    {
      // Only a wall's origin cell counts toward sandwiches, not its full thickness.
      if (type == ObstacleType.Wall)
      {
        _sandwich[index]++;
      }
    }
 
    // The first free slot becomes the layer; if all 64 are taken it falls back to 0 and releases
    // whatever occupies that slot first.
    int layer = 0;
    for (int i = 0; i < _obstacles.Length; i++)
    {
      if (_obstacles[i].obstacle == null)
      {
        layer = i;
        break;
      }
    }
    if (_obstacles[layer].obstacle != null)
      ReleaseObstacle(layer);

    // The grid is already raised for the new obstacle; releasing an evicted one only lowers that
    // obstacle's own stored cells.
    Obstacle obstacle = _pools[ctype].Get();
    // The definition's depth becomes the obstacle's z position.
    obstacle.Reset(x, definitions[ctype].depth, definitions[ctype].duration, layer);
    _obstacles[layer].obstacle = obstacle;
    _obstacles[layer].origin = index;
    _obstacles[layer].thickness = thickness;
  }

  public void GlobalSlow(float time)
  {
    _globalSlow = time;
  }

  /// <summary>
  /// Uses the origin and thickness stored at spawn, so upgrades gained later cannot unbalance the
  /// counts. The slot must be occupied.
  /// </summary>
  public void ReleaseObstacle(int layer)
  {
    ObstacleType type = _obstacles[layer].obstacle.type;
    int index = _obstacles[layer].origin;
    int ctype = (int)type;

    for (int i = _obstacles[layer].thickness.x; i <= _obstacles[layer].thickness.y; i++)
    {
      int place = index + i;
      if (place >= 0 && place < _countResolution)
      {
        _counts[ctype, place]--;
      }
    }
    if (index >= 0 && index < _countResolution)
    {
      if (type == ObstacleType.Wall)
      {
        _sandwich[index]--;
      }
    }

    _pools[ctype].Release(_obstacles[layer].obstacle);
    _obstacles[layer].obstacle = null;
  }

  ObjectPool<Obstacle> CreatePool(int type)
  {
    Obstacle OnCreate()
    {
      GameObject go = GameObject.Instantiate(definitions[type].prefab);
      go.transform.parent = transform;
      Obstacle obstacle = go.GetComponent<Obstacle>();
      obstacle.Configure(_world);
      return obstacle;
    }

    void OnGet(Obstacle obstacle)
    {
      obstacle.gameObject.SetActive(true);
    }

    void OnRelease(Obstacle obstacle)
    {
      obstacle.gameObject.SetActive(false);
    }

    void OnDestroy(Obstacle obstacle)
    {
      Destroy(obstacle.gameObject);
    }

    // Collection checks are on, and the pool is capped at 100, so instances released beyond that
    // are destroyed through OnDestroy.
    ObjectPool<Obstacle> pool = new ObjectPool<Obstacle>(OnCreate, OnGet, OnRelease, OnDestroy, true, poolSize, 100);
    for (int i = 0; i < poolSize; i++)
    {
      // Prewarms the pool with poolSize inactive instances so early spawns do not instantiate.
      pool.Release(OnCreate());
    }

    return pool;
  }

  private void Update()
  {
    if (_globalSlow <= 0)
    {
      return;
    }

    _globalSlow -= Time.deltaTime;
  }

  private void Awake()
  {
    // Fixed table of 64 slots; the slot index doubles as the obstacle's layer.
    _obstacles = new ActiveObstacle[64];
  }
}
