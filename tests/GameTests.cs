/*
 * Plays the game scene through a Host started by Play.Start with a scene name and, where given, a
 * mode and a seed. Text commands such as "fire" and "wait" go to host.Run, and host.Until polls a
 * condition until it holds or its time limit runs out. The tests read state from the World object
 * and from the text screen, where Line returns the first line that starts with a label. Active<T>
 * finds the components on stage. Shoot and Step chain fires and waits to check what nuts leave
 * behind and how fast critters walk.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
  [Fact]
  public void FiredNutFliesBouncesBreaksAndTheNextIsLoaded()
  {
    Host host = Play.Start("Game");
    // "NextNut: " is nine characters, so Substring(9) keeps only the value. For example, "NextNut:
    // X" becomes "X".
    string next = Line(host, "NextNut:").Substring(9);
    host.Run("fire 0.5");
    // Firing moves the queued nut into the sling, so the "Nut:" line must now show what "NextNut:"
    // showed. The "NextNut:" line cannot match here because it does not start with "Nut:".
    Assert.Equal("Nut: " + next, Line(host, "Nut:"));
    // Single requires exactly one active nut, the one in flight, so the sling stays empty until
    // the recoil ends.
    Nut nut = Active<Nut>().Single();
    // A count of two means the nut in flight plus a newly loaded one.
    Assert.True(host.Until(() => Active<Nut>().Count() == 2, 3), "a new nut sits in the sling after the recoil");
    // Breaking hides only nutMesh while the nut object stays active for its fragments, so this
    // must hold before the next check.
    Assert.True(host.Until(() => !nut.nutMesh.gameObject.activeSelf, 10), "the nut breaks after its bounces");
    Assert.True(host.Until(() => !nut.gameObject.activeSelf, 10), "its fragments fade and it goes back to the pool");
  }

  [Fact]
  public void CrittersWalkInFallByParachuteAndBonusCrittersComeOnceTheScoreAllows()
  {
    Host host = Play.Start("Game", GameModeType.Endless, 2);
    World world = host.World;
    // Critters enter walking from the left, so a walker past x = -11 shows the spawns have begun.
    Assert.True(host.Until(() => Active<Critter>().Any(c => c.State == CritterState.Walking && c.transform.position.x < -11), 3));
    // Kills keep the player alive while the spawns go on
    bool falling = false;
    // Each pass polls for one second, for up to 90 passes, and the loop stops at the first critter
    // falling with its parachute shown.
    for (int second = 0; second < 90 && !falling; second++)
    {
      world.KillAll(0);
      falling = host.Until(() => Active<Critter>().Any(c => c.State == CritterState.Falling && c.parachute.gameObject.activeSelf), 1);
      // Checked on every pass: no bonus critter may be on stage while the score is below
      // bonusScoreRange.x.
      Assert.False(world.Score < world.critters.bonusScoreRange.x && Active<Critter>().Any(Bonus));
    }
    Assert.True(falling, "some critters fall by parachute");

    // UpdateScore is given the upper end of bonusScoreRange, so the following passes run with
    // bonus spawns allowed by the score.
    world.UpdateScore(world.critters.bonusScoreRange.y);
    bool bonus = false;
    for (int second = 0; second < 40 && !bonus; second++)
    {
      world.KillAll(0);
      bonus = host.Until(() => Active<Critter>().Any(Bonus), 1);
    }
    Assert.True(bonus, "a bonus critter comes once the score reaches the bonus range");
  }

  static bool Bonus(Critter critter)
  {
    // A bonus critter is a Jumper or a Flier, or one whose object name starts with "Hedgehog".
    return critter is Jumper || critter is Flier || critter.name.StartsWith("Hedgehog");
  }

  [Fact]
  public void NutHitKillsCrittersForTheirPointsPlusTheComboBonus()
  {
    Host host = Play.Start("Game");
    Critters critters = host.World.critters;
    // Two frogs stand where a half-second shot comes down; the nut kills both in one flight
    Critter first = critters.SpawnCritter(0, new Vector3(-0.3f, 0, 0), 0, CritterState.Walking);
    Critter second = critters.SpawnCritter(0, new Vector3(-0.3f, 0, 0), 0, CritterState.Walking);
    host.Run("fire 0.5", "wait 1.5");
    Assert.Equal(CritterState.Dying, first.State);
    Assert.Equal(CritterState.Dying, second.State);
    // The first frog gives its 1 point and the second 1 + 1, so 1 + 2 = 3 in total.
    Assert.Equal(1 + 2, host.World.Score);
    // The order in which the frogs are hit is not fixed, so both labels are sorted before the
    // comparison.
    Assert.Equal(new[] { "+1", "+2" }, new[] { first.scoreText.text, second.scoreText.text }.OrderBy(t => t));
  }

  [Fact]
  public void EscapesCostLivesAndTheLastEndsTheGameWithItsStatsKept()
  {
    Host host = Play.Start("Game", GameModeType.Endless, 4);
    host.Run("fire 0.5");
    // No further shot is fired, so critters walk off the right edge and Lives drops to 2.
    Assert.True(host.Until(() => host.Lives == 2, 30), "a critter walking off the right edge costs a life");
    // Lives keep falling with nothing fired until the last one sets WorldState.Over.
    Assert.True(host.Until(() => host.World.State == WorldState.Over, 90));
    string screen = host.Screen();
    Assert.Contains("FinalScore: " + host.World.Score, screen);
    // The one half-second shot is the only nut of the game.
    Assert.Contains("FinalNuts: 1", screen);
    Assert.Contains("FinalTime: 0:", screen);
    // The ended game is counted once in Stats.Instance, and its score is the only high-score
    // entry.
    Assert.Equal(1, Stats.Instance.games);
    Assert.Equal(host.World.Score, Stats.Instance.scores.Single().score);
  }

  [Fact]
  public void CoconutLeavesAPuddleThatSlowsWalnutAWallThatStopsPistachioExplodes()
  {
    Host host = Play.Start("Game", GameModeType.Endless, 3);
    World world = host.World;
    // Single needs exactly one active obstacle after the coconut breaks: its puddle.
    Obstacle puddle = Shoot(host, NutType.Coconut).Single();
    Assert.Equal(ObstacleType.Puddle, puddle.type);
    float x = puddle.transform.position.x;
    Critter walker = world.critters.SpawnCritter(3, new Vector3(x - 2, 0, 0), 1, CritterState.Walking);
    // This is the dry reference: how far the walker moves in half a second before it reaches the
    // puddle.
    float dry = Step(host, walker);
    host.Until(() => walker.transform.position.x > x, 5);
    // Once past the puddle's x, the walker must cover less than 80% of the dry distance.
    Assert.True(Step(host, walker) < dry * 0.8f, "a critter in the puddle walks slower");

    // The coconut's puddle may still be active, so the wall is picked out by its type.
    Obstacle wall = Shoot(host, NutType.Walnut).Single(o => o.type == ObstacleType.Wall);
    float wallX = wall.transform.position.x;
    Critter blocked = world.critters.SpawnCritter(3, new Vector3(wallX - 2, 0, 0), 1, CritterState.Walking);
    host.Run("wait 3");
    Assert.True(blocked.transform.position.x < wallX, "the wall stops the critter");
    // The critter starts 2 units left of the wall and must end within 1.5 of it, so it walked up
    // to the wall rather than being stopped far short.
    Assert.True(blocked.transform.position.x > wallX - 1.5f, "it walked up to the wall");

    // The board is cleared and settled first, so only the pistachio shot can raise the score.
    world.KillAll(0);
    host.Run("wait 1");
    int score = world.Score;
    Critter target = null;
    // The target stands past where a full-second shot breaks, out of the nut's own path
    Shoot(host, NutType.Pistachio, () => target = world.critters.SpawnCritter(0, new Vector3(11, 0, 0), 0, CritterState.Walking));
    Assert.Equal(CritterState.Dying, target.State);
    Assert.True(world.Score > score);
  }

  [Fact]
  public void HitPowerupsGiveALifeKillAllStopTimeOrGiveCoins()
  {
    Host host = Play.Start("Game", GameModeType.Scavenger, 6);
    World world = host.World;
    host.Run("click Card0", "wait 0.5");
    // One life is taken first so the life powerup has room to give one back: Lives goes to 2, then
    // back to 3.
    world.UpdateLives(-1, false);
    // A life powerup on its parachute, in the path of a half-second shot
    Powerup life = world.powerups.SpawnPowerup((int)PowerupType.Life, new Vector3(-4.4f, 3.0f + 0.6f * 1.2f, 0));
    host.Run("fire 0.5");
    Assert.True(host.Until(() => host.Lives == 3, 2), "the hit life powerup gives a life");

    world.critters.SpawnCritter(0, new Vector3(0, 0, 0), 0, CritterState.Walking);
    int score = world.Score;
    // Consume applies the powerup at once, with no nut fired. The Death powerup kills every
    // critter on stage and scores them.
    world.powerups.SpawnPowerup((int)PowerupType.Death, new Vector3(0, 8, 0)).Consume();
    Assert.True(world.Score > score);
    Assert.DoesNotContain(Active<Critter>(), c => c.State != CritterState.Dying);

    world.powerups.SpawnPowerup((int)PowerupType.Clock, new Vector3(2, 8, 0)).Consume();
    Assert.True(world.TimeStopped);
    int money = world.Money;
    world.powerups.SpawnPowerup((int)PowerupType.Coin, new Vector3(4, 8, 0)).Consume();
    Assert.Equal(money + 1, world.Money);
    // The stop wears off by itself within seven seconds.
    Assert.True(host.Until(() => !world.TimeStopped, 7));
  }

  [Fact]
  public void ObstaclesPastTheSixtyFourSlotsReleaseTheOldestAndAllExpireClean()
  {
    Host host = Play.Start("Game", GameModeType.Endless, 5);
    Obstacles obstacles = host.World.obstacles;
    // The loop runs 65 times (i from 0 through 64), placing puddles from x = -12 to x = 4 in steps
    // of 0.25.
    for (int i = 0; i <= 64; i++)
      obstacles.SpawnObstacle(ObstacleType.Puddle, -12 + i * 0.25f);
    // The 65th spawn has no free slot among 64, so the oldest puddle is released and 64 stay
    // active.
    Assert.Equal(64, Active<Obstacle>().Count());
    host.Run("wait 8");
    Assert.Empty(Active<Obstacle>());
    // No puddle is left at any of the 65 spawn positions once all have expired.
    Assert.DoesNotContain(Enumerable.Range(0, 65), i => obstacles.CheckObstacle(ObstacleType.Puddle, -12 + i * 0.25f));
  }

  [Fact]
  public void APowerupAndCoinDueTogetherWithOneSlotFreeSpawnOnlyOne()
  {
    Host host = Play.Start("Game", GameModeType.Scavenger, 6);
    World world = host.World;
    host.Run("click Card0");
    GameMode mode = world.CurrentMode;
    // Zero timeouts and a probability of 1000 make a powerup and a coin both due on the first
    // update.
    mode.powerupSpawnTimeout = mode.powerupGoldTimeout = Vector2.zero;
    mode.powerupSpawnProbability = mode.powerupGoldProbability = 1000;
    // Reset empties the pool so the loop below controls exactly how many slots are taken.
    world.powerups.Reset();
    // The loop fills poolSize - 1 slots with Clock powerups placed high at y = 8, leaving one slot
    // free.
    for (int i = 1; i < world.powerups.poolSize; i++)
      world.powerups.SpawnPowerup((int)PowerupType.Clock, new Vector3(i, 8, 0));
    host.Run("wait 0.1");
    // Active count equal to poolSize means one of the two due spawns took the last slot and the
    // other was dropped.
    Assert.Equal(world.powerups.poolSize, Active<Powerup>().Count());
  }

  // Loads the nut after the current one, fires it and returns the obstacles once it has broken
  static List<Obstacle> Shoot(Host host, NutType type, System.Action fired = null)
  {
    // SetNextNut queues the type after the current nut, so a half-second shot clears the current
    // nut first.
    host.World.slingshot.SetNextNut(type);
    host.Run("fire 0.5", "wait 1");
    // One active nut means the clearing shot's nut is gone and the chosen nut sits in the sling.
    host.Until(() => Active<Nut>().Count() == 1, 5);
    host.Run("fire 1");
    fired?.Invoke();
    host.Run("wait 4");
    // The list holds every active obstacle, including any left by earlier shots, not only the new
    // ones.
    return Active<Obstacle>().ToList();
  }

  static float Step(Host host, Critter critter)
  {
    float x = critter.transform.position.x;
    host.Run("wait 0.5");
    // The result is the x distance moved over half a second; a positive value means the critter
    // moved right.
    return critter.transform.position.x - x;
  }

  static IEnumerable<T> Active<T>() where T : Component
  {
    // Pooled objects that are switched off are left out, so the counts reflect only what is in
    // play.
    return Engine.Objects.Select(o => o.GetComponent<T>()).Where(c => c != null && c.gameObject.activeInHierarchy);
  }

  static string Line(Host host, string start)
  {
    // First throws when no line matches, so a missing label fails the test here.
    return host.Screen().Split('\n').First(l => l.StartsWith(start));
  }
}
