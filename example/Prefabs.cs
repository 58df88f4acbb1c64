// The prefabs the editor holds: critters, bonus critters, nuts, obstacles and powerups.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each builder hands Engine.Prefab a name and a lambda that assembles the GameObject from scratch,
/// adding its components and child objects and filling their fields in code.
/// </summary>
public static class Prefabs
{
  //========================================================================
  // Index 0 Frog, 1 Cat, 2 Chicken (the parachute faller), 3 Penguin, 4 Mouse
  public static GameObject[] Critters()
  {
    // The arguments after the name are base speed, points, slow resistance and the bird flag. The
    // Mouse is fastest at 2.0 and worth 3 points, while the Penguin is slowest at 1.0 and has the
    // highest resistance, 0.5.
    return new[]
    {
      Critter<Critter>("Frog", 1.6f, 1, 0f, false, null),
      Critter<Critter>("Cat", 1.3f, 2, 0.25f, false, null),
      Critter<Critter>("Chicken", 1.4f, 2, 0f, true, null),
      Critter<Critter>("Penguin", 1.0f, 1, 0.5f, false, null),
      Critter<Critter>("Mouse", 2.0f, 3, 0f, false, null)
    };
  }

  // Index 0 jumper, 1 flier, 2 a rolling walker
  public static GameObject[] Bonus()
  {
    // The Rabbit is the only critter given a setup action, which fills the jump fields of its
    // Jumper. The Owl is a bird of the Flier type, and the Hedgehog is a plain Critter.
    return new[]
    {
      Critter<Jumper>("Rabbit", 3f, 5, 0f, false, jumper =>
      {
        jumper.jumpSpeed = 7;
        jumper.jumpDelay = 0.5f;
        jumper.landThreshold = -4;
        jumper.gravity = -9.81f;
      }),
      Critter<Flier>("Owl", 2f, 5, 0f, true, null),
      Critter<Critter>("Hedgehog", 3f, 5, 0.5f, false, null)
    };
  }

  /// <summary>
  /// T fixes which component type is added, and the constraint lets the shared fields be set on any
  /// subtype. Because setup is typed Action&lt;T&gt;, callers reach subtype fields without a cast.
  /// </summary>
  static GameObject Critter<T>(string name, float speed, int points, float resistance, bool bird, Action<T> setup) where T : Critter
  {
    return Engine.Prefab(name, () =>
    {
      GameObject go = new GameObject(name);
      // Deep in z so nuts flying at any depth meet critters walking in any lane
      BoxCollider box = go.AddComponent<BoxCollider>();
      box.center = new Vector3(0, 0.5f, 0);
      box.size = new Vector3(1, 1, 5);
      go.AddComponent<Rigidbody>();
      go.AddComponent<AudioSource>();
      go.AddComponent<Animator>();

      T critter = go.AddComponent<T>();
      critter.baseSpeed = speed;
      critter.slowResistance = resistance;
      critter.fallSpeed = 1.5f;
      critter.parachuteSpeed = 1;
      critter.parachuteRotationSpeed = 20;
      critter.parachuteHeight = new Vector2(0.2f, 1.6f);
      critter.parachuteAngle = new Vector2(-15, 15);
      critter.targetHeight = 0;
      critter.scoreSize = new Vector2(3, 6);
      critter.scoreColor = Content.Ramp(Color.white, Content.Hex(0xffc107));
      critter.scoreSpeed = 60;
      critter.scoreFade = 0.75f;
      critter.points = points;
      critter.pointsFalling = 2;
      critter.bird = bird;
      critter.deathSounds = new[] { Content.NewClip("death", 0.5f) };
      critter.deathMinimal = new[] { Content.NewClip("death-minimal", 0.3f) };

      // The score text and effect sit on UI children, which get a RectTransform and start
      // inactive; the goggles child also starts inactive and gets no component.
      critter.scoreText = Child(go, "CritterScore", true, false).AddComponent<TextMeshProUGUI>();
      critter.scoreEffect = Child(go, "CritterEffect", true, false).AddComponent<Image>();
      critter.hat = Child(go, "Hat").AddComponent<MeshFilter>();
      critter.scarf = Child(go, "Scarf").AddComponent<MeshFilter>();
      critter.boots = new[] { Child(go, "BootLeft").AddComponent<MeshFilter>(), Child(go, "BootRight").AddComponent<MeshFilter>() };
      critter.goggles = Child(go, "Goggles", false, false);
      // Renderer adds a mesh filter with its own empty mesh plus a renderer; the body parts are
      // stored as their GameObjects.
      critter.bodyParts = new[] { Renderer(Child(go, "Body")).gameObject, Renderer(Child(go, "Head")).gameObject };
      critter.deathParticles = Child(go, "DeathParticles").AddComponent<ParticleSystem>();
      // Jumpers bounce on their own legs and never carry a parachute
      if (typeof(T) != typeof(Jumper))
      {
        // The check compares the exact type, so only Jumper itself skips the parachute, and a
        // subclass of Jumper would still get one.
        critter.parachute = Child(go, "Parachute", false, false).AddComponent<MeshFilter>();
        // The parachute starts inactive at the top of the parachute height range, 1.6 units up.
        critter.parachute.transform.localPosition = new Vector3(0, critter.parachuteHeight.y, 0);
      }
      // A null setup is skipped. When one is given, it runs last, after every shared value is in
      // place, so it can override any of them.
      setup?.Invoke(critter);
      return go;
    });
  }

