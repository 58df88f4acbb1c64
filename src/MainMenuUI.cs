/*
 * Runs the main menu: pages cycled with page left and right, and at most one modal at a time,
 * tracked in _modal. Opening a modal hides the current page, and closing it shows the page again.
 * For gamepad players, the modal's entry in modalButtons is selected, or the page's remembered or
 * initial selection. Authentication runs on Start and again after the name and share modals are
 * answered, and its result can open one of those modals again. Theme, weather and render quality
 * changes are saved at once, and scene changes run through World.ChangeScene behind the fade
 * image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// The main menu: pages (Play, Settings) switched left and right, and modals (Name, Share, Reset,
/// Info, Quit) shown over them one at a time.
/// </summary>
public class MainMenuUI : MonoBehaviour, IAuthenticationHandler
{
  [Header("Components")]
  public World world;
  public MainMenuUIPage[] pages;

  [Header("Modals")]
  public GameObject[] modals;       // Indexed by MainMenuUIModal
  public ButtonUI[] modalButtons;   // Selected first in each modal
  public TMP_InputField nameInput;

  [Header("Texts")]
  public TextMeshProUGUI playerText;
  public TextMeshProUGUI themeText;
  public TextMeshProUGUI weatherText;
  public TextMeshProUGUI qualityText;

  [Header("Fading")]
  public Image fadeImage;

  private Settings _settings;
  /// <summary>
  /// None means no modal is open. Any other value indexes both modals and modalButtons.
  /// </summary>
  private MainMenuUIModal _modal = MainMenuUIModal.None;
  /// <summary>
  /// An index into pages that wraps in both directions.
  /// </summary>
  private int _page;

  //========================================================================
  public void AuthenticationCompleted(Account account)
  {
    // The platform calls this as the handler passed to Platform.Authenticate, and it shows the
    // account name.
    playerText.text = account.Name;
  }

  //========================================================================
  public void OnNavigateAction(Vector2 direction)
  {
    // Moves go through the selected button, this only makes sure one is selected
    GameObject selected = EventSystem.current.currentSelectedGameObject;
    if (selected != null && selected.activeInHierarchy)
      return;

    // With a modal open, its first button is selected; otherwise the page's selection is restored.
    if (_modal != MainMenuUIModal.None)
      modalButtons[(int)_modal].SelectAndClear();
    else
      SelectPage();
  }

  //========================================================================
  public void OnPageLeftAction()
  {
    // Adding pages.Length first keeps the value non-negative: with 2 pages, page 0 goes to (0 + 2
    // - 1) % 2 = 1.
    if (_modal == MainMenuUIModal.None)
      ShowPage((_page + pages.Length - 1) % pages.Length);
  }

  //========================================================================
  public void OnPageRightAction()
  {
    if (_modal == MainMenuUIModal.None)
      ShowPage((_page + 1) % pages.Length);
  }

  //========================================================================
  public void OnMenuSecondaryAction()
  {
    int current = ThemeIndex();

    // Next enabled theme, wrapping around
    for (int i = 1; i <= world.themes.Length; i++)
    {
      // Starting at i = 1 tries the next theme first. At i = themes.Length the index returns to
      // the current theme, so with no other theme enabled the current one is set again, and with
      // none enabled nothing changes.
      Theme theme = world.themes[(current + i) % world.themes.Length];
      if (theme.enabled)
      {
        _settings.Theme = theme.type;
        _settings.Save();
        world.SetTheme(theme.type);
        break;
      }
    }
    // The texts refresh whether or not the theme changed.
    UpdateTexts();
  }

  //========================================================================
  public void OnMenuTertiaryAction()
  {
    // The setting is saved before the world reconfigures its weather.
    _settings.Weather = !_settings.Weather;
    _settings.Save();
    world.ConfigureWeather();
    UpdateTexts();
  }

  //========================================================================
  public void OnBackAction()
  {
    // Back first closes a modal, then returns to the first page, and only on the first page asks
    // to quit.
    if (_modal != MainMenuUIModal.None)
      CloseModal();
    else if (_page != 0)
      ShowPage(0);
    else
      OpenModal(MainMenuUIModal.Quit);
  }

  //========================================================================
  public void ButtonPlay(GameModeType mode)
  {
    // The tutorial comes first until it has been seen; it has no shop, so it plays Endless
    if (_settings.TutorialSeen)
      ChangeScene("Game", mode);
    else
      ButtonTutorial();
  }

  //========================================================================
  public void ButtonTutorial()
  {
    // The tutorial always uses Endless, whatever mode was asked for.
    ChangeScene("Tutorial", GameModeType.Endless);
  }

  //========================================================================
  public void ButtonQuality()
  {
    // Takes effect in the next scene
    _settings.RenderQuality = (QualityLevel)(((int)_settings.RenderQuality + 1) % 3);
    // Cycles through three values: 2 + 1 wraps to 0.
    _settings.Save();
    UpdateTexts();
  }

  //========================================================================
  public void ButtonNameOk()
  {
    // Input that is blank after trimming is ignored, and the modal stays open.
    string player = nameInput.text.Trim();
    if (player.Length == 0)
      return;

    // The name is set before authenticating again, so the retry has it.
    Platform.SetName(player);
    CloseModal();
    Authenticate();
  }

  //========================================================================
  public void ButtonShare(bool share)
  {
    _settings.ShareScores = share;
    // Records that the question was answered, whatever the choice was.
    _settings.ShareAnswered = true;
    _settings.Save();
    CloseModal();
    Authenticate();
  }

  //========================================================================
  public void ButtonResetYes()
  {
    // Stats are reset before the modal closes.
    Stats.Instance.Reset();
    CloseModal();
  }

  //========================================================================
  public void ButtonQuitYes()
  {
    Application.Quit();
  }

  //========================================================================
  public void OpenModal(MainMenuUIModal modal)
  {
    // Closes any open modal first, which also re-shows the page; the next line hides it again.
    CloseModal();
    _modal = modal;
    pages[_page].pageUI.Show(false, pages[_page].name);
    modals[(int)modal].SetActive(true);

    if (modal == MainMenuUIModal.Name)
      nameInput.text = Platform.CurrentAccount().Name ?? "";
    if (Platform.HasGamepadInput)
      modalButtons[(int)modal].SelectAndClear();
  }

  //========================================================================
  public void CloseModal()
  {
    // Returning here also keeps None from being used as an index into modals.
    if (_modal == MainMenuUIModal.None)
      return;

    modals[(int)_modal].SetActive(false);
    _modal = MainMenuUIModal.None;
    // Re-shows the page and, with gamepad input, restores its selection.
    ShowPage(_page);
  }

  //========================================================================
  private void ChangeScene(string scene, GameModeType mode)
  {
    // The fade shows once a scene change has begun
    if (!fadeImage.gameObject.activeSelf)
      StartCoroutine(world.ChangeScene(scene, fadeImage, mode));
  }

  //========================================================================
  private void Authenticate()
  {
    // Passing this lets the platform report the account through AuthenticationCompleted.
    AuthenticationResult result = Platform.Authenticate(this);

    // Any other result opens no modal.
    if (result == AuthenticationResult.ScoreSharing)
      OpenModal(MainMenuUIModal.Share);
    else if (result == AuthenticationResult.Name)
      OpenModal(MainMenuUIModal.Name);
  }

  //========================================================================
  private void ShowPage(int page)
  {
    // Remember where the player was on the page being left
    GameObject selected = EventSystem.current.currentSelectedGameObject;
    // The selection is remembered only when actually leaving a page. Re-showing the same page, as
    // after closing a modal, keeps the earlier memory.
    if (page != _page && selected != null && selected.activeInHierarchy)
      pages[_page].lastSelection = selected;

    _page = page;
    // Every page gets Show, and only the chosen one gets true.
    for (int i = 0; i < pages.Length; i++)
      pages[i].pageUI.Show(i == page, pages[i].name);

    if (Platform.HasGamepadInput)
      SelectPage();
  }

  //========================================================================
  private void SelectPage()
  {
    // The remembered selection wins only while it is still active; otherwise the page's initial
    // selection is used.
    GameObject target = pages[_page].lastSelection;
    if (target == null || !target.activeInHierarchy)
      target = pages[_page].initialSelection;

    // Clearing first makes the select handlers run even when the target is already selected.
    EventSystem.current.SetSelectedGameObject(null);
    EventSystem.current.SetSelectedGameObject(target);
  }

  //========================================================================
  private int ThemeIndex()
  {
    // As World.Start does, an unknown theme falls back to the first
    for (int i = 0; i < world.themes.Length; i++)
      if (world.themes[i].type == _settings.Theme)
        return i;

    return 0;
  }

  //========================================================================
  private void UpdateTexts()
  {
    // Uses the same fallback, so an unknown saved theme shows the first theme's name.
    themeText.text = world.themes[ThemeIndex()].name;
    weatherText.text = _settings.Weather ? "On" : "Off";
    qualityText.text = _settings.RenderQuality.ToString();
  }

  //========================================================================
  private void Start()
  {
    // The page and texts are set up before authentication, which may open a modal over them.
    ShowPage(0);
    UpdateTexts();
    Authenticate();
  }

  //========================================================================
  private void Awake()
  {
    // Cached before Start, because ShowPage, UpdateTexts and the button handlers all use it.
    _settings = Settings.Instance;
  }
}
