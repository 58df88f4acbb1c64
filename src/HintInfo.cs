/*
 * Serializable pairing of a hint string with a boolean auto flag.
 */
using UnityEngine;

[System.Serializable]
public struct HintInfo {
    public string hint;
    public bool auto;
}
