/// <summary>
/// Serializable price in coins and lifes, with a flag allowing each currency.
/// </summary>
[System.Serializable]
public struct UpgradePrice {
    public int coins;
    public int lifes;
    public bool allowCoin;
    public bool allowLife;
}
