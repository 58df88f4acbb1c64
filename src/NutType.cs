/// <summary>
/// Four nut types; the trailing Count has the value four, their number.
/// </summary>
public enum NutType {
    Acorn,
    Coconut,
    Walnut,
    Pistachio,
    Count
};
