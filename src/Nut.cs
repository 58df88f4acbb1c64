/*
 * Runs one thrown nut. It stays idle until SetDynamic launches it, and then FixedUpdate moves it
 * by hand with gravity and velocity scaled by timeScale. Each step casts a ray from the last drawn
 * position to the new one, which kills critters, consumes powerups and bounces the nut off them or
 * off the baseline. When the bounce limit is reached, or the world's Number moves past the value
 * recorded at launch, the intact mesh is swapped for fragments. The fragments fly apart, fade out
 * through a per-instance material copy, and then hand the nut back to the slingshot. Configure
 * must come before Reset, because Reset reads upgrades from the world.
 */
using UnityEngine;

public class Nut : MonoBehaviour
{
  [Header("Nut")]
  public NutType type;
  /// <summary>
  /// Lengthens each ray by this amount so contacts register at the nut's edge rather than its
  /// centre.
  /// </summary>
  public float nutRadius;
  public MeshRenderer nutMesh;
  public MeshRenderer[] nutFragments;
  public Material nutFragmentMaterial;
  public ParticleSystem nutParticles;
  public ObstacleType nutObstacle;
  /// <summary>
  /// Kill radius used when the nut expires; critter hits with the Burrito upgrade use half of it.
  /// </summary>
  public float nutExplosion;

  [Header("Physics")]
  public float baseline;
  public float gravity;
  /// <summary>
  /// Multiplier applied to spin and velocity on every bounce; with loss 0.6 a vertical speed of -10
  /// becomes +6.
  /// </summary>
  public float loss;
  public float timeScale;
  public float expireTime;
  public float expireFadetime;
  public Vector2 expireVelocity;
  public Vector2 angularVelocity;
  public int maxBounces;

  [Header("Audio")]
  public AudioClip endClip;
  public AudioClip bounceClip;

  private World _world;
  private Material _fragmentMaterial;
  private AudioSource _source;
  private Settings _settings;
  /// <summary>
  /// Holds up to 16 hits; RaycastNonAlloc reports no more than the array can hold.
  /// </summary>
  private RaycastHit[] _hitResults;

  private NutState _state;
  /// <summary>
  /// Indexed per fragment; slot 0 also carries the intact nut's state, so nutFragments needs at
  /// least one entry.
  /// </summary>
  private Vector3[] _position;
  private Vector3[] _velocity;
  private float[] _angular;
  private float _time;
  private float _loss;
  private int _bounces;
  private int _maxBounces;
  /// <summary>
  /// Critters killed during this flight; passed to each Kill and KillRadius call and reported
  /// through UpdateBounces at the end.
  /// </summary>
  private int _critters;
  private int _spawn;
  private bool _canBounce;

  private int _varAlpha;

  public void Configure(World world)
  {
    _world = world;
  }

  public void Reset()
  {
    _state = NutState.Static;
    transform.localRotation = Quaternion.identity;
    nutMesh.gameObject.SetActive(true);
    for (int i = 0; i < nutFragments.Length; i++)
    {
      nutFragments[i].gameObject.SetActive(false);
    }

    // KnittingNeedles only stops bounces off critters and powerups; ground bounces still happen.
    // RustySpring allows one extra bounce and raises loss, e.g. 0.5 to 0.6, so each bounce keeps
    // more speed.
    _canBounce = !_world.HasUpgrade(UpgradeType.KnittingNeedles);
    _maxBounces = maxBounces;
    _loss = loss;
    if (_world.HasUpgrade(UpgradeType.RustySpring))
    {
      _maxBounces++;
      _loss += 0.1f;
    }
  }

  public void SetDynamic(Vector3 position, float vx0, float vy0)
  { 
    _position[0].x = position.x;
    _position[0].y = position.y;
    _position[0].z = position.z;
    _velocity[0].x = vx0;
    _velocity[0].y = vy0;
    _velocity[0].z = 0;
    _angular[0] = Random.Range(angularVelocity.x, angularVelocity.y);
    _spawn = _world.Number;
    _state = NutState.Dynamic;
    _bounces = 0;
    _critters = 0;
    _time = 0;
    // Syncing the transform here makes the first raycast start at the launch point instead of the
    // nut's previous spot.
    transform.position = _position[0];
    transform.localRotation = Quaternion.identity;
  }

  private void FixedUpdate()
  {
    if (_world == null || _world.State != WorldState.Playing) return;
    if (_state == NutState.Dynamic)
    {
      // Shatters at once, skipping the obstacle, explosion and end sound that the bounce limit
      // would trigger.
      if (_spawn < _world.Number)
      {
        CreateFragments();
        _state = NutState.Expiring;
      } else {
        UpdateDynamic();
      }
    }
    else if (_state == NutState.Expiring)
    {
      UpdateExpiring();
    }
  }

