using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// The base critter class, which includes overridable basic behaviour for
/// walking, rolling, and dying.  Implementation is forced to handle initialization
/// and animation.
public class Critter : MonoBehaviour {

    [Header ("Movement")]
    public float baseSpeed;
    public float slowResistance;
    [Header ("Falling")]
    public float fallSpeed;
    public float parachuteSpeed;
    public float parachuteRotationSpeed;
    public Vector2 parachuteHeight;
    public Vector2 parachuteAngle;
    public float targetHeight;
    [Header ("Scoring")]
    public Image scoreEffect;
    public TextMeshProUGUI scoreText;
    public Vector2 scoreSize;
    public Gradient scoreColor;
    public float scoreSpeed;
    public float scoreFade;
    public int points;
    public int pointsFalling;
    public bool bird;
    [Header ("Sounds")]
    public AudioClip[] deathSounds;
    public AudioClip[] deathMinimal;
    [Header ("Components")]
    public MeshFilter hat;
    public MeshFilter scarf;
    public MeshFilter[] boots;
    public MeshFilter parachute;
    public GameObject goggles;
    public GameObject[] bodyParts;
    public ParticleSystem deathParticles;

    protected Animator _animator;
    protected AudioSource _audioSource;
    protected Rigidbody _body;
    protected Collider _collider;
    protected RectTransform _scoreTransform;

    protected Settings _settings;
    protected World _world;

    public CritterState State => _state; 
    protected CritterState _state;
    protected Vector3 _position;
    protected float _rollAngle;
    protected float _baseSpeed;
    protected float _baseSpeedScale;
    protected float _bounceSpeed;
    protected float _fallSpeed;

    private float _edge;
    private int _layer;
    private int _points;
    private bool _pooled;

    private Vector3 _parachute;
    private float _parachuteAngle;
    private bool _parachuteAngleDirection;
    private Color _scoreColor;
    private Vector2 _scorePosition;
    private float _scoreTimeout;

    private bool _blocked;
    private bool _slowed;
    private bool _checkSandwich;
    private float _timeSlowed;

    /// Configure this critter from the critter system.  Determines edge condition
    /// and whether or not it can be automatically recycled into the free pool once
    /// it's finished doing whatever it's doing.

    public void Configure (World world, bool pooled) {
        _world = world;
        _pooled = pooled;
        // Half-width of the collider plus the world size: the critter counts as escaped only once
        // its whole body has passed the far side of the playfield.
        _edge = _collider.bounds.extents.x + _world.size;
    }
    /// Initialize the crittter passed a position, a state (which may affect behavior,
    /// movement, sprites, points, etc), a path (lanes upwards are in higher layers),
    /// and maybe animate (in cases of a reset, usually left out since we'll set the
    /// animation once we're done.

