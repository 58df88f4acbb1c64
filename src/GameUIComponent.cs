/// <summary>
/// Selects Lives, Scoreboard, Nuts or All, numbered zero to three.
/// </summary>
public enum GameUIComponent {
    Lives,
    Scoreboard,
    Nuts,
    All
};
