/*
 * A critter that hops forward in repeated jumps. While walking, UpdateMovement counts down
 * jumpDelay, then switches to Falling with the full jumpSpeed. UpdateFalling adds gravity to
 * _jumpSpeed, plays Land once as the speed crosses landThreshold, and goes back to Walking at
 * targetHeight. Horizontal movement during a hop follows the same Spire wall and ElectricFence
 * rule as Flier.
 */
using UnityEngine;

//------------------------------------------------------------------------------------------------------------------
public class Jumper : Critter
{
  [Header("Jumping")]
  public float jumpSpeed;
  public float jumpDelay;
  public float landThreshold;
  public float gravity;

  private float _jumpTimeout;
  private float _jumpSpeed;

  //========================================================================
  public override void Reset(Vector3 origin, CritterState state, int layer, float speed_scale, bool animate)
  {
    // The base gets animate false; the Jump clip is started here instead when animate is set.
    base.Reset(origin, state, layer, speed_scale, false);
    if (_animator != null & animate)
    {
      //play jump anim set speed to 1 - normal playback speed
      _animator.Play("Base.Jump");
      _animator.speed = 1f;
    }

    //jump speed is halved
    _jumpSpeed = jumpSpeed * 0.5f;
    _jumpTimeout = jumpDelay; //2 //seconds in reverse
  }

  //========================================================================
  protected override bool UpdateFalling()
  {
    // Land plays only on the step the speed drops past the threshold: with threshold -4, going
    // from -3.9 to -4.1 triggers it once.
    bool wasLanding = _jumpSpeed > landThreshold; //-4
    _jumpSpeed += gravity * Time.deltaTime; //-9.81f     //down speed increases

    //play landing anim above at landthreshold
    if (_animator != null)
    {
      _animator.speed = 1f;
      if (wasLanding && _jumpSpeed < landThreshold)
        _animator.Play("Base.Land");
    }

    //position y added by negative velocity
    _position.y += _jumpSpeed * Time.deltaTime; //*dt
    // Landing clamps y to the target height; the jump countdown goes on from whatever time
    // remained.
    if (_position.y < targetHeight) //-1
    {
      _position.y = targetHeight;
      _state = CritterState.Walking;  //set state to walking
    }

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
        return true;
      }
    }
    else
      _position.x = x;

    return false;
  }

  //========================================================================
  protected override bool UpdateMovement()
  {
    _jumpTimeout -= Time.deltaTime;
    if (_jumpTimeout < 0) //timeout to jump again
    {
      _state = CritterState.Falling;

      //play jump anim automatically - falling state
      if (_animator != null)
        _animator.Play("Base.Jump");

      //reset variables
      _jumpSpeed = jumpSpeed;
      _position.y += 0.1f;
      _position.x += 0.1f;
      // Each hop restarts the full delay before the next jump.
      _jumpTimeout = jumpDelay;
    }
    else if (_animator != null)
      _animator.speed = 1f;

    return false;
  }
}