  //========================================================================
  // Acorn bounces, Coconut leaves a puddle, Walnut a wall, Pistachio explodes
  public static NutDefinition[] Nuts()
  {
    // The four nut probabilities sum to 1: 0.4 for the Acorn and 0.2 for each of the others. Acorn
    // and Pistachio pass ObstacleType.Count in place of Puddle or Wall, and only the Pistachio has
    // a non-zero explosion, 2.5.
    return new[]
    {
      new NutDefinition { prefab = Nut(NutType.Acorn, 0.25f, 3, ObstacleType.Count, 0), probability = 0.4f },
      new NutDefinition { prefab = Nut(NutType.Coconut, 0.35f, 2, ObstacleType.Puddle, 0), probability = 0.2f },
      new NutDefinition { prefab = Nut(NutType.Walnut, 0.3f, 2, ObstacleType.Wall, 0), probability = 0.2f },
      new NutDefinition { prefab = Nut(NutType.Pistachio, 0.2f, 2, ObstacleType.Count, 2.5f), probability = 0.2f }
    };
  }

  static GameObject Nut(NutType type, float radius, int bounces, ObstacleType obstacle, float explosion)
  {
    return Engine.Prefab(type.ToString(), () =>
    {
      GameObject go = new GameObject(type.ToString());
      go.AddComponent<AudioSource>();
      Nut nut = go.AddComponent<Nut>();
      nut.type = type;
      nut.nutRadius = radius;
      nut.nutMesh = Renderer(Child(go, "NutMesh"));
      // Three fragment children share the name Fragment, each with its own mesh.
      nut.nutFragments = new[] { Renderer(Child(go, "Fragment")), Renderer(Child(go, "Fragment")), Renderer(Child(go, "Fragment")) };
      nut.nutFragmentMaterial = Content.NewMaterial();
      nut.nutParticles = Child(go, "NutParticles").AddComponent<ParticleSystem>();
      nut.nutObstacle = obstacle;
      nut.nutExplosion = explosion;
      nut.baseline = radius;
      nut.gravity = -9.8f;
      nut.loss = 0.55f;
      nut.timeScale = 1;
      nut.expireTime = 1.5f;
      nut.expireFadetime = 0.75f;
      nut.expireVelocity = new Vector2(-2, 2);
      nut.angularVelocity = new Vector2(180, 720);
      nut.maxBounces = bounces;
      nut.endClip = Content.NewClip("nut-end", 0.4f);
      nut.bounceClip = Content.NewClip("nut-bounce", 0.2f);
      return go;
    });
  }

  //========================================================================
  // Puddle (slows, spreads two cells each way), Wall (blocks; thorns make it burst)
  public static ObstacleDefinition[] Obstacles()
  {
    // Puddles last 6 and walls 5. Only the wall passes an explosion size to its prefab, 2, and
    // each obstacle prefab carries the upgrade extras listed for it.
    return new[]
    {
      new ObstacleDefinition { type = ObstacleType.Puddle, duration = 6, depth = 0.5f, thickness = new Vector2Int(-2, 2),
        prefab = Obstacle(ObstacleType.Puddle, 0, new[] { Extra(UpgradeType.BubbleTea, 3, 0), Extra(UpgradeType.ParkingTicket, 0, 1.5f), Extra(UpgradeType.BananaPeel, 0, 0) }) },
      new ObstacleDefinition { type = ObstacleType.Wall, duration = 5, depth = 0.5f, thickness = new Vector2Int(-1, 1),
        prefab = Obstacle(ObstacleType.Wall, 2, new[] { Extra(UpgradeType.SpareBoards, 3, 0), Extra(UpgradeType.Spire, 0, 0), Extra(UpgradeType.Thorns, 0, 0),
                                                          Extra(UpgradeType.ElectricFence, 0, 0), Extra(UpgradeType.SillyPutty, 0, 0) }) }
    };
  }

