/*
 * Serializable pulse frame pairing a float scale with a float time.
 */
using UnityEngine;

[System.Serializable]
public struct PulseFrame {
    public float scale;
    public float time;
}
