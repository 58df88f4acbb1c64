/*
 * Plays Scavenger mode through a Host with a fixed seed, so each seed deals known cards. Quick
 * sets upgradeTimeout to 1 and, when given, replaces upgradeBonus, then calls Restart, so rounds
 * last one second and end with the chosen bonus. Text returns a labelled screen value, or null
 * when the label is absent. PlayRound fires until the state leaves Playing. The last test builds
 * its own Upgrades on a World to check card generation and pricing away from the shop screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Scavenger mode: the starter shop, rounds, the shop and its upgrades, pause, sound and music.
public class ScavengerTests
{
  static Host Start(int seed) => Play.Start("Game", GameModeType.Scavenger, seed);

  // Rounds of one second and a bonus table the inspector could hold; the restart deals a new starter shop.
  static Host Quick(int seed, params int[] bonus)
  {
    Host host = Start(seed);
    host.World.upgradeTimeout = 1;
    if (bonus.Length > 0)
      host.World.upgradeBonus = bonus;
    // Restart comes after the field changes so the first round already uses them.
    host.World.Restart();
    return host;
  }

  static string Text(Host host, string name)
  {
    return host.Screen().Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);
  }

  // Fires at the critters until the round's timer runs out
  static void PlayRound(Host host)
  {
    // Each pass fires and waits about one second; 60 passes cover the 40-second round shown by the
    // timer.
    for (int i = 0; i < 60 && host.World.State == WorldState.Playing; i++)
      host.Run("fire 0.4", "wait 0.6");
    Assert.Equal(WorldState.RoundOver, host.World.State);
  }

  [Fact]
  public void StarterShopDealsThreeFreeUniqueUpgradesAndAPickStartsPlay()
  {
    Host host = Start(3);
    Assert.Equal(WorldState.Shop, host.World.State);
    string[] titles = Enumerable.Range(0, 3).Select(i => Text(host, "Card" + i + "Title")).ToArray();
    Assert.Equal(3, titles.Distinct().Count());
    // Each starter card must be an upgrade flagged unique.
    Assert.All(titles, t => Assert.True(host.World.upgrades.Single(u => u.name == t).unique));
    Assert.All(Enumerable.Range(0, 3), i => Assert.Equal("Free", Text(host, "Card" + i + "Price")));
    host.Run("click Card1");
    Assert.Equal(WorldState.Playing, host.World.State);
    // The picked card becomes the first active upgrade.
    Assert.Equal(titles[1], host.World.ActiveUpgrades[0].name);
    Assert.Null(Text(host, "ShopTitle"));
    Assert.Equal("1", Text(host, "Round"));
  }

  [Fact]
  public void TheTimerEndsTheRoundAndContinueOpensTheShop()
  {
    Host host = Start(3);
    host.Run("click Card0", "wait 2");
    // The round timer starts at 40s, so two seconds in it shows 38s.
    Assert.Equal("38s", Text(host, "ShopTimer"));
    PlayRound(host);
    Assert.Equal("Round 1 over", Text(host, "RoundOver"));
    // The first round's bonus is 3 coins, and the new money total follows in brackets.
    Assert.Equal("+3 coins (" + host.World.Money + ")", Text(host, "RoundBonus"));
    host.Run("click Continue");
    Assert.Equal((WorldState.Shop, 2), (host.World.State, host.World.Round));
    Assert.Equal(host.World.Money + " coins", Text(host, "ShopMoney"));
    Assert.Equal(host.Lives + " lives", Text(host, "ShopLives"));
  }

  [Fact]
  public void TheShopSellsDeclinesRerollsAndReturnsToPlay()
  {
    Host host = Start(17);
    host.Run("click Card0");
    PlayRound(host);
    host.Run("click Continue");
    Assert.Equal(("Rubber Band", "3 coins"), (Text(host, "Card0Title"), Text(host, "Card0Price")));
    host.Run("click Card0");
    // Rubber Band costs 3, so money falls from 4 to 1, and its card button is removed.
    Assert.Equal((1, 2, "1 coins"), (host.World.Money, host.World.NumActiveUpgrades, Text(host, "ShopMoney")));
    Assert.DoesNotContain("Card0", Text(host, "buttons"));
    Assert.Equal("4 coins", Text(host, "Card2Price"));
    host.Run("click Card2");
    // Card2 costs 4 with only 1 coin on hand, so the purchase is refused: money, upgrades and the
    // button all stay.
    Assert.Equal((1, 2), (host.World.Money, host.World.NumActiveUpgrades));
    Assert.Contains("Card2", Text(host, "buttons"));
    Assert.Equal("1 coins", Text(host, "RerollCost"));
    string cards = Text(host, "Card1Title") + Text(host, "Card2Title");
    host.Run("secondary");
    // The reroll costs 1 coin, and the next one will cost 2.
    Assert.Equal((0, "0 coins", "2 coins"), (host.World.Money, Text(host, "ShopMoney"), Text(host, "RerollCost")));
    // A reroll deals all three cards again, including the slot that was sold.
    Assert.Equal("Card0 Card1 Card2", string.Join(" ", Text(host, "buttons").Split(' ').Where(b => b.StartsWith("Card"))));
    Assert.NotEqual(cards, Text(host, "Card1Title") + Text(host, "Card2Title"));
    host.Run("click Done");
    Assert.Equal(WorldState.Playing, host.World.State);
    Assert.Equal(("2", "0", "40s"), (Text(host, "Round"), Text(host, "Money"), Text(host, "ShopTimer")));
  }

  [Fact]
  public void CoinPowerupsPayAndTheHudShowsTheMoney()
  {
    Host host = Start(3);
    host.Run("click Card0");
    for (int i = 0; i < 30 && host.World.Money == 0; i++)
      host.Run("fire 0.4", "wait 0.6");
    Assert.Equal(WorldState.Playing, host.World.State);
    Assert.True(host.World.Money > 0, "a coin powerup was hit before any round bonus");
    Assert.Equal(host.World.Money.ToString(), Text(host, "Money"));
  }

  [Fact]
  public void BoughtUpgradesTakeEffect()
  {
    Host host = Start(5);
    float timeout = host.World.slingshot.FireTimeout;
    Assert.Equal("Rubber Band", Text(host, "Card0Title"));
    host.Run("click Card0");
    // Rubber Band shortens FireTimeout by 0.1 and shows its model on the slingshot.
    Assert.Equal(timeout - 0.1f, host.World.slingshot.FireTimeout, 4);
    Assert.True(host.World.slingshot.upgrades.Single(u => u.type == UpgradeType.RubberBand).obj.activeSelf);

    host = Start(139);
    Assert.Equal("Talisman", Text(host, "Card2Title"));
    host.Run("click Card2", "wait 8");
    Assert.True(host.World.Score > 0, "the talisman knocks out a critter without a nut fired");

    // With the bonus table {20}, the one-second round pays 20 coins.
    host = Quick(197, 20);
    host.Run("click Card0", "wait 1.1", "click Continue");
    Assert.Equal(("Heart", "Lucky Coin", "1 lives"), (Text(host, "Card2Title"), Text(host, "Card1Title"), Text(host, "Card1Price")));
    host.Run("click Card2");
    // Heart costs 4 coins and adds a life: 20 → 16 coins, 3 → 4 lives.
    Assert.Equal((4, 16, "4 lives"), (host.Lives, host.World.Money, Text(host, "ShopLives")));
    host.Run("click Card1");
    // Lucky Coin costs one life and pays 5 coins: 4 → 3 lives, 16 → 21 coins.
    Assert.Equal((3, 21, "3 lives"), (host.Lives, host.World.Money, Text(host, "ShopLives")));
    host.Run("click Done");
    Assert.Equal(("3", "21"), (Text(host, "Lives"), Text(host, "Money")));
  }

  [Fact]
  public void CreditCardCutsThePricesOfTheCardsShownAndLater()
  {
    Host host = Quick(73, 20);
    host.Run("click Card0", "wait 1.1", "click Continue");
    Assert.Equal(("Credit Card", "12 coins", "6 coins"), (Text(host, "Card1Title"), Text(host, "Card0Price"), Text(host, "Card2Price")));
    host.Run("click Card1");
    // Prices shown are cut by 20% at once and truncated: 12 × 0.8 = 9.6 → 9, and 6 × 0.8 = 4.8 →
    // 4.
    Assert.Equal(("9 coins", "4 coins"), (Text(host, "Card0Price"), Text(host, "Card2Price")));
    host.Run("click Card0");
    Assert.Equal(5, host.World.Money);
    host.Run("click Done", "wait 1.1", "click Continue");
    for (int i = 0; i < 3; i++)
    {
      Upgrade upgrade = host.World.upgrades.Single(u => u.name == Text(host, "Card" + i + "Title"));
      // In later shops, coin prices are the catalogue price times 0.8, truncated; prices paid in
      // lives are not cut.
      string price = upgrade.price.allowCoin ? (int)(upgrade.price.coins * 0.8f) + " coins" : upgrade.price.lifes + " lives";
      Assert.Equal(price, Text(host, "Card" + i + "Price"));
    }
  }

  [Fact]
  public void PauseFreezesResumesListsUpgradesAndRestarts()
  {
    Host host = Start(3);
    // Three seconds pass while paused.
    host.Run("click Card0", "wait 1", "click Pause", "wait 3");
    Assert.Equal((WorldState.Paused, null), (host.World.State, Text(host, "Lives")));
    host.Run("click Resume", "wait 1");
    // One second before the pause and one after leave 38s, so paused time is not counted.
    Assert.Equal((WorldState.Playing, "38s"), (host.World.State, Text(host, "ShopTimer")));
    // Back pauses, and "tertiary" opens the owned-upgrades view.
    host.Run("back", "tertiary");
    Assert.Equal((WorldState.Upgrade, "Bug Spray", "General 1"), (host.World.State, Text(host, "OwnedUpgrades"), Text(host, "OwnedCategories")));
    host.Run("back");
    Assert.Equal(WorldState.Paused, host.World.State);
    host.Run("click Upgrades", "click UpgradesBack");
    Assert.Equal(WorldState.Paused, host.World.State);
    Assert.Contains("Resume Restart Upgrades Menu", Text(host, "buttons"));
    host.Run("back");
    Assert.Equal(WorldState.Playing, host.World.State);
    // Back pauses the game and Restart resets score, lives, money, round and upgrades, then
    // reopens the starter shop.
    host.Run("fire 0.5", "wait 3", "back", "click Restart");
    Assert.EndsWith("state=Shop score=0 lives=3 money=0 round=1 stopped=False upgrades=0", host.StateLine());
    Assert.Equal("Pick a starter upgrade", Text(host, "ShopTitle"));
  }

  [Fact]
  public void SoundStepsFullMinimalNoneAndMusicTogglesBothKept()
  {
    Host host = Start(3);
    Assert.True(host.World.music.sources.Any(s => s.isPlaying));
    // Sound steps from Full to Minimal, then to None, then back to Full.
    host.Run("click Sound");
    Assert.Equal(("Minimal", SoundLevel.Minimal), (Text(host, "SoundSetting"), Settings.Instance.Sound));
    host.Run("sound");
    Assert.Equal("None", Text(host, "SoundSetting"));
    // The settings are saved as JSON in PlayerPrefs under "Settings", with None written as 0.
    Assert.Contains("\"Sound\":0", PlayerPrefs.GetString("Settings"));
    host.Run("sound");
    Assert.Equal("Full", Text(host, "SoundSetting"));
    host.Run("music");
    Assert.Equal(("Off", false), (Text(host, "MusicSetting"), host.World.music.sources.Any(s => s.isPlaying)));
    Assert.Contains("\"SoundMusic\":false", PlayerPrefs.GetString("Settings"));
    host.Run("click Music");
    Assert.Equal(("On", true, true), (Text(host, "MusicSetting"), Settings.Instance.SoundMusic, host.World.music.sources.Any(s => s.isPlaying)));
  }

  [Fact]
  public void MenuFadesOutAndLoadsTheMenu()
  {
    Host host = Start(3);
    host.Run("click Card0", "click Pause", "click Menu");
    // The scene is still Game while the fade runs; the Menu loads within one second.
    Assert.Equal("Game", Engine.SceneName);
    Assert.True(host.World.gameUI.fadeImage.gameObject.activeSelf);
    Assert.True(host.Until(() => Engine.SceneName == "Menu", 1));
    Assert.Equal(WorldType.Menu, host.World.type);
  }

  [Fact]
  public void RerollCostsFollowTheTableThenRiseByTwoAndDiceBagMakesTheFirstFree()
  {
    Host host = Quick(9, 20);
    Assert.Equal("Dice Bag", Text(host, "Card1Title"));
    host.Run("click Card1", "wait 1.1", "click Continue");
    // Dice Bag makes the first reroll of the shop free.
    Assert.Equal("Free", Text(host, "RerollCost"));
    // With 20 coins, the rerolls cost 0 + 1 + 2 + 3 + 5 + 7 = 18, leaving 2.
    int[] costs = { 0, 1, 2, 3, 5, 7 };
    foreach (int cost in costs)
    {
      int money = host.World.Money;
      host.Run("secondary");
      Assert.Equal(money - cost, host.World.Money);
    }
    // After the table runs out, each reroll costs two more than the last: 7 → 9.
    Assert.Equal((2, "9 coins"), (host.World.Money, Text(host, "RerollCost")));
    string cards = Text(host, "Card0Title");
    host.Run("click Reroll");
    // With 2 coins against a cost of 9, Reroll changes neither the money nor the cards.
    Assert.Equal((2, cards), (host.World.Money, Text(host, "Card0Title")));
  }

  [Fact]
  public void LifePricesTakeLivesButNeverTheLast()
  {
    Host host = Quick(209, 20);
    Assert.Equal("Safety Pin", Text(host, "Card2Title"));
    host.Run("click Card2", "wait 1.1", "click Continue");
    Assert.Equal(("Lucky Coin", "1 lives"), (Text(host, "Card1Title"), Text(host, "Card1Price")));
    host.Run("click Card1");
    // Lucky Coin takes one life, 3 → 2, and adds 5 coins: 20 → 25.
    Assert.Equal((2, 25), (host.Lives, host.World.Money));
    // 12 coins or 2 lives; the Safety Pin leaves only the lives
    Assert.Equal(("Electric Fence", "2 lives"), (Text(host, "Card0Title"), Text(host, "Card0Price")));
    host.Run("click Card0");
    // Paying 2 lives out of 2 would take the last one, so the purchase is refused and nothing
    // changes.
    Assert.Equal((2, 25, 1), (host.Lives, host.World.Money, host.World.NumActiveUpgrades));
    Assert.Contains("Card0", Text(host, "buttons"));
  }

  [Fact]
  public void RoundBonusesFollowTheTableAndKeepItsLastEntry()
  {
    Host host = Quick(3);
    host.Run("click Card0");
    int money = 0;
    // The default table pays 3, 4, 5, 6 and 8, and the last entry repeats, so six rounds add up to
    // 34 coins.
    foreach (int bonus in new[] { 3, 4, 5, 6, 8, 8 })
    {
      host.Run("wait 1.1");
      money += bonus;
      Assert.Equal("+" + bonus + " coins (" + money + ")", Text(host, "RoundBonus"));
      host.Run("click Continue", "click Done");
    }
    // Six rounds have been played, so the seventh has begun.
    Assert.Equal(("7", money.ToString()), (Text(host, "Round"), Text(host, "Money")));
  }

  [Fact]
  public void EmptyRarityPoolsFallBackToCommonerOnesThenToEmptyCards()
  {
    World world = Start(1).World;
    // Every upgrade is made unique, so each one owned leaves the pool.
    foreach (Upgrade upgrade in world.upgrades)
      upgrade.unique = true;
    Upgrades shop = new Upgrades(world);
    shop.Reset();
    foreach (Upgrade upgrade in world.upgrades.Where(u => u.rarity == UpgradeRarity.Rare))
      shop.AddUpgrade(upgrade);
    shop.Generate(ShopType.Regular, new[] { -1f, -1f });
    // Card entries index world.upgrades by their number, and every card falls back to an uncommon
    // upgrade.
    Assert.All(shop.ShopUpgrades, t => Assert.Equal(UpgradeRarity.Uncommon, world.upgrades[(int)t].rarity));
    foreach (Upgrade upgrade in world.upgrades.Where(u => u.rarity != UpgradeRarity.Rare && u.type != UpgradeType.Heart))
      shop.AddUpgrade(upgrade);
    shop.Generate(ShopType.Regular, new[] { -1f, -1f });
    // With only Heart left, the first card is Heart and the others are empty cards marked
    // UpgradeType.Count.
    Assert.Equal(new[] { UpgradeType.Heart, UpgradeType.Count, UpgradeType.Count }, shop.ShopUpgrades);
    Assert.Equal(3, shop.Prices[0].coins); // 4, less the Credit Card's 20%
  }
}
