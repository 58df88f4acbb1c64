/*
 * Serializable pairing of a PowerupType with the prefab used for it.
 */
using UnityEngine;

[System.Serializable]
public struct PowerupDefinition {
    public PowerupType type;
    public GameObject prefab;
}
