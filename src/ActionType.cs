/// <summary>
/// Names the fourteen input actions: menu navigation, firing, sound and music toggles, and pause.
/// </summary>
public enum ActionType {
    MenuUp,
    MenuDown,
    MenuLeft,
    MenuRight,
    MenuSelect,
    MenuBack,
    MenuPageLeft,
    MenuPageRight,
    MenuSecondary,
    MenuTertiary,
    Fire,
    Sound,
    Music,
    Pause
}
