using System;
using UnityEngine;

[Serializable]
public class GameMode
{
  [Header("Info")]
  public GameModeType type;
  public string name;
  public string label; //actual text label
  public string description;

  [Header("Graphics")]
  public Sprite[] previews;

  [Header("Mechanics")]
  public bool enableMoney; //allow money mechanic
  public bool enableRounds; //allow rounds mechanic

  [Header("Powerups")]
  public Vector2 powerupSpawnX;
  public Vector2 powerupSpawnY;
  public Vector2 powerupSpawnTimeout;
  public Vector2 powerupSpawnIncrease;
  public Vector2 powerupGoldTimeout;
  public float powerupSpawnProbability;
  public float powerupGoldProbability;
  public float powerupGoldDistribution;
  /// <summary>
  /// Per-powerup probabilities, indexed by powerup type.
  /// </summary>
  public float[] powerupProbabilities;
  
  [Header("Leaderboards")]
  public string[] leaderboardNames;
}
