/// <summary>
/// Seven theme kinds; Park is zero, the default for an unset ThemeType.
/// </summary>
public enum ThemeType {
    Park,
    France,
    Canada,
    Japan,
    China,
    Taiwan,
    Egypt
}
