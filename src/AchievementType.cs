//------------------------------------------------------------------------------------------------------------------
public enum AchievementType
{
  /// <summary>
  /// Achievement turns each member's name into its shown name, so renaming a member changes that
  /// text.
  /// </summary>
  Robust,
  Timelord,
  ChickenSandwich,
  Sluggish,
  BigBoom,
  HotPotato,
  Overkill,
  Grand,
  Tourist,
  Paratrooper
}
