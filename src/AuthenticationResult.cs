/// <summary>
/// Three authentication outcomes; Complete is zero and so the enum's default value.
/// </summary>
public enum AuthenticationResult {
    Complete,
    ScoreSharing,
    Name
}
