/// <summary>
/// Two powerup states; Falling is zero and so the default value.
/// </summary>
public enum PowerupState {
    Falling,
    Activated
}
