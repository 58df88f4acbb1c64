/*
 * Serializable entry with image and preview sprites, name, description and integer points.
 */
using UnityEngine;

[System.Serializable]
public struct NutopediaEntry {
    public Sprite image;
    public Sprite preview;
    public string name;
    public string description;
    public int points;
}
