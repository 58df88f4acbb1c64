/// <summary>
/// Three prompt settings, declared Never, Indicator, Always and numbered zero to two.
/// </summary>
public enum ButtonUIPrompt {
    Never,
    Indicator,
    Always
}
