/*
 * Runs one game scene, from the main menu through tutorial and regular play, applying a theme,
 * running rounds and routing player input. Awake sets up shared objects. Start picks the mode from
 * a static value written by ChangeScene before the scene loaded, picks the saved theme, and calls
 * Configure, which styles the scene, configures each component and ends in Reset to begin a run.
 * Update only advances timers, time-stops and the shop cycle for Regular worlds while the
 * WorldState is Playing. Input from Input System callbacks or polled Steam actions passes through
 * the Handle methods, which send it to the menu UI or the game UI depending on the world type.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// The world type changes behaviour throughout: Menu worlds ignore score and lives, Tutorial worlds
/// never remove the last heart, and only Regular worlds run the per-frame game timers.
/// </summary>
public class World : MonoBehaviour {
	[Header("Components")]
	public Backdrop backdrop;
	public Clouds clouds;
	public Critters critters;
	public Grass flowers;
	public Grass grass;
	public Obstacles obstacles;
	public Powerups powerups;
	public Slingshot slingshot;
	public MeshRenderer ground;
	public MeshFilter stump;
	public Music music;
	public Tutorial tutorial;
	public Light sun;
	public Volume volume;
	public GameUI gameUI;
	public MainMenuUI mainMenuUI;
	[Header("Constants")]
	public WorldType type;
	public int size;
	/// <summary>
	/// Lives are clamped to this unless the Stethoscope upgrade is owned.
	/// </summary>
	public int maxLives;
	public int startingLives;
	[Header("Materials")]
	public Material groundMaterial;
	[Header("Modes")]
	public GameMode[] modes;
	[Header("Upgrades")]
	public Upgrade[] upgrades;
	/// <summary>
	/// Rarity weights handed to Upgrades.Generate for regular shops; starterProbabilities is used
	/// only for the starter shop that Reset opens.
	/// </summary>
	public float[] upgradeProbabilities;
	public float[] starterProbabilities;
	/// <summary>
	/// Reroll cost for each reroll within one shop; once the table runs out, each further reroll
	/// costs 2 more than the last.
	/// </summary>
	public int[] upgradeRerolls;
	/// <summary>
	/// Money bonus granted when a shop opens, indexed by round minus one; rounds past the end of
	/// the table reuse the last entry.
	/// </summary>
	public int[] upgradeBonus;
	/// <summary>
	/// Seconds of play between regular shops, and the divisor for the shop timer bar.
	/// </summary>
	public float upgradeTimeout;
	[Header("Themes")]
	public Theme[] themes;
	public ParticleSystem flowerWeather;
	public ParticleSystem rainWeather;
	public ParticleSystem snowWeather;
	[Header("Sounds")]
	public AudioClip startSound;
	/// <summary>
	/// Index 0 plays when a life is lost, index 1 when a life is gained.
	/// </summary>
	public AudioClip[] lifeSounds;
	public AudioClip[] upgradeSound;
	public AudioClip killSound;
	public AudioClip timeStopSound;
	public AudioClip moneySound;
	public AudioClip declineSound;
	[Header("SceneChange")]
	public Color fadeColor;
	/// <summary>
	/// Alpha the fade image reaches after fadeTime seconds in ChangeScene.
	/// </summary>
	public float fadeAlpha;
	public float fadeTime;
	// Properties
	public Upgrade[] ActiveUpgrades => _upgrades.Active;
	public int NumActiveUpgrades => _upgrades.NumActive;
	public int[] UpgradeCategories => _upgrades.Categories;
	public Theme CurrentTheme => _theme;
	public GameMode CurrentMode => _mode;
	public WorldState State => _state;
	public bool TimeStopped => _timeStopped;
	public int Number => _number;
	public int Score => _score;
	public int Money => _money;
	public int Round => _round;
	// private
	private int _lives;
	private int _score;
	private int _money;
	private int _round;
	private int _nuts;
	private int _hits;
	private int _parachuters;
	private int _bounces;
	private int _number;		// World generation number
	private float _time;		// Total time for world
	private Theme _theme;
	private GameMode _mode;
	private Upgrades _upgrades;
	/// <summary>
	/// Static so it survives SceneManager.LoadScene; ChangeScene writes it and the next scene's
	/// World reads it in Start to index modes.
	/// </summary>
	private static GameModeType _GameMode;
	private AudioSource _source;
	private Material _groundMaterial;
	private ParticleSystem _particles;
	private Settings _settings;
	private Stats _stats;
	private WorldState _state;
	private BaseEventData _baseEvent;
	private AxisEventData _axisEvent;
	private Bloom _bloom;
	/// <summary>
	/// Shader property IDs for the ground colours, cached once in Awake.
	/// </summary>
	private int _varBottom;
	private int _varTop;
	/// <summary>
	/// Seconds left in the current time-stop. The divisor holds the total seconds granted to that
	/// stop, so their ratio is the clock fill. The total adds up stopped time across the whole run
	/// for an achievement.
	/// </summary>
	private float _timeStopTimeout;
	private float _timeStopDivisor;
	private float _timeStopTotal;
	private bool _timeStopped;
	/// <summary>
	/// Countdown to the next Talisman kill, restarted at 7 seconds after each kill that succeeds.
	/// </summary>
	private float _talismanTimeout;
	private float _shopTimeout;
	/// <summary>
	/// Position in upgradeRerolls and the current reroll price. DiceBag sets these to -1 and 0, so
	/// the first reroll is free and moves the index to 0.
	/// </summary>
	private int _shopRerollIndex;
	private int _shopReroll;
	private bool _pulseUI;
	private bool _manualBackPolling;

	// Remote Commands
	public void SetTheme(ThemeType theme_type) {
		for (int i=0; i<themes.Length; i++) {
			if (themes[i].type == theme_type) {
				_theme = themes[i];
				Configure(true);
				break;
			}
		}
	}

	/// <summary>
	/// Coroutine that fades fade_image up to fadeAlpha over fadeTime seconds while lowering the
	/// music volume scale, then loads the scene. Clamping time to fadeTime keeps the last lerp at
	/// exactly 1. With fadeTime 0.5, the volume scale falls from 0.5 to 0.
	/// </summary>
	public IEnumerator ChangeScene(string scene, Image fade_image, GameModeType mode) {
		Color fade_color = fadeColor;

		fade_color.a = 0.0f;
		fade_image.gameObject.SetActive(true);
		fade_image.color = fade_color;

		float time = 0.0f;

		while (time < fadeTime) {
			time += Time.deltaTime;

			if (time >= fadeTime)
				time = fadeTime;

			// Fade in
			fade_color.a = Mathf.Lerp(0.0f, fadeAlpha, time / fadeTime);
			fade_image.color = fade_color;
			// Fade out music
			music.SetVolumeScale(fadeTime - time);

			yield return null;
		}

		// finish fading
		fade_color.a = fadeAlpha;
		fade_image.color = fade_color;

		music.Configure(true);

		Platform.ClearHandlers();

		// Written before LoadScene so the new World's Start picks this mode.
		_GameMode = mode;
		SceneManager.LoadScene(scene);
	}

	public bool HasUpgrade(UpgradeType type) {
		return _upgrades.HasUpgrade(type);
	}

	/// <summary>
	/// Integer half of the active critters when PocketWatch is owned, for example 5 critters gives
	/// 2 extra seconds; 0 otherwise.
	/// </summary>
	public int ClockBonus() {
		if (!_upgrades.HasUpgrade(UpgradeType.PocketWatch))
			return 0;
		return critters.CountActive() / 2;
	}
		
	/// <summary>
	/// Buys the card in shop slot 0 to 2. A card costs coins if price.coins is positive, otherwise
	/// lives. The lives cost must leave at least one heart: with 2 lives, a price of 2 is refused.
	/// Then the upgrade's own rewards and slingshot effects apply, and the shop's money and lives
	/// displays refresh.
	/// </summary>
	public PurchaseResult PurchaseUpgrade(int index) {
		if (!_mode.enableMoney)
			return PurchaseResult.Unknown;
		if (index < 0 || index >= 3)
			return PurchaseResult.Unknown;

		int upgrade_index = (int)_upgrades.ShopUpgrades[index];
		Upgrade upgrade = upgrades[upgrade_index];
		UpgradePrice price = _upgrades.Prices[index];
		bool update_shop_money = false;
		bool update_shop_lives = false;

		if (price.coins > 0) {
			if (price.coins > _money) {
				if (_settings.Sound != SoundLevel.None)
					_source.PlayOneShot(declineSound, 0.5f);
				return PurchaseResult.Coins;
			}

			_money -= price.coins;
			update_shop_money = true;
		} else if (price.lifes > 0) {
			if (price.lifes >= _lives) {
				if (_settings.Sound != SoundLevel.None)
					_source.PlayOneShot(declineSound, 0.5f);
				return PurchaseResult.Lives;
			}

			// shop is true, so this loss triggers neither Aspirin nor PillBottle and the life
			// display does not pulse.
			UpdateLives(-price.lifes, true);
			update_shop_lives = true;
		}

		// When AddUpgrade reports true, prices of the cards still filled are redrawn;
		// UpgradeType.Count marks an empty slot and is skipped.
		if (_upgrades.AddUpgrade(upgrade)) {
			for (int i = 0; i < 3; i++) {
				if (_upgrades.ShopUpgrades[i] != UpgradeType.Count)
					gameUI.shop.SetCardPrice(i, _upgrades.Prices[i]);
			}
		}

		if (upgrade.lives > 0) {
			UpdateLives(upgrade.lives, true);
			update_shop_lives = true;
		}
		if (upgrade.coins > 0) {
			UpdateMoney(upgrade.coins, 0.5f);
			update_shop_money = true;
		}
		if (upgrade.points > 0)
			UpdateScore(upgrade.points);

		if (upgrade.type == UpgradeType.LotteryTicket) {
			// Adds the current money again, capped at 30: 12 becomes 24, 50 becomes 80.
			UpdateMoney(_money > 30 ? 30 : _money, 0.5f);
			update_shop_money = true;
		}

		if (upgrade.type == UpgradeType.ExcerciseBall || upgrade.type == UpgradeType.ExcerciseMat) {
			slingshot.AddBonusSpeed(3);
			slingshot.EnableUpgrade(upgrade.type);
		}
		if (upgrade.type == UpgradeType.RubberBand || upgrade.type == UpgradeType.RubberGlove) {
			slingshot.AddBonusTimeout(-0.1f);
			slingshot.EnableUpgrade(upgrade.type);
		}

		// Round 1 only happens during the starter shop opened by Reset, because Update raises the
		// round when a regular shop opens. One starter purchase therefore closes the shop and
		// starts play.
		if (_round == 1)
			CloseUpgrades();

		if (update_shop_money)
			gameUI.shop.SetMoney(_money, true);
		if (update_shop_lives)
			gameUI.shop.SetLives(_lives, true);

		if (_settings.Sound != SoundLevel.None)
			_source.PlayOneShot(upgradeSound[Random.Range(0, upgradeSound.Length)], 0.5f);

		return PurchaseResult.Success;
	}

	/// <summary>
	/// Pays the current reroll price, moves to the next price, redraws all three cards with
	/// animation and refreshes the shop. With upgradeRerolls {1,2,3}, successive rerolls cost 1, 2,
	/// 3, 5, 7. A price of 0 is free. Returns false if money mode is off or funds are short.
	/// </summary>
	public bool RerollUpgrades() {
		if (!_mode.enableMoney)
			return false;
		if (_shopReroll > _money) {
			if (_settings.Sound != SoundLevel.None)
				_source.PlayOneShot(declineSound, 0.5f);
			return false;
		}

		if (_shopReroll > 0)
			_money -= _shopReroll;

		_shopRerollIndex++;
		if (_shopRerollIndex < upgradeRerolls.Length)
			_shopReroll = upgradeRerolls[_shopRerollIndex];
		else
			_shopReroll += 2;

		_upgrades.Generate(ShopType.Regular, upgradeProbabilities);

		for (int i = 0; i < 3; i++) {
			if (_upgrades.ShopUpgrades[i] == UpgradeType.Count)
				gameUI.shop.SetEmpty(i);
			else
				gameUI.shop.SetCard(i, upgrades[(int)_upgrades.ShopUpgrades[i]], _theme.Cover(), _upgrades.Prices[i], true);
		}

		gameUI.shop.SetReroll(_shopReroll);
		gameUI.shop.SetMoney(_money, true);

		return true;
	}

	/// <summary>
	/// Leaves the shop and returns to Playing, restoring the in-game action set, status and HUD.
	/// </summary>
	public void CloseUpgrades() {
		if (Platform.HasSteamInput)
			SteamManager.SetActionSet(ActionSetType.InGame);

		SteamManager.SetStatusInGame(_theme.name, _mode.label, _round);

		gameUI.UpdateMode(_mode, _round);
		gameUI.ToggleGameUI(true);
		gameUI.HideShopUI();
		gameUI.UpdateMoney(_money, _pulseUI);
		// And done
		_state = WorldState.Playing;
	}

	/// <summary>
	/// Starts a fresh run. It zeroes counters and timers, rebuilds components, and in game worlds
	/// refreshes the HUD. Returns false when money mode opens the starter shop: the shop's state
	/// then replaces Playing, and callers such as Restart must not show the game HUD. Returns true
	/// otherwise.
	/// </summary>
	public bool Reset(bool rebuild) {
		_score = 0;
		_money = 0;
		_round = 1;
		_time = 0;
		_lives = startingLives;
		_nuts = 0;
		_hits = 0;
		_parachuters = 0;
		_bounces = 0;
		_state = WorldState.Playing;

		_timeStopTimeout = 0;
		_timeStopDivisor = 0;
		_timeStopTotal = 0;
		_timeStopped = false;

		_talismanTimeout = 7;
		_shopTimeout = upgradeTimeout;
		_shopRerollIndex = 0;
		_shopReroll = upgradeRerolls[0];

		// Weather may still be paused from a time-stop in the previous run.
		if (_particles != null)
			_particles.Play();

		// Raised on every reset and exposed as Number, so each run gets a new generation number.
		_number++;

		// Build things
		backdrop.Reset();
		// critters.Reset is skipped when rebuild is true.
		if (!rebuild)
			critters.Reset();
		flowers.Reset(FoliageType.Flower);
		grass.Reset(FoliageType.Grass);
		obstacles.Reset();
		slingshot.Reset();

		if (type != WorldType.Menu) {
			// Go into game mode
			if (Platform.HasSteamInput)
				SteamManager.SetActionSet(ActionSetType.InGame);
			if (Platform.HasGamepadInput)
				Platform.HasGamepadDisconnected = false;

			powerups.Reset();
			gameUI.UpdateLives(0, _lives, false, false);
			gameUI.UpdateScore(_score, false);
			gameUI.UpdateClock(false, 0);
			gameUI.UpdateMode(_mode, _round);

			if (_mode.enableRounds)
				SteamManager.SetStatusInGame(_theme.name, _mode.label, _round);
			else
				SteamManager.SetStatusInGame(_theme.name, _mode.label);

			if (_settings.Sound != SoundLevel.None)
				_source.PlayOneShot(startSound, 0.5f);

			if (_mode.enableMoney) {
				gameUI.UpdateMoney(_money, false);
				_upgrades.Reset();
				OpenUpgrades(ShopType.Starter, starterProbabilities, 0);
				return false;
			}
		}
		else if (Platform.HasSteamInput)
			SteamManager.SetActionSet(ActionSetType.MainMenu);

		return true;
	}

	/// <summary>
	/// Only leaves Paused or Modal. The clock returns to its fill ratio if a time-stop was running
	/// when the pause began.
	/// </summary>
	public void Resume() {
		if (_state == WorldState.Paused || _state == WorldState.Modal) {
			_state = WorldState.Playing;
			if (Platform.HasSteamInput)
				SteamManager.SetActionSet(ActionSetType.InGame);

			if (type != WorldType.Tutorial) {
				gameUI.TogglePauseUI(false, false);
				gameUI.ToggleGameUI(true);
				if (_timeStopped)
					gameUI.UpdateClock(_timeStopped, _timeStopTimeout / _timeStopDivisor);
				else
					gameUI.UpdateClock(_timeStopped, 0);
			}
		}
	}

	/// <summary>
	/// Only takes effect from Playing. Update passes Modal for the Steam overlay and Paused with
	/// disconnect true for a lost gamepad.
	/// </summary>
	public void Pause(WorldState state, bool disconnect) {
		if (_state == WorldState.Playing) {
			_state = state;
			if (Platform.HasSteamInput)
				SteamManager.SetActionSet(ActionSetType.MainMenu);

			if (type != WorldType.Tutorial) {
				gameUI.TogglePauseUI(true, disconnect);
				gameUI.ToggleGameUI(false);
				gameUI.UpdateClock(false, 0);
			}
		}
	}

	/// <summary>
	/// Hiding returns to Paused, not Playing, so backing out of the upgrade list lands in the pause
	/// menu.
	/// </summary>
	public void ToggleUpgrades(bool show) {
		if (show)
			_state = WorldState.Upgrade;
		else
			_state = WorldState.Paused;
		gameUI.ToggleUpgradeUI(show);
	}

	/// <summary>
	/// Draws three cards with the given rarities and shows the shop. The regular shop previews
	/// money plus the coming bonus, because Update adds the bonus to _money only after this call.
	/// ShowShopUI decides the resulting state.
	/// </summary>
	public void OpenUpgrades(ShopType type, float[] rarities, int bonus) {
		_upgrades.Generate(type, rarities);

		for (int i = 0; i < 3; i++) {
			if (_upgrades.ShopUpgrades[i] == UpgradeType.Count)
				gameUI.shop.SetEmpty(i);
			else
				gameUI.shop.SetCard(i, upgrades[(int)_upgrades.ShopUpgrades[i]], _theme.Cover(), _upgrades.Prices[i], false);
		}

		if (Platform.HasSteamInput)
			SteamManager.SetActionSet(ActionSetType.MainMenu);

		gameUI.shop.ConfigureShop(_round, type);
		gameUI.ToggleGameUI(false);

		if (type == ShopType.Regular) {
			// Preview the bonus next round for regular shop
			gameUI.shop.SetMoney(_money + bonus, false);
			gameUI.shop.SetLives(_lives, false);
			gameUI.shop.SetReroll(_shopReroll);
		}

		_state = gameUI.ShowShopUI(type, _round, _money, bonus);
	}

	public void SetShopping() {
		// Intermediate state for pausing the timer
		_state = WorldState.Shop;
	}

	public void Restart() {
		gameUI.TogglePauseUI(false, false);
		gameUI.ToggleOverUI(false);
		if (Reset(false))
			gameUI.ToggleGameUI(true);
	}

	/// <summary>
	/// Menu worlds keep no score. Platform.ReportScore receives both the old and the new total.
	/// </summary>
	public void UpdateScore(int score) {
		if (type == WorldType.Menu)
			return;

		int prev = _score;

		_score += score;
		Platform.ReportScore(prev, _score);
		gameUI.UpdateScore(_score, _pulseUI);
	}

	/// <summary>
	/// Ignored unless the mode enables money, except in the tutorial.
	/// </summary>
	public void UpdateMoney(int money, float volume) {
		if (!_mode.enableMoney && type != WorldType.Tutorial)
			return;

		if (_settings.Sound != SoundLevel.None)
			_source.PlayOneShot(moneySound, volume);

		_money += money;
		gameUI.UpdateMoney(_money, _pulseUI);
	}

	/// <summary>
	/// Applies a life change, plays its sound and updates the hearts. A loss during play triggers
	/// defensive upgrades. Reaching 0 ends the game.
	/// </summary>
	public void UpdateLives(int change, bool shop) {
		if (type == WorldType.Menu)
			return;

		if (_settings.Sound != SoundLevel.None) {
			if (change < 0)
				// Decrease
				_source.PlayOneShot(lifeSounds[0], 0.5f);
			else
				// Increase
				_source.PlayOneShot(lifeSounds[1], 0.5f);
		}

		if (type == WorldType.Tutorial && _lives == 1 && change < 0) {
			// Tutorial doesnt deduct last heart
			gameUI.PulseLife(0);
			return;
		}

		int prev = _lives;

		_lives += change;
		// Checked before clamping: going from 5 to 7 still grants Robust even if maxLives then
		// cuts lives back.
		if (prev < 6 && _lives >= 6)
			Platform.ReportAchievement(AchievementType.Robust, true);
		if (_lives < 0)
			_lives = 0;
		// Check for max
		else if (_lives > maxLives && !_upgrades.HasUpgrade(UpgradeType.Stethoscope))
			_lives = maxLives;

		if (prev != _lives)
			gameUI.UpdateLives(prev, _lives, true, _pulseUI && !shop);

		// Only a loss during play that leaves the player alive triggers Aspirin's kill-all and
		// PillBottle's stop of 1 + ClockBonus seconds.
		if (change < 0 && _lives > 0 && !shop) {
			if (_upgrades.HasUpgrade(UpgradeType.Aspirin)) {
				gameUI.PulseUpgrade(upgrades[(int)UpgradeType.Aspirin].effect);
				KillAll(0.25f);
			}
			if (_upgrades.HasUpgrade(UpgradeType.PillBottle))
				StopTime(1 + ClockBonus(), 0.25f, true);
		}

		// Game over: saves the game to local stats, reports it to the platform, posts the score
		// online only when sharing is on and the account is authenticated, then shows the over
		// screen with the stats position.
		if (_lives == 0) {
			// Game Over
			_state = WorldState.Over;
			if (Platform.HasSteamInput)
				SteamManager.SetActionSet(ActionSetType.MainMenu);

			Account account = Platform.CurrentAccount();
			HighScore score = new HighScore(account.Name, _score);
			int position = _stats.AddGame(_mode.name, score, _nuts, _hits, _bounces, (int)_time);

			// The third argument is true for any theme other than Park; the leaderboard name is
			// chosen by account type.
			Platform.ReportGame(_nuts, _parachuters, _theme.type != ThemeType.Park, score, _mode.leaderboardNames[(int)account.Type], _settings.ShareScores);

			if (_settings.ShareScores && account.Authenticated) {
				Coroutine route = StartCoroutine(Scoreboard.PostScore(gameUI.overScoreUI, _mode.name, account.ID, score));
				gameUI.overScoreUI.PostScore(route);
			}

			gameUI.SetGameStats(_score, _nuts, _time, position);
			gameUI.ToggleOverUI(true);
			gameUI.ToggleGameUI(false);
		}
	}

	public void UpdateNuts(int count) {
		_nuts += count;
	}

	public void UpdateBounces(int bounces) {
		// Keeps the best bounce count of the run, not a sum.
		_bounces = Mathf.Max(_bounces, bounces);
	}

	public void UpdateHits(bool parachuting) {
		_hits++;
		if (parachuting)
			_parachuters++;
	}

	/// <summary>
	/// BallCap fires all powerups on every kill. The critters result tells Update whether to
	/// restart the Talisman countdown; on failure it retries next frame.
	/// </summary>
	public bool KillRandom() {
		if (_upgrades.HasUpgrade(UpgradeType.BallCap))
			powerups.ActivateAll();

		return critters.KillRandom(upgrades[(int)UpgradeType.Talisman].effect, _upgrades.HasUpgrade(UpgradeType.Rosary) ? 2 : 0);
	}

	public int KillAll(float volume) {
		if (_settings.Sound != SoundLevel.None)
			_source.PlayOneShot(killSound, volume);

		if (_upgrades.HasUpgrade(UpgradeType.BallCap))
			powerups.ActivateAll();

		return critters.KillAll(_upgrades.HasUpgrade(UpgradeType.Rosary) ? 2 : 0);
	}

	/// <summary>
	/// Adds seconds to any running stop instead of replacing it, and plays the sound only when no
	/// stop is running. A 3 second stop with 1 second left, extended by 2, gives 3 of 5 and the
	/// clock shows 0.6. Weather particles pause until the stop ends.
	/// </summary>
	public void StopTime(int seconds, float volume, bool pills) {
		if (_timeStopTimeout <= 0 && _settings.Sound != SoundLevel.None)
			_source.PlayOneShot(timeStopSound, volume);

		_timeStopTimeout += seconds;
		_timeStopDivisor += seconds;
		_timeStopped = true;

		if (_particles != null)
			_particles.Pause();

		gameUI.ConfigureClock(pills);
		gameUI.UpdateClock(true, 1);
	}

	/// <summary>
	/// Plays at most one weather system and stops the others. _particles remembers the playing one
	/// so time-stops and resets can pause and resume it; it is null when weather is off, disabled
	/// in the tutorial, or on low-quality mobile.
	/// </summary>
	public void ConfigureWeather() {
		bool enabled = _settings.Weather;

		if (type == WorldType.Tutorial)
			enabled = false;
		if (enabled && Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low)
			enabled = false;

		if (!enabled || _theme.weather == ThemeWeatherType.None) {
			flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			_particles = null;
		}
		else if (_theme.weather == ThemeWeatherType.Rainy) {
			rainWeather.Play();
			_particles = rainWeather;
			flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
		else if (_theme.weather == ThemeWeatherType.Snowy) {
			snowWeather.Play();
			_particles = snowWeather;
			flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
		else if (_theme.weather == ThemeWeatherType.Flower) {
			flowerWeather.Play();
			_particles = flowerWeather;
			rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
	}

	/// <summary>
	/// Each Input System handler acts only in the performed phase, so started and canceled
	/// callbacks are ignored.
	/// </summary>
	public void OnNavigateAction(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandleNavigation(context.ReadValue<Vector2>());
	}

	public void OnSubmitAction(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		// Submit is sent as navigation with a zero vector.
		HandleNavigation(Vector2.zero);
	}

	public void OnBackAction(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandleBackPause();
	}

	public void OnPageLeftAction(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandlePageLeft();
	}

	public void OnPageRightAction(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandlePageRight();
	}

	public void OnMenuSecondary(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandleMenuSecondary();
	}

	public void OnMenuTertiary(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandleMenuTertiary();
	}

	public void OnSoundAction(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandleSound();
	}

	public void OnMusicAction(InputAction.CallbackContext context) {
		if (!context.performed)
			return;

		HandleMusic();
	}

	public void OnScreenshotAction(InputAction.CallbackContext context) {
	}

	/// <summary>
	/// Bloom follows the theme but is forced off on low-quality mobile; it does nothing if the
	/// volume had no Bloom override.
	/// </summary>
	private void ConfigureBloom() {
		if (_bloom == null)
			return;

		bool active = _theme.bloom;

		if (Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low)
			active = false;

		_bloom.active = active;
	}

	/// <summary>
	/// Applies the theme to sky, sun, ground and stump, configures weather and bloom, passes this
	/// world to each component, then sets up prompts and UI pulsing. Reset is called last so a run
	/// starts only after every component is configured.
	/// </summary>
	private void Configure(bool rebuild) {
		Camera.main.backgroundColor = _theme.skyColor;
		sun.useColorTemperature = true;
		sun.colorTemperature = _theme.sunTemperature;
		sun.intensity = _theme.sunIntensity;
		_groundMaterial.SetColor(_varBottom, _theme.groundBottomColor);
		_groundMaterial.SetColor(_varTop, _theme.groundTopColor);
		stump.sharedMesh = _theme.stumpMesh;

		ConfigureWeather();
		ConfigureBloom();

		backdrop.Configure(this, rebuild);
		clouds.Configure(this, rebuild);
		critters.Configure(this, rebuild);
		flowers.Configure(this, FoliageType.Flower, rebuild);
		grass.Configure(this, FoliageType.Grass, rebuild);
		obstacles.Configure(this, rebuild);
		slingshot.Configure(this);
		if (type == WorldType.Menu)
			SteamManager.SetStatusMenu();
		else {
			powerups.Configure(this);
			gameUI.Configure(this);
		}

		if (type == WorldType.Regular) {
			if (Platform.HasGamepadInput && _stats.IsBeginner())
				slingshot.ShowPrompt(true);
		}
		else if (type == WorldType.Tutorial) {
			slingshot.ShowPrompt(false);
			tutorial.Configure(this);
		}

		// UI pulse animations are disabled on low-quality mobile, except in the tutorial.
		_pulseUI = true;
		if (Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low && type != WorldType.Tutorial)
			_pulseUI = false;

		Reset(rebuild);
	}

	/// <summary>
	/// Per frame: polls Steam input when no Unity gamepad is present. Regular worlds in Playing
	/// also handle overlay and disconnect pauses, run time, Talisman, time-stop and shop timers. A
	/// Modal pause ends once the overlay closes.
	/// </summary>
	private void Update() {
		if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput)
			UpdateSteamInput();

		if (_manualBackPolling && Keyboard.current.escapeKey.wasPressedThisFrame)
			HandleBackPause();

		if (_state == WorldState.Over || type != WorldType.Regular)
			return;

		if (_state == WorldState.Playing) {
			if (SteamManager.OverlayOpen) {
				Pause(WorldState.Modal, false);
				return;
			}

			if (Platform.HasGamepadDisconnected) {
				Platform.HasGamepadDisconnected = false;
				Pause(WorldState.Paused, true);
				return;
			}

			// Run time keeps counting during a time-stop; the shop timer further down does not.
			_time += Time.deltaTime;

			if (_upgrades.HasUpgrade(UpgradeType.Talisman)) {
				_talismanTimeout -= Time.deltaTime;
				if (_talismanTimeout <= 0 && KillRandom())
					_talismanTimeout = 7;
			}

			if (_timeStopped) {
				_timeStopTimeout -= Time.deltaTime;
				_timeStopTotal += Time.deltaTime;
				if (_timeStopTotal >= 30)
					Platform.ReportAchievement(AchievementType.Timelord, true);

				// A stop ends when the countdown goes below zero. MovieTicket then slows obstacles
				// with an argument of 5, and weather resumes.
				if (_timeStopTimeout < 0) {
					_timeStopTimeout = 0;
					_timeStopDivisor = 0;
					_timeStopped = false;
					if (_upgrades.HasUpgrade(UpgradeType.MovieTicket))
						obstacles.GlobalSlow(5.0f);
					if (_particles != null)
						_particles.Play();

					gameUI.UpdateClock(false, 0);
				}
				else
					gameUI.UpdateClock(_timeStopped, _timeStopTimeout / _timeStopDivisor);
				// Returning here freezes the shop timer while time is stopped.
				return;
			}

			if (_mode.enableMoney) {
				_shopTimeout -= Time.deltaTime;
				gameUI.UpdateShopTimer(_shopTimeout / upgradeTimeout);
				if (_shopTimeout <= 0) {
					// Open shop
					if (_upgrades.HasUpgrade(UpgradeType.DiceBag)) {
						_shopRerollIndex = -1;
						_shopReroll = 0;
					} else {
						_shopRerollIndex = 0;
						_shopReroll = upgradeRerolls[0];
					}

					int bonus = 0;
					// Round 1 uses upgradeBonus[0]; rounds past the table reuse its last entry.
					if (_round <= upgradeBonus.Length)
						bonus = upgradeBonus[_round - 1];
					else
						bonus = upgradeBonus[upgradeBonus.Length - 1];

					OpenUpgrades(ShopType.Regular, upgradeProbabilities, bonus);
					_money += bonus;
					_round++;
					_shopTimeout = upgradeTimeout;
				}
			}
		}
		else if (_state == WorldState.Modal) {
			if (!SteamManager.OverlayOpen)
				Resume();
		}
	}

	/// <summary>
	/// Turns polled Steam actions into UI events. Only one direction is taken per frame, in the
	/// order up, down, left, right. Select first sends navigation with a zero vector, then submits
	/// the current selection. The move event is sent last, after the other actions have run.
	/// </summary>
	private void UpdateSteamInput() {
		if (!SteamManager.UpdateInput())
			return;

		bool is_directional = false;

		if (SteamManager.CheckAction(ActionType.MenuUp, false)) {
			_axisEvent.Reset();
			_axisEvent.moveDir = MoveDirection.Up;
			_axisEvent.moveVector = Vector2.up;
			is_directional = true;
		}
		else if (SteamManager.CheckAction(ActionType.MenuDown, false)) {
			_axisEvent.Reset();
			_axisEvent.moveDir = MoveDirection.Down;
			_axisEvent.moveVector = Vector2.down;
			is_directional = true;
		}
		else if (SteamManager.CheckAction(ActionType.MenuLeft, false)) {
			_axisEvent.Reset();
			_axisEvent.moveDir = MoveDirection.Left;
			_axisEvent.moveVector = Vector2.left;
			is_directional = true;
		}
		else if (SteamManager.CheckAction(ActionType.MenuRight, false)) {
			_axisEvent.Reset();
			_axisEvent.moveDir = MoveDirection.Right;
			_axisEvent.moveVector = Vector2.right;
			is_directional = true;
		}

		if (SteamManager.CheckAction(ActionType.MenuSelect, false)) {
			// Directional? This will move select to the current selected object
			HandleNavigation(Vector2.zero);

			_baseEvent.Reset();
			_baseEvent.selectedObject = EventSystem.current.currentSelectedGameObject;
			ExecuteEvents.Execute(_baseEvent.selectedObject, _axisEvent, ExecuteEvents.submitHandler);
		}
		if (SteamManager.CheckAction(ActionType.MenuBack, false))
			HandleBackPause();
		if (SteamManager.CheckAction(ActionType.MenuPageLeft, false))
			HandlePageLeft();
		if (SteamManager.CheckAction(ActionType.MenuPageRight, false))
			HandlePageRight();
		if (SteamManager.CheckAction(ActionType.MenuSecondary, false))
			HandleMenuSecondary();
		if (SteamManager.CheckAction(ActionType.MenuTertiary, false))
			HandleMenuTertiary();

		if (SteamManager.CheckAction(ActionType.Sound, false))
			HandleSound();
		if (SteamManager.CheckAction(ActionType.Music, false))
			HandleMusic();

		if (SteamManager.CheckAction(ActionType.Pause, false))
			HandleBackPause();

		if (is_directional) {
			HandleNavigation(_axisEvent.moveVector);

			_axisEvent.selectedObject = EventSystem.current.currentSelectedGameObject;
			ExecuteEvents.Execute(_axisEvent.selectedObject, _axisEvent, ExecuteEvents.moveHandler);
		}
	}

	/// <summary>
	/// Each Handle method sends the action to the main menu UI in Menu worlds and to the game UI
	/// otherwise.
	/// </summary>
	private void HandleNavigation(Vector2 direction) {
		if (type == WorldType.Menu)
			mainMenuUI.OnNavigateAction(direction);
		else
			gameUI.OnNavigateAction(direction);
	}

	private void HandlePageLeft() {
		if (type == WorldType.Menu)
			mainMenuUI.OnPageLeftAction();
		else
			gameUI.OnPageLeftAction();
	}

	private void HandlePageRight() {
		if (type == WorldType.Menu)
			mainMenuUI.OnPageRightAction();
		else
			gameUI.OnPageRightAction();
	}

	private void HandleMenuSecondary() {
		if (type == WorldType.Menu)
			mainMenuUI.OnMenuSecondaryAction();
		else
			gameUI.OnMenuSecondaryAction();
	}

	private void HandleMenuTertiary() {
		if (type == WorldType.Menu)
			mainMenuUI.OnMenuTertiaryAction();
		else
			gameUI.OnMenuTertiaryAction();
	}

	/// <summary>
	/// Back in the menu goes to the menu UI. In the tutorial it declines while paused and skips
	/// while playing. In Regular play it toggles pause, and from the upgrade list it returns to
	/// Paused.
	/// </summary>
	private void HandleBackPause() {
		if (type == WorldType.Menu) {
			mainMenuUI.OnBackAction();
			return;
		}

		if (type == WorldType.Tutorial) {
			if (_state == WorldState.Paused)
				tutorial.ButtonDecline();
			else if (_state == WorldState.Playing)
				tutorial.ButtonSkip();

			return;
		}

		if (_state == WorldState.Paused)
			Resume();
		else if (_state == WorldState.Playing)
			Pause(WorldState.Paused, false);
		else if (_state == WorldState.Upgrade)
			ToggleUpgrades(false);
	}

	/// <summary>
	/// Sound and music toggles exist only in game worlds.
	/// </summary>
	private void HandleSound() {
		if (type == WorldType.Menu)
			return;

		gameUI.ButtonSound();
		gameUI.soundButton.Animate(true, false);
	}

	private void HandleMusic() {
		if (type == WorldType.Menu)
			return;

		gameUI.ButtonMusic();
		gameUI.musicButton.Animate(true, false);
	}

	/// <summary>
	/// Falls back to the first theme if the saved theme is not found. The event data objects are
	/// reused by every Steam input frame.
	/// </summary>
	private void Start() {
		_theme = themes[0];
		_mode = modes[(int)_GameMode];

		_baseEvent = new BaseEventData(EventSystem.current);
		_axisEvent = new AxisEventData(EventSystem.current);

		// Load settings theme
		for (int i = 0; i < themes.Length; i++) {
			if (themes[i].type == _settings.Theme) {
				_theme = themes[i];
				break;
			}
		}

		Configure(false);
	}

	/// <summary>
	/// Runs before Start, so settings, stats, the upgrade tracker and the bloom override exist
	/// before Configure. The ground gets its own copy of the material, so theme colours never
	/// change the shared asset.
	/// </summary>
	private void Awake() {
		_source = GetComponent<AudioSource>();

		// Create and set "current" instances
		_settings = Settings.Instance;
		_stats = Stats.Instance;

		_particles = null;

		_groundMaterial = new Material(groundMaterial);
		_varBottom = Shader.PropertyToID("_Bottom");
		_varTop = Shader.PropertyToID("_Top");
		
		if (volume)
			volume.profile.TryGet(out _bloom);

		_upgrades = new Upgrades(this);

		_number = 0;
		_pulseUI = false;
		_manualBackPolling = false;

		ground.sharedMaterial = _groundMaterial;
	}
}
