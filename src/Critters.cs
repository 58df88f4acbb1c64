/*
 * Spawns, pools and kills the ordinary critters, and runs at most one bonus critter at a time.
 * Awake sizes the slot and pool arrays, Configure(world, false) then pre-fills one ObjectPool per
 * critter prefab and builds the inactive bonus instances, and Reset puts every timer and ramp back
 * to its base value. While the world is playing, FixedUpdate counts down a cooldown and, on each
 * spawn, raises fall probability, fall position and speed and shortens the spawn rate. Each new
 * critter goes into the first free slot of _critters, and the slot index is its render layer.
 * SpawnCritter and ReleaseCritter keep _numActive in step with the occupied slots.
 */
using UnityEngine;
using UnityEngine.Pool;

//------------------------------------------------------------------------------------------------------------------
public class Critters : MonoBehaviour
{
  [Header("Prefabs")]
  public GameObject[] critterPrefabs;
  public GameObject[] bonusPrefabs;
  public Mesh[] parachutes;
  /// <summary>
  /// Number of instances made for each prefab in Configure, and the default pool capacity;
  /// SpawnCritter refuses a prefab once this many of its instances are active.
  /// </summary>
  public int poolSize; //25
  /// <summary>
  /// Number of slots in _critters; FixedUpdate stops spawning once _numActive reaches it.
  /// </summary>
  public int maxCount; //5
  /// <summary>
  /// Z offset per slot: origin.z = layer * depth, so with depth 2 slot 3 sits at z 6; bonus
  /// critters use maxCount * depth, behind every slot.
  /// </summary>
  public float depth;  //2.......render order

  [Header("Spawning")]
  public Vector2 fallHeight; 
  public Vector2 fallPosition;
  /// <summary>
  /// Added to _fallPosition on each spawn, capped per component by fallPositionMax.
  /// </summary>
  public Vector2 fallPositionGain;
  public Vector2 fallPositionMax;

  //cooldown rate between spawns random range min max
  public Vector2 spawnRateBase;  //0.2f, 0.4f
  /// <summary>
  /// Added to _spawnRate after each spawn; negative values shorten the cooldown as play goes on.
  /// </summary>
  public Vector2 spawnRateGain; //-0.04f, -0.04f
  /// <summary>
  /// Floors for _spawnRate, applied after y has been pushed at least 0.05 above x.
  /// </summary>
  public Vector2 spawnRateLimit; //0.01f, 0.02f
  
  //random probability range on whether or not the spawn will fall
  public Vector2 fallProbability; //0, 0.5f
  /// <summary>
  /// Added once per spawn, capped at fallProbability.y.
  /// </summary>
  public float fallProbabilityGain; //0.01f

  [Header("Bonus Critters")]
  public Vector2Int bonusScoreRange; //150, 500
  public Vector2 bonusRateBase; //30, 40
  /// <summary>
  /// Added to _bonusRate each time the bonus timer runs out, halved when that bonus is skipped.
  /// </summary>
  public Vector2 bonusRateGain; //-0.5f, -0.5f
  public Vector2 bonusRateLimit; //10, 15
  public Vector2 bonusFlierHeight; //3, 5
  public Vector2 bonusJumperHeight; //3, 5

  [Header("Mechanics")]
  public float dyingTimeout; //0.75f
  public Vector2 speedScaleBase; //0.4f, 2
  /// <summary>
  /// Added to _speedScale after each ordinary spawn; bonus spawns leave it unchanged.
  /// </summary>
  public Vector2 speedScaleGain; //0.01f, 0.015f

  private World _world;
  /// <summary>
  /// One pool per critter prefab index, created on first use by CritterPrefabPool.
  /// </summary>
  private ObjectPool<Critter>[] _critterPools;

  private QuasiRandomInt _critterGenerator;
  private QuasiRandomInt _bonusGenerator;

  /// <summary>
  /// Slots indexed by layer; a null critter marks a free slot, and prefabIndex records which pool
  /// the critter must go back to.
  /// </summary>
  private ActiveCritter[] _critters;
  private Critter[] _bonusCritters;
  /// <summary>
  /// Buffer of 16 for OverlapSphereNonAlloc; hits beyond its length are not returned.
  /// </summary>
  private Collider[] _radiusResults;

