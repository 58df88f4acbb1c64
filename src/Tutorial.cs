/*
 * Walks the player through a fixed sequence of tutorial steps, advancing one state value only when
 * the world reports the expected event. The world calls the public hooks, and each hook acts only
 * in the states it belongs to: it spawns the next critter, nut or powerup and turns the slingshot
 * on or off. SetState looks up per-state text, hint settings and arrow placement by the state's
 * integer value. FixedUpdate runs the hint countdown and animates the arrow. Configure must run
 * first, because FixedUpdate and the hooks use the world it stores.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

#nullable enable

public class Tutorial : MonoBehaviour {
    [Header("Components")]
    public TextMeshProUGUI text = null!;
    public MeshFilter arrow = null!;
    public Mesh arrowStatic = null!;
    public Mesh arrowBound = null!;
    public GameObject buttons = null!;
    public ButtonUI playButton = null!;
    public GameObject skipFrame = null!;
    public GameObject skipButton = null!;
    public ButtonUI skipNo = null!;

    [Header("Content")]
    public string[] stateTexts = null!;
    public HintInfo[] stateHintInfo = null!;
    public ArrowState[] stateArrows = null!;
    public float timeout;

    [Header("Fading")]
    public Image fadeImage = null!;

    // Private stuff:

    private TutorialState _state = TutorialState.Slingshot;
    private ArrowType _arrow = ArrowType.Hidden;
    /// <summary>
    /// Walking and running critters spawn at this speed, and each escape lowers it toward a floor.
    /// </summary>
    private float _lastSpeed = 0f;

    private Critters _critters = null!;
    private Critter? _critter = null;
    private Transform? _target = null;
    private Settings _settings = null!;
    private World _world = null!;
    /// <summary>
    /// NutFired raises this count and NutExpiring lowers it.
    /// </summary>
    private int _fired = 0;
    private bool _firedAcorn = false;
    private bool _hitPistachio = false;
    private float _hintTime = 0;
    /// <summary>
    /// Once true, the hint countdown stops for the rest of the state; SetState clears it.
    /// </summary>
    private bool _hasHint = false;

    /// <summary>
    /// SetState runs before _world is assigned, which works because SetState does not touch the
    /// world.
    /// </summary>
    public void Configure(World world) {
        SetState(TutorialState.Slingshot);

        _critters = world.critters;
        _critter = null;
        _target = null;
        _world = world;

        _world.gameUI.ToggleGameUI(false);

        _fired = 0;
        _firedAcorn = false;
        _hitPistachio = false;
    }

    /// <summary>
    /// Saves the seen flag before starting the scene change, which runs as a coroutine on this
    /// component.
    /// </summary>
    public void ButtonEndless() {
        _settings.TutorialSeen = true;
        _settings.Save();
        StartCoroutine(_world.ChangeScene("Game", fadeImage, GameModeType.Endless));
    }
    public void ButtonScavenger() {
        _settings.TutorialSeen = true;
        _settings.Save();
        StartCoroutine(_world.ChangeScene("Game", fadeImage, GameModeType.Scavenger));
    }
    /// <summary>
    /// Pauses the world behind the confirmation frame; ButtonDecline undoes both.
    /// </summary>
    public void ButtonSkip() {
        skipFrame.SetActive(true);
        if (Platform.HasGamepadInput) {
            skipNo.SelectAndClear();
        }
        _world.gameUI.DisableButtons(true);
        _world.Pause(WorldState.Paused, false);
    }
    /// <summary>
    /// Shows the same end screen as a timed-out Scavenger step: game UI off, mode buttons shown,
    /// slingshot disabled.
    /// </summary>
    public void ButtonSkipConfirmed() {
        SetState(TutorialState.Done);

        _world.gameUI.ToggleGameUI(false);
        _world.gameUI.DisableButtons(true);

        buttons.SetActive(true);
        skipButton.SetActive(false);
        skipFrame.SetActive(false);

        _world.slingshot.SetEnabled(false, false);

        if (Platform.HasGamepadInput) {
            playButton.SelectAndClear();
        }
        if (Platform.HasSteamInput) {
            SteamManager.SetActionSet(ActionSetType.MainMenu);
        }
    }
    public void ButtonDecline() {
        skipFrame.SetActive(false);
        _world.gameUI.DisableButtons(false);
        _world.Resume();
    }

    public void Navigate() {
        if (_state == TutorialState.Done) {
            playButton.SelectAndClear();
        } else {
            if (skipFrame.activeSelf) {
                skipNo.SelectAndClear();
            }
        }
    }

    /// <summary>
    /// Respawns the escaped critter at the left edge, slower each time. Walking starts at 1.25 and
    /// drops by 0.2 while above 0.55, so it goes to about 1.05, 0.85, 0.65 and 0.45, then stays.
    /// Running starts at 1.75 and drops by 0.25 while above 1, ending at 1.0.
    /// </summary>
    public void EscapeCritter() {
        _critter = null;
        _target = null;

        if (_state == TutorialState.Walking) {
            if (_lastSpeed > 0.55f) {
                _lastSpeed -= 0.2f;
            }

            Vector3 position = Vector3.zero;
            position.x = -_world.size;

            _critter = _critters.SpawnCritter(3, position, _lastSpeed, CritterState.Walking); // Penguin
            _target = _critter.transform;

            ShowHint();
        } else if (_state == TutorialState.Running) {
            if (_lastSpeed > 1) {
                _lastSpeed -= 0.25f;
            }

            Vector3 position = Vector3.zero;
            position.x = -_world.size;

            _critter = _critters.SpawnCritter(4, position, _lastSpeed, CritterState.Walking); // Mouse
            _target = _critter.transform;

            ShowHint();
        }
    }
    /// <summary>
    /// HitPowerup takes no type, so any powerup hit advances Powerup to Coin or Coin to Scavenger.
    /// </summary>
    public void HitPowerup() {
        if (_state == TutorialState.Powerup) {
            _world.slingshot.SetEnabled(true, false);
            _world.gameUI.ToggleShopComponents(true);
            SetState(TutorialState.Coin);
            
            // Spawn coin:

            Vector3 power_up_position = Vector3.zero;
            power_up_position.x = 5f;
            power_up_position.y = _world.CurrentMode.powerupSpawnY.y + 2f;
            _world.powerups.SpawnPowerup((int)PowerupType.Coin, power_up_position); // Coin
        } else if (_state == TutorialState.Coin) {
            SetState(TutorialState.Scavenger);
        }
    }
    /// <summary>
    /// Each hit advances one step: the fallen critter leads to critter 3 at _lastSpeed, that one to
    /// critter 4 at 1.75, and that one to Acorn, which loads a coconut.
    /// </summary>
    public void HitCritter() {
        _critter = null;
        _target = null;

        if (_state == TutorialState.Critter) {
            SetState(TutorialState.Walking);
            
            Vector3 position = Vector3.zero;
            position.x = -_world.size;

            _critter = _critters.SpawnCritter(3, position, _lastSpeed, CritterState.Walking); // Penguin
            _target = _critter.transform;

            _world.gameUI.ToggleGameUIComponent(true, GameUIComponent.Lives, 0.5f);
        } else if (_state == TutorialState.Walking) {
            SetState(TutorialState.Running);
            
            _lastSpeed = 1.75f;
            Vector3 position = Vector3.zero;
            position.x = -_world.size;

            _critter = _critters.SpawnCritter(4, position, _lastSpeed, CritterState.Walking); // Mouse
            _target = _critter.transform;
        } else if (_state == TutorialState.Running) {
            SetState(TutorialState.Acorn);

            _world.slingshot.SetNextNut(NutType.Coconut);
            _world.gameUI.ToggleGameUIComponent(true, GameUIComponent.Nuts, 0.5f);
        }
    }
    public void TimeoutCritter() {
        // _hitPistachio is only set by NutExpiring in the Pistachio step, so earlier timeouts
        // change nothing.
        if (!_hitPistachio) return;
        
        if (_state == TutorialState.Pistachio) {
            _world.slingshot.SetEnabled(true, false);
            SetState(TutorialState.Powerup);

            Vector3 power_up_position = Vector3.zero;
            power_up_position.x = 5;
            power_up_position.y = _world.CurrentMode.powerupSpawnY.y + 2;
            _world.powerups.SpawnPowerup((int)PowerupType.Life, power_up_position); // Coffee Cup
        }
    }
    public void HitGround(Vector3 position, int bounces) {
        // Only landings with zero bounces count; in Slingshot a shot must reach x 5 to advance,
        // otherwise the hint shows.
        if (bounces != 0) return;

        if (_state == TutorialState.Slingshot) {
            if (position.x < 5f) {
                ShowHint();
            } else {
                SetState(TutorialState.Critter);
                _lastSpeed = 1.25f;

                Vector3 spawn = Vector3.zero;
                spawn.x = 5f;
                spawn.y = _critters.fallHeight.x;

                _critters.SpawnCritter(2, spawn, 0, CritterState.Falling);
                _world.gameUI.ToggleGameUIComponent(true, GameUIComponent.Scoreboard, 0.5f);
            }
        }
    }

    public void NutExpiring() {
        _fired--;
        // In Acorn and Coconut NutFired returns before raising _fired, so the first expiry can
        // take it to -1, which still passes this check.
        if (_fired <= 0 && _firedAcorn) {
            if (_state == TutorialState.Acorn) {
                _world.slingshot.SetEnabled(true, false);
                SetState(TutorialState.Coconut);
            } else if (_state == TutorialState.Pistachio) {
                _hitPistachio = true;
            }
        }
    }

    /// <summary>
    /// A missed Life powerup in Powerup, or a missed coin in Coin, is respawned at the same point
    /// with the hint shown; other types are ignored.
    /// </summary>
    public void PowerupExpiring(PowerupType type) {
        if (_state == TutorialState.Powerup) {
            if (type == PowerupType.Life) { // Coffee cup
                ShowHint();

                Vector3 power_up_position = Vector3.zero;
                power_up_position.x = 5f;
                power_up_position.y = _world.CurrentMode.powerupSpawnY.y + 2f;
                _world.powerups.SpawnPowerup((int)PowerupType.Life, power_up_position); // Coffee Cup
            } else {
                return;
            }
        } else if (_state == TutorialState.Coin) {
            if (type != PowerupType.Coin) return;

            ShowHint();

            Vector3 power_up_position = Vector3.zero;
            power_up_position.x = 5f;
            power_up_position.y = _world.CurrentMode.powerupSpawnY.y + 2f;
            _world.powerups.SpawnPowerup((int)PowerupType.Coin, power_up_position); // Coin
        }
    }

    public void ObstacleExpiring() {
        if (_state == TutorialState.Coconut) {
            if (_critter != null) {
                _critter.Kill(Vector3.zero, 0, false, false, false);
                _critter = null;
                _target = null;
            }

            _world.slingshot.SetEnabled(true, false);
            // Entering Walnut raises velocityRange.y by one and leaving it lowers it again, so the
            // range from Pistachio on matches the range before Walnut.
            _world.slingshot.velocityRange.y++; // Wind-up bonus of walnuts
            SetState(TutorialState.Walnut);
        } else if (_state == TutorialState.Walnut) {
            if (_critter != null) {
                _critter.Kill(Vector3.zero, 0, false, false, false);
                _critter = null;
                _target = null;
            }

            _world.slingshot.SetEnabled(true, false);
            _world.slingshot.velocityRange.y--; // Retract the wind-up bonus of walnuts

            SetState(TutorialState.Pistachio);
        }
    }

    /// <summary>
    /// Each aiming step disables the slingshot and stops the hint countdown. Coconut, Walnut and
    /// Pistachio place critters at offsets from the landing x predicted by SolveNut. The result is
    /// Walnut after Acorn, Pistachio after Coconut and Acorn otherwise; only that last path counts
    /// the nut in _fired.
    /// </summary>
    public NutType NutFired(Nut nut, Vector3 position, float velocity) {
        if (_state == TutorialState.Acorn) {
            _world.slingshot.SetEnabled(false, false);

            _firedAcorn = true;
            _hasHint = true;

            return NutType.Walnut;
        } else if (_state == TutorialState.Coconut) {
            _world.slingshot.SetEnabled(false, false);

            _hasHint = true;

            // Critter that should get hit
            Vector3 spawn = Vector3.zero;
            spawn.x = SolveNut(nut, position, velocity) - 8;

            _critter = _critters.SpawnCritter(1, spawn, 1, CritterState.Walking); // Cat
            _target = _critter.transform;

            SetArrow(ArrowType.Bound, spawn);

            return NutType.Pistachio;
        } else if (_state == TutorialState.Walnut) {
            _world.slingshot.SetEnabled(false, false);

            _hasHint = true;

            // Critter that should get hit
            Vector3 spawn = Vector3.zero;
            spawn.x = SolveNut(nut, position, velocity) - 8;

            _critter = _critters.SpawnCritter(0, spawn, 2, CritterState.Walking); // Frog
            _target = _critter.transform;

            SetArrow(ArrowType.Bound, spawn);
        } else if (_state == TutorialState.Pistachio) {
            _world.slingshot.SetEnabled(false, false);

            _hasHint = true;

            // Mice to show off level wall-bouncing
            Vector3 spawn = Vector3.zero;
            spawn.x = SolveNut(nut, position, velocity) + 2.25f;

            // i runs 2, 3, 4 and the offset accumulates, giving the solved x plus 2.75, 3.5 and
            // 4.5; _target and the arrow end on the last critter.
            for (var i = 2; i < 5; i++) {
                spawn.x += i * 0.25f;
                _critter = _critters.SpawnCritter(i, spawn, 0, CritterState.Walking);
                _target = _critter.transform;
            }

            SetArrow(ArrowType.Bound, spawn);
        }

        _fired++;

        return NutType.Acorn;
    }

    /// <summary>
    /// Solves a·t² + b·t + c = 0, takes the (-b - √disc)/(2a) root and moves x by velocity·t. For
    /// gravity -10, velocity 5 and a start 2 above the baseline: a = -5, disc = 25 + 40 = 65, t =
    /// (-5 - 8.06)/-10 ≈ 1.31, and the result is x + 6.53.
    /// </summary>
    private float SolveNut(Nut nut, Vector3 position, float velocity) {
        float a = nut.gravity * 0.5f;
        float b = velocity;
        float c = position.y - nut.baseline;
        float t = (-b - Mathf.Sqrt(b * b - 4 * a * c)) / (2 * a);
        return position.x + velocity * t;
    }

    private void SetState(TutorialState state) {
        var intState = (int)state;

        _state = state;
        _hasHint = false;

        // Only states with an automatic hint start the countdown; the others wait for a hook to
        // call ShowHint.
        if (stateHintInfo[intState].auto) {
            _hintTime = timeout;
        } else {
            _hintTime = 0;
        }

        if (Platform.IsMobilePlatform()) {
            text.text = stateTexts[intState].Replace("PRESS", "TAP");
        } else {
            text.text = stateTexts[intState];
        }

        SetArrow(stateArrows[intState].type, stateArrows[intState].position);
    }

    private void ShowHint() {
        _hasHint = true;

        if (Platform.IsMobilePlatform()) {
            text.text = stateHintInfo[(int)_state].hint.Replace("PRESS", "TAP");
        } else {
            text.text = stateHintInfo[(int)_state].hint;
        }
    }

    /// <summary>
    /// Static and Bound reset rotation, which the Static wobble changes.
    /// </summary>
    private void SetArrow(ArrowType type, Vector3 position) {
        _arrow = type;

        if (_arrow == ArrowType.Hidden) {
            arrow.gameObject.SetActive(false);
        } else {
            arrow.gameObject.SetActive(true);
            arrow.transform.position = position;
            arrow.transform.rotation = Quaternion.identity;
        }
        
        // With ArrowType.Hidden the mesh stays unchanged, since the object is just hidden.
        if (_arrow == ArrowType.Static) {
            arrow.sharedMesh = arrowStatic;
        } else if (_arrow == ArrowType.Bound) {
            arrow.sharedMesh = arrowBound;
        }
    }
    
    private void FixedUpdate() {
        // Pausing the world freezes both the countdown and the arrow; Time.deltaTime here gives
        // the fixed step.
        if (_world.State != WorldState.Playing) return;

        if (!_hasHint) {
            if (_hintTime > 0) {
                _hintTime -= Time.deltaTime;

                // This fires once, because a negative _hintTime fails the > 0 check. In Scavenger
                // it ends the tutorial; elsewhere it shows the hint.
                if (_hintTime < 0) {
                    if (_state == TutorialState.Scavenger) {
                        // This makes it permanant state, so they see all important stuff, so
                        // just go back to title screen when exiting scavenger state
                        SetState(TutorialState.Done);

                        _world.gameUI.ToggleGameUI(false);
                        _world.gameUI.DisableButtons(true);

                        buttons.SetActive(true);
                        skipButton.SetActive(false);
                        _world.slingshot.SetEnabled(false, false);

                        if (Platform.HasGamepadInput) {
                            playButton.SelectAndClear();
                        }
                        if (Platform.HasSteamInput) {
                            SteamManager.SetActionSet(ActionSetType.MainMenu);
                        }
                    } else {
                        ShowHint();
                    }
                }
            }
        }

        if (_arrow == ArrowType.Bound) {
            // While the target is missing or inactive, the arrow stays where it last was.
            if (_target == null || !_target.gameObject.activeSelf) return;

            Vector3 position = _target.position;
            // Bobs 0.25 units around a point 5.5 above the target.
            position.y += Mathf.Sin(Time.time * 5) * 0.25f + 5.5f;

            arrow.transform.position = position;
        } else if (_arrow == ArrowType.Static) {
            // Rocks the static arrow ±5 degrees about z.
            arrow.transform.rotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.time * 5) * 5);
        }
    }

    private void Awake() {
        _settings = Settings.Instance;
    }
}
