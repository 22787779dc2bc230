/*
 * Pairs a point on the surface with the list position of its triangle.
 */
using UnityEngine;

public struct PointIndex
{
    public Vector3 position;
    public int index;

    public PointIndex(Vector3 position, int index)
    {
        this.position = position;
        this.index = index;
    }
}
