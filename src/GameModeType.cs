/// <summary>
/// Two game modes; Endless is zero, so an unset field reads as Endless.
/// </summary>
public enum GameModeType {
    Endless,
    Scavenger
}
