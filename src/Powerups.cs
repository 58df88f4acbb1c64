/*
 * Spawns powerups and coins at random times and positions during play, recycling their objects
 * through one Unity ObjectPool per PowerupType. Configure must run before Reset or any spawning,
 * since it stores the world and game mode, builds the pools and seeds a QuasiRandomInt that picks
 * which type appears. Awake sizes _powerups, a shared table of poolSize slots whose index is each
 * live powerup's layer; SpawnPowerup fills a slot, ReleasePowerup empties it, and _numActive
 * counts the filled ones. FixedUpdate drives TrySpawnPowerup and TrySpawnGold, which each count
 * down a timer and then roll a chance on every step.
 */
using UnityEngine;
using UnityEngine.Pool;

public class Powerups : MonoBehaviour
{
  public PowerupDefinition[] definitions;
  public int poolSize;
  public float depth;

  public void Configure(World world)
  {
    _world = world;
    _mode = world.CurrentMode;

    // One pool per powerup type; the Coin pool is the one TrySpawnGold uses.
    _pools = new ObjectPool<Powerup>[(int)PowerupType.Count];
    for (int i = 0; i < _pools.Length; i++)
    {
      _pools[i] = CreatePool(i);
    }

    // Generate powerups
    _generator = new QuasiRandomInt(_mode.powerupProbabilities.Length, 0.30f);
    for (int i = 0; i < _mode.powerupProbabilities.Length; i++)
    {
      _generator.SetInitial(i, _mode.powerupProbabilities[i]);
    }
  }

  public void Reset()
  {
    // Restores the generator's base probabilities, dropping any boost built up in the previous
    // round.
    _generator.Reset();

    // If we hadn't consumed and release some powerups return them to the pool
    for (int i = 0; i < poolSize; i++)
    {
      if (_powerups[i] != null)
      {
        ReleasePowerup(i);
        _powerups[i] = null;
      }
    }

    _numActive = 0;

    // The timeout range widens with every spawn, so it is copied fresh from the mode here.
    _powerupTimeout = _mode.powerupSpawnTimeout;
    _timeout = Random.Range(_powerupTimeout.x, _powerupTimeout.y);

    // Spawn in the first money
    if (_mode.enableMoney)
    {
      _gold = Random.Range(_mode.powerupGoldTimeout.x, _mode.powerupGoldTimeout.y);
    }
  }

  public void ActivateAll()
  {
    for (int i = 0; i < poolSize; i++)
    {
      if (_powerups[i] != null)
      {
        _powerups[i].Consume();
      }
    }
  }

  public Powerup SpawnPowerup(int index, Vector3 position)
  {
    ObjectPool<Powerup> pool = _pools[index];

    // Dont spawn a powerup if we alreay have the maximum amount on screen
    if (pool.CountActive >= poolSize)
    {
      return null;
    }

    int layer = 0;
    // The first empty slot index becomes the powerup's layer, which is passed to Powerup.Reset
    // along with its position.
    for (int i = 0; i < poolSize; i++)
    {
      if (_powerups[i] == null)
      {
        layer = i;
        break;
      }
    }

    position.z = depth;
    Powerup powerup = pool.Get();

    powerup.Reset(position, layer);
    _powerups[layer] = powerup;
    _numActive += 1;

    return powerup;
  }

  public void ReleasePowerup(int layer)
  {
    // The slot must hold a powerup; its type selects the pool it goes back to, and that pool's
    // release callback deactivates it.
    Powerup powerup = _powerups[layer];

    _pools[(int)powerup.type].Release(powerup);
    _powerups[layer] = null;
    _numActive -= 1;
  }

  private void Awake()
  {
    _numActive = 0;
    _powerups = new Powerup[poolSize];
  }

  private void TrySpawnPowerup()
  {
    // Counts down the gap since the last spawn; the chance roll below only starts once this
    // reaches zero.
    if (_timeout > 0f)
    {
      _timeout -= Time.deltaTime;
      return;
    }

    // The chance per step is probability times frame time: with probability 0.5 and a 0.02 s step
    // that is 1%, about 0.5 spawns per second on average.
    if (Random.value > _mode.powerupSpawnProbability * Time.deltaTime)
    {
      return;
    }

    // Adds the increase to both ends of the range, so with (4, 8) and an increase of (1, 1) the
    // next gap is drawn between 5 and 9 seconds.
    _powerupTimeout = _powerupTimeout + _mode.powerupSpawnIncrease;
    _timeout = Random.Range(_powerupTimeout.x, _powerupTimeout.y);
    int type = _generator.Generate();

    // Spawn in a powerup
    Vector3 position = Vector3.zero;
    position.x = Random.Range(_mode.powerupSpawnX.x, _mode.powerupSpawnX.y);
    position.y = Random.Range(_mode.powerupSpawnY.x, _mode.powerupSpawnY.y);
    Powerup powerup = SpawnPowerup(type, position);

    // Specifics
    if (type == (int)PowerupType.Life && _world.HasUpgrade(UpgradeType.Pacemaker))
    {
      // Only the Pacemaker upgrade gives the life powerup a bonus, picked 0 or 1 with even odds.
      powerup.SetBonus(Random.value <= 0.50 ? 1 : 0); // up or down
    }
    if (type == (int)PowerupType.Clock)
    {
      powerup.SetBonus(_world.ClockBonus());
    }
  }

