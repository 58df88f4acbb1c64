/// <summary>
/// Two shop kinds; Starter is zero, the value an unset field holds.
/// </summary>
public enum ShopType {
    Starter,
    Regular
};
