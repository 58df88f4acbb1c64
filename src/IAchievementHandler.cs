/// <summary>
/// Callback contract that receives an Achievement when it is completed.
/// </summary>
public interface IAchievementHandler {
    void AchievementCompleted(Achievement achievement);
}
