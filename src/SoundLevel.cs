/// <summary>
/// Three sound levels declared None, Minimal, Full and numbered zero to two.
/// </summary>
public enum SoundLevel {
    None,
    Minimal,
    Full
}
