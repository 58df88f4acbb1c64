/*
 * Pairs an AchievementType with a display name, made by inserting a space before each capital
 * letter that does not start a word, so BigBoom becomes "Big Boom".
 */
using System.Text.RegularExpressions;

//------------------------------------------------------------------------------------------------------------------
public class Achievement
{
  public AchievementType type;
  public string name; //shown on screen: "Chicken Sandwich"

  //========================================================================
  public Achievement(AchievementType type)
  {
    this.type = type;
    name = Regex.Replace(type.ToString(), "\\B[A-Z]", " $0");
  }
}
