/// <summary>
/// Two foliage kinds, with Grass as zero and Flower as one.
/// </summary>
public enum FoliageType {
    Grass,
    Flower
}
