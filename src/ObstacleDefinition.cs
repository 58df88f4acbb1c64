/*
 * Serializable obstacle setup: type, prefab, duration, depth and Vector2Int thickness.
 */
using UnityEngine;

[System.Serializable]
public struct ObstacleDefinition {
    public ObstacleType type;
    public GameObject prefab;
    public float duration;
    public float depth;
    public Vector2Int thickness;
}
