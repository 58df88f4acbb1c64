/// <summary>
/// Three rarities; the trailing Count has the value three, their number.
/// </summary>
public enum UpgradeRarity {
    Common,
    Uncommon,
    Rare,
    Count
};
