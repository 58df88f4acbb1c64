/*
 * Fills the shop screen from outside calls: ConfigureShop sets the title and hides coins, lives
 * and reroll outside a regular shop, SetCard or SetEmpty fill each slot, and SetMoney, SetLives
 * and SetReroll update the counters. Slot indexes address cards and prices in parallel, so both
 * arrays keep the same order. FirstButton gives the button to select first: the first shown card,
 * or done when none is.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// The upgrade shop: three cards, the player's coins and lives, reroll and done. The starter shop
/// is a single free pick, so it shows no coins, lives or reroll.
/// </summary>
public class ShopUI : MonoBehaviour
{
  [Header("Cards")]
  public Card[] cards;
  /// <summary>
  /// Price label for the card of the same index.
  /// </summary>
  public TextMeshProUGUI[] prices;

  [Header("Components")]
  public TextMeshProUGUI title;
  public TextMeshProUGUI money;
  public TextMeshProUGUI lives;
  public TextMeshProUGUI rerollCost;
  public ButtonUI rerollButton;
  public ButtonUI doneButton;
  /// <summary>
  /// Frames handed to ButtonUI.StartPulse when a count changes with animation.
  /// </summary>
  public PulseFrame[] pulse;

  //========================================================================
  public void ConfigureShop(int round, ShopType type)
  {
    bool regular = type == ShopType.Regular;

    // Example: round 3 in a regular shop reads Round 3 shop; any other shop type gets the starter
    // title.
    title.text = regular ? "Round " + round + " shop" : "Pick a starter upgrade";
    money.gameObject.SetActive(regular);
    lives.gameObject.SetActive(regular);
    // The done button stays shown for every shop type.
    rerollButton.gameObject.SetActive(regular);
  }

  //========================================================================
  public void SetCard(int index, Upgrade upgrade, Sprite cover, UpgradePrice price, bool animate)
  {
    Card card = cards[index];

    // Shown again here since SetEmpty may have hidden this slot in an earlier fill.
    card.gameObject.SetActive(true);
    card.title.text = upgrade.name;
    card.description.text = upgrade.description;
    card.cover.sprite = cover;
    // One border for each rarity
    for (int i = 0; i < card.borders.Length; i++)
      card.borders[i].enabled = i == (int)upgrade.rarity;
    // Uses the same path as a later price change; a price with both coins and lives shows only the
    // coins.
    SetCardPrice(index, price);

    // Animate is called on the card's own ButtonUI component, so each card object needs one.
    if (animate)
      card.gameObject.GetComponent<ButtonUI>().Animate(true, false);
  }

  //========================================================================
  public void SetCardPrice(int index, UpgradePrice price)
  {
    // Coins come before lives, as World.PurchaseUpgrade charges them
    if (price.coins > 0)
      prices[index].text = price.coins + " coins";
    else if (price.lifes > 0)
      prices[index].text = price.lifes + " lives";
    else
      prices[index].text = "Free";
  }

  //========================================================================
  public void SetEmpty(int index)
  {
    cards[index].gameObject.SetActive(false);
  }

  //========================================================================
  public void SetMoney(int money, bool animate)
  {
    SetCount(this.money, money + " coins", animate);
  }

  //========================================================================
  public void SetLives(int lives, bool animate)
  {
    SetCount(this.lives, lives + " lives", animate);
  }

  //========================================================================
  public void SetReroll(int cost)
  {
    // A cost of zero or below reads Free.
    rerollCost.text = cost > 0 ? cost + " coins" : "Free";
  }

  //========================================================================
  public ButtonUI FirstButton()
  {
    // activeSelf looks at the card alone, so a card under a hidden parent still counts.
    for (int i = 0; i < cards.Length; i++)
      if (cards[i].gameObject.activeSelf)
        return cards[i].gameObject.GetComponent<ButtonUI>();

    return doneButton;
  }

  //========================================================================
  private void SetCount(TextMeshProUGUI text, string value, bool animate)
  {
    text.text = value;
    if (animate)
      ButtonUI.StartPulse(this, text.transform, pulse);
  }
}