  /// <summary>
  /// Each extra gets its own new mesh; the duration and scale are passed through as given.
  /// </summary>
  static ObstacleUpgrade Extra(UpgradeType type, float duration, float scale)
  {
    return new ObstacleUpgrade { type = type, mesh = new Mesh(), duration = duration, scale = scale };
  }

  static GameObject Obstacle(ObstacleType type, float explosion, ObstacleUpgrade[] upgrades)
  {
    return Engine.Prefab(type.ToString(), () =>
    {
      GameObject go = new GameObject(type.ToString());
      go.AddComponent<AudioSource>();
      Obstacle obstacle = go.AddComponent<Obstacle>();
      obstacle.type = type;
      // One chained assignment gives all four scale ranges the value (0, 1); Vector2 is a struct,
      // so each field holds its own copy.
      obstacle.enterScaleX = obstacle.enterScaleY = obstacle.exitScaleX = obstacle.exitScaleY = new Vector2(0, 1);
      obstacle.enterTime = new Vector2(0.2f, 0.3f);
      obstacle.exitTime = new Vector2(0.4f, 0.6f);
      obstacle.explosionParticles = Child(go, "ExplosionParticles").AddComponent<ParticleSystem>();
      obstacle.explosionClip = Content.NewClip("explosion", 0.6f);
      obstacle.explosionSize = explosion;
      obstacle.explosionOffset = 0.75f;
      obstacle.meshes = Content.NewMeshes(2);
      obstacle.material = Content.NewMaterial();
      obstacle.upgrades = upgrades;
      return go;
    });
  }

  //========================================================================
  // Life (the coffee cup), Death (the skull), Clock, Coin
  public static PowerupDefinition[] Powerups()
  {
    // Makes one definition per PowerupType value from 0 up to, but not including, Count, and
    // stores each at the index of its own value. This assumes the enum's values run 0, 1, 2 with
    // Count last.
    PowerupDefinition[] definitions = new PowerupDefinition[(int)PowerupType.Count];
    for (int i = 0; i < definitions.Length; i++)
      definitions[i] = new PowerupDefinition { type = (PowerupType)i, prefab = Powerup((PowerupType)i) };
    return definitions;
  }

  static GameObject Powerup(PowerupType type)
  {
    return Engine.Prefab(type.ToString(), () =>
    {
      GameObject go = new GameObject(type.ToString());
      go.AddComponent<SphereCollider>().radius = 0.6f;
      go.AddComponent<MeshFilter>();
      go.AddComponent<MeshRenderer>();
      go.AddComponent<Rigidbody>();
      Powerup powerup = go.AddComponent<Powerup>();
      powerup.type = type;
      powerup.parachute = Renderer(Child(go, "Parachute")).gameObject;
      powerup.activated = Child(go, "Activated").AddComponent<ParticleSystem>();
      powerup.baseMesh = new Mesh();
      powerup.bonusMesh = new Mesh();
      powerup.minHeight = 0;
      powerup.fallSpeed = 1.2f;
      powerup.activeFallSpeed = 2;
      powerup.timeout = 1;
      powerup.parachutePosition = new Vector3(0, 1, 0);
      powerup.parachuteRotationSpeed = 20;
      powerup.parachuteAngle = new Vector2(-15, 15);
      return go;
    });
  }

  //========================================================================
  // A child of parent; UI children get a RectTransform.
  public static GameObject Child(GameObject parent, string name, bool ui = false, bool active = true)
  {
    // A UI child gets its RectTransform at construction, before it is parented.
    GameObject child = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
    // Setting parent keeps the child's world position, so the local position is zeroed next to
    // place the child at its parent's origin.
    child.transform.parent = parent.transform;
    child.transform.localPosition = Vector3.zero;
    // Passing false leaves the child inactive, as with a critter's parachute, score text and
    // goggles.
    child.SetActive(active);
    return child;
  }

  public static MeshRenderer Renderer(GameObject go)
  {
    // Each call gives the filter a new empty Mesh of its own through sharedMesh.
    go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
    return go.AddComponent<MeshRenderer>();
  }
}
