/// <summary>
/// Three arrow modes; Hidden is zero, so a new ArrowType defaults to Hidden.
/// </summary>
public enum ArrowType {
    Hidden,
    Static,
    Bound
}