    public virtual void Reset (Vector3 origin, CritterState state,
                               int layer, float speed_scale, bool animate) {
        // Runs before anything else so every reuse of a pooled critter draws a fresh outfit from
        // the current theme.
        RandomizeOutfit ();

        // Reset points value
        _points = points;

        // Set visuals based on state
        if (state == CritterState.Falling) {
            if (_animator != null && animate) {
                _animator.Play ("Base.Fall");
                _animator.speed = 0.5f;
            }
            if (parachute != null) {
                // Use localPosition values, otherwise it's relative to the parent
                _parachute = parachute.gameObject.transform.localPosition;
                // A falling critter starts with the parachute at its raised height
                // (parachuteHeight.y); ditching later lowers it toward parachuteHeight.x.
                _parachute.y = parachuteHeight.y;
                // Start the parachute off at a random angle
                _parachuteAngle = UnityEngine.Random.Range (parachuteAngle.x, parachuteAngle.y);
                _parachuteAngleDirection = UnityEngine.Random.value >= 0.5f;
                parachute.gameObject.SetActive (true);
                parachute.gameObject.transform.localPosition = _parachute;
                // Assumes the critter system has at least one parachute mesh; an empty array gives
                // Range(0, 0) = 0 and the lookup throws.
                int index = UnityEngine.Random.Range (0, _world.critters.parachutes.Length);
                parachute.sharedMesh = _world.critters.parachutes[index];
            }
            if (goggles != null) {
                goggles.SetActive (true);
            }
            _fallSpeed = fallSpeed;
            // BugSpray multiplies fall speed by 0.65, so a fallSpeed of 4 becomes 2.6 and the
            // critter stays in the air longer.
            if (_world.HasUpgrade (UpgradeType.BugSpray)) {
                _fallSpeed *= 0.65f;
            }
            // Falling critters are worth points plus pointsFalling, set once here; Kill adds any
            // bonus on top of this total.
            _points += pointsFalling;
        } else if (state == CritterState.Flying) {
            if (_animator != null && animate) {
                _animator.Play ("Base.Fly");
                _animator.speed = speed_scale;
            }
        } else {
            // Anything not falling or flying is snapped straight to the ground height, whatever
            // origin.y was passed in.
            origin.y = targetHeight;
            if (_animator != null && animate) {
                // A speed scale of zero means a standing critter, so it idles at normal animation
                // speed instead of freezing a walk cycle at speed 0.
                if (speed_scale == 0f) {
                    _animator.Play ("Base.Idle");
                    _animator.speed = 1f;
                } else {
                    _animator.Play ("Base.Walk");
                    _animator.speed = speed_scale;
                }
            }
            if (parachute != null) {
                _parachute = parachute.gameObject.transform.localPosition;
                // The lowered height is stored even while the parachute is hidden, so UpdateDying
                // and UpdateDitching read a settled value rather than one left over from a
                // previous use.
                _parachute.y = parachuteHeight.x;
                parachute.gameObject.SetActive (false);
            }
            if (goggles != null) {
                goggles.SetActive (state == CritterState.Rolling);
            }
        }
        // Kill hides the body parts, so a pooled critter must turn them back on here or it would
        // come back invisible.
        for (int i = 0; i < bodyParts.Length; ++i) {
            bodyParts[i].SetActive (true);
        }
        _collider.enabled = true;
        _state = state;
        _layer = layer;
        _rollAngle = 0f;
        // Walking speed is the prefab speed times the lane's scale; a scale of 0.5 on a baseSpeed
        // of 2 gives 1 unit per second.
        _baseSpeed = baseSpeed * speed_scale;
        _baseSpeedScale = speed_scale;
        _timeSlowed = 0f;
        _blocked = false;
        _slowed = false;
        // Zero means no knockback is pending, and UpdateMovement then takes the position it has
        // already computed.
        _bounceSpeed = 0f;
        this.transform.position = origin;
        // The transform, the rigidbody and the cached _position are all set to origin so the next
        // Update does not snap the critter back to where it was last used.
        _body.position = origin;
        _position = origin;
        scoreText.gameObject.SetActive (false);
        scoreEffect.gameObject.SetActive (false);
    }
    /// Randomly change the critter's boots, hat, or scarf, based on the theme's
    /// statistical chance to have one of these.  Useful for spicy halloween themes.

    public void RandomizeOutfit () {
        Theme theme = _world.CurrentTheme;
        if (hat != null) {
            if (UnityEngine.Random.value < theme.critterHatProbability) {
                hat.sharedMesh = theme.CritterHatMesh ();
            } else {
                hat.sharedMesh = null;
            }
        }
        if (scarf != null) {
            if (UnityEngine.Random.value < theme.critterScarfProbability) {
                scarf.sharedMesh = theme.CritterScarfMesh ();
            } else {
                scarf.sharedMesh = null;
            }
        }
        if (boots.Length > 0) {
            Mesh mesh = null;
            if (UnityEngine.Random.value < theme.critterBootProbability) {
                mesh = theme.CritterBootMesh ();
            }
            for (int i = 0; i < boots.Length; ++i) {
                boots[i].sharedMesh = mesh;
            }
        }
    }
    /// Called to configure the kill effect for the score.  This can come from
    /// touching buckeyes, or a sugar rush 

    public void SetKillEffect (Sprite effect) {
        scoreEffect.sprite = effect;
        scoreEffect.gameObject.SetActive (true);
    }
    /// Kill the critter, spawning a death particle system, playing a sound, and showing off
    /// the fun score effect.  Also adds to the world score, combo counters, money earner,
    /// and so much more!

