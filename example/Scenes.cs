// The scenes Menu, Game and Tutorial as the Unity editor holds them.
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static class Scenes
{
  /// <summary>
  /// Each scene name is bound to a builder that calls Build with a WorldType. The Game scene uses
  /// WorldType.Regular, so a scene's name and its WorldType need not match.
  /// </summary>
  public static void Register()
  {
    Engine.RegisterScene("Menu", () => Build(WorldType.Menu));
    Engine.RegisterScene("Game", () => Build(WorldType.Regular));
    Engine.RegisterScene("Tutorial", () => Build(WorldType.Tutorial));
  }

  // Starts a scene directly, with the mode an earlier scene would have left in World._GameMode
  public static void Start(string scene, GameModeType mode)
  {
    // World keeps the mode in a private static field, so it is written by reflection with a null
    // target. If that field is renamed, GetField returns null and SetValue throws a
    // NullReferenceException. Because the write comes before LoadScene, the field already holds
    // the mode while the scene loads.
    typeof(World).GetField("_GameMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, mode);
    Engine.LoadScene(scene);
  }

  //========================================================================
  static void Build(WorldType type)
  {
    // Build makes every object of one scene in code. The event system and camera come first, then
    // a World whose settings and parts are assigned field by field. The type passed in decides
    // only whether tutorial objects are made and which UI is built at the end.
    new GameObject("EventSystem").AddComponent<EventSystem>();
    GameObject camera = new GameObject("Main Camera");
    camera.tag = "MainCamera";
    camera.AddComponent<Camera>();
    // With no rotation set, the camera looks along +z from 22 units in front of the playfield
    // plane at z = 0, where the slingshot stands.
    camera.transform.position = new Vector3(0, 5, -22);
    // The returned SteamManager is not kept; it stays in the scene as its own object.
    SteamSetup.Build();

    GameObject root = new GameObject("World");
    root.AddComponent<AudioSource>();
    World world = root.AddComponent<World>();
    world.type = type;
    world.size = 12;
    world.maxLives = 5;
    world.startingLives = 3;
    world.groundMaterial = Content.NewMaterial();
    world.modes = Content.Modes();
    world.upgrades = Content.Upgrades();
    world.upgradeProbabilities = Content.UpgradeProbabilities;
    world.starterProbabilities = Content.StarterProbabilities;
    world.upgradeRerolls = Content.UpgradeRerolls;
    world.upgradeBonus = Content.UpgradeBonus;
    world.upgradeTimeout = Content.UpgradeTimeout;
    world.themes = Content.Themes();
    world.flowerWeather = Add<ParticleSystem>("FlowerWeather");
    world.rainWeather = Add<ParticleSystem>("RainWeather");
    world.snowWeather = Add<ParticleSystem>("SnowWeather");
    world.startSound = Content.NewClip("start", 1);
    // lifeSounds holds the lost clip at index 0 and the gained clip at index 1, so any code that
    // reads it by index depends on this order.
    world.lifeSounds = new[] { Content.NewClip("life-lost", 0.5f), Content.NewClip("life-gained", 0.5f) };
    world.upgradeSound = new[] { Content.NewClip("upgrade", 0.5f) };
    world.killSound = Content.NewClip("kill", 0.5f);
    world.timeStopSound = Content.NewClip("time-stop", 0.8f);
    world.moneySound = Content.NewClip("money", 0.3f);
    world.declineSound = Content.NewClip("decline", 0.3f);
    world.fadeColor = Color.black;
    world.fadeAlpha = 1;
    world.fadeTime = 0.5f;

    // The chained assignment stores the new component in world.backdrop and keeps a local for
    // setting its fields. Clouds and Obstacles follow the same pattern.
    Backdrop backdrop = world.backdrop = Add<Backdrop>("Backdrop");
    backdrop.width = 30;
    backdrop.hillResolution = 48;
    backdrop.hillDepth = 20;
    backdrop.layerDepth = 8;
    backdrop.clutterDepth = 4;
    // The skyline sits far behind the hills: it is at z 60, while hill layers start at z 20 and
    // step back 8 per layer.
    backdrop.skylinePosition = new Vector3(4, 0, 60);
    backdrop.skylineScale = new Vector3(20, 10, 1);
    backdrop.material = Content.NewMaterial();
    backdrop.hillMesh = new Mesh();

    Clouds clouds = world.clouds = Add<Clouds>("Clouds");
    clouds.width = 30;
    clouds.depth = 70;
    clouds.stretch = 2;
    clouds.material = Content.NewMaterial();
    clouds.mesh = new Mesh();

    // Critters and both foliage strips come from the helpers below. With the camera on the −z
    // side, flowers at z 0.8 stand behind grass at 0.5.
    world.critters = BuildCritters();
    world.flowers = BuildFoliage("Flowers", 0.8f);
    world.grass = BuildFoliage("Grass", 0.5f);

    Obstacles obstacles = world.obstacles = Add<Obstacles>("Obstacles");
    obstacles.puddleMaxSpeed = 0.6f;
    obstacles.puddleSlow = 0.5f;
    obstacles.sandwichWidth = 4;
    obstacles.knockbackSpeed = 3;
    obstacles.knockbackDecay = 6;
    obstacles.definitions = Prefabs.Obstacles();
    obstacles.poolSize = 6;

    // Powerups fall in the nuts' plane (slingshot depth 0) so a sphere collider meets them
    Powerups powerups = world.powerups = Add<Powerups>("Powerups");
    powerups.definitions = Prefabs.Powerups();
    powerups.poolSize = 4;
    powerups.depth = 0;

    // BuildSlingshot takes the Obstacles object made above, so obstacles must be created first.
    world.slingshot = BuildSlingshot(obstacles);
    world.ground = Prefabs.Renderer(new GameObject("Ground"));
    world.stump = Add<MeshFilter>("Stump");
    // The stump gets a MeshRenderer beside its MeshFilter so that the filter's mesh is drawn;
    // World holds only the filter.
    world.stump.gameObject.AddComponent<MeshRenderer>();

    GameObject music = new GameObject("Music");
    world.music = music.AddComponent<Music>();
    world.music.sources = new[] { music.AddComponent<AudioSource>(), music.AddComponent<AudioSource>() };
    world.music.clip = Content.NewClip("music", 60);
    world.music.blend = 2;
    world.music.volume = 0.5f;
    world.music.fade = 1;

    world.sun = Add<Light>("Sun");
    world.volume = Add<Volume>("Volume");
    // The volume profile is created in memory, not loaded from an asset, and holds one Bloom
    // component added with default arguments.
    world.volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
    world.volume.profile.Add<Bloom>();

    if (type == WorldType.Tutorial)
    {
      // The Tutorial component and its arrow exist only for WorldType.Tutorial; for other types
      // this code leaves world.tutorial unassigned.
      Tutorial tutorial = world.tutorial = Add<Tutorial>("Tutorial");
      tutorial.arrow = Prefabs.Child(tutorial.gameObject, "Arrow", false, false).AddComponent<MeshFilter>();
      tutorial.arrow.gameObject.AddComponent<MeshRenderer>();
      tutorial.arrowStatic = new Mesh();
      tutorial.arrowBound = new Mesh();
      // Content.SetTutorial gets the tutorial only after its arrow filter, renderer and both
      // meshes exist.
      Content.SetTutorial(tutorial);
    }

    if (type == WorldType.Menu)
      world.mainMenuUI = Ui.BuildMenuUI(world);
    else
      world.gameUI = Ui.BuildGameUI(world);
    // The tutorial UI is built after the game UI, because it takes its fade image from
    // world.gameUI. It is also built after the Tutorial component, because it writes into
    // world.tutorial.
    if (type == WorldType.Tutorial)
      Ui.BuildTutorialUI(world, world.tutorial);
  }

  //========================================================================
  static T Add<T>(string name) where T : Component
  {
    // Each call makes a new root GameObject named after the part, carrying the one component the
    // caller needs.
    return new GameObject(name).AddComponent<T>();
  }

  //========================================================================
  // Walkers enter at x = -12 and escape past +12; parachuters drop in ever further right.
  static Critters BuildCritters()
  {
    Critters critters = Add<Critters>("Critters");
    critters.critterPrefabs = Prefabs.Critters();
    critters.bonusPrefabs = Prefabs.Bonus();
    critters.parachutes = Content.NewMeshes(2);
    critters.poolSize = 8;
    critters.maxCount = 6;
    critters.depth = 0.3f;
    critters.fallHeight = new Vector2(8, 10);
    critters.fallPosition = new Vector2(-3, 3);
    critters.fallPositionGain = new Vector2(0.02f, 0.05f);
    critters.fallPositionMax = new Vector2(0, 8);
    // In each base, gain and limit set, the gain's sign points from the base to the limit. Spawn
    // rates 1.5 and 3 have gains −0.02 and −0.03 and limits 0.5 and 1. Bonus rates 20 and 30 have
    // gains −0.5 and limits 10 and 15.
    critters.spawnRateBase = new Vector2(1.5f, 3f);
    critters.spawnRateGain = new Vector2(-0.02f, -0.03f);
    critters.spawnRateLimit = new Vector2(0.5f, 1f);
    critters.fallProbability = new Vector2(0, 0.35f);
    critters.fallProbabilityGain = 0.01f;
    critters.bonusScoreRange = new Vector2Int(25, 150);
    critters.bonusRateBase = new Vector2(20, 30);
    critters.bonusRateGain = new Vector2(-0.5f, -0.5f);
    critters.bonusRateLimit = new Vector2(10, 15);
    critters.bonusFlierHeight = new Vector2(3, 5);
    critters.bonusJumperHeight = new Vector2(3, 5);
    critters.dyingTimeout = 0.75f;
    critters.speedScaleBase = new Vector2(0.5f, 1f);
    critters.speedScaleGain = new Vector2(0.01f, 0.015f);
    return critters;
  }

  //========================================================================
  // Quality tables are indexed by QualityLevel: Low, Medium, High
  static Grass BuildFoliage(string name, float depth)
  {
    // Flowers and grass share this builder and differ only in name and depth.
    Grass grass = Add<Grass>(name);
    grass.width = 13;
    grass.rotation = new Vector2(-10, 10);
    grass.zDepth = depth;
    grass.materialNormal = Content.NewMaterial();
    grass.materialLow = Content.NewMaterial();
    grass.mesh = Content.NewMeshes(3);
    grass.qualityScale = new[] { 0f, 0.5f, 1f };
    // At Low quality both scale tables give 0; the mobile table's High entry is 0.75 instead of 1.
    grass.qualityScaleMobile = new[] { 0f, 0.5f, 0.75f };
    grass.clusterSizeScale = new[] { 0.2f, 0.4f, 0.6f };
    grass.clusterRadiusScale = new[] { 0.1f, 0.5f, 0.75f };
    return grass;
  }

  //========================================================================
  // At x = -8 the slingshot fires (v, v) from 1.25 up, v = 4 + 4/s drawn: 0.5 s lands near x = 0, 1 s near 5.5,
  // from 1.25 s on (v capped at 9) near x = 9.5.
  static Slingshot BuildSlingshot(Obstacles obstacles)
  {
    GameObject go = new GameObject("Slingshot");
    go.transform.position = new Vector3(-8, 0, 0);
    Slingshot slingshot = go.AddComponent<Slingshot>();
    slingshot.inputAction = new InputAction("Fire");

    // The canvas and its three prompt images, one each for gamepad, touch and desktop, are
    // children of the slingshot object.
    slingshot.canvas = Prefabs.Child(go, "SlingshotCanvas", true, false).AddComponent<Canvas>();
    slingshot.promptGamepad = Prefabs.Child(slingshot.canvas.gameObject, "PromptGamepad", true, false).AddComponent<Image>();
    slingshot.promptTouch = Prefabs.Child(slingshot.canvas.gameObject, "PromptTouch", true, false).AddComponent<Image>();
    slingshot.promptDesktop = Prefabs.Child(slingshot.canvas.gameObject, "PromptDesktop", true, false).AddComponent<Image>();
    slingshot.promptBase = Color.white;
    slingshot.promptFade = 1;

    slingshot.velocityRange = new Vector2(4, 9);
    slingshot.velocityGain = 4;
    slingshot.drawGain = 3;
    slingshot.depth = 0;
    slingshot.poolSize = 3;
    slingshot.nutDefinitions = Prefabs.Nuts();
    slingshot.obstacles = obstacles;

    slingshot.animationBone = Prefabs.Child(go, "AnimationBone");
    // The bone's height of 1 plus fireOffset's 0.25 matches the 1.25 launch height in the
    // trajectory note.
    slingshot.animationBone.transform.position = new Vector3(-8, 1, 0);
    // NutBone is a child of the animation bone, so it follows that bone's transform.
    slingshot.nutBone = Prefabs.Child(slingshot.animationBone, "NutBone");
    slingshot.fireOffset = new Vector3(0, 0.25f, 0);
    slingshot.baseAngle = 0;
    slingshot.drawAngleScale = 3;
    slingshot.fireSpeed = 30;
    slingshot.fireTimeout = 0.25f;

    GameObject guide = Prefabs.Child(go, "Guide");
    guide.AddComponent<LineRenderer>();
    slingshot.guide = guide.AddComponent<Guide>();
    slingshot.guide.resolution = 20;
    slingshot.guide.depth = 0;
    slingshot.guide.gravity = -9.8f;
    slingshot.guide.target = 0.25f;

    slingshot.hat = Prefabs.Child(go, "Hat").AddComponent<MeshFilter>();
    slingshot.scarf = Prefabs.Child(go, "Scarf").AddComponent<MeshFilter>();
    slingshot.goggles = Prefabs.Child(go, "Goggles").AddComponent<MeshFilter>();
    // Each listed UpgradeType gets a child named by the value's ToString, with a renderer from
    // Prefabs.Renderer. It is recorded with its type in slingshot.upgrades, which is sized to this
    // list, so adding a type here adds one entry.
    UpgradeType[] shown = { UpgradeType.ExcerciseBall, UpgradeType.ExcerciseMat, UpgradeType.RubberBand, UpgradeType.RubberGlove };
    slingshot.upgrades = new SlingshotUpgrade[shown.Length];
    for (int i = 0; i < shown.Length; i++)
      slingshot.upgrades[i] = new SlingshotUpgrade { type = shown[i], obj = Prefabs.Renderer(Prefabs.Child(go, shown[i].ToString(), false, false)).gameObject };
    return slingshot;
  }
}
