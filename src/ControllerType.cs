/// <summary>
/// Three controller families; Default is zero, the value an unset field holds.
/// </summary>
public enum ControllerType {
    Default,
    XBox,
    PlayStation
}
