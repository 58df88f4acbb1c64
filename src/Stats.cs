/*
 * Keeps lifetime totals and, per mode, the ten best scores in one list ordered best first, with a
 * parallel list naming each score's mode. The first Instance read loads it from PlayerPrefs JSON
 * or starts empty; AddGame and Reset change it and save at once.
 */
using System.Collections.Generic;
using UnityEngine;

// Local totals and the ten best scores of each mode, kept in PlayerPrefs as JSON.
//------------------------------------------------------------------------------------------------------------------
[System.Serializable]
public class Stats
{
  public int games;
  public int nuts;
  public int hits;
  public int bounces;         // most bounces of one nut
  public int time;            // seconds
  public List<HighScore> scores = new List<HighScore>();  // best first, all modes
  /// <summary>
  /// Index-aligned with scores: every insert and removal touches both.
  /// </summary>
  public List<string> modes = new List<string>();         // mode of each score

  private const string Key = "Stats";
  private const int Kept = 10;
  private const int BeginnerGames = 3;
  private static Stats _instance;

  public static Stats Instance
  {
    get
    {
      if (_instance == null)
        _instance = PlayerPrefs.HasKey(Key) ? JsonUtility.FromJson<Stats>(PlayerPrefs.GetString(Key)) : new Stats();
      return _instance;
    }
  }

  //========================================================================
  // Returns the score's 1-based place among the mode's kept scores, -1 when it is not kept
  public int AddGame(string mode, HighScore score, int nuts, int hits, int bounces, int time)
  {
    games++;
    this.nuts += nuts;
    this.hits += hits;
    this.bounces = Mathf.Max(this.bounces, bounces);
    this.time += time;

    int index = 0;
    // Example: the list holds 900 A, 800 B, 700 A, 500 A; adding 700 in A passes 900, 800 and 700,
    // two of them A, so place is 3 and it goes before 500.
    int place = 1;
    // A tie goes after the earlier equal scores, and only the same mode's scores raise place.
    while (index < scores.Count && scores[index].score >= score.score)
    {
      if (modes[index] == mode)
        place++;
      index++;
    }
    scores.Insert(index, score);
    modes.Insert(index, mode);

    int count = 0;
    // Each mode held at most ten before this insert, so removing its eleventh and stopping is
    // enough.
    for (int i = 0; i < scores.Count; i++)
    {
      if (modes[i] == mode && ++count > Kept)
      {
        scores.RemoveAt(i);
        modes.RemoveAt(i);
        break;
      }
    }

    Save();
    // A place past ten means the new score was itself the one removed.
    return place > Kept ? -1 : place;
  }

  //========================================================================
  public bool IsBeginner()
  {
    // True for the first three games recorded since the last Reset.
    return games < BeginnerGames;
  }

  //========================================================================
  public void Reset()
  {
    games = nuts = hits = bounces = time = 0;
    scores.Clear();
    modes.Clear();
    Save();
  }

  //========================================================================
  private void Save()
  {
    PlayerPrefs.SetString(Key, JsonUtility.ToJson(this));
    PlayerPrefs.Save();
  }
}
