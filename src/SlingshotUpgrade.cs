using UnityEngine;

/// <summary>
/// Serialized pairing of an upgrade type with the object it enables.
/// </summary>
[System.Serializable]
public struct SlingshotUpgrade {
    public UpgradeType type;
    public GameObject obj; // Flaming Arrow, Laser Guide, Boomerang
}
