// The data the Unity editor holds in the scenes' inspectors: themes, modes, upgrades, tutorial texts.
using UnityEngine;
using static UpgradeCategory;
using static UpgradeRarity;

/// <summary>
/// Turns compact tuple tables into the game's Theme, GameMode, Upgrade and tutorial objects. Each
/// row's index is cast to the matching enum value, so a table's row order must follow its enum's
/// order, and inserting a row shifts every later one. Hex, used throughout, masks each byte out of
/// a 24-bit value: 0x102030 gives red 16/255, green 32/255 and blue 48/255, with alpha always 1.
/// The masks drop any bits above the low 24.
/// </summary>
public static class Content
{
  // Placeholder art and sound
  public static Color Hex(uint rgb) => new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1f);
  /// <summary>
  /// A sprite over the whole 1x1 texture, with its pivot at Vector2.zero, the bottom-left corner;
  /// each call makes a new texture.
  /// </summary>
  public static Sprite NewSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
  /// <summary>
  /// The cast to Shader picks the constructor taking a Shader, since a bare null would be ambiguous
  /// against the constructor taking a Material.
  /// </summary>
  public static Material NewMaterial() => new Material((Shader)null);
  /// <summary>
  /// Length in samples is seconds times 44100, truncated: 0.5 s gives 22050 mono samples at 44100
  /// Hz, and the final false makes a clip that is not streamed.
  /// </summary>
  public static AudioClip NewClip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

  /// <summary>
  /// Fills every slot with its own new Mesh, so no two entries share one; a count of 0 returns an
  /// empty array, and a negative count throws when the array is created.
  /// </summary>
  public static Mesh[] NewMeshes(int count)
  {
    Mesh[] meshes = new Mesh[count];
    for (int i = 0; i < count; i++)
      meshes[i] = new Mesh();
    return meshes;
  }

  /// <summary>
  /// Two color keys, from at time 0 and to at time 1, with alpha held at 1 at both ends, so
  /// evaluating at 0.5 gives the even blend of the two colors, fully opaque.
  /// </summary>
  public static Gradient Ramp(Color from, Color to)
  {
    Gradient gradient = new Gradient();
    gradient.SetKeys(new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 1) },
                     new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
    return gradient;
  }

  //========================================================================
  // Themes in ThemeType order. Hats, scarves and boots by chance; a skyline for the cities.
  static readonly (ThemeWeatherType weather, uint sky, uint hill, uint tree, uint grass, uint flower, uint soil,
                   float kelvin, int layers, int trees, float hat, float scarf, float boots, bool skyline)[] ThemeTable =
  {
    (ThemeWeatherType.None,   0x8fd3f4, 0x7cc26b, 0x3f8a3a, 0x6cbf4a, 0xf4d03f, 0x8b5a2b, 6500, 3, 10, 0.0f, 0.0f, 0.0f, false), // Park
    (ThemeWeatherType.Rainy,  0x9fb4c7, 0x7f9c7a, 0x4e6e4a, 0x6f9a5a, 0xd35f8d, 0x6e5a48, 7500, 2, 8,  0.4f, 0.3f, 0.0f, true),  // France
    (ThemeWeatherType.Snowy,  0xcfe3f0, 0xe8f0f4, 0x2f5d46, 0xdfe9ee, 0xc0392b, 0x7d6b5d, 8000, 3, 12, 0.5f, 0.6f, 0.4f, false), // Canada
    (ThemeWeatherType.Flower, 0xf8d7e3, 0x9cc59a, 0xf2a7c3, 0x86c06c, 0xffb7d5, 0x7a5230, 6000, 3, 10, 0.2f, 0.0f, 0.0f, false), // Japan
    (ThemeWeatherType.None,   0xf6e3b4, 0x8bb174, 0x4f7942, 0x7fb35c, 0xe74c3c, 0x8a6642, 5500, 4, 8,  0.3f, 0.0f, 0.0f, true),  // China
    (ThemeWeatherType.None,   0xa8dcef, 0x5fa36a, 0x2e7d4f, 0x5cb85c, 0xf39c12, 0x7b4b2a, 6200, 3, 12, 0.2f, 0.2f, 0.0f, true),  // Taiwan
    (ThemeWeatherType.None,   0xf3d9a4, 0xe0b878, 0x6b8e23, 0xc9b26b, 0xe67e22, 0xb58b4c, 5000, 2, 4,  0.3f, 0.0f, 0.0f, true),  // Egypt
  };

  /// <summary>
  /// Builds a fresh Theme for every ThemeTable row, so each call allocates new sprites, meshes and
  /// gradients; a theme's name is the enum name of its ThemeType.
  /// </summary>
  public static Theme[] Themes()
  {
    Theme[] themes = new Theme[ThemeTable.Length];
    for (int i = 0; i < themes.Length; i++)
    {
      var row = ThemeTable[i];
      // Each row color is converted once and reused, because several theme fields are blends of
      // these values toward the sky or toward black.
      Color sky = Hex(row.sky), hill = Hex(row.hill), tree = Hex(row.tree), grass = Hex(row.grass), soil = Hex(row.soil);
      // Derived values: skylineColor is 40% hill and 60% sky, and the ground top is the grass
      // darkened 30% toward black. Bloom is off only for Rainy rows. treeCount spans from half the
      // row's trees up to all of them by integer division, so 10 gives (5, 10) and an odd 5 would
      // give (2, 5). Skyline and skyline glow meshes exist only where the row's skyline flag is
      // set and are null otherwise.
      themes[i] = new Theme
      {
        type = (ThemeType)i, name = ((ThemeType)i).ToString(), weather = row.weather,
        covers = new[] { NewSprite(), NewSprite() }, bloom = row.weather != ThemeWeatherType.Rainy, enabled = true,
        skyColor = sky, skylineColor = Color.Lerp(hill, sky, 0.6f),
        cloudGradient = Ramp(Color.white, Color.Lerp(Color.white, sky, 0.4f)),
        hillGradient = Ramp(hill, Color.Lerp(hill, sky, 0.7f)), treeGradient = Ramp(tree, Color.Lerp(tree, sky, 0.5f)),
        grassColors = new[] { grass, Color.Lerp(grass, Color.black, 0.2f) }, flowerColor = Hex(row.flower),
        groundTopColor = Color.Lerp(grass, Color.black, 0.3f), groundBottomColor = soil, sunTemperature = row.kelvin, sunIntensity = 1.2f,
        hillA = new Vector2(0.05f, 0.1f), hillB = new Vector2(0.1f, 0.2f), hillC = new Vector2(0.2f, 0.35f),
        hillD = new Vector2(0.35f, 0.5f), hillE = new Vector2(0.5f, 0.8f), hillScale = 3, hillLayers = row.layers,
        treeMeshes = NewMeshes(3), treeCount = new Vector2Int(row.trees / 2, row.trees), treeScale = new Vector2(0.8f, 1.4f),
        treeProbability = 0.5f, treeGap = 1, treeBlend = 0.5f,
        grassCount = 90, grassScale = new Vector2(0.4f, 1f), grassClusterSize = new Vector2Int(3, 12),
        grassClusterRadius = new Vector2Int(0, 2), grassClusterStretch = new Vector2(0.8f, 1.4f),
        flowerCount = 15, flowerScale = new Vector2(0.5f, 0.8f), flowerClusterSize = new Vector2Int(1, 3),
        flowerClusterRadius = new Vector2(0.15f, 0.15f), flowerClusterStretch = new Vector2(1, 1),
        clutterMax = 4, clutterBase = 0.1f, clutterIncrement = 0.05f, clutterGap = 2,
        clutterMeshes = new[]
        {
          new MeshInfo { mesh = new Mesh(), size = 2, classification = 0, minimum = -6, depth = 0.5f },           // Bench
          new MeshInfo { mesh = new Mesh(), size = 1, classification = 1, minimum = -10, depth = 0.3f },          // Lamp
          new MeshInfo { mesh = new Mesh(), size = 3, classification = 2, minimum = 0, depth = 1f, unique = true } // Fountain
        },
        skylineMesh = row.skyline ? new Mesh() : null, skylineGlowMesh = row.skyline ? new Mesh() : null,
        cloudCount = 6, cloudSpeed = new Vector2(0.2f, 0.6f), cloudScale = new Vector2(1f, 2.5f), cloudRange = new Vector2(8, 12),
        critterHatMeshes = NewMeshes(2), critterHatProbability = row.hat,
        critterScarfMeshes = NewMeshes(2), critterScarfProbability = row.scarf,
        critterBootMeshes = NewMeshes(1), critterBootProbability = row.boots,
        critterGoggleMeshes = NewMeshes(1), stumpMesh = new Mesh()
      };
    }
    return themes;
  }

  //========================================================================
  public static GameMode[] Modes()
  {
    // Two modes in a fixed order. Each probability array holds four weights that sum to 1: Endless
    // has 0.35 + 0.3 + 0.35 + 0, and Scavenger has 0.3 + 0.2 + 0.3 + 0.2. Only Endless gives the
    // fourth weight zero.
    return new[]
    {
      Mode(GameModeType.Endless, "Endless", "Stop the critters for as long as you can.", false, new[] { 0.35f, 0.3f, 0.35f, 0f }),
      Mode(GameModeType.Scavenger, "Scavenger", "Collect coins and buy upgrades between rounds.", true, new[] { 0.3f, 0.2f, 0.3f, 0.2f })
    };
  }

  /// <summary>
  /// One flag, money, drives both enableMoney and enableRounds, so a mode cannot have one without
  /// the other; the spawn ranges and powerup odds are the same for both modes.
  /// </summary>
  static GameMode Mode(GameModeType type, string label, string description, bool money, float[] probabilities)
  {
    // The lowercased label becomes the mode's name and the base of its leaderboard names:
    // "Scavenger" yields "scavenger" and { "scavenger", "scavenger_steam" }. The invariant culture
    // keeps this result independent of the system locale.
    string name = label.ToLowerInvariant();
    return new GameMode
    {
      type = type, name = name, label = label, description = description, previews = new[] { NewSprite() },
      enableMoney = money, enableRounds = money,
      powerupSpawnX = new Vector2(-3, 8), powerupSpawnY = new Vector2(7, 9),
      powerupSpawnTimeout = new Vector2(6, 10), powerupSpawnIncrease = new Vector2(1, 2), powerupGoldTimeout = new Vector2(4, 8),
      powerupSpawnProbability = 0.5f, powerupGoldProbability = 0.5f, powerupGoldDistribution = 0.6f,
      powerupProbabilities = probabilities, leaderboardNames = new[] { name, name + "_steam" }
    };
  }

  //========================================================================
  // Upgrades in UpgradeType order: price in coins, or lives where `lifes` is set; consumables grant lives, coins, points.
  static readonly (UpgradeRarity rarity, bool unique, int coins, int lifes, int lives, int money, int points,
                   UpgradeCategory[] categories, string description)[] UpgradeTable =
  {
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Life }, "Coffee cups sometimes bring an extra life."),
    (Rare, true, 12, 2, 0, 0, 0, new[] { Life, Skull }, "Losing a life knocks out every critter."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Life }, "Lives can go past the maximum."),
    (Common, false, 4, 0, 1, 0, 0, new[] { Life }, "Gain a life."),
    (Uncommon, false, 7, 0, 2, 0, 0, new[] { Life }, "Gain two lives."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Clock }, "Stopped time lasts a second longer for every two critters about."),
    (Common, true, 4, 0, 0, 0, 0, new[] { Clock, Life }, "Losing a life stops time for a second."),
    (Common, true, 4, 0, 0, 0, 0, new[] { Clock, Coins }, "Critters knocked out while time is stopped drop a coin."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Clock, Puddles }, "When time runs again, every critter wades for 5 seconds."),
    (Common, true, 4, 0, 0, 0, 0, new[] { Skull }, "Critters knocked out by skulls, aspirin or talisman score 2 more."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Skull, Puddles }, "Critters knocked out by skulls, aspirin or talisman leave a puddle."),
    (Rare, true, 12, 2, 0, 0, 0, new[] { Skull }, "Knocks out a random critter every 7 seconds."),
    (Rare, true, 10, 0, 0, 0, 0, new[] { Skull, General }, "Skulls, aspirin and talisman also burst every powerup."),
    (Common, true, 3, 0, 0, 0, 0, new[] { Coins }, "The first reroll in each shop is free."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Coins }, "Upgrades cost 20% fewer coins."),
    (Common, false, 0, 1, 0, 5, 0, new[] { Coins }, "Trade a life for 5 coins."),
    (Uncommon, true, 5, 0, 0, 0, 0, new[] { Life, Coins }, "Upgrades that take lives cost no coins."),
    (Rare, false, 5, 0, 0, 0, 0, new[] { Coins }, "Doubles your coins, up to 30 more."),
    (Rare, true, 12, 2, 0, 0, 0, new[] { Walls }, "Critters touching a wall are knocked out."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Walls }, "Critters bounce back off walls."),
    (Common, true, 4, 0, 0, 0, 0, new[] { Walls }, "Walls stand 3 seconds longer."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Walls }, "Walls stop jumping and flying critters too."),
    (Rare, true, 10, 0, 0, 0, 0, new[] { Walls, Explosion }, "Walls explode as they fall."),
    (Common, true, 4, 0, 0, 0, 0, new[] { Walls }, "A point each time a wall stops a critter."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Puddles }, "Critters knocked out in a puddle score double."),
    (Common, true, 4, 0, 0, 0, 0, new[] { Puddles }, "Puddles last 3 seconds longer."),
    (Uncommon, true, 5, 0, 0, 0, 0, new[] { Puddles }, "Puddles spread wider."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { Explosion }, "Explosions reach 50% further."),
    (Rare, true, 12, 2, 0, 0, 0, new[] { Explosion }, "Pistachios burst on every critter they hit."),
    (Common, true, 4, 0, 0, 0, 0, new[] { Explosion }, "Explosions score a point more for every critter caught."),
    (Common, true, 4, 0, 0, 0, 0, new[] { UpgradeCategory.Slingshot }, "The slingshot draws faster."),
    (Uncommon, true, 5, 0, 0, 0, 0, new[] { UpgradeCategory.Slingshot }, "The slingshot draws faster still."),
    (Common, true, 3, 0, 0, 0, 0, new[] { UpgradeCategory.Slingshot }, "The slingshot reloads faster."),
    (Uncommon, true, 5, 0, 0, 0, 0, new[] { UpgradeCategory.Slingshot }, "The slingshot reloads faster still."),
    (Uncommon, true, 6, 0, 0, 0, 0, new[] { UpgradeCategory.Slingshot }, "Nuts pass through critters and powerups."),
    (Common, true, 4, 0, 0, 0, 0, new[] { UpgradeCategory.Slingshot }, "Nuts bounce once more and keep more speed."),
    (Common, true, 3, 0, 0, 0, 0, new[] { General }, "Powerups float down slower."),
    (Common, true, 3, 0, 0, 0, 0, new[] { General }, "Parachuting critters fall slower."),
    (Common, false, 3, 0, 0, 0, 25, new[] { General }, "Gain 25 points."),
    (Uncommon, false, 0, 1, 0, 0, 100, new[] { General }, "Trade a life for 100 points."),
  };

  /// <summary>
  /// Builds one Upgrade per UpgradeTable row. Mind the two coin columns: the table's coins column
  /// is the price, while its money column lands in the Upgrade's own coins field as coins granted.
  /// </summary>
  public static Upgrade[] Upgrades()
  {
    Upgrade[] upgrades = new Upgrade[UpgradeTable.Length];
    for (int i = 0; i < upgrades.Length; i++)
    {
      var row = UpgradeTable[i];
      // The cast relies on UpgradeType values running 0, 1, 2 in table order, and an index with no
      // enum member would print as its number. The display name gets a space only where a
      // lowercase letter meets a capital, so a capital that follows another capital or a digit
      // gets no space.
      UpgradeType type = (UpgradeType)i;
      // allowCoin is set only when the coin price is above 0, and allowLife only when the life
      // price is. The "Trade a life for 5 coins" row has coins 0 and lifes 1, so it can be paid
      // only with a life and it grants 5 coins. Rows priced 12 coins and 2 lives allow either
      // payment. Only ElectricFence and SillyPutty get a sound, a 0.5 s clip named after the type.
      upgrades[i] = new Upgrade
      {
        type = type, rarity = row.rarity, categories = row.categories, image = NewSprite(), effect = NewSprite(),
        clip = type == UpgradeType.ElectricFence || type == UpgradeType.SillyPutty ? NewClip(type.ToString(), 0.5f) : null,
        // Names split at their capitals: "ElectricFence" shows as "Electric Fence"
        name = System.Text.RegularExpressions.Regex.Replace(type.ToString(), "(?<=[a-z])(?=[A-Z])", " "),
        description = row.description, unique = row.unique,
        price = new UpgradePrice { coins = row.coins, lifes = row.lifes, allowCoin = row.coins > 0, allowLife = row.lifes > 0 },
        lives = row.lives, coins = row.money, points = row.points
      };
    }
    return upgrades;
  }

  // Cumulative rarity thresholds (Upgrades.Generate), reroll costs, round bonuses and round length in seconds
  public static readonly float[] UpgradeProbabilities = { 0.6f, 0.9f };
  /// <summary>
  /// Read as cumulative thresholds, the starter values give bands of 70%, 25% and 5%, against 60%,
  /// 30% and 10% for the general ones, so the first band is likelier among starters.
  /// </summary>
  public static readonly float[] StarterProbabilities = { 0.7f, 0.95f };
  public static readonly int[] UpgradeRerolls = { 1, 2, 3 };
  public static readonly int[] UpgradeBonus = { 3, 4, 5, 6, 8 };
  public const float UpgradeTimeout = 40;

  //========================================================================
  // Tutorial, one row for each TutorialState: text, hint, whether the hint comes on its own, arrow
  static readonly (string text, string hint, bool auto, ArrowType arrow, Vector3 position)[] TutorialTable =
  {
    ("PRESS and hold to draw the slingshot, let go to fire. Land a nut past the arrow!", "Hold a little longer to shoot further.", true, ArrowType.Static, new Vector3(5, 2, 0)),
    ("A critter is parachuting in. Knock it out!", "Aim where it lands; the guide shows the path.", true, ArrowType.Hidden, Vector3.zero),
    ("Critters that walk off the right cost a heart. Stop the penguin!", "It got away! Here comes another.", false, ArrowType.Hidden, Vector3.zero),
    ("Mice are quick. Fire ahead of them!", "Too slow! Try again.", false, ArrowType.Hidden, Vector3.zero),
    ("Acorns bounce along the ground. PRESS to fire one!", "PRESS and hold, then let go.", true, ArrowType.Hidden, Vector3.zero),
    ("Coconuts leave a puddle that slows critters down.", "PRESS and hold to fire the coconut.", true, ArrowType.Hidden, Vector3.zero),
    ("Walnuts leave a wall that stops critters.", "PRESS and hold to fire the walnut.", true, ArrowType.Hidden, Vector3.zero),
    ("Pistachios explode where they land!", "PRESS and hold to fire the pistachio.", true, ArrowType.Hidden, Vector3.zero),
    ("Powerups float down by parachute. Hit the coffee cup for a heart!", "Missed it! Here comes another.", false, ArrowType.Hidden, Vector3.zero),
    ("In Scavenger mode coins pay for upgrades. Hit the coin!", "Missed! Try the next coin.", false, ArrowType.Hidden, Vector3.zero),
    ("Between rounds, spend coins on upgrades in the shop. Have fun!", "", true, ArrowType.Hidden, Vector3.zero),
    ("Pick a mode to play!", "", false, ArrowType.Hidden, Vector3.zero),
  };

  /// <summary>
  /// Replaces the tutorial's text, hint and arrow arrays with new ones of the table's length, so
  /// entry i of each array describes TutorialState i and the three stay aligned. A null tutorial
  /// throws at the first assignment.
  /// </summary>
  public static void SetTutorial(Tutorial tutorial)
  {
    int count = TutorialTable.Length;
    tutorial.stateTexts = new string[count];
    tutorial.stateHintInfo = new HintInfo[count];
    tutorial.stateArrows = new ArrowState[count];
    for (int i = 0; i < count; i++)
    {
      var row = TutorialTable[i];
      tutorial.stateTexts[i] = row.text;
      tutorial.stateHintInfo[i] = new HintInfo { hint = row.hint, auto = row.auto };
      // Only the first row carries a Static arrow, placed at (5, 2, 0); every later row is Hidden
      // at the origin.
      tutorial.stateArrows[i] = new ArrowState { position = row.position, type = row.arrow };
    }
    // A single timeout of 8 is set for the whole tutorial, not one per state.
    tutorial.timeout = 8;
  }
}
