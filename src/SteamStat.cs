/// <summary>
/// Value pair of a stat name string and its integer value.
/// </summary>
public struct SteamStat {
    public string name;
	public int value;
}
