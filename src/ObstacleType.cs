/// <summary>
/// Puddle and Wall; the trailing Count has the value two, their number.
/// </summary>
public enum ObstacleType {
    Puddle,
    Wall,
    Count
};