  private Vector2 _speedScale;
  private Vector2 _spawnRate;
  private float _spawnTimer;
  private Vector2 _bonusRate;
  private float _bonusTimer;
  private Vector2 _fallPosition;
  private float _fallProbability;
  /// <summary>
  /// Count of occupied slots, raised by SpawnCritter and lowered by ReleaseCritter.
  /// </summary>
  private int _numActive;

  //========================================================================
  public void Configure(World world, bool rebuild)
  {
    _world = world;

    // Rebuild only re-rolls the outfits of critters already in play, so the pools and
    // _bonusCritters must exist from an earlier Configure(world, false).
    if (rebuild)
    {
      for (int i = 0; i < maxCount; i++)
        if (_critters[i].critter != null)
          _critters[i].critter.RandomizeOutfit();

      for (int i = 0; i < _bonusCritters.Length; i++)
        if (_bonusCritters[i].gameObject.activeSelf)
          _bonusCritters[i].RandomizeOutfit();
    }
    else
    {
      for (int i = 0; i < critterPrefabs.Length; i++)
      {
        // The first call creates the pool; releasing each fresh instance stores it inactive
        // through OnRelease, so later Get calls reuse it.
        ObjectPool<Critter> pool = CritterPrefabPool(i);

        //pre populate the pool
        for (int j = 0; j < poolSize; j++)
        {
          GameObject instance = Instantiate(critterPrefabs[i]);
          instance.transform.parent = transform;
          Critter critter = instance.GetComponent<Critter>();
          critter.Configure(_world, true);
          pool.Release(critter);
        }
      }

      //bonus critters start inactive
      _bonusCritters = new Critter[bonusPrefabs.Length];
      for (int i = 0; i < bonusPrefabs.Length; i++)
      {
        GameObject instance = Instantiate(bonusPrefabs[i]);
        instance.transform.parent = transform;
        // Bonus instances stay inactive until SpawnBonus picks one; every other method treats an
        // inactive bonus critter as absent.
        instance.SetActive(false);
        Critter critter = instance.GetComponent<Critter>();
        critter.Configure(_world, false);
        _bonusCritters[i] = critter;
      }
    }
  }
  
  //========================================================================
  public void Reset()
  {
    _critterGenerator.Reset();
    _bonusGenerator.Reset();

    _spawnRate = spawnRateBase; //0.2f, 0.4f
    _speedScale = speedScaleBase; //0.4f, 2
    // The first spawn comes early: with base x 0.2 the timer starts at 0.05 s.
    _spawnTimer = spawnRateBase.x * 0.25f; //0.2f

    _bonusRate = bonusRateBase; //30, 40
    // The first bonus is due after 75% of the base minimum, e.g. 30 * 0.75 = 22.5 s once the score
    // allows it.
    _bonusTimer = bonusRateBase.x * 0.75f; //30, 40 * 0.75

    _fallProbability = fallProbability.x; //0, 0.5f
    _fallPosition = fallPosition;

    for (int i = 0; i < maxCount; i++)
    {
      if (_critters[i].critter != null)
      {
        ReleaseCritter(i);
        _critters[i].critter = null;
      }
    }

    for (int i = 0; i < _bonusCritters.Length; i++)
      _bonusCritters[i].gameObject.SetActive(false);

    _numActive = 0;
  }

  //========================================================================
  public void ReleaseCritter(int layer)
  {
    // The pool is found from the stored prefabIndex, so the slot must hold a critter, as Reset
    // checks before calling.
    CritterPrefabPool(_critters[layer].prefabIndex).Release(_critters[layer].critter);
    _critters[layer].critter = null;
    _critters[layer].prefabIndex = -1;
    _numActive--;
  }

  //========================================================================
  public int CountActive()
  {
    int result = 0;

    for (int i = 0; i < maxCount; i++)
      if (_critters[i].critter != null && _critters[i].critter.State != CritterState.Dying)
        result++;

    for (int i = 0; i < _bonusCritters.Length; i++)
      if (_bonusCritters[i].gameObject.activeSelf && _bonusCritters[i].State != CritterState.Dying)
        result++;

    return result;
  }

