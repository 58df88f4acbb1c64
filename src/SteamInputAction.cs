/*
 * Serializable action setup: name, ActionSetType, prompt sprite array and repeatable flag.
 */
using UnityEngine;

[System.Serializable]
public struct SteamInputAction {
    public string name;
    public ActionSetType actionSet;
    public Sprite[] prompts;
    public bool repeatable;
}
