/// <summary>
/// Three ways to place a global score; Explicit is the zero default.
/// </summary>
public enum GlobalScorePosition {
    Explicit,
    Initial,
    Home
}
