using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
  [Fact]
  public void FiredNutFliesBouncesBreaksAndTheNextIsLoaded()
  {
    Host host = Play.Start("Game");
    string next = host.Screen().Split('\n').First(l => l.StartsWith("NextNut:")).Substring(9);
    host.Run("fire 0.5");
    Assert.StartsWith("Nut: " + next, host.Screen().Split('\n').First(l => l.StartsWith("Nut:")));
    Nut nut = Nuts().Single();
    Assert.True(host.Until(() => Nuts().Count() == 2, 3), "a new nut sits in the sling after the recoil");
    Assert.True(host.Until(() => !nut.nutMesh.gameObject.activeSelf, 10), "the nut breaks after its bounces");
    Assert.True(host.Until(() => !nut.gameObject.activeSelf, 10), "its fragments fade and it goes back to the pool");
  }

  static System.Collections.Generic.IEnumerable<Nut> Nuts()
  {
    return Engine.Objects.Select(o => o.GetComponent<Nut>()).Where(n => n != null && n.gameObject.activeInHierarchy);
  }
}
