/*
 * Represents one triangle of either the source mesh or the generated mesh, with its area, normal
 * and neighbourhood lists; sorting puts the largest area first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Triangle : System.IComparable<Triangle>
{
    public Vertex a;
    public Vertex b;
    public Vertex c;
    public Vector3 normal;
    public int index;
    public int listIndex;
    public float area;
    public float areaPercentile;
    public List<Vertex> geometryVertexNeighbourhood;
    public List<Vertex> textureVertices;
    public List<Triangle> triangleNeighbourhood;

    public Triangle(Vertex a, Vertex b, Vertex c, Vector3 normal, int index)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.normal = normal;
        this.index = index;
        // Stays -1 until the generator assigns the sorted position.
        listIndex = -1;
        area = CalculateArea(a, b, c);
        areaPercentile = 0f;
        geometryVertexNeighbourhood = new List<Vertex>();
        // The neighbourhood starts with the three corners, so the closest-vertex scan always has
        // candidates.
        geometryVertexNeighbourhood.Add(a);
        geometryVertexNeighbourhood.Add(b);
        geometryVertexNeighbourhood.Add(c);
        textureVertices = new List<Vertex>();
        triangleNeighbourhood = new List<Triangle>();
    }

    /// <summary>
    /// Orders by descending area, so List.Sort puts the biggest triangle first, and a null other
    /// sorts ahead of any triangle.
    /// </summary>
    public int CompareTo(Triangle other)
    {
        if (other == null)
        {
            return 1;
        }

        if (other.area < area)
        {
            return -1;
        }
        else if (other.area > area)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Matches the vertex to a corner by position and returns the edge between the other two
    /// corners, or null when no corner is there.
    /// </summary>
    public Edge OppositeEdge(Vertex vertex)
    {
        if (vertex.position == a.position)
        {
            return new Edge(b, c);
        }
        else if (vertex.position == b.position)
        {
            return new Edge(a, c);
        }
        else if (vertex.position == c.position)
        {
            return new Edge(a, b);
        }
        return null;
    }

    /// <summary>
    /// Half the length of the cross product of two sides: sides (2,0,0) and (0,3,0) give (0,0,6),
    /// so the area is 3.
    /// </summary>
    private float CalculateArea(Vertex pointA, Vertex pointB, Vertex pointC)
    {
        Vector3 a = pointB.position - pointA.position;
        Vector3 b = pointC.position - pointA.position;

        return Mathf.Abs(Vector3.Cross(a, b).magnitude) * 0.5f;
    }
}
