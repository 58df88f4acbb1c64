/*
 * Value type pairing an Obstacle with its Vector2Int thickness and integer origin.
 */
using UnityEngine;

public struct ActiveObstacle {
    public Obstacle obstacle;
    public Vector2Int thickness;
    public int origin;
}
