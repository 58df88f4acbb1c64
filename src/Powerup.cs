/*
 * Runs one powerup that falls on a parachute until a nut's raycast calls Consume. While falling,
 * it sinks at its fall speed, swings the parachute between the angle limits and moves its
 * Rigidbody. Consume applies the effect once, hides the body and collider, and switches to an
 * activated phase in which only the parachute drifts down until the timeout. In both phases,
 * dropping below minHeight releases the powerup through the powerups manager. Configure must run
 * before Reset.
 */
using UnityEngine;

public class Powerup : MonoBehaviour
{
  [Header("Powerup")]
  public PowerupType type;
  public GameObject parachute;
  public ParticleSystem activated;
  public Mesh baseMesh;
  public Mesh bonusMesh;

  [Header("Mechanics")]
  public float minHeight;
  public float fallSpeed;
  public float activeFallSpeed;
  public float timeout;
  public Vector3 parachutePosition;
  public float parachuteRotationSpeed;
  public Vector2 parachuteAngle;

  private Collider _collider;
  private MeshFilter _filter;
  private MeshRenderer _renderer;
  private Rigidbody _body;
  private Settings _settings;
  private World _world;

  private Vector3 _position;
  private PowerupState _state;
  /// <summary>
  /// Added to each effect's amount; a positive value also swaps in bonusMesh.
  /// </summary>
  private int _bonus;
  private float _timeout;
  private float _parachuteAngle;
  private float _fallSpeed;

  private int _layer;
  private bool _parachuteAngleDirection;

  public void Reset(Vector3 position, int layer)
  {
    transform.position = position;
    _body.position = position; // Cannot start inside a collider and trigger
    
    _position = position;
    parachute.transform.localPosition = parachutePosition;
    _parachuteAngle = Random.Range(parachuteAngle.x, parachuteAngle.y);
    // Picks the starting swing direction at random.
    _parachuteAngleDirection = Random.value >= 0.5;
    _state = PowerupState.Falling;
    _layer = layer;
    _collider.enabled = true;
    _renderer.enabled = true;
    _filter.sharedMesh = baseMesh;
    _bonus = 0;
    _fallSpeed = fallSpeed;
    if (_world.HasUpgrade(UpgradeType.Hankerchief))
    {
      // A fall speed of 2 becomes 1.3.
      _fallSpeed *= 0.65f;
    }

    activated.Stop();
  }

  public void SetBonus(int bonus)
  {
    _bonus = bonus;
    _filter.sharedMesh = (_bonus > 0 ? bonusMesh : baseMesh);
  }

  public void Configure(World world)
  {
    _world = world;
  }

  public void Consume()
  {
    // The state check makes repeated hits after the first do nothing.
    if (_state == PowerupState.Falling)
    {
      _state = PowerupState.Activated;
      _timeout = timeout;
      // The activated phase continues from where the parachute hangs, not from the body's
      // position.
      _position = parachute.transform.position;

      if (type == PowerupType.Life)
      {
        _world.UpdateLives((1 + _bonus), false);
      } else if (type == PowerupType.Death)
      {
        // The achievement depends only on KillAll returning exactly 1.
        int result = _world.KillAll(0.5f);
        if (result == 1)
        {
          Platform.ReportAchievement(AchievementType.Overkill, true);
        }
      } else if (type == PowerupType.Clock)
      {
        _world.StopTime(5 + _bonus, 0.5f, false);
      } else if (type == PowerupType.Coin)
      {
        _world.UpdateMoney(1 + _bonus, 0.5f);
      }

      _collider.enabled = false;
      _renderer.enabled = false;

      // Particles are skipped only on mobile at low render quality.
      if (!Platform.IsMobilePlatform() || _settings.RenderQuality != QualityLevel.Low)
      {
        activated.Play();
      }


      if (_world.type == WorldType.Tutorial)
      {
        _world.tutorial.HitPowerup();
      }
    }
  }

  private void Update()
  {
    if (_world == null || _world.State != WorldState.Playing)
    {
      return;
    }

    // In the activated phase _position tracks the parachute, so this check can release the powerup
    // before its timeout.
    if (_position.y < minHeight)
    {
      if (_world.type == WorldType.Tutorial)
      {
        _world.tutorial.PowerupExpiring(type);
      }
      _world.powerups.ReleasePowerup(_layer);
      return;
    }

    if (_state == PowerupState.Falling)
    {
      if (_world.type == WorldType.Tutorial)
      {
        // Slow down powerups during the tutorial so the player has more time
        _position.y -= Time.deltaTime * _fallSpeed * 0.5f;
      } else
      {
        _position.y -= Time.deltaTime * _fallSpeed;
      }

      // Move parachute back and forth
      if (_parachuteAngleDirection)
      {
        _parachuteAngle += parachuteRotationSpeed * Time.deltaTime;
        // Overshoot is clamped to the limit and the swing direction flips.
        if (_parachuteAngle > parachuteAngle.y)
        {
          _parachuteAngle = parachuteAngle.y;
          _parachuteAngleDirection = false;
        }
      } else
      {
        _parachuteAngle -= parachuteRotationSpeed * Time.deltaTime;
        if (_parachuteAngle < parachuteAngle.x)
        {
          _parachuteAngle = parachuteAngle.x;
          _parachuteAngleDirection = true;
        }
      }
      parachute.transform.localRotation = Quaternion.Euler(0, 0, _parachuteAngle);
      
      // Moves the Rigidbody rather than the transform, so the trigger collider follows the fall.
      _body.position = _position;
    }
    else if (_state == PowerupState.Activated)
    {
      // The parachute alone keeps sinking at activeFallSpeed while the timeout runs down.
      _position.y -= Time.deltaTime * activeFallSpeed;
      _timeout -= Time.deltaTime;

      parachute.transform.position = _position;

      if (_timeout < 0)
      {
        _world.powerups.ReleasePowerup(_layer);
      }
    }
  }

  void Awake()
  {
    _collider = GetComponent<Collider>();
    _filter = GetComponent<MeshFilter>();
    _renderer = GetComponent<MeshRenderer>();
    _body = GetComponent<Rigidbody>();
    _settings = Settings.Instance;
  }
}