  //========================================================================
  public bool KillRandom(Sprite effect, int bonus)
  {
    // A random position among the counted critters is picked, then slots and bonus critters are
    // walked in that order, each occupied entry using up one step of rand. With rand 1, the second
    // occupied entry is tried first; if its Kill returns false, rand is already 0, so the next
    // entry is tried.
    int num = CountActive();
    if (num == 0)
      return false;

    int rand = UnityEngine.Random.Range(0, num);
    // With PaperStraw, each successful kill here leaves a Puddle obstacle at the critter's x.
    bool crack = _world.HasUpgrade(UpgradeType.PaperStraw);

    for (int i = 0; i < maxCount; i++)
    {
      if (_critters[i].critter == null)
        continue;

      if (rand > 0)
      {
        rand--;
        continue;
      }
      
      //if we find a critter
      if (_critters[i].critter.Kill(Vector3.zero, bonus, true, true, false))
      {
        _critters[i].critter.SetKillEffect(effect);

        if (crack)
          _world.obstacles.SpawnObstacle(ObstacleType.Puddle, _critters[i].critter.transform.position.x);

        return true;
      }
    }

    for (int i = 0; i < _bonusCritters.Length; i++)
    {
      Critter critter = _bonusCritters[i];
      if (critter.gameObject.activeSelf == false)
        continue;

      if (rand > 0)
      {
        rand--;
        continue;
      }

      if (critter.Kill(Vector3.zero, bonus, true, true, false))
      {
        critter.SetKillEffect(effect);

        if (crack)
          _world.obstacles.SpawnObstacle(ObstacleType.Puddle, critter.transform.position.x);

        return true;
      }
    }
    
    // Reached when no tried candidate's Kill returned true.
    return false;
  }

  //========================================================================
  public int KillAll(int bonus)
  {
    // Only Kill calls that return true are counted.
    int result = 0;
    bool crack = _world.HasUpgrade(UpgradeType.PaperStraw);

    for (int i = 0; i < maxCount; i++)
    {
      if (_critters[i].critter == null) 
        continue;

      if (_critters[i].critter.Kill(Vector3.zero, bonus, false, true, false))
      {
        result++;
        
        if (crack)
          _world.obstacles.SpawnObstacle(ObstacleType.Puddle, _critters[i].critter.transform.position.x);
      }
    }
    
    for (int i = 0; i < _bonusCritters.Length; i++)
    {
      Critter critter = _bonusCritters[i];
      if (critter.gameObject.activeSelf == false)
        continue;

      if (critter.Kill(Vector3.zero, bonus, false, true, false))
      {
        result++;
        
        if (crack)
          _world.obstacles.SpawnObstacle(ObstacleType.Puddle, critter.transform.position.x);
      }
    }
    
    return result;
  }

  //========================================================================
  public int KillRadius(Vector3 position, float radius, int bonus)
  {
    // NutCracker widens the blast by half, e.g. radius 2 becomes 3.
    if (_world.HasUpgrade(UpgradeType.NutCracker))
      radius *= 1.5f;

    int numResults = Physics.OverlapSphereNonAlloc(position, radius, _radiusResults);

    // With Firecracker, every critter hit raises the bonus given to all of them: 3 critters with
    // bonus 10 each get 13.
    if (_world.HasUpgrade(UpgradeType.Firecracker))
    {
      for (int i = 0; i < numResults; i++)
      {
        //each critter in range adds to the bonus
        if (_radiusResults[i].gameObject.GetComponent<Critter>())
          bonus++;
      }
    }
    
    int result = 0;
    for (int i = 0; i < numResults; i++)
    {
      GameObject gameObject = _radiusResults[i].gameObject;
      Critter critter = gameObject.GetComponent<Critter>();
      Powerup powerup = gameObject.GetComponent<Powerup>();

      if (critter || powerup)
      {
        if (critter)
        {
          // Every critter hit is counted whether or not its Kill succeeds, and 5 or more counts
          // report BigBoom.
          result++;
          critter.Kill(Vector3.zero, bonus, true, true, false);
        }
        else if (powerup)
          powerup.Consume();
      }
    }

    if (result >= 5)
      Platform.ReportAchievement(AchievementType.BigBoom, true);
    
    return result;
  }
  
