/// <summary>
/// Count stays last and equals the nine real categories.
/// </summary>
public enum UpgradeCategory {
    Life, // +lives
    Clock, // +slow down / speed up
    Skull, // +ditch / rolling
    Coins, // +point multiplier
    Walls, // +wall multiplier
    Puddles, // +puddle multiplier
    Explosion, // +power up explosion
    Slingshot, // +change in slingshot firing
    General, // +general effects
    Count
};
