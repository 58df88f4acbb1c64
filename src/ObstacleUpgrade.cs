/*
 * Serializable pairing of an UpgradeType with a mesh, a duration and a scale.
 */
using UnityEngine;

[System.Serializable]
public struct ObstacleUpgrade {
    public UpgradeType type;
    public Mesh mesh;
    public float duration;
    public float scale;
}
