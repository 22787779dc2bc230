/*
 * Checks the model types and TextureMeshGenerator's nearest-point search in isolation, with no
 * scene or frame loop. Vertices come from At, and the private ClosestPointOnTriangle is reached by
 * reflection on a generator made with new.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ModelTests
{
    [Fact]
    public void TriangleAreaAndSortLargestFirst()
    {
        Triangle small = new Triangle(At(0f, 0f, 0f), At(1f, 0f, 0f), At(0f, 1f, 0f), Vector3.zero, 0);
        Triangle large = new Triangle(At(0f, 0f, 0f), At(4f, 0f, 0f), At(0f, 3f, 0f), Vector3.zero, 3);
        List<Triangle> triangles = new List<Triangle> { small, large };
        // The areas are 0.5 and 6 (half of 1·1 and of 4·3). Sorting puts the larger first, so
        // Triangle orders by area, largest first.
        triangles.Sort();

        Assert.Equal(0.5f, small.area);
        Assert.Equal(6f, large.area);
        Assert.Same(large, triangles[0]);
    }

    [Fact]
    public void OppositeEdgeOfEachCornerAndNullOffTheCorners()
    {
        Vertex a = At(0f, 0f, 0f);
        Vertex b = At(1f, 0f, 0f);
        Vertex c = At(0f, 1f, 0f);
        Triangle triangle = new Triangle(a, b, c, Vector3.zero, 0);

        // A new Vertex at a's position still selects a's opposite edge, so corners are matched by
        // more than reference.
        Assert.Equal((b, c), Ends(triangle.OppositeEdge(At(0f, 0f, 0f))));
        Assert.Equal((a, c), Ends(triangle.OppositeEdge(b)));
        Assert.Equal((a, b), Ends(triangle.OppositeEdge(c)));
        Assert.Null(triangle.OppositeEdge(At(1f, 1f, 0f)));
    }

    [Fact]
    public void ForcePushesInsideRadiusAndDragZeroStops()
    {
        Vertex vertex = At(0f, 0f, 0f);
        vertex.force = 0.5f;

        // A push of length 1 lies beyond force 0.5 and moves nothing. A push of exactly 0.5 moves
        // the vertex by half its length, to x 0.25. A Reposition with no new push then leaves it
        // there.
        vertex.AddForce(new Vector3(1f, 0f, 0f));
        vertex.Reposition();
        Assert.Equal(Vector3.zero, vertex.position);

        vertex.AddForce(new Vector3(0.5f, 0f, 0f));
        vertex.Reposition();
        Assert.Equal(new Vector3(0.25f, 0f, 0f), vertex.position);
        vertex.Reposition();
        Assert.Equal(new Vector3(0.25f, 0f, 0f), vertex.position);
    }

    [Fact]
    public void VerticesSortByNeighbourDistanceAscending()
    {
        Vertex far = At(0f, 0f, 0f);
        Vertex near = At(1f, 0f, 0f);
        far.neighbourDistance = 2f;
        near.neighbourDistance = 1f;
        List<Vertex> vertices = new List<Vertex> { far, null, near };
        // List.Sort with the default comparer puts null first without calling Vertex's comparison.
        // The rest go by neighbourDistance, 1 before 2.
        vertices.Sort();

        Assert.Equal(new[] { null, near, far }, vertices);
    }

    [Fact]
    public void ClosestPointOnTriangleIsTheNearest()
    {
        // Beyond corner a, beyond edge bc with t < 0, and over the face.
        Assert.Equal(new Vector3(1f, 0f, 0f), Closest(new Vector3(2f, 0f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, -2f, 0f)));
        // The foot of the perpendicular from (4, -1) onto bc lies a quarter of the way from b (2,
        // 0) to c (4, 2), at (2.5, 0.5).
        Assert.Equal(new Vector3(2.5f, 0.5f, 0f), Closest(new Vector3(2f, 0f, 0f), new Vector3(4f, 2f, 0f), new Vector3(4f, -1f, 0f)));
        Assert.Equal(new Vector3(0.5f, 0.5f, 0f), Closest(new Vector3(2f, 0f, 0f), new Vector3(0f, 2f, 0f), new Vector3(0.5f, 0.5f, 1f)));
    }

    private static Vertex At(float x, float y, float z)
    {
        return new Vertex(new Vector3(x, y, z), 0, 1f, null);
    }

    private static (Vertex, Vertex) Ends(Edge edge)
    {
        return (edge.a, edge.b);
    }

    /// <summary>
    /// The triangle's corner a is the origin.
    /// </summary>
    private static Vector3 Closest(Vector3 b, Vector3 c, Vector3 point)
    {
        Triangle triangle = new Triangle(new Vertex(Vector3.zero, 0, 1f, null), new Vertex(b, 1, 1f, null), new Vertex(c, 2, 1f, null), Vector3.zero, 0);
        // Looked up by name among non-public instance methods. After a rename, method is null and
        // the Invoke below throws.
        MethodInfo method = typeof(TextureMeshGenerator).GetMethod("ClosestPointOnTriangle", BindingFlags.Instance | BindingFlags.NonPublic);
        return (Vector3)method.Invoke(new TextureMeshGenerator(), new object[] { triangle, point });
    }
}
