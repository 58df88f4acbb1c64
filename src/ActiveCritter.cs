/// <summary>
/// Value pair of a Critter reference and an integer prefab index.
/// </summary>
public struct ActiveCritter {
    public Critter critter;
    public int prefabIndex;
}
