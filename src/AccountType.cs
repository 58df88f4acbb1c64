// The int value indexes GameMode.leaderboardNames.
public enum AccountType
{
  Local,
  Steam
}
