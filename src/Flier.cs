/*
 * Moves a flying critter right at its base speed each update, with the animator speed set to its
 * speed scale. If Spire is owned and a Wall lies at the next x, the critter holds still; if
 * ElectricFence is owned as well, it plays the fence clip at full sound and kills itself.
 */
using UnityEngine;

//------------------------------------------------------------------------------------------------------------------
public class Flier : Critter
{
  //========================================================================
  protected override bool UpdateMovement()
  {
    if (_animator != null) 
      _animator.speed = _baseSpeedScale;

    float x = _position.x + (_baseSpeed * Time.deltaTime);
    if (_world.HasUpgrade(UpgradeType.Spire) && _world.obstacles.CheckObstacle(ObstacleType.Wall, x))
    {
      if (_world.HasUpgrade(UpgradeType.ElectricFence))
      {
        if (_settings.Sound == SoundLevel.Full)
        {
          Upgrade upgrade = _world.upgrades[(int)UpgradeType.ElectricFence];
          if (upgrade.clip != null) 
            _audioSource.PlayOneShot(upgrade.clip, 0.25f);
        }

        Kill(Vector3.zero, 0, true, true, false);
        // Returning true reports that the critter died during this update.
        return true;
      }
    }
    else
      _position.x = x;

    return false;
  }
}
