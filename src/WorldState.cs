/// <summary>
/// Seven world states; Playing is zero, so an unset value reads as Playing.
/// </summary>
public enum WorldState {
    Playing,
    Paused,
    Over,
    Modal,
    Shop,
    Upgrade,
    RoundOver
};
