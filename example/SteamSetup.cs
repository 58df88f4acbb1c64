/*
 * Builds a SteamManager with one SteamInputAction per ActionType value, each holding one 1×1
 * sprite per ControllerType, named as controller then action. Actions before Fire join the
 * MainMenu set and the rest join InGame; actions up to MenuRight are repeatable.
 */
using UnityEngine;

// Adds the SteamManager object to the scene being built, as the editor holds it.
public static class SteamSetup
{
  public static SteamManager Build()
  {
    SteamManager manager = new GameObject("SteamManager").AddComponent<SteamManager>();
    int count = System.Enum.GetValues(typeof(ActionType)).Length;
    int controllers = System.Enum.GetValues(typeof(ControllerType)).Length;
    manager.actions = new SteamInputAction[count];
    for (int i = 0; i < count; i++)
    {
      // The cast from the loop index assumes ActionType values run from 0 to count − 1.
      ActionType type = (ActionType)i;
      Sprite[] prompts = new Sprite[controllers];
      for (int c = 0; c < controllers; c++)
      {
        prompts[c] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        prompts[c].name = (ControllerType)c + " " + type;
      }
      manager.actions[i] = new SteamInputAction
      {
        name = type.ToString(),
        actionSet = type < ActionType.Fire ? ActionSetType.MainMenu : ActionSetType.InGame,
        prompts = prompts,
        repeatable = type <= ActionType.MenuRight
      };
    }
    return manager;
  }
}