  private void TrySpawnGold()
  {
    if (_gold > 0f)
    {
      _gold -= Time.deltaTime;
      return;
    }

    if (Random.value > _mode.powerupGoldProbability * Time.deltaTime)
    {
      return;
    }

    _gold = Random.Range(_mode.powerupGoldTimeout.x, _mode.powerupGoldTimeout.y);
    Vector3 position = Vector3.zero;
    position.x = Random.Range(_mode.powerupSpawnX.x, _mode.powerupSpawnX.y);
    position.y = Random.Range(_mode.powerupSpawnY.x, _mode.powerupSpawnY.y);

    // Falloff for higher values
    int value = 0;
    // Each roll at or above the distribution adds one, up to 5 at most; with distribution 0.5 the
    // value is 0 half the time, 1 a quarter of the time, and so on.
    while (Random.value >= _mode.powerupGoldDistribution)
    {
      value++;
      if (value > 4)
      {
        break;
      }
    }

    // 1 coin, 2 coins, ... depending on loss
    SpawnPowerup((int)PowerupType.Coin, position).SetBonus(value);
  }

  private void FixedUpdate()
  {
    // Inside FixedUpdate, Time.deltaTime gives the fixed step, so the timers and chances below
    // advance per physics step.
    if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Tutorial)
    {
      return;
    }
    if (_numActive >= poolSize)
    {
      return;
    }

    TrySpawnPowerup();
    // The powerup may have taken the last slot.
    if (_mode.enableMoney && _numActive < poolSize)
    {
      TrySpawnGold();
    }
  }

  private ObjectPool<Powerup> CreatePool(int type)
  {
    // Instantiates the type's prefab under this object and configures it with the stored world, so
    // _world must already be set.
    Powerup CreatePowerup()  // New
    {
      GameObject powerupObject = Instantiate(definitions[type].prefab);
      powerupObject.transform.parent = transform;

      Powerup powerup = powerupObject.GetComponent<Powerup>();
      powerup.Configure(_world);

      return powerup;
    }

    // Collection check is on, the default capacity is poolSize and at most 100 inactive objects
    // are kept.
    ObjectPool<Powerup> pool = new ObjectPool<Powerup>(
      CreatePowerup,
      (powerup) =>  // Get
      {
        powerup.gameObject.SetActive(true);
      },
      (powerup) =>   // Release
      {
        powerup.gameObject.SetActive(false);
      },
      (powerup) =>   // Destroy
      {
        Destroy(powerup.gameObject);
      },
      true, poolSize, 100
    );

    // Prewarms the pool: each fresh object is released straight away, which deactivates it and
    // leaves it ready for Get.
    for (int i = 0; i < poolSize; i++)
    {
      pool.Release(CreatePowerup());
    }

    return pool;
  }

  private World _world;
  private GameMode _mode;

  private ObjectPool<Powerup>[] _pools;
  private Powerup[] _powerups;
  private QuasiRandomInt _generator;

  private Vector2 _powerupTimeout;
  private float _timeout;
  private float _gold;

  private int _numActive;
}

/// <summary>
/// Draws indices by weighted chance while raising the weight of every index that was not drawn,
/// which damps long streaks of one result.
/// </summary>
public class QuasiRandomInt
{
  public QuasiRandomInt(int count, float loss)
  {
    _probabilities = new float[count];
    _base = new float[count];
    _loss = loss;
    _count = count;
  }

  public void SetInitial(int index, float probability)
  {
    // Sets both the current and the base value; the base is what Reset and a successful draw
    // restore.
    _probabilities[index] = _base[index] = probability;
  }

  public void SetUniform()
  {
    float probability = 1f / _probabilities.Length;

    for (int i = 0; i < _probabilities.Length; i++)
    {
      _probabilities[i] = _base[i] = probability;
    }
  }

  // From base
  public void Reset()
  {
    for (int i = 0; i < _count; i++)
    {
      _probabilities[i] = _base[i];
    }
  }

  public int Generate()
  {
    float random = Random.value;
    // Used when the roll passes every cumulative bucket, as happens when the probabilities sum to
    // less than the roll.
    int result = _probabilities.Length - 1;  //fallback

    for (int i = 0; i < _probabilities.Length; i++)
    {
      if (random < _probabilities[i])
      {
        _probabilities[i] = _base[i];
        result = i;
        break;
      }

      random -= _probabilities[i];
    }

    // Example with base and current [0.5, 0.3, 0.2], loss 0.3 and roll 0.6: bucket 0 misses and
    // leaves 0.1, bucket 1 hits, so the result is 1 and it returns to 0.3; the others grow to 0.65
    // and 0.26, and dividing by the sum 1.21 gives about [0.537, 0.248, 0.215].
    float sum = 0f;
    for (int i = 0; i < _probabilities.Length; i++)
    {
      if (i != result)
      {
        _probabilities[i] += _loss * _base[i];
      }

      // Clamping keeps each weight within 0 to 1 before it is added to the sum.
      _probabilities[i] = Mathf.Clamp(_probabilities[i], 0f, 1f);
      sum += _probabilities[i];
    }

    sum = 1f / sum;
    for (int i = 0; i < _probabilities.Length; i++)
    {
      _probabilities[i] *= sum;
    }

    return result;
  }

  private float[] _probabilities;
  private float[] _base;
  private float _loss;
  private int _count;
}
