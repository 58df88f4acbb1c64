/// <summary>
/// Three quality levels declared Low, Medium, High and numbered zero to two.
/// </summary>
public enum QualityLevel {
    Low,
    Medium,
    High
}
