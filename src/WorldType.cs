/// <summary>
/// Three world kinds, Regular, Tutorial and Menu, with Regular the zero default.
/// </summary>
public enum WorldType {
    Regular,
    Tutorial,
    Menu
}
