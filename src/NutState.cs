/// <summary>
/// Three nut states; Static is zero, the default of an unset value.
/// </summary>
public enum NutState {
    Static,
    Dynamic,
    Expiring
};
