/*
 * Drives one pooled obstacle. It scales in, holds while its duration counts down, scales out, and
 * then asks the Obstacles manager to release its layer. Rendering goes through Graphics.RenderMesh
 * every LateUpdate: a randomly chosen base mesh plus a mesh for each owned upgrade. The countdown
 * and exit pause while world time is stopped, but the entry animation keeps its own clock.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
  [Header("Obstacle")]
  public ObstacleType type;

  [Header("Animation")]
  public Vector2 enterScaleX;
  public Vector2 enterScaleY;
  public Vector2 enterTime;
  public Vector2 exitScaleX;
  public Vector2 exitScaleY;
  public Vector2 exitTime;

  [Header("Explosion")]
  public ParticleSystem explosionParticles;
  public AudioClip explosionClip;
  public float explosionSize;
  public float explosionOffset;

  [Header("Meshes")]
  public Mesh[] meshes;
  public Material material;
  public ObstacleUpgrade[] upgrades;

  private AudioSource _source;
  private Settings _settings;
  private World _world;

  private Vector3 _position;
  private Vector3 _scale;
  private Vector3 _explosion;
  /// <summary>
  /// Product of every positive upgrade scale owned; scales of 1.2 and 1.5 give 1.8.
  /// </summary>
  private float _upgradeScale;
  private float _time;
  private float _enterTime;
  private float _exitTime;
  private float _duration;

  private RenderParams _params;
  private Mesh _baseMesh;
  private Mesh[] _upgradeMeshes;

  private int _layer;
  private bool _exiting;
  
  public void Configure(World world)
  {
    _world = world;
  }

  public void Reset(float x, float z, float duration, int layer)
  {
    _time = 0;
    _exiting = false;
    _enterTime = Random.Range(enterTime.x, enterTime.y);
    _exitTime = Random.Range(exitTime.x, exitTime.y);
    if (_world.type == WorldType.Tutorial)
    {
      // The tutorial fixes the base duration at 3; upgrade durations are still added afterwards.
      _duration = 3.0f;
    } else
    {
      _duration = duration;
    }
    _layer = layer;

    _position.x = x;
    // The y value is never set here, so it keeps the zero assigned in Awake.
    _position.z = z;
      
    _explosion = _position;
    _explosion.y += explosionOffset;

    _baseMesh = meshes[Random.Range(0, meshes.Length)];
    _upgradeScale = 1f;
    for (int i = 0; i < upgrades.Length; i++)
    {
      if (_world.HasUpgrade(upgrades[i].type))
      {
        _duration += upgrades[i].duration;
        _upgradeMeshes[i] = upgrades[i].mesh;
        if (upgrades[i].scale > 0 )
        {
          _upgradeScale *= upgrades[i].scale;
        }
      } else
      {
        // A null entry leaves that upgrade slot undrawn in LateUpdate.
        _upgradeMeshes[i] = null;
      }
    }

    _scale.x = enterScaleX.x * _upgradeScale;
    _scale.y = enterScaleY.x * _upgradeScale;

    transform.position = _position;
    transform.localScale = _scale;
  }

  private void Update()
  {
    if (_world == null || _world.State != WorldState.Playing)
    {
      return;
    }

    if (!_world.TimeStopped)
    {
      _duration -= Time.deltaTime;
      if (_duration <= 0)
      {
        if (_world.type == WorldType.Tutorial)
        {
          _world.tutorial.ObstacleExpiring();
        }
        // Returns after release so a pooled instance does no further scaling this frame.
        _world.obstacles.ReleaseObstacle(_layer);
        return;
      }
      else if (_duration <= _exitTime)
      {
        // The flag limits the Thorns blast to once, on the first frame inside the exit window.
        if (!_exiting)
        {
          _exiting = true;
          if (explosionSize > 0 && _world.HasUpgrade(UpgradeType.Thorns))
          {
            if (_settings.Sound != SoundLevel.None)
            {
              _source.PlayOneShot(explosionClip, 0.5f);
            }
            explosionParticles.Play();
            _world.critters.KillRadius(_explosion, explosionSize, 0);
          }
        }

        // With exitTime 0.5 and 0.25 s left, t is 0.5, halfway along the exit scale.
        float t = _duration / _exitTime;
        _scale.x = Mathf.Lerp(exitScaleX.x, exitScaleX.y, t) * _upgradeScale;
        _scale.y = Mathf.Lerp(exitScaleY.x, exitScaleY.y, t) * _upgradeScale;

        transform.localScale = _scale;
      }
    }

    if (_time <= _enterTime)
    {
      _time += Time.deltaTime;
      // The clamp makes the final frame land exactly on the end scale, even if time overshoots.
      float t = Mathf.Clamp(_time / _enterTime, 0, 1);
      _scale.x = Mathf.Lerp(enterScaleX.x, enterScaleX.y, t) * _upgradeScale;
      _scale.y = Mathf.Lerp(enterScaleY.x, enterScaleY.y, t) * _upgradeScale;

      transform.localScale = _scale;
    }
  }

  /// <summary>
  /// Draws after Update has set the scale, and it also draws when the world is not playing.
  /// </summary>
  private void LateUpdate()
  {
    Matrix4x4 m = transform.localToWorldMatrix;
    Graphics.RenderMesh(_params, _baseMesh, 0, m);
    for (int i = 0; i < _upgradeMeshes.Length; i++)
    {
      if (_upgradeMeshes[i] != null)
      {
        Graphics.RenderMesh(_params, _upgradeMeshes[i], 0, m);
      }
    }
  }

  void Awake()
  {
    _source = GetComponent<AudioSource>();
    _settings = Settings.Instance;

    // Sized to match upgrades, so Reset can index meshes by upgrade slot.
    _upgradeMeshes = new Mesh[upgrades.Length];

    _params = new RenderParams(material);
    _params.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

    _position = Vector3.zero;
    _scale = Vector3.one;

    _time = 0;
  }
}