    public bool Kill (Vector3 origin, int bonus, bool play_sound,
                      bool update_score, bool set_position) {
        // Repeated hits on a critter that is already dying are ignored; the false return tells the
        // caller this hit counted for nothing.
        if (_state == CritterState.Dying) {
            return false;
        }

        // Hits are reported before the state changes, because afterwards every critter reads as
        // Dying and whether it was falling would be lost.
        _world.UpdateHits (_state == CritterState.Falling);

        _state = CritterState.Dying;
        _scoreTimeout = 0f;

        if (_world.type == WorldType.Tutorial) {
            // This shouldn't happen during the tutorial... but hey
            _world.tutorial.HitCritter ();
        }

        // Turning the collider off stops further hits and wall checks while the score popup plays.
        _collider.enabled = false;
        for (int i = 0; i < bodyParts.Length; ++i) {
            bodyParts[i].SetActive (false);
        }
        if (deathParticles != null) {
            // On mobile with Minimal render quality the particles are skipped; on every other
            // platform they always play.
            if (!Platform.IsMobilePlatform () || _settings.RenderQuality != QualityLevel.Low) {
                if (set_position) {
                    // For some critters, we set their position manually, so we don't need to again
                    deathParticles.transform.position = origin;
                }
                deathParticles.Play ();
            }
        }
        if (play_sound) {
            SoundLevel level = _settings.Sound;
            if (level == SoundLevel.Minimal) {
                // Both clip arrays must be non-empty at their sound level, or the random index
                // fails.
                AudioClip clip = deathMinimal[UnityEngine.Random.Range (0, deathMinimal.Length)];
                _audioSource.PlayOneShot (clip, 0.35f);
            } else if (level == SoundLevel.Full) {
                AudioClip clip = deathSounds[UnityEngine.Random.Range (0, deathSounds.Length)];
                _audioSource.PlayOneShot (clip, 0.5f);
            }
        }
        if (update_score) {
            _points += bonus;
            // BananaPeel doubles the total, bonus included, when the critter was standing in a
            // puddle on its last movement update: 3 points plus a 2 bonus gives 10.
            if (_slowed && _world.HasUpgrade (UpgradeType.BananaPeel)) {
                _points *= 2;
            }
            _scoreTransform.anchoredPosition = _scorePosition = Vector2.zero;
            // The points are mapped onto 0..1 over a range of 6, so a 3-point kill uses the
            // midpoint of the size range and the colour gradient, and anything at 6 or more uses
            // the top.
            float time = Mathf.Clamp (_points / 6f, 0f, 1f);
            scoreText.gameObject.SetActive (true);
            scoreText.text = string.Format ("+{0}", _points);
            scoreText.fontSize = Mathf.Lerp (scoreSize.x, scoreSize.y, time);
            _scoreColor = scoreColor.Evaluate (time);
            scoreText.color = _scoreColor;
            scoreEffect.color = _scoreColor;
            _world.UpdateScore (_points);
        }
        // LooseChange pays out on any kill while time is stopped, even when update_score is false.
        if (_world.TimeStopped && _world.HasUpgrade (UpgradeType.LooseChange)) {
            _world.UpdateMoney (1, 0.25f);
        }
        return true;
    }
    /// Update the critter while it's dying.  Used to fade the score in and out,
    /// and move it so it floats upwards.

    protected virtual void UpdateDying () {
        // Move the score up and fade it out
        _scoreTimeout += Time.deltaTime;
        _scorePosition.y += Time.deltaTime * scoreSpeed;
        _scoreTransform.anchoredPosition = _scorePosition;

        // Fade out
        float opacity = (scoreFade - _scoreTimeout) / scoreFade;
        // Opacity falls linearly from 1 to 0 over scoreFade seconds and then stays at 0, so a
        // popup that outlives the fade stays hidden instead of going negative.
        if (opacity < 0f) {
            opacity = 0f;
        }
        _scoreColor.a = opacity;
        scoreEffect.color = scoreText.color = _scoreColor;

        // Dying ends after the critter system's timeout, not after the fade; if that timeout is
        // shorter than scoreFade, the popup disappears while it is still partly visible.
        if (_scoreTimeout > _world.critters.dyingTimeout) {
            ReleaseCritter (true);
            return;
        }

        // Cute feature: The parachute falls down until it reaches the
        // node after death, at which point it stops and the score floats away
        if (parachute != null) {
            // The height is measured in world terms, by adding the critter's own height, so the
            // parachute settles at parachuteHeight.x above the ground.
            if (_parachute.y + _position.y > parachuteHeight.x) {
                _parachute.y -= parachuteSpeed * Time.deltaTime * 1.5f;
                parachute.gameObject.transform.localPosition = _parachute;
            }
        }
    }
    /// Update the critter while it's falling. This is just animating, baseically!

