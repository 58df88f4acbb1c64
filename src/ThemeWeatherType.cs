/// <summary>
/// Four theme weather kinds; None is zero and so the default value.
/// </summary>
public enum ThemeWeatherType {
    None,
    Rainy,
    Snowy,
    Flower
}
