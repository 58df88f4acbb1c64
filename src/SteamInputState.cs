/// <summary>
/// Value record holding a float time, an integer count and a blocked flag.
/// </summary>
public struct SteamInputState {
    public float time;
    public int count;
    public bool blocked;
}
