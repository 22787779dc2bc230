/*
 * Runs the example host end to end. Each fact builds a scene with Example.Play on the shared
 * sphere mesh, then checks either the Texture mesh the generator made or the pivot after
 * Example.Orbit. xUnit makes a fresh instance for each fact and calls Dispose after it.
 * Example.Stop then takes Geometry, Pivot and, as a child of Pivot, Texture out of the live
 * objects. Without that, a later fact's GameObject.Find("Texture") would return the object an
 * earlier fact left behind.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Through the example's model reading, scene and frame loop on example/sphere.obj, a unit
/// icosphere of 80 faces.
/// </summary>
public class ExampleTests : System.IDisposable
{
    /// <summary>
    /// Read once and handed to every Play call, so all facts work on the same Mesh instance.
    /// </summary>
    private static readonly Mesh sphere = Example.LoadModel(Path.Combine(System.AppContext.BaseDirectory, "sphere.obj"));

    private Scene scene;

    public void Dispose()
    {
        Example.Stop(scene);
    }

    [Fact]
    public void ColorModeBuildsAClosedMeshOfColouredPoints()
    {
        scene = Example.Play(sphere, 40, true);
        TextureMeshGenerator generator = scene.pivot.GetComponentInChildren<TextureMeshGenerator>();
        Mesh mesh = scene.texture.GetComponentInChildren<MeshFilter>().sharedMesh;

        Assert.Same(scene.pivot.transform, scene.texture.transform.parent);
        Assert.Same(generator.textureMaterial, scene.texture.GetComponentInChildren<MeshRenderer>().material);
        Assert.Same(generator.geometryMaterial, scene.geometry.GetComponentInChildren<MeshRenderer>().material);
        // The Texture mesh has exactly newVertices points. With 40, the triangle check below
        // expects 2 × 76 × 3 = 456 indices.
        Assert.Equal(40, mesh.vertices.Length);
        // On the surface: the model's corners, written to six places, lie 1 from its centre.
        Assert.All(mesh.vertices, v => Assert.InRange(v.magnitude, 0.9f, 1.00001f));
        // A closed surface of n points has 2n - 4 triangles, each built in both windings.
        Assert.Equal(2 * (2 * 40 - 4) * 3, mesh.triangles.Length);
        Assert.All(mesh.colors, c => Assert.Contains(c, new[] { Color.red, Color.green, Color.blue }));
    }

    [Fact]
    public void FlatModeGivesEachTriangleAStripAndOneNormal()
    {
        scene = Example.Play(sphere, 40, false);
        Mesh mesh = scene.texture.GetComponentInChildren<MeshFilter>().sharedMesh;

        // The indices run 0, 1, 2, … in order, so no vertex is shared and each triangle owns three
        // vertices in a row.
        Assert.Equal(Enumerable.Range(0, mesh.vertices.Length), mesh.triangles);
        Assert.All(mesh.colors, c => Assert.Equal(Color.white, c));
        for (int i = 0; i < mesh.vertices.Length; i += 3)
        {
            float left = mesh.uv[i].x;
            Assert.Contains(left, new[] { 0f, 0.25f, 0.5f, 0.75f });
            // The base runs from left to left + 0.25 along v = 0, with the apex over its middle at
            // √3/2 ≈ 0.866. The four allowed lefts tile u from 0 to 1.
            Assert.Equal(new[] { new Vector2(left, 0f), new Vector2(left + 0.25f, 0f), new Vector2(left + 0.125f, Mathf.Sqrt(3) / 2) }, mesh.uv.Skip(i).Take(3));
            Assert.Equal(mesh.normals[i], mesh.normals[i + 1]);
            Assert.Equal(mesh.normals[i], mesh.normals[i + 2]);
        }
    }

    [Fact]
    public void MouseXTurnsOnlyWithFire1AndScrollZooms()
    {
        scene = Example.Play(sphere, 10, true);
        Transform pivot = scene.pivot.transform;

        Example.Orbit(scene.pivot, false, 0f, 0f, 1f);
        Assert.Equal(new Vector3(0f, 0f, -2f), pivot.position);
        Example.Orbit(scene.pivot, false, 10f, 0f, 0f);
        // The stub Quaternion defines no equality of its own, so this is the exact field-by-field
        // struct comparison.
        Assert.Equal(Quaternion.identity, pivot.rotation);
        Example.Orbit(scene.pivot, true, 10f, 0f, 0f);
        Assert.NotEqual(Quaternion.identity, pivot.rotation);
    }

    [Fact]
    public void NoNewVerticesGiveAnEmptyTextureMesh()
    {
        // Even with no points a Texture object appears, so Play ends by finding it rather than by
        // reaching frameCap.
        scene = Example.Play(sphere, 0, true);
        Mesh mesh = scene.texture.GetComponentInChildren<MeshFilter>().sharedMesh;

        Assert.Empty(mesh.vertices);
        Assert.Empty(mesh.triangles);
    }
}
