/// <summary>
/// Five modals plus None; None is last, so an unset field reads as Name.
/// </summary>
public enum MainMenuUIModal {
    Name,
    Share,
    Reset,
    Info,
    Quit,
    None
}
