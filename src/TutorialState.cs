/// <summary>
/// Tutorial steps in declared order, from Slingshot at zero to Done at eleven.
/// </summary>
public enum TutorialState {
    Slingshot,
    Critter,
    Walking,
    Running,
    Acorn,
    Coconut,
    Walnut,
    Pistachio,
    Powerup,
    Coin,
    Scavenger,
    Done
}
