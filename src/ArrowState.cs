/*
 * Serializable pair of a Vector3 position and the ArrowType used with it.
 */
using UnityEngine;

[System.Serializable]
public struct ArrowState {
    public Vector3 position;
    public ArrowType type;
}