  //========================================================================
  public Critter SpawnCritter(int index, Vector3 origin, float speed, CritterState state)
  {
    ObjectPool<Critter> pool = CritterPrefabPool(index);

    if (pool.CountActive >= poolSize)
      return null;

    // The count is raised before the slot search; FixedUpdate calls this only while _numActive is
    // below maxCount, so a free slot is there to find.
    _numActive++;
    int layer = 0;

    for (int i = 0; i < maxCount; i++)
    {
      if (_critters[i].critter == null)
      {
        layer = i;
        break;
      }
    }

    // The slot index decides depth, so critters in different slots never share a z.
    origin.z = layer * depth;

    Critter result = pool.Get();
    result.Reset(origin, state, layer, speed, true);

    _critters[layer].critter = result;
    _critters[layer].prefabIndex = index;

    return result;
  }

  //========================================================================
  private ObjectPool<Critter> CritterPrefabPool(int index)
  {
    // The create function repeats Configure's pre-fill; OnGet and OnRelease switch the object on
    // and off, and OnDestroy destroys it when the pool drops it. The pool has a default capacity
    // of poolSize, a maximum of 100 and collection checks on.
    if (_critterPools[index] == null)
    {
      _critterPools[index] = new ObjectPool<Critter>(() =>  {
        GameObject instance = Instantiate(critterPrefabs[index]);
        instance.transform.parent = transform;
        Critter critter = instance.GetComponent<Critter>();
        critter.Configure(_world, true);
        return critter;
      }, OnGet, OnRelease, OnDestroy, true, poolSize, 100);
    }

      //pool action delegates
      void OnGet(Critter critter)
      {
        critter.gameObject.SetActive(true);
      }

      void OnRelease(Critter critter)
      {
        critter.gameObject.SetActive(false);
      }

      void OnDestroy(Critter critter)
      {
        Destroy(critter.gameObject);
      }

    return _critterPools[index];
  }
  
  //========================================================================
  private void SpawnBonus()
  {
    // Below the minimum score, or while any bonus critter is active, the bonus timer does not
    // tick.
    if (_world.Score < bonusScoreRange.x)
      return;
    
    //spawns max 1 bonus critter at a time
    for (int i = 0; i < _bonusCritters.Length; i++)
      if (_bonusCritters[i].gameObject.activeSelf)
        return;

    //if passed score range....
    _bonusTimer -= Time.deltaTime;
    if (_bonusTimer <= 0)
    {
      // The next interval is drawn before the skip decision, so a skipped bonus still waits a full
      // interval.
      _bonusTimer = UnityEngine.Random.Range(_bonusRate.x, _bonusRate.y);

      bool cooldown = false;
      // Random.Range with ints excludes the max, so the skip chance is about (y - score) / (y -
      // x): with 150 to 500 and score 325, about half; at y or above, never.
      if (_world.Score < bonusScoreRange.y)
        cooldown = _world.Score < UnityEngine.Random.Range(bonusScoreRange.x, bonusScoreRange.y);

      // A skipped bonus shrinks the interval by only half the gain, e.g. -0.25 instead of -0.5.
      if (cooldown)
        _bonusRate += bonusRateGain * 0.5f;
      else
        _bonusRate += bonusRateGain;

      if (_bonusRate.x < bonusRateLimit.x)
        _bonusRate.x = bonusRateLimit.x;
      if (_bonusRate.y < bonusRateLimit.y)
        _bonusRate.y = bonusRateLimit.y;

      if (cooldown)
        return;

      float speed = UnityEngine.Random.Range(_speedScale.x, _speedScale.y);

      Vector3 origin = Vector3.zero;
      origin.x = -_world.size;
      // The bonus starts at the left edge, behind all slot layers.
      origin.z = maxCount * depth;

      // The branches below tie bonus prefab order to behavior: index 0 jumps, 1 flies and 2 rolls.
      int index = _bonusGenerator.Generate();
      _bonusCritters[index].gameObject.SetActive(true);

      if (index == 0) //jumper
      {
        origin.y = UnityEngine.Random.Range(bonusJumperHeight.x, bonusJumperHeight.y); //3, 5
        _bonusCritters[index].Reset(origin, CritterState.Falling, 0, speed, true);
      }
      else if (index == 1)  //flyer
      {
        origin.y = UnityEngine.Random.Range(bonusFlierHeight.x, bonusFlierHeight.y);
        _bonusCritters[index].Reset(origin, CritterState.Flying, 0, speed, true);
      }
      else if (index == 2)  //walker
        _bonusCritters[index].Reset(origin, CritterState.Rolling, 0, speed, true);
    }
  }

