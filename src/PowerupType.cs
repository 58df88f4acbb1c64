/// <summary>
/// Four powerup types; the trailing Count has the value four, their number.
/// </summary>
public enum PowerupType {
    Life,
    Death,
    Clock,
    Coin,
    Count
}
