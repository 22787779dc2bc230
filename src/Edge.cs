/*
 * Holds the two end vertices of an edge between neighbouring points.
 */
using UnityEngine;

public class Edge
{
    public Vertex a;
    public Vertex b;

    public Edge(Vertex a, Vertex b)
    {
        this.a = a;
        this.b = b;
    }
}
