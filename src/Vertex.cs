/*
 * Represents a mesh vertex or a scattered point, carrying its neighbour lists, the buffer indices
 * sharing its position, and a pending push that AddForce builds up and Reposition applies.
 */
using System.Collections.Generic;
using UnityEngine;

public class Vertex : System.IComparable<Vertex>
{
    public Vector3 position;
    public float radius;
    public Triangle parent;
    public float force;
    public float drag;
    public List<Vertex> vertexNeighbours;
    public List<Triangle> triangleNeighbours;
    public List<int> indices;
    public float neighbourDistance;

    private Vector3 forceDirection;

    public Vertex(Vector3 position, int index, float radius, Triangle parent)
    {
        this.position = position;
        this.radius = radius;
        this.parent = parent;
        force = 0.1f;
        drag = 0f;
        vertexNeighbours = new List<Vertex>();
        triangleNeighbours = new List<Triangle>();
        indices = new List<int>();
        indices.Add(index);
        neighbourDistance = 0f;
        forceDirection = Vector3.zero;
    }
    /// <summary>
    /// Orders ascending by neighbourDistance, with a null other sorting first.
    /// </summary>
    public int CompareTo(Vertex other)
    {
        if (other == null)
        {
            return 1;
        }

        if (other.neighbourDistance < neighbourDistance)
        {
            return 1;
        }
        else if (other.neighbourDistance > neighbourDistance)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Pushes along direction by radius minus its length, times force: radius 1, a neighbour 0.4
    /// away and force 0.5 give 0.3 units, and a neighbour beyond radius would pull instead.
    /// </summary>
    public void AddForce(Vector3 direction)
    {
        forceDirection += (radius - direction.magnitude) * force * direction.normalized;
    }
    /// <summary>
    /// Applies the summed push, then keeps drag times it as carry-over for the next call, so drag
    /// 0.2 leaves a fifth.
    /// </summary>
    public void Reposition()
    {
        position += forceDirection;
        forceDirection *= drag;
    }
}
