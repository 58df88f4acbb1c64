// Stands in for the Unity engine's physics: axis-aligned box and sphere colliders, rigidbody position and the queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public partial struct Bounds
  {
    public Vector3 center;
    public Vector3 size;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

    public Vector3 extents => size * 0.5f;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
  }

  public abstract partial class Collider : Component
  {
    public bool enabled = true;

    public abstract Bounds bounds { get; }

    internal abstract float Raycast(Vector3 origin, Vector3 direction);
    internal abstract bool Overlaps(Vector3 point, float radius);
  }

  public partial class BoxCollider : Collider
  {
    public Vector3 center;
    public Vector3 size = Vector3.one;

    /// <summary>
    /// Only the transform's position is used, so the box ignores rotation and scale, unlike Unity,
    /// which orients and scales a box collider with its transform.
    /// </summary>
    public override Bounds bounds => new Bounds(transform.position + center, size);

    internal override float Raycast(Vector3 origin, Vector3 direction)
    {
      Bounds b = bounds;
      float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
      for (int axis = 0; axis < 3; axis++)
      {
        float o = Axis(origin, axis), d = Axis(direction, axis);
        float lo = Axis(b.min, axis), hi = Axis(b.max, axis);
        if (MathF.Abs(d) < 1e-9f)
        {
          if (o < lo || o > hi)
            return -1;
          continue;
        }
        float t1 = (lo - o) / d, t2 = (hi - o) / d;
        enter = MathF.Max(enter, MathF.Min(t1, t2));
        exit = MathF.Min(exit, MathF.Max(t1, t2));
      }
      return enter <= exit && enter >= 0 ? enter : -1;
    }

    internal override bool Overlaps(Vector3 point, float radius)
    {
      Bounds b = bounds;
      Vector3 nearest = new Vector3(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y), Mathf.Clamp(point.z, b.min.z, b.max.z));
      return (nearest - point).sqrMagnitude <= radius * radius;
    }

    static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
  }

  public partial class SphereCollider : Collider
  {
    public Vector3 center;
    public float radius = 0.5f;

    public override Bounds bounds => new Bounds(transform.position + center, Vector3.one * (radius * 2));

    internal override float Raycast(Vector3 origin, Vector3 direction)
    {
      Vector3 offset = origin - (transform.position + center);
      float b = Vector3.Dot(offset, direction);
      float c = offset.sqrMagnitude - radius * radius;
      float discriminant = b * b - c;
      if (c <= 0 || discriminant < 0)
        return -1;
      float t = -b - MathF.Sqrt(discriminant);
      return t >= 0 ? t : -1;
    }

    internal override bool Overlaps(Vector3 point, float radius) =>
      (point - (transform.position + center)).sqrMagnitude <= (radius + this.radius) * (radius + this.radius);
  }

  public partial class Rigidbody : Component
  {
    /// <summary>
    /// Setting position moves the transform at once here, while Unity applies a rigidbody's
    /// position to its transform after the next physics step.
    /// </summary>
    public Vector3 position { get => transform.position; set => transform.position = value; }
  }

  public partial struct RaycastHit
  {
    public Vector3 point;
    public float distance;
    public Collider collider;
  }

  public static partial class Physics
  {
    static IEnumerable<Collider> Colliders()
    {
      foreach (GameObject go in Engine.Objects)
        if (go.activeInHierarchy)
          foreach (Collider c in go.Components<Collider>())
            if (c.enabled)
              yield return c;
    }

    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity)
    {
      Vector3 dir = direction.normalized;
      if (dir == Vector3.zero)
        return 0;
      List<RaycastHit> hits = new List<RaycastHit>();
      foreach (Collider c in Colliders())
      {
        float t = c.Raycast(origin, dir);
        if (t >= 0 && t <= maxDistance)
          hits.Add(new RaycastHit { point = origin + dir * t, distance = t, collider = c });
      }
      // Hits are sorted nearest first, so a short results array keeps the nearest; Unity leaves
      // the order of RaycastNonAlloc results undefined.
      hits.Sort((a, b) => a.distance.CompareTo(b.distance));
      int count = Math.Min(hits.Count, results.Length);
      hits.CopyTo(0, results, 0, count);
      return count;
    }

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
    {
      int count = 0;
      foreach (Collider c in Colliders())
      {
        if (count >= results.Length)
          break;
        if (c.Overlaps(position, radius))
          results[count++] = c;
      }
      return count;
    }
  }
}
