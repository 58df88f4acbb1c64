/*
 * Serializable pairing of a nut prefab with a float probability.
 */
using UnityEngine;

[System.Serializable]
public struct NutDefinition {
    public GameObject prefab;
    public float probability;
}
