/*
 * Serializable record holding a mesh and its settings.
 */
using System;
using UnityEngine;

[Serializable]
public class MeshInfo
{
  public Mesh mesh;
  public int size;
  public int classification;
  public float minimum;
  public float depth;
  public bool unique;
}
