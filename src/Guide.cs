/*
 * Draws a projectile's predicted arc as a LineRenderer with resolution points, from the launch
 * point and velocity down to height target under constant gravity.
 */
using UnityEngine;

public class Guide : MonoBehaviour
{
  [Header("Rendering")]
  public int resolution;
  public float depth;

  [Header("Physics")]
  public float gravity;
  public float target;

  private LineRenderer _line;
  private Vector3[] _positions;
  private float _divisor;

  //========================================================================
  public void SetPositions(float x0, float y0, float vx0, float vy0)
  {
    //also quadratic equation
    float delta = Mathf.Sqrt(vy0 * vy0 - 2 * gravity * (y0 - target));
    // Time step between points. For negative gravity, landing time T = (-vy0 - delta) / gravity
    // solves y0 + vy0·T + ½gT² = target. With gravity -10, y0 0, vy0 0 and target -5: delta is 10
    // and T is 1, split into resolution steps.
    float t = (-vy0 - delta) * _divisor;

    for (int i = 0; i < resolution; i++)
    {
      float time = i * t;
      _positions[i].x = x0 + vx0 * time;
      _positions[i].y = y0 + vy0 * time + 0.5f * gravity * time * time;  //quadratic equation
      _positions[i].z = depth;
    }

    _line.SetPositions(_positions);
  }

  //========================================================================
  void Awake()
  {
    _line = GetComponent<LineRenderer>();
    _line.positionCount = resolution;
    _positions = new Vector3[resolution];

    // Precomputed once, so changes to gravity or resolution after Awake are not picked up.
    _divisor = 1.0f / (gravity * resolution);
  }
}
