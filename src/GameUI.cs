/*
 * Drives the in-game UI for the World given once to Configure, which registers for achievement
 * callbacks and resets every panel to hidden. Its public methods write HUD texts, optionally
 * pulsing them through ButtonUI.StartPulse, and show or hide the pause, upgrades, game over, round
 * over and shop panels. After a panel changes, SelectFirst picks a default button from the first
 * active panel in a fixed order, so gamepad players always land on a control. The button handlers
 * save Settings changes or call back into the World for purchases, rerolls, shopping and the
 * return to the menu scene.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// The game screen: the HUD, the sound and music buttons, and the pause, owned upgrades, game
/// over, round over and shop panels.
/// </summary>
public class GameUI : MonoBehaviour, IAchievementHandler
{
  [Header("HUD")]
  public GameObject hud;
  public GameObject[] components;    // Indexed by GameUIComponent
  public GameObject shopComponents;  // Money and shop timer
  public TextMeshProUGUI scoreText;
  public TextMeshProUGUI livesText;
  public TextMeshProUGUI moneyText;
  public TextMeshProUGUI modeText;
  public TextMeshProUGUI roundText;
  public TextMeshProUGUI clockText;
  public TextMeshProUGUI shopTimerText;
  public TextMeshProUGUI nutText;
  public TextMeshProUGUI nextNutText;
  public TextMeshProUGUI achievementText;
  public Image upgradeImage;
  /// <summary>
  /// One set of keyframes serves every text and image pulse on this screen.
  /// </summary>
  public PulseFrame[] pulse;
  /// <summary>
  /// The number of seconds that Flash keeps an achievement or upgrade image visible.
  /// </summary>
  public float flashTime;

  [Header("Buttons")]
  public ButtonUI pauseButton;
  public ButtonUI soundButton;
  public ButtonUI musicButton;
  public TextMeshProUGUI soundText;
  public TextMeshProUGUI musicText;

  [Header("Pause")]
  public GameObject pausePanel;
  public GameObject disconnectText;
  public ButtonUI resumeButton;
  public ButtonUI upgradesButton;

  [Header("Upgrades")]
  public GameObject upgradePanel;
  public TextMeshProUGUI upgradeNames;
  public TextMeshProUGUI upgradeCategories;
  public ButtonUI upgradesBackButton;

  [Header("Game Over")]
  public GameObject overPanel;
  public TextMeshProUGUI overScore;
  public TextMeshProUGUI overNuts;
  public TextMeshProUGUI overTime;
  public TextMeshProUGUI overPlace;
  public ScoreListUI overScoreUI;
  public ButtonUI overButton;

  [Header("Shop")]
  public ShopUI shop;
  public GameObject roundPanel;
  public TextMeshProUGUI roundOverText;
  public TextMeshProUGUI bonusText;
  public ButtonUI continueButton;

  [Header("Fading")]
  public Image fadeImage;

  private World _world;
  private Settings _settings;
  private string _clockName;

  //========================================================================
  public void Configure(World world)
  {
    // _world must be set first, because UpdateShopTimer and TogglePauseUI below read it.
    _world = world;
    Platform.AddAchievementHandler(this);

    // The tutorial has its own skip button and no shop timer until it shows coins
    pauseButton.gameObject.SetActive(world.type == WorldType.Regular);
    ToggleShopComponents(world.type == WorldType.Regular && world.CurrentMode.enableMoney);
    // A ratio of 1 shows the full timeout, so an upgradeTimeout of 10 shows "10s".
    UpdateShopTimer(1);
    ConfigureClock(false);
    UpdateSoundTexts();

    achievementText.gameObject.SetActive(false);
    upgradeImage.gameObject.SetActive(false);
    // Hides the pause panel with the disconnect text off; SelectFirst is not reached because show
    // is false.
    TogglePauseUI(false, false);
    ToggleOverUI(false);
    HideShopUI();
    // Runs last so the HUD and every component are visible once all panels are hidden.
    ToggleGameUI(true);
  }

  //========================================================================
  public void UpdateLives(int prev, int lives, bool animate, bool pulse)
  {
    // The text is always written, but it pulses only when animating, when a pulse is asked for,
    // and when the value actually changed.
    SetText(livesText, lives.ToString(), animate && pulse && prev != lives);
  }

  //========================================================================
  public void UpdateScore(int score, bool pulse)
  {
    SetText(scoreText, score.ToString(), pulse);
  }

  //========================================================================
  public void UpdateMoney(int money, bool pulse)
  {
    SetText(moneyText, money.ToString(), pulse);
  }

  //========================================================================
  public void ConfigureClock(bool pills)
  {
    // The chosen word becomes the prefix of the percentage written by UpdateClock.
    _clockName = pills ? "Pills" : "Stopped";
  }

  //========================================================================
  public void UpdateClock(bool stopped, float ratio)
  {
    clockText.gameObject.SetActive(stopped);
    // The cast truncates, so a ratio of 0.456 shows "Stopped 45%". The text is written even while
    // hidden.
    clockText.text = _clockName + " " + (int)(ratio * 100) + "%";
  }

  //========================================================================
  public void UpdateMode(GameMode mode, int round)
  {
    modeText.text = mode.label;
    roundText.gameObject.SetActive(mode.enableRounds);
    // The round number is written even when rounds are disabled and the text is hidden.
    roundText.text = round.ToString();
  }

  //========================================================================
  public void UpdateShopTimer(float ratio)
  {
    // Ceil rounds a partial second up: a ratio of 0.35 with a timeout of 10 gives 3.5, shown as
    // "4s". A ratio of 0 shows "0s".
    shopTimerText.text = Mathf.Ceil(ratio * _world.upgradeTimeout) + "s";
  }

  //========================================================================
  public void UpdateNuts(int current, int next, bool animate)
  {
    // Both values are NutType members passed as ints and shown by their enum names. Only the
    // current nut pulses.
    SetText(nutText, ((NutType)current).ToString(), animate);
    nextNutText.text = ((NutType)next).ToString();
  }

  //========================================================================
  public void ToggleGameUI(bool show)
  {
    hud.SetActive(show);
    for (int i = 0; i < components.Length; i++)
      components[i].SetActive(show);
  }

  //========================================================================
  public void ToggleGameUIComponent(bool show, GameUIComponent component, float delay)
  {
    // Each call runs its own coroutine, so overlapping calls apply in the order their delays end.
    StartCoroutine(ToggleComponent(show, component, delay));
  }

  //========================================================================
  public void ToggleShopComponents(bool show)
  {
    shopComponents.SetActive(show);
  }

  //========================================================================
  public void TogglePauseUI(bool show, bool disconnect)
  {
    pausePanel.SetActive(show);
    // The upgrade panel is always closed here, so showing or hiding the pause panel also leaves
    // the upgrade list.
    upgradePanel.SetActive(false);
    disconnectText.SetActive(disconnect);
    // The Upgrades button exists only in modes with money.
    upgradesButton.gameObject.SetActive(_world.CurrentMode.enableMoney);
    if (show)
      SelectFirst(false);
  }

  //========================================================================
  public void ToggleOverUI(bool show)
  {
    // The score list is cleared when the panel hides, not when it shows.
    if (!show)
      overScoreUI.Clear();
    overPanel.SetActive(show);
    if (show)
      SelectFirst(false);
  }

  //========================================================================
  public void ToggleUpgradeUI(bool show)
  {
    // The upgrade list replaces the pause panel, and hiding the list brings the pause panel back.
    pausePanel.SetActive(!show);
    upgradePanel.SetActive(show);

    if (show)
    {
      int[] counts = _world.UpgradeCategories;
      // Lists the names of the first NumActiveUpgrades entries, separated by commas.
      upgradeNames.text = string.Join(", ", _world.ActiveUpgrades.Take(_world.NumActiveUpgrades).Select(u => u.name));
      // Categories with a zero count are left out. Counts {2, 0, 1} list category 0 with 2 and
      // category 2 with 1.
      upgradeCategories.text = string.Join(", ", Enumerable.Range(0, counts.Length).Where(i => counts[i] > 0).Select(i => (UpgradeCategory)i + " " + counts[i]));
    }
    // Runs on hide as well, and then lands on the resume button because the pause panel is active
    // again.
    SelectFirst(false);
  }

  //========================================================================
  public WorldState ShowShopUI(ShopType type, int round, int money, int bonus)
  {
    // A starter shop opens at once, with no round over panel in between.
    if (type == ShopType.Starter)
    {
      shop.gameObject.SetActive(true);
      SelectFirst(false);
      return WorldState.Shop;
    }

    // A regular shop waits behind the round over panel until Continue
    roundOverText.text = "Round " + round + " over";
    // Round 3 with 40 money and a bonus of 10 shows "Round 3 over" and "+10 coins (50)".
    bonusText.text = "+" + bonus + " coins (" + (money + bonus) + ")";
    roundPanel.SetActive(true);
    SelectFirst(false);
    // The caller receives RoundOver here and Shop for a starter shop.
    return WorldState.RoundOver;
  }

  //========================================================================
  public void HideShopUI()
  {
    // Hides both stages of a regular shop, the round over panel and the shop itself.
    shop.gameObject.SetActive(false);
    roundPanel.SetActive(false);
  }

  //========================================================================
  public void PulseLife(int life)
  {
    // The lives are one text, so every life pulses it
    ButtonUI.StartPulse(this, livesText.transform, pulse);
  }

  //========================================================================
  public void PulseUpgrade(Sprite effect)
  {
    upgradeImage.sprite = effect;
    // The image stays on for flashTime while it pulses at the same time.
    StartCoroutine(Flash(upgradeImage.gameObject));
    ButtonUI.StartPulse(this, upgradeImage.transform, pulse);
  }

  //========================================================================
  public void SetGameStats(int score, int nuts, float time, int position)
  {
    overScore.text = score.ToString();
    overNuts.text = nuts.ToString();
    // 125.7 seconds shows "2:05": whole minutes, then seconds padded to two digits.
    overTime.text = (int)time / 60 + ":" + ((int)time % 60).ToString("00");
    // Position is the place among the local best scores, -1 when not among them
    overPlace.text = position > 0 ? "#" + position : "-";
  }

  //========================================================================
  public void DisableButtons(bool disable)
  {
    // Disabled buttons can still be selected, but their OnPointerClick and OnSubmit skip onClick.
    pauseButton.interactable = !disable;
    soundButton.interactable = !disable;
    musicButton.interactable = !disable;
  }

  //========================================================================
  public void AchievementCompleted(Achievement achievement)
  {
    achievementText.text = achievement.name;
    // The achievement name shows for flashTime and then hides.
    StartCoroutine(Flash(achievementText.gameObject));
  }

  //========================================================================
  public void OnNavigateAction(Vector2 direction)
  {
    // Moves go through the selected button, this only makes sure one is selected
    GameObject selected = EventSystem.current.currentSelectedGameObject;
    if (selected != null && selected.activeInHierarchy)
      return;

    // The tutorial does its own selection. Otherwise the always argument selects even without
    // gamepad input, because a navigation action was just used.
    if (_world.type == WorldType.Tutorial)
      _world.tutorial.Navigate();
    else
      SelectFirst(true);
  }

  //========================================================================
  public void OnPageLeftAction()
  {
    // Paging applies only to the score list on the game over panel.
    if (overPanel.activeSelf)
      overScoreUI.PageLeft();
  }

  //========================================================================
  public void OnPageRightAction()
  {
    if (overPanel.activeSelf)
      overScoreUI.PageRight();
  }

  //========================================================================
  public void OnMenuSecondaryAction()
  {
    // Rerolls only while the shop is open and its reroll button is shown. Animate(true, false)
    // pulses the button without selecting it.
    if (shop.gameObject.activeSelf && shop.rerollButton.gameObject.activeSelf)
    {
      shop.rerollButton.Animate(true, false);
      _world.RerollUpgrades();
    }
  }

  //========================================================================
  public void OnMenuTertiaryAction()
  {
    // The tertiary action closes the upgrade list from the Upgrade state. It opens the list only
    // from the pause panel, and only when the Upgrades button is shown.
    if (_world.State == WorldState.Upgrade)
      _world.ToggleUpgrades(false);
    else if (_world.State == WorldState.Paused && pausePanel.activeSelf && upgradesButton.gameObject.activeSelf)
      _world.ToggleUpgrades(true);
  }

  //========================================================================
  public void ButtonSound()
  {
    // Full, Minimal, None, then Full again
    _settings.Sound = _settings.Sound == SoundLevel.None ? SoundLevel.Full : _settings.Sound - 1;
    _settings.Save();
    UpdateSoundTexts();
  }

  //========================================================================
  public void ButtonMusic()
  {
    // The setting is flipped and saved before the music is reconfigured from it.
    _settings.SoundMusic = !_settings.SoundMusic;
    _settings.Save();
    // Configure(false) plays or stops by the setting
    _world.music.Configure(false);
    UpdateSoundTexts();
  }

  //========================================================================
  public void ButtonContinue()
  {
    // The round panel must be inactive before SelectFirst, otherwise Continue would be picked
    // again instead of the shop's first button.
    roundPanel.SetActive(false);
    _world.SetShopping();
    shop.gameObject.SetActive(true);
    SelectFirst(false);
  }

  //========================================================================
  public void ButtonCard(int index)
  {
    // A declined purchase leaves the card as it is
    if (_world.PurchaseUpgrade(index) == PurchaseResult.Success)
      shop.SetEmpty(index);
  }

  //========================================================================
  public void ButtonMenu()
  {
    // Passes the current mode type along with the fade image to the World's scene change.
    StartCoroutine(_world.ChangeScene("Menu", fadeImage, _world.CurrentMode.type));
  }

  //========================================================================
  private void UpdateSoundTexts()
  {
    // Shows the SoundLevel enum name, such as Full.
    soundText.text = _settings.Sound.ToString();
    musicText.text = _settings.SoundMusic ? "On" : "Off";
  }

  //========================================================================
  private void SetText(TextMeshProUGUI text, string value, bool pulse)
  {
    // The value is always written, and the pulse is optional.
    text.text = value;
    if (pulse)
      ButtonUI.StartPulse(this, text.transform, this.pulse);
  }

  //========================================================================
  private void SelectFirst(bool always)
  {
    ButtonUI button = null;

    // The first active panel in this order wins, so an open upgrade list takes focus before the
    // pause panel.
    if (upgradePanel.activeSelf)
      button = upgradesBackButton;
    else if (pausePanel.activeSelf)
      button = resumeButton;
    else if (overPanel.activeSelf)
      button = overButton;
    else if (roundPanel.activeSelf)
      button = continueButton;
    else if (shop.gameObject.activeSelf)
      button = shop.FirstButton();

    // Without always, selection happens only for gamepad input, so mouse players see no
    // preselected button.
    if (button != null && (always || Platform.HasGamepadInput))
      button.SelectAndClear();
  }

  //========================================================================
  private IEnumerator ToggleComponent(bool show, GameUIComponent component, float delay)
  {
    // Showing also activates the HUD so the component is not left under an inactive parent. Hiding
    // leaves the HUD on.
    yield return new WaitForSeconds(delay);

    if (show)
      hud.SetActive(true);
    for (int i = 0; i < components.Length; i++)
      if (component == GameUIComponent.All || (int)component == i)
        components[i].SetActive(show);
  }

  //========================================================================
  private IEnumerator Flash(GameObject target)
  {
    target.SetActive(true);
    yield return new WaitForSeconds(flashTime);
    // Overlapping calls on one target each hide it when their own time ends.
    target.SetActive(false);
  }

  //========================================================================
  private void Awake()
  {
    // Settings are cached here so that Configure's UpdateSoundTexts can read them.
    _settings = Settings.Instance;
  }
}
