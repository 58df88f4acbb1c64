/*
 * Runs the player's slingshot: reads fire input, draws and launches the loaded nut, then waits
 * before loading the next one. Update steps a state machine from Idle to Drawing while input is
 * held, to Firing on release, to Recoiling as the arm swings back, and back to Idle when a new nut
 * is taken from a pool. Nuts come from one ObjectPool per NutType, which NutPool creates on first
 * use and Configure prefills, and a QuasiRandomInt with loss 0.20 picks upcoming types outside the
 * tutorial. Reset, which needs Configure to have set the world first, dresses the critter, clears
 * upgrades and bonuses, and loads a fresh nut.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Slingshot : MonoBehaviour
{
  [Header("Controls")]
  public InputAction inputAction;

  public Canvas canvas;
  public Image promptGamepad;
  public Image promptTouch;
  public Image promptDesktop;
  public Color promptBase;
  public float promptFade;

  [Header("Physics")]
  public Vector2 velocityRange;   // Min/max slingshot velocity
  public float velocityGain;      // Velocity per second while drawn
  public float drawGain;          // Angle per velocity

  public float depth;

  [Header("Nuts")]
  public int poolSize;
  public NutDefinition[] nutDefinitions;
  public Obstacles obstacles;

  [Header("Animation")]
  public GameObject animationBone;
  public GameObject nutBone;
  public Vector3 fireOffset;    // Nut position relative to nutBone
  public float baseAngle;       // Angle at velocityRange.x
  public float drawAngleScale;  // Degrees per velocity while drawn
  public float fireSpeed;       // Velocity decay after firing
  public float fireTimeout;

  [Header("Components")]
  public Guide guide;
  public MeshFilter hat;
  public MeshFilter scarf;
  public MeshFilter goggles;
  public SlingshotUpgrade[] upgrades;

  /// <summary>
  /// Recoil time, including any bonus added by AddBonusTimeout since the last Reset.
  /// </summary>
  public float FireTimeout
  {
    get
    {
      return _fireTimeout;
    }
  }

  public void Configure(World world)
  {
    _world = world;

    // Not in menu scene
    if (_world.type == WorldType.Menu)
    {
      return;
    }

    // Fills every type's pool with poolSize nuts up front; releasing each new nut runs the pool's
    // release callback, which deactivates it.
    for (int i = 0; i < nutDefinitions.Length; i++)
    {
      ObjectPool<Nut> pool = NutPool(i);
      for (int j = 0; j < poolSize; j++)
      {
        GameObject nutObject = Instantiate(nutDefinitions[i].prefab);
        nutObject.transform.parent = transform;

        Nut nut = nutObject.GetComponent<Nut>();
        nut.Configure(_world);
        pool.Release(nut);
      }
    }
  }

  public void Reset()
  {
    _nutGenerator.Reset();

    // Theme
    if (_world.CurrentTheme.critterHatProbability > 0)
    {
      hat.sharedMesh = _world.CurrentTheme.CritterHatMesh();
    }
    else
    {
      hat.sharedMesh = null;
    }
    if (_world.CurrentTheme.critterScarfProbability > 0)
    {
      scarf.sharedMesh = _world.CurrentTheme.CritterScarfMesh();
    }
    else
    {
      scarf.sharedMesh = null;
    }
    // Boots are static
    // Goggles have a higher chance
    if (Random.value > 0.50f)
    {
      goggles.sharedMesh = _world.CurrentTheme.CritterGoggleMesh();
    }
    else
    {
      goggles.sharedMesh = null;
    }

    // Not in menu
    if (_world.type == WorldType.Menu)
    {
      return;
    }

    // Setup tutorial values
    if (_world.type == WorldType.Tutorial)
    {
      // The tutorial always starts with nut type 0 for both the loaded nut and the upcoming one.
      _nutCurrent = 0;
      _nutNext = 0;
    }
    else
    {
      // Two draws: the first nut is loaded now and the second is shown as next in the UI.
      _nutCurrent = _nutGenerator.Generate();
      _nutNext = _nutGenerator.Generate();
    }

    // Reset upgrades
    for (int i = 0; i < upgrades.Length; i++)
    {
      // EnableUpgrade has to run after Reset, because this hides every upgrade object.
      upgrades[i].obj.SetActive(false);
    }

    // Recycle nut
    if (_activeNut != null)
    {
      // Returns a nut still sitting in the slingshot to its pool before a new one is taken.
      ReleaseNut(_activeNut);
    }

    // Reset slingshot
    _state = SlingshotState.Idle;
    guide.gameObject.SetActive(false);
    animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90f, 0f);

    // Configure
    _activeNut = NutPool(_nutCurrent).Get(); // Spawn nut
    // Places the nut at the nut bone plus the offset, the same spot Drawing and Recoiling use.
    _activeNut.transform.position = nutBone.transform.position + fireOffset;

    // Bonuses from AddBonusSpeed and AddBonusTimeout last only until this point in the next Reset.
    _velocityGain = velocityGain;
    _fireTimeout = fireTimeout;

    // Show updated ui
    _world.gameUI.UpdateNuts(_nutCurrent, _nutNext, false);
  }

  public void AddBonusSpeed(float bonus)
  {
    _velocityGain += bonus;
  }

  public void AddBonusTimeout(float bonus)
  {
    _fireTimeout += bonus;
  }

  public void EnableUpgrade(UpgradeType type)
  {
    for (int i = 0; i < upgrades.Length; i++)
    {
      if (type == upgrades[i].type)
      {
        upgrades[i].obj.SetActive(true);
      }
    }
  }

  public void ShowPrompt(bool fade)
  {
    _fadePrompt = fade;
    canvas.gameObject.SetActive(true);

    // Get correct prompt
    if (Platform.HasGamepadInput)
    {
      _prompt = promptGamepad;
    }
    else if (Platform.HasTouchInput)
    {
      _prompt = promptTouch;
    }
    else
    {
      _prompt = promptDesktop;
    }

    _prompt.gameObject.SetActive(true);

    // Steam gamepad icons
    if (Platform.HasGamepadInput)
    {
      // Swaps in the controller-specific sprite when Steam returns one; otherwise the default
      // gamepad image stays.
      Sprite prompt = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.Fire, false);
      if (prompt != null)
      {
        _prompt.sprite = prompt;
      }
    }
  }

  // Remember, only released nuts enter the recoil phase
  public void SetEnabled(bool enabled, bool prompt)
  {
    if (prompt)
    {
      canvas.gameObject.SetActive(enabled);
    }

    _enabled = enabled;
    // Enabling shows the loaded nut, while disabling leaves it as it is; ChargeInput and FireInput
    // then report no input.
    if (_activeNut != null & enabled)
    {
      _activeNut.gameObject.SetActive(enabled);
    }
  }

  // Change nut type
  public void SetNextNut(NutType nut_type)
  {
    // Only the upcoming nut changes; the loaded one keeps its type.
    _nutNext = (int)nut_type;
    _world.gameUI.UpdateNuts(_nutCurrent, _nutNext, false); // Update UI
  }

  public void ReleaseNut(Nut nut)
  {
    NutPool((int)nut.type).Release(nut);
  }

  private bool ChargeInput()
  {
    // Dual hand
    if (!_enabled)
    {
      return false;
    }

    // Steam input polling blocks onInput events.
    // Remember, Steam polling throws weird errors in the editor because theres no overlay
    if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput && SteamManager.CheckAction(ActionType.Fire, true))
    {
      return true;
    }

    // No ui input
    if (inputAction.phase != InputActionPhase.Started) // needs to remain pressed to draw
    {
      return false;
    }
    // With a mouse or touchscreen, presses over a UI element don't charge; the mouse is tested
    // first, and with neither device the press counts.
    if (Mouse.current != null)
    {
      return !EventSystem.current.IsPointerOverGameObject(Mouse.current.deviceId);
    }
    else if (Touchscreen.current != null)
    {
      return !EventSystem.current.IsPointerOverGameObject(Touchscreen.current.deviceId);
    }

    return true;
  }

  private bool FireInput()
  {
    // Dual hand
    if (!_enabled)
    {
      return false;
    }

    // Firing means releasing: this returns true only once Steam fire, when it is polled, is not
    // held and the action has gone back to Waiting.
    bool input = false;
    if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput)
    {
      input |= SteamManager.CheckAction(ActionType.Fire, true);
    }

    input |= inputAction.phase != InputActionPhase.Waiting; // releasing
    return !input;
  }

  private void Update()
  {
    if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Menu)
    {
      return;
    }

    // Charge
    if (_state == SlingshotState.Idle)
    {
      if (ChargeInput())
      {
        // Drawing always starts at the minimum velocity.
        _velocity = velocityRange.x;
        _state = SlingshotState.Drawing;

        guide.gameObject.SetActive(true);
      }
    }
    else if (_state == SlingshotState.Drawing)
    {
      if (ChargeInput())
      {
        // Example: with range (5, 15) and gain 4 per second, holding for one second reaches 9, and
        // the velocity stops at 15 after 2.5 seconds.
        _velocity += _velocityGain * Time.deltaTime;
        if (_velocity > velocityRange.y)
        {
          _velocity = velocityRange.y; // Cap (no sound either)
        }

        _activeNut.transform.position = nutBone.transform.position + fireOffset; // Fixes pulling out of screen for higher velocity configurations
        guide.SetPositions(_activeNut.transform.position.x, _activeNut.transform.position.y, _velocity, _velocity);
        // The arm angle grows with velocity: the base angle plus velocity times drawAngleScale.
        animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _velocity * drawAngleScale, -90f, 0f);
      }

      // This is checked in the same frame as charging, so a release ends the draw with the
      // velocity reached so far.
      if (FireInput())
      {
        if (_fadePrompt)
        {
          _fadePrompt = false;
          StartCoroutine(FadePrompt());
        }

        guide.gameObject.SetActive(false);

        Vector3 position = _activeNut.transform.position;
        position.z = depth;
        // Launches the nut at the stored depth, passing the velocity as both of its arguments.
        _activeNut.SetDynamic(position, _velocity, _velocity);

        _state = SlingshotState.Firing;
        // The preview nut becomes the one loaded after recoil.
        _nutCurrent = _nutNext;

        if (_world.type == WorldType.Tutorial)
        {
          _nutNext = (int)_world.tutorial.NutFired(_activeNut, position, _velocity);
        }
        else
        {
          // Pre-load next
          _nutNext = _nutGenerator.Generate();
        }

        // Dropping the reference keeps Reset from releasing the fired nut back into its pool.
        _activeNut = null;
        _world.gameUI.UpdateNuts(_nutCurrent, _nutNext, true);
        _world.UpdateNuts(1);
      }
    }
    else if (_state == SlingshotState.Firing) // Decay
    {
      // The arm swings back as velocity falls at fireSpeed per second; at zero the recoil wait
      // begins.
      _velocity -= fireSpeed * Time.deltaTime;
      if (_velocity < 0)
      {
        _velocity = 0;
        _state = SlingshotState.Recoiling;
        _time = _fireTimeout;
      }
      animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _velocity * drawAngleScale, -90f, 0f);
    }
    else if (_state == SlingshotState.Recoiling)
    {
      // After the fire timeout, including bonuses, a nut of the current type is taken from its
      // pool and placed on the bone.
      _time -= Time.deltaTime;
      if (_time < 0)
      {
        _state = SlingshotState.Idle;
        _activeNut = NutPool(_nutCurrent).Get(); // Spawn nut
        _activeNut.transform.position = nutBone.transform.position + fireOffset;

        // Dual
        if (!_enabled)
        {
          _activeNut.gameObject.SetActive(false);
        }
      }
    }
  }

  private ObjectPool<Nut> NutPool(int index)
  {
    // Pool is dynamically generated based on usage.
    if (_nutPools[index] == null)
    {
      // Callbacks: get activates and resets the nut, release deactivates it and destroy removes
      // its object; collection check is on, capacity is poolSize and up to 100 are kept.
      _nutPools[index] = new ObjectPool<Nut>(
        () =>     // New
        {
          // The lambda captures index, so each pool builds its own type's prefab.
          GameObject nutObject = Instantiate(nutDefinitions[index].prefab);
          nutObject.transform.parent = transform;

          Nut nut = nutObject.GetComponent<Nut>();
          nut.Configure(_world);

          return nut;
        },
        (nut) =>
        {
          nut.gameObject.SetActive(true);
          nut.Reset();
        },
        (nut) =>
        {
          nut.gameObject.SetActive(false);
        },
        (nut) =>   // Destroy
        {
          Destroy(nut.gameObject);
        },
        true, poolSize, 100
      );
    }

    return _nutPools[index];
  }

  private IEnumerator FadePrompt()
  {
    Color color = promptBase;
    _prompt.color = color;
    float time = 0f;

    while (time < promptFade)
    {
      // Alpha falls linearly from the base alpha toward zero: with promptFade 2, it is half the
      // base alpha after one second.
      color.a = promptBase.a * (1f - (time / promptFade));
      time += Time.deltaTime;
      _prompt.color = color;
      yield return null;
    }

    canvas.gameObject.SetActive(false);
  }

  private void Awake()
  {
    _nutPools = new ObjectPool<Nut>[(int)NutType.Count];

    // Ready
    _activeNut = null;
    _nutCurrent = 0;
    _nutNext = 0;
    _enabled = true;

    // Setup initial state
    _state = SlingshotState.Recoiling;
    _time = 0;
    _velocity = velocityRange.x;
    _velocityGain = velocityGain;
    _fireTimeout = fireTimeout;

    if (guide != null) // Null in menu scene
    {
      guide.gameObject.SetActive(false);
    }

    // Nut generator
    _nutGenerator = new QuasiRandomInt((int)NutType.Count, 0.20f);
    for (int i = 0; i < nutDefinitions.Length; i++)
    {
      _nutGenerator.SetInitial(i, nutDefinitions[i].probability);
    }

    // The input action has to be enabled for its phase to change.
    inputAction.Enable();
  }

  private World _world;

  private ObjectPool<Nut>[] _nutPools;  // Pools are not initialized until accessed

  private Nut _activeNut;
  private Image _prompt;
  private QuasiRandomInt _nutGenerator;
  private int _nutCurrent;
  private int _nutNext;

  private float _velocityGain;          // Modified by bonuses
  private float _fireTimeout;

  private SlingshotState _state;
  private float _time;
  private float _velocity;
  private bool _enabled;

  private bool _fadePrompt;
}