    protected virtual bool UpdateFalling () {
        _position.y -= _fallSpeed * Time.deltaTime;
        // On landing the height is clamped to the ground, and the critter keeps going through
        // ditching so the parachute can come down before it walks.
        if (_position.y <= targetHeight) {
            _position.y = targetHeight;
            _state = CritterState.WalkingDitching;
            if (_animator != null) {
                if (_baseSpeedScale == 0f) {
                    _animator.Play ("Base.Idle");
                } else {
                    _animator.Play ("Base.Walk");
                }
            }
        }
        // Swing the parachute back and forth
        if (_parachuteAngleDirection) {
            _parachuteAngle += parachuteRotationSpeed * Time.deltaTime;
            if (_parachuteAngle > parachuteAngle.y) {
                _parachuteAngle = parachuteAngle.y;
                _parachuteAngleDirection = false;
            }
        } else {
            _parachuteAngle -= parachuteRotationSpeed * Time.deltaTime;
            if (_parachuteAngle < parachuteAngle.x) {
                _parachuteAngle = parachuteAngle.x;
                _parachuteAngleDirection = true;
            }
        }
        if (_animator != null) {
            _animator.speed = 0.5f;
        }
        // Only reached in the Falling state, so a falling critter must have a parachute assigned
        // or this line throws.
        parachute.transform.localRotation = Quaternion.Euler (0, 0, _parachuteAngle);
        return false;
    }
    /// Nothing happens here, unless we have a parachute.
    /// Otherwise, the little parachute bobbles up and down, with a 
    /// smaller and smaller swag until it settles.
    protected virtual void UpdateDitching () {
        // The parachute sinks at parachuteSpeed until it is below the lowered height; then it is
        // hidden and plain walking takes over.
        if (_parachute.y < parachuteHeight.x) {
            _state = CritterState.Walking;
            parachute.gameObject.SetActive (false);
            return;
        }
        _parachute.y -= parachuteSpeed * Time.deltaTime;
        parachute.gameObject.transform.localPosition = _parachute;
    }
    /// Used to update the aspects of the critter when he's walking across by default.
    /// This takes account for bouncing (silly puddy), and resistance (when slowed)
    /// as well as sandwich checks by birds (as able), movement control when blocked
    /// or running into a wall.

    protected virtual bool UpdateMovement () {
        // Consider slow speed
        float speed = _baseSpeed;
        float scale = _baseSpeedScale;
        if (_world.obstacles.CheckObstacle (ObstacleType.Puddle, _position.x)) {
            // Resistance shrinks the slowdown and raises the speed cap: with puddleSlow 0.5 and
            // resistance 0.5, speed drops by 25% and the cap is doubled.
            float slow = _world.obstacles.puddleSlow * (1f - slowResistance);
            float puddle = _world.obstacles.puddleMaxSpeed / (1f - slowResistance);
            speed -= speed * slow;
            scale -= scale * slow;
            if (speed > puddle) {
                speed = puddle;
            }
            _timeSlowed += Time.deltaTime;
            _slowed = true;
        } else {
            _slowed = false;
        }

        if (_animator != null) {
            if (scale <= 0) {
                // This isn't supposed to happen (well, it is when switching),
                // but we don't want it to freeze weird
                _animator.speed = 1f;
            } else {
                _animator.speed = scale;
            }
        }

        float position = _position.x;
        // Knockback takes over from walking and pushes the critter backward, dropping by
        // knockbackDecay per second until it reaches zero.
        if (_bounceSpeed > 0f) {
            position -= _bounceSpeed * Time.deltaTime;
            _bounceSpeed -= _world.obstacles.knockbackDecay * Time.deltaTime;
        } else {
            position += speed * Time.deltaTime;
        }
        if (_checkSandwich) {
            // Check if we've moved past the chicken sandwich (achievement)
            if (_world.obstacles.CheckSandwich (_position.x)) {
                Platform.ReportAchievement (AchievementType.ChickenSandwich, true);
                _checkSandwich = false;
            }
        }
        // The wall check uses the proposed position, so a blocked critter never actually steps
        // into the wall.
        if (_world.obstacles.CheckObstacle (ObstacleType.Wall, position)) {
            // Handle electric fence insanity
            if (_world.HasUpgrade (UpgradeType.ElectricFence)) {
                if(_settings.Sound == SoundLevel.Full) {
                    Upgrade upgrade = _world.upgrades[(int)UpgradeType.ElectricFence];
                    if (upgrade.clip != null) {
                        _audioSource.PlayOneShot (upgrade.clip, 0.25f);
                    }
                }
                Kill (Vector3.zero, 0, true, true, false);
                return true;
            }
            // Peg back movement
            if (_bounceSpeed <= 0f) {
                // Check if we hit a wall with silly putty (bounce)
                if (_world.HasUpgrade (UpgradeType.SillyPutty)) {
                    _bounceSpeed = _world.obstacles.knockbackSpeed;
                    if(_settings.Sound == SoundLevel.Full) {
                        Upgrade upgrade = _world.upgrades[(int)UpgradeType.SillyPutty];
                        if (upgrade.clip != null) {
                            _audioSource.PlayOneShot (upgrade.clip, 0.25f);
                        }
                    }
                }
                // DartBoard pays only once each time a critter becomes blocked, not on every frame
                // it stays against the wall.
                if (!_blocked) {
                    // Give some points for a blocked critter!
                    if (_world.HasUpgrade (UpgradeType.DartBoard)) {
                        _world.UpdateScore (1);
                    }
                    _blocked = true;
                    if (_animator != null) {
                        _animator.Play ("Base.Idle");
                    }
                }
                // Walls just stop the critter from continuing on their path.
                return true;
            }
        }
        // Back to walking?
        if (_blocked) {
            _blocked = false;
            if (_animator != null) {
                _animator.Play ("Base.Walk");
            }
        }
        _position.x = position;
        if (_state == CritterState.Rolling) {
            // Spin the critter, as this is a buckeye rolling along the ground
            _rollAngle -= Mathf.Rad2Deg * speed * 0.5f * Time.deltaTime;
        }
        return false;
    }
    /// Release the critter, either back to the critter system as a free, pooled
    /// critter, or straight up destroy it.  They're supposed to be pooled, though!