  //========================================================================
  void FixedUpdate()
  {
    // No spawning outside Playing, in tutorials, or while time is stopped.
    if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Tutorial)
      return;

    if (_world.TimeStopped)
      return;

    // The bonus is handled before the regular spawn checks, so its timer keeps running while every
    // slot is full.
    SpawnBonus();

    //spawn critters
    _spawnTimer -= Time.deltaTime;
    // While the slots are full the timer keeps going below zero, so a critter spawns on the first
    // step after a slot frees.
    if (_spawnTimer > 0 || _numActive >= maxCount)
      return;

    // The fall, rate and speed ramps advance once per spawn, not once per step.
    _fallProbability += fallProbabilityGain; //0.01
    if (_fallProbability > fallProbability.y)
      _fallProbability = fallProbability.y;

    _fallPosition += fallPositionGain;
    if (_fallPosition.x >= fallPositionMax.x)
      _fallPosition.x = fallPositionMax.x;
    if (_fallPosition.y >= fallPositionMax.y)
      _fallPosition.y = fallPositionMax.y;

    //spawnrate cooldown
    _spawnTimer = UnityEngine.Random.Range(_spawnRate.x, _spawnRate.y);
    // The cooldown was drawn from the rate before this change. From (0.2, 0.4) with gain -0.04,
    // five spawns give (0.0, 0.2), which is clamped to (0.01, 0.2).
    _spawnRate += spawnRateGain; //-0.04f, -0.04f

    //limit spawnrate
    if (_spawnRate.x < spawnRateLimit.x) //0.01
      _spawnRate.x = spawnRateLimit.x;
    // Keeps the range ordered: (0.01, 0.008) becomes (0.01, 0.06).
    if (_spawnRate.y <= _spawnRate.x)
      _spawnRate.y = _spawnRate.x + 0.05f;
    if (_spawnRate.y < spawnRateLimit.y) //0.02
      _spawnRate.y = spawnRateLimit.y;

    //pick which critter to spawn
    CritterState state = CritterState.Walking;
    Vector3 origin = Vector3.zero;
    float speed = UnityEngine.Random.Range(_speedScale.x, _speedScale.y);

    // Falling critters drop from a random height over the current fall span; the others walk in
    // from the left edge.
    if (UnityEngine.Random.value < _fallProbability)  //if spawning falling critters
    {
      state = CritterState.Falling;
      
      origin.x = UnityEngine.Random.Range(_fallPosition.x, _fallPosition.y);
      origin.y = UnityEngine.Random.Range(fallHeight.x, fallHeight.y);
    }
    else {  //if not falling....  spawn walking
      origin.x = -_world.size;
    }

    int type;
    // A pool that already has poolSize active returns null, so another prefab is drawn until one
    // pool has room.
    do
    {
      //spawn critters using random spawn generator
      type = _critterGenerator.Generate();
    }
    while (SpawnCritter(type, origin, speed, state) == null);
    
    //speedscale progressively increases so each spawned critter gets faster 
    _speedScale += speedScaleGain;
  }
  
  //========================================================================
  void Awake()
  {
    // The pools are only sized here and filled by Configure or on first use; every slot starts
    // free.
    _critterPools = new ObjectPool<Critter>[critterPrefabs.Length];
    _critters = new ActiveCritter[maxCount];
    for (int spawn = 0; spawn < maxCount; spawn++)
      _critters[spawn].critter = null;

    // One generator draws critter prefab indices and the other draws bonus indices.
    _critterGenerator = new QuasiRandomInt(critterPrefabs.Length, 0.2f);
    _critterGenerator.SetUniform();

    _bonusGenerator = new QuasiRandomInt(bonusPrefabs.Length, 0.3f);
    _bonusGenerator.SetUniform();

    _radiusResults = new Collider[16];

    _numActive = 0;
  }
}
