/*
 * Holds one upgrade's serializable data: display info, rarity and categories, its shop price,
 * whether it can be held only once, and the lives, coins and points it grants.
 */
using System;
using UnityEngine;

#nullable enable

[Serializable]
public class Upgrade {
    [Header("Info")]
    public UpgradeType type = default;
    public UpgradeRarity rarity = default;
    public UpgradeCategory[] categories = null!;
    public Sprite image = null!;
    public Sprite effect = null!;
    public AudioClip? clip = null!;
    public string name = null!;
    public string description = null!;
    public bool unique;

    [Header("Cost")]
    public UpgradePrice price = default;

    [Header("Consumable")]
    public int lives = 0;
    public int coins = 0;
    public int points = 0;
}