    private void ReleaseCritter (bool death) {
        if (!death) {
            // Only an escape costs a life; a release after the death timeout does not.
            _world.UpdateLives (-1, false);
        }
        if (_world.type == WorldType.Tutorial) {
            if (death) {
                _world.tutorial.TimeoutCritter ();
            } else {
                _world.tutorial.EscapeCritter ();
            }
        }
        if (_pooled) {
            _world.critters.ReleaseCritter (_layer);
        } else {
            gameObject.SetActive (false);
        }
        // Fires on release whether the critter died or escaped, once it has spent 15 or more
        // seconds in puddles.
        if (_timeSlowed >= 15) {
            Platform.ReportAchievement (AchievementType.Sluggish, true);
        }
    }
    /// Updates the critter, checking for the world state (if not playing, set animations
    /// to 0), and what state the critter is in (windows? walking? falling? dying?).
    /// Each of these has their own miniature update method.  Otherwise, we check for 
    /// a critter being blocked, and moving; if it's past the world's edge, we reset it.

    private void Update () {
        if (_world == null || _world.State != WorldState.Playing) {
            if (_animator != null) {
                _animator.speed = 0f;
            }
            return;
        }
        // Dying is handled before the time-stop check so score popups keep moving while time is
        // frozen.
        if (_state == CritterState.Dying) {
            UpdateDying ();
            return;
        } else if (_state == CritterState.WalkingDitching) {
            // Ditching also runs before the time-stop check, so the parachute can keep sinking
            // during a stop.
            UpdateDitching ();
        }
        if (_world.TimeStopped) {
            if (_animator != null) {
                _animator.speed = 0f;
            }
            return;
        }
        if (_state == CritterState.Falling) {
            if (UpdateFalling ()) {
                return;
            }
        } else {
            if (UpdateMovement ()) {
                return;
            }
        }
        _body.position = _position;
        if (_state == CritterState.Rolling) {
            for (int i = 0; i < bodyParts.Length; ++i) {
                bodyParts[i].transform.rotation = Quaternion.Euler (0, 0, _rollAngle);
            }
        }
        // The escape check only runs after movement that was not blocked and did not kill the
        // critter.
        if (_position.x > _edge) {
            ReleaseCritter (false);
        }
    }
    /// Load any fields unset, and get ready for the critter system to come in
    /// and set it up some more.

    private void Awake () {
        _animator = GetComponent<Animator> ();
        _audioSource = GetComponent<AudioSource> ();
        _body = GetComponent<Rigidbody> ();
        _collider = GetComponent<Collider> ();
        _scoreTransform = scoreText.GetComponent<RectTransform> ();
        _settings = Settings.Instance;
        _world = null;
        _layer = -1;
        _pooled = false;
        // Only birds look for the sandwich, and Reset never resets this flag, so the achievement
        // check happens at most once over a pooled critter's lifetime.
        _checkSandwich = bird;
    }
}