  private void UpdateDynamic()
  {
    float dt = Time.deltaTime * timeScale;

    transform.localRotation *= Quaternion.AngleAxis(_angular[0] * dt, Vector3.back);
    _velocity[0].y += gravity * dt;
    _position[0].x += _velocity[0].x * dt;
    _position[0].y += _velocity[0].y * dt;

    Vector3 offset = _position[0] - transform.position;
    float distance = offset.magnitude;
    bool falling = _velocity[0].y < 0;
    // The ray runs from where the nut was last drawn to its newly integrated position, so fast
    // nuts cannot tunnel through thin colliders.
    int rayResults = Physics.RaycastNonAlloc(transform.position, offset / distance, _hitResults, distance + nutRadius);
    if (rayResults > 0)
    {
      // Only the first qualifying hit per step reflects the nut, but every hit in the list still
      // kills or consumes.
      bool canBounce = true;
      for (int i = 0; i < rayResults; i++)
      {
        GameObject go = _hitResults[i].collider.gameObject;

        Critter critter = go.GetComponent<Critter>();
        Powerup powerup = go.GetComponent<Powerup>();
        if (critter || powerup)
        {
          // A rising nut passes through critters and powerups while still killing or consuming
          // them.
          if (canBounce && falling && _canBounce)
          {
            _angular[0] *= _loss;
            _velocity[0].x *= _loss;
            _velocity[0].y = -_velocity[0].y * _loss;
            _position[0].x = _hitResults[i].point.x;
            _position[0].y = _hitResults[i].point.y;
            canBounce = false;
          }

          if (critter)
          {
            critter.Kill(_hitResults[i].point, _critters, true, true, true);
            _critters++;
            
            // Equality fires the achievement once, at the moment the count reaches six.
            if (_critters == 6)
            {
              Platform.ReportAchievement(AchievementType.HotPotato, true);
            }
              
            if (nutExplosion > 0 && _world.HasUpgrade(UpgradeType.Burrito))
            {
              nutParticles.Play();
              _world.critters.KillRadius(transform.position, nutExplosion * 0.5f, _critters);
            }
          }
          else if (powerup)
          {
            powerup.Consume();
          }
        }
      }
    }
    else if (falling && _position[0].y <= baseline)
    {
      _angular[0] *= _loss;
      _velocity[0].x *= _loss;
      _velocity[0].y = -_velocity[0].y * _loss;
      _position[0].y = baseline;

      if (_world.type == WorldType.Tutorial)
      {
        _world.tutorial.HitGround(_position[0], _bounces);
      }
      
      _bounces++;
      // The last bounce plays no bounce sound because endClip plays in the same step.
      if (_settings.Sound != SoundLevel.None && bounceClip != null && _bounces < _maxBounces)
      {
        _source.PlayOneShot(bounceClip, 0.85f);
      }
    }
    transform.position = _position[0];
    
    if (_bounces >= _maxBounces)
    {
      CreateFragments();

      // ObstacleType.Count marks a nut that leaves no obstacle behind.
      if (nutObstacle != ObstacleType.Count)
      {
        _world.obstacles.SpawnObstacle(nutObstacle, _position[0].x);
      }

      if (nutExplosion > 0)
      {
        _world.critters.KillRadius(transform.position, nutExplosion, _critters);
      }
      if (nutParticles != null)
      {
        nutParticles.Play();
        // Points the particles upward whatever the nut's current spin.
        nutParticles.transform.up = Vector3.up;
      }

      if (_settings.Sound != SoundLevel.None && endClip != null)
      {
        _source.PlayOneShot(endClip, 0.85f);
      }
   
      _state = NutState.Expiring;
      if (_world.type == WorldType.Tutorial)
      {
        _world.tutorial.NutExpiring();
      }
    }
  }

  private void UpdateExpiring()
  {
    // The fade timer uses unscaled time, while the fragments' motion uses the timeScale-scaled
    // step.
    _time += Time.deltaTime;
    float dt = Time.deltaTime * timeScale;

    for (int i = 0; i < nutFragments.Length; i++)
    {
      _velocity[i].y += gravity * dt;
      _position[i].x += _velocity[i].x * dt;
      _position[i].y += _velocity[i].y * dt;

      // Fragments bounce whenever they are at or below the baseline, with no falling check.
      if (_position[i].y <= baseline)
      {
        _angular[i] *= _loss;
        _velocity[i].x *= _loss;
        _velocity[i].y = -_velocity[i].y * _loss;
        _position[i].y = baseline;
      }

      nutFragments[i].gameObject.transform.localRotation *= Quaternion.AngleAxis(_angular[i] * dt, Vector3.back);
      nutFragments[i].gameObject.transform.position = _position[i];

    }

    float alpha = 1.0f;
    if (_time > expireTime)
    {
      _state = NutState.Static;
      _world.UpdateBounces(_critters);
      _world.slingshot.ReleaseNut(this);
      alpha = 0.0f;
    } else if (_time > expireFadetime)
    {
      // The fade is linear between the two times; with fade 1 and expire 2, at time 1.5 alpha is
      // 0.5.
      alpha = 1.0f - (_time - expireFadetime) / (expireTime - expireFadetime);
    }

    _fragmentMaterial.SetFloat(_varAlpha, alpha);
  }

  /// <summary>
  /// Fragment 0 keeps the nut's own state. Each later fragment copies the previous one, reverses
  /// its spin and adds random kicks, so the kicks accumulate: with vx 3 and x kicks +1 and +0.5,
  /// fragments 1 and 2 get 4 and 4.5.
  /// </summary>
  private void CreateFragments()
  {
    nutMesh.gameObject.SetActive(false);
    for (int i = 0; i < nutFragments.Length; i++)
    {
      nutFragments[i].gameObject.SetActive(true);
      nutFragments[i].sharedMaterial = _fragmentMaterial;

      if (i > 0)
      {
        _angular[i] = -_angular[i - 1];
        _velocity[i] = _velocity[i - 1];
        _velocity[i].x += Random.Range(expireVelocity.x, expireVelocity.y);
        _velocity[i].y += Random.Range(expireVelocity.x, expireVelocity.y);
        _position[i] = _position[i - 1];
      }
    }
  }

  void Awake()
  {
    _source = GetComponent<AudioSource>();
    _settings = Settings.Instance;

    _varAlpha = Shader.PropertyToID("_Alpha");

    _hitResults = new RaycastHit[16];

    // The copied material lets the alpha fade affect only this nut's fragments.
    _fragmentMaterial = new Material(nutFragmentMaterial);

    _position = new Vector3[nutFragments.Length];
    _velocity = new Vector3[nutFragments.Length];
    _angular = new float[nutFragments.Length];

    _state = NutState.Static;
  }
}
