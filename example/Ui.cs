// The scenes' UI objects as the Unity editor holds them: canvases, texts and ButtonUI buttons bound to their handlers.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public static class Ui
{
  /// <summary>
  /// One shared array: every button, the game UI and the shop get this same instance, so editing a
  /// frame changes them all. The scale rises from 1 to 1.15 at 0.08 s and is back to 1 at 0.2 s.
  /// </summary>
  static readonly PulseFrame[] Pulse =
  {
    new PulseFrame { scale = 1, time = 0 },
    new PulseFrame { scale = 1.15f, time = 0.08f },
    new PulseFrame { scale = 1, time = 0.2f },
  };

  //========================================================================
  public static GameUI BuildGameUI(World world)
  {
    // Every element below is a child of this canvas, and UI draws later siblings over earlier
    // ones. That is why the fade image is added last.
    GameObject canvas = Canvas("GameCanvas");
    GameUI ui = canvas.AddComponent<GameUI>();
    Transform root = canvas.transform;
    ui.pulse = Pulse;
    ui.flashTime = 3;

    // HUD; its components in GameUIComponent order: Lives, Scoreboard, Nuts
    ui.hud = Node("HUD", root);
    Transform hud = ui.hud.transform;
    GameObject lives = Node("LivesGroup", hud), score = Node("ScoreGroup", hud), nuts = Node("NutsGroup", hud);
    ui.components = new[] { lives, score, nuts };
    ui.livesText = Text("Lives", lives.transform);
    ui.scoreText = Text("Score", score.transform);
    ui.modeText = Text("Mode", score.transform);
    ui.roundText = Text("Round", score.transform);
    ui.nutText = Text("Nut", nuts.transform);
    ui.nextNutText = Text("NextNut", nuts.transform);
    ui.shopComponents = Node("ShopGroup", hud);
    ui.moneyText = Text("Money", ui.shopComponents.transform);
    ui.shopTimerText = Text("ShopTimer", ui.shopComponents.transform);
    ui.clockText = Text("Clock", hud);
    // Pause always shows its prompt and answers the Pause action. Buttons built without these
    // arguments get an Indicator prompt and MenuSelect.
    ui.pauseButton = Button("Pause", hud, () => world.Pause(WorldState.Paused, false), ButtonUIPrompt.Always, ActionType.Pause);

    // Sound and Music hang from the canvas rather than the HUD, and each setting's text is a child
    // of its button.
    ui.soundButton = Button("Sound", root, ui.ButtonSound, ButtonUIPrompt.Always, ActionType.Sound);
    ui.soundText = Text("SoundSetting", ui.soundButton.transform);
    ui.musicButton = Button("Music", root, ui.ButtonMusic, ButtonUIPrompt.Always, ActionType.Music);
    ui.musicText = Text("MusicSetting", ui.musicButton.transform);
    ui.achievementText = Text("Achievement", root);
    ui.upgradeImage = Picture("UpgradeEffect", root);

    ui.pausePanel = Node("PausePanel", root);
    Transform pause = ui.pausePanel.transform;
    Text("PauseTitle", pause, "Paused");
    ui.disconnectText = Text("Disconnected", pause, "Controller disconnected").gameObject;
    ui.resumeButton = Button("Resume", pause, world.Resume);
    ButtonUI restart = Button("Restart", pause, world.Restart);
    ui.upgradesButton = Button("Upgrades", pause, () => world.ToggleUpgrades(true), ButtonUIPrompt.Always, ActionType.MenuTertiary);
    // The pause buttons link top to bottom as Resume, Restart, Upgrades, Menu. The Menu button is
    // not stored in ui and exists only in this chain.
    Chain(false, ui.resumeButton, restart, ui.upgradesButton, Button("Menu", pause, ui.ButtonMenu));

    ui.upgradePanel = Node("UpgradesPanel", root);
    ui.upgradeNames = Text("OwnedUpgrades", ui.upgradePanel.transform);
    ui.upgradeCategories = Text("OwnedCategories", ui.upgradePanel.transform);
    ui.upgradesBackButton = Button("UpgradesBack", ui.upgradePanel.transform, () => world.ToggleUpgrades(false));

    ui.overPanel = Node("OverPanel", root);
    Transform over = ui.overPanel.transform;
    Text("OverTitle", over, "Game over");
    ui.overScore = Text("FinalScore", over);
    ui.overNuts = Text("FinalNuts", over);
    ui.overTime = Text("FinalTime", over);
    ui.overPlace = Text("Place", over);
    ui.overScoreUI = Node("GlobalScores", over).AddComponent<ScoreListUI>();
    ui.overScoreUI.status = Text("GlobalStatus", ui.overScoreUI.transform);
    // There is one row per Scoreboard.PageSize entry, named from Global1 upward.
    ui.overScoreUI.rows = new TextMeshProUGUI[Scoreboard.PageSize];
    for (int i = 0; i < ui.overScoreUI.rows.Length; i++)
      ui.overScoreUI.rows[i] = Text("Global" + (i + 1), ui.overScoreUI.transform);
    // This Restart shares its name with the pause panel's Restart but sits under the over panel.
    ui.overButton = Button("Restart", over, world.Restart);
    Chain(true, ui.overButton, Button("Menu", over, ui.ButtonMenu));

    ui.roundPanel = Node("RoundPanel", root);
    ui.roundOverText = Text("RoundOver", ui.roundPanel.transform);
    ui.bonusText = Text("RoundBonus", ui.roundPanel.transform);
    ui.continueButton = Button("Continue", ui.roundPanel.transform, ui.ButtonContinue);

    // The shop is built before the fade, so the fade stays the canvas's last child.
    ui.shop = BuildShop(world, ui, root);
    ui.fadeImage = Fade(root);
    return ui;
  }

  //========================================================================
  public static MainMenuUI BuildMenuUI(World world)
  {
    // The layout matches the game UI: a root canvas carries the UI component, and the fade is
    // added last.
    GameObject canvas = Canvas("MenuCanvas");
    MainMenuUI ui = canvas.AddComponent<MainMenuUI>();
    Transform root = canvas.transform;
    ui.world = world;
    ui.playerText = Text("Player", root);

    PageUI play = Page("PlayPage", root);
    ButtonUI endless = Button("Endless", play.transform, () => ui.ButtonPlay(GameModeType.Endless));
    Chain(false, endless, Button("Scavenger", play.transform, () => ui.ButtonPlay(GameModeType.Scavenger)),
      Button("Tutorial", play.transform, ui.ButtonTutorial));

    PageUI settings = Page("SettingsPage", root);
    Transform page = settings.transform;
    // Theme and Weather answer MenuSecondary and MenuTertiary and always show their prompts;
    // Quality uses the defaults.
    ButtonUI theme = Button("Theme", page, ui.OnMenuSecondaryAction, ButtonUIPrompt.Always, ActionType.MenuSecondary);
    ui.themeText = Text("ThemeSetting", theme.transform);
    ButtonUI weather = Button("Weather", page, ui.OnMenuTertiaryAction, ButtonUIPrompt.Always, ActionType.MenuTertiary);
    ui.weatherText = Text("WeatherSetting", weather.transform);
    ButtonUI quality = Button("Quality", page, ui.ButtonQuality);
    ui.qualityText = Text("QualitySetting", quality.transform);
    Chain(false, theme, weather, quality,
      Button("Name", page, () => ui.OpenModal(MainMenuUIModal.Name)),
      Button("Share", page, () => ui.OpenModal(MainMenuUIModal.Share)),
      Button("Reset", page, () => ui.OpenModal(MainMenuUIModal.Reset)),
      Button("Info", page, () => ui.OpenModal(MainMenuUIModal.Info)));

    // initialSelection is the Endless button for Play and the Theme button for Settings.
    ui.pages = new[]
    {
      new MainMenuUIPage { name = "Play", pageUI = play, initialSelection = endless.gameObject },
      new MainMenuUIPage { name = "Settings", pageUI = settings, initialSelection = theme.gameObject },
    };

    // Both arrays are sized by MainMenuUIModal.None, so None must follow every real modal and each
    // modal's int value is its slot. A value at or past None would index out of range.
    ui.modals = new GameObject[(int)MainMenuUIModal.None];
    ui.modalButtons = new ButtonUI[(int)MainMenuUIModal.None];
    // Name and Info are built by Modal directly and store their single button; Share, Reset and
    // Quit go through Choice.
    Transform modal = Modal(ui, MainMenuUIModal.Name, "Enter your name");
    ui.nameInput = Node("NameInput", modal).AddComponent<TMP_InputField>();
    ui.modalButtons[(int)MainMenuUIModal.Name] = Button("NameOk", modal, ui.ButtonNameOk);
    // Share passes true for Yes and false for No; Reset and Quit simply close the modal on No.
    Choice(ui, MainMenuUIModal.Share, "Share your scores online?", () => ui.ButtonShare(true), () => ui.ButtonShare(false));
    Choice(ui, MainMenuUIModal.Reset, "Reset all stats?", ui.ButtonResetYes, ui.CloseModal);
    modal = Modal(ui, MainMenuUIModal.Info, "Fling nuts at the critters before they cross the park.");
    ui.modalButtons[(int)MainMenuUIModal.Info] = Button("InfoOk", modal, ui.CloseModal);
    Choice(ui, MainMenuUIModal.Quit, "Quit the game?", ui.ButtonQuitYes, ui.CloseModal);

    ui.fadeImage = Fade(root);
    return ui;
  }

  //========================================================================
  public static void BuildTutorialUI(World world, Tutorial tutorial)
  {
    // world.gameUI must already exist, because the fade is read from it at the end; on a menu
    // world it is never built.
    Transform root = Canvas("TutorialCanvas").transform;
    tutorial.text = Text("Tutorial", root);
    // Skip answers MenuBack and always shows its prompt; only its GameObject is kept.
    tutorial.skipButton = Button("Skip", root, tutorial.ButtonSkip, ButtonUIPrompt.Always, ActionType.MenuBack).gameObject;

    tutorial.skipFrame = Node("SkipFrame", root);
    Text("SkipQuestion", tutorial.skipFrame.transform, "Skip the tutorial?");
    // Yes sits left of No, and the frame starts hidden.
    ButtonUI yes = Button("SkipYes", tutorial.skipFrame.transform, tutorial.ButtonSkipConfirmed);
    tutorial.skipNo = Button("SkipNo", tutorial.skipFrame.transform, tutorial.ButtonDecline);
    Chain(true, yes, tutorial.skipNo);
    tutorial.skipFrame.SetActive(false);

    tutorial.buttons = Node("ModeButtons", root);
    Text("ModeQuestion", tutorial.buttons.transform, "Choose a mode");
    // Only the Endless button is stored, as playButton; Scavenger exists only in the chain.
    tutorial.playButton = Button("Endless", tutorial.buttons.transform, tutorial.ButtonEndless);
    Chain(true, tutorial.playButton, Button("Scavenger", tutorial.buttons.transform, tutorial.ButtonScavenger));
    tutorial.buttons.SetActive(false);

    // The scene's one fade, made with its game screen
    tutorial.fadeImage = world.gameUI.fadeImage;
  }

  //========================================================================
  static ShopUI BuildShop(World world, GameUI ui, Transform parent)
  {
    ShopUI shop = Node("Shop", parent).AddComponent<ShopUI>();
    Transform root = shop.transform;
    shop.pulse = Pulse;
    shop.title = Text("ShopTitle", root);
    shop.money = Text("ShopMoney", root);
    shop.lives = Text("ShopLives", root);

    // The row's size of 3 also sizes cards and prices, so all three arrays stay index-aligned.
    ButtonUI[] row = new ButtonUI[3];
    shop.cards = new Card[row.Length];
    shop.prices = new TextMeshProUGUI[row.Length];
    for (int i = 0; i < row.Length; i++)
    {
      // Each pass needs its own copy because every lambda shares a for loop's variable. Without
      // it, each card's click would see i after the loop, which is 3, and ButtonCard(3) would run
      // for all three cards.
      int index = i;
      string name = "Card" + i;
      row[i] = Button(name, root, () => ui.ButtonCard(index));
      Transform card = row[i].transform;
      // One border for each rarity: Common, Uncommon, Rare
      shop.cards[i] = new Card
      {
        gameObject = card.gameObject,
        title = Text(name + "Title", card),
        description = Text(name + "Description", card),
        cover = Picture(name + "Cover", card),
        borders = new[] { Picture(name + "Common", card), Picture(name + "Uncommon", card), Picture(name + "Rare", card) },
      };
      // Each card's price text sits on the card but is held in prices, not in Card.
      shop.prices[i] = Text(name + "Price", card);
    }

    shop.rerollButton = Button("Reroll", root, () => world.RerollUpgrades(), ButtonUIPrompt.Always, ActionType.MenuSecondary);
    shop.rerollCost = Text("RerollCost", shop.rerollButton.transform);
    shop.doneButton = Button("Done", root, world.CloseUpgrades);
    // Cards link left to right and Reroll links to Done. Every card then moves down to Done, and
    // both Reroll and Done move up to the first card. Across chains set only left and right, so
    // these up and down links overwrite nothing.
    Chain(true, row);
    Chain(true, shop.rerollButton, shop.doneButton);
    foreach (ButtonUI card in row)
      card.down = shop.doneButton;
    shop.rerollButton.up = shop.doneButton.up = row[0];
    return shop;
  }

  //========================================================================
  // A modal in MainMenuUIModal order, hidden until opened
  static Transform Modal(MainMenuUI ui, MainMenuUIModal kind, string text)
  {
    // Modals are children of the canvas itself, named after the kind, as in NameModal, and stored
    // at the kind's int value.
    GameObject modal = ui.modals[(int)kind] = Node(kind + "Modal", ui.transform);
    Text(kind + "Text", modal.transform, text);
    modal.SetActive(false);
    return modal.transform;
  }

  //========================================================================
  static void Choice(MainMenuUI ui, MainMenuUIModal kind, string text, UnityAction yes, UnityAction no)
  {
    Transform modal = Modal(ui, kind, text);
    // Yes is built but not stored; only No goes into modalButtons.
    ButtonUI button = Button(kind + "Yes", modal, yes);
    // No is selected first
    ui.modalButtons[(int)kind] = Button(kind + "No", modal, no);
    Chain(true, button, ui.modalButtons[(int)kind]);
  }

  //========================================================================
  static PageUI Page(string name, Transform parent)
  {
    // Every page gets an empty title text named Page.
    PageUI page = Node(name, parent).AddComponent<PageUI>();
    page.title = Text("Page", page.transform);
    return page;
  }

  //========================================================================
  static ButtonUI Button(string name, Transform parent, UnityAction click, ButtonUIPrompt prompt = ButtonUIPrompt.Indicator, ActionType action = ActionType.MenuSelect)
  {
    // Each button gets an Image background with its own new 1×1 sprite, the shared pulse, and a
    // child prompt image named after the button plus Prompt.
    ButtonUI button = Node(name, parent).AddComponent<ButtonUI>();
    button.gameObject.AddComponent<Image>().sprite = Sprite();
    button.onClick.AddListener(click);
    button.pulse = Pulse;
    button.prompt = prompt;
    button.promptAction = action;
    button.promptImage = Picture(name + "Prompt", button.transform);
    return button;
  }

  //========================================================================
  // Neighbours for moves, across (left/right) or down (up/down)
  static void Chain(bool across, params ButtonUI[] buttons)
  {
    // Links each neighbouring pair both ways; with fewer than two buttons nothing is set, and
    // links on the other axis are left as they were. Across with A, B, C gives A.right = B, B.left
    // = A, B.right = C and C.left = B.
    for (int i = 1; i < buttons.Length; i++)
    {
      if (across)
      {
        buttons[i - 1].right = buttons[i];
        buttons[i].left = buttons[i - 1];
      }
      else
      {
        buttons[i - 1].down = buttons[i];
        buttons[i].up = buttons[i - 1];
      }
    }
  }

  //========================================================================
  static GameObject Canvas(string name)
  {
    // A null parent makes the canvas a scene root.
    GameObject canvas = Node(name, null);
    canvas.AddComponent<Canvas>();
    return canvas;
  }

  //========================================================================
  static GameObject Node(string name, Transform parent)
  {
    // The RectTransform is given at construction, so the node is a UI element from the start;
    // setting transform.parent keeps its world position.
    GameObject node = new GameObject(name, typeof(RectTransform));
    node.transform.parent = parent;
    return node;
  }

  //========================================================================
  static TextMeshProUGUI Text(string name, Transform parent, string text = "")
  {
    TextMeshProUGUI label = Node(name, parent).AddComponent<TextMeshProUGUI>();
    // Labels made without text start empty.
    label.text = text;
    return label;
  }

  //========================================================================
  static Image Picture(string name, Transform parent)
  {
    Image image = Node(name, parent).AddComponent<Image>();
    image.sprite = Sprite();
    return image;
  }

  //========================================================================
  // Hidden until World.ChangeScene fades the screen
  static Image Fade(Transform parent)
  {
    Image fade = Picture("Fade", parent);
    fade.gameObject.SetActive(false);
    return fade;
  }

  //========================================================================
  static Sprite Sprite()
  {
    // Each call makes a new 1×1 texture and a sprite covering it, with its pivot at the
    // bottom-left corner, so no two images share a sprite.
    return UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
  }
}
