using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// What the host built and how many frames the Texture mesh took.
/// </summary>
public class Scene
{
    public GameObject geometry;
    public GameObject pivot;
    public GameObject texture;
    public int frames;
}

/// <summary>
/// Does the engine's part for TextureMeshGenerator: reads a Wavefront model into the scene object
/// "Geometry", sends the script its messages frame by frame and feeds it mouse input.
/// </summary>
public static class Example
{
    public const int frameCap = 20000;

    public static int Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Mesh model;
        int newVertices;
        bool colorVertices = false;
        bool drag = false;
        float mouseX = 0f;
        float mouseY = 0f;
        float scroll = 0f;
        string output = null;
        try
        {
            newVertices = int.Parse(args[1]);
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--color")
                {
                    colorVertices = true;
                }
                else if (args[i] == "--drag")
                {
                    drag = true;
                    mouseX = float.Parse(args[++i]);
                    mouseY = float.Parse(args[++i]);
                }
                else if (args[i] == "--scroll")
                {
                    scroll = float.Parse(args[++i]);
                }
                else if (args[i] == "--out")
                {
                    output = args[++i];
                }
                else
                {
                    throw new System.FormatException(args[i]);
                }
            }
            model = LoadModel(args[0]);
        }
        catch (System.Exception)
        {
            System.Console.Error.WriteLine("usage: dotnet run --project example -- MODEL.obj NEW_VERTICES [--color] [--drag X Y] [--scroll Z] [--out FILE]");
            return 2;
        }

        Scene scene = Play(model, newVertices, colorVertices);
        System.Console.WriteLine($"Geometry: {model.triangles.Length / 3} triangles");
        if (scene.texture == null)
        {
            System.Console.WriteLine($"No Texture mesh after {frameCap} frames");
            return 1;
        }
        Mesh texture = scene.texture.GetComponentInChildren<MeshFilter>().sharedMesh;
        System.Console.WriteLine($"Texture after {scene.frames} frames: {texture.vertices.Length} vertices, {texture.triangles.Length / 3} triangles");
        if (output != null)
        {
            SaveModel(texture, output);
        }
        if (drag || scroll != 0f)
        {
            Orbit(scene.pivot, drag, mouseX, mouseY, scroll);
            System.Console.WriteLine($"Pivot rotation {scene.pivot.transform.rotation}, position {scene.pivot.transform.position}");
        }
        Stop(scene);
        return 0;
    }

    /// <summary>
    /// Reads v, vn and f lines (corners v//vn or v/vt/vn); each face corner becomes one mesh vertex
    /// and a face of more corners is split as a fan.
    /// </summary>
    public static Mesh LoadModel(string path)
    {
        List<Vector3> positions = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> vertexNormals = new List<Vector3>();
        List<int> triangles = new List<int>();
        foreach (string line in File.ReadAllLines(path))
        {
            string[] parts = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 4)
            {
                continue;
            }
            if (parts[0] == "v")
            {
                positions.Add(ParseVector(parts));
            }
            else if (parts[0] == "vn")
            {
                normals.Add(ParseVector(parts));
            }
            else if (parts[0] == "f")
            {
                int first = vertices.Count;
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] corner = parts[i].Split('/');
                    vertices.Add(positions[int.Parse(corner[0]) - 1]);
                    vertexNormals.Add(normals[int.Parse(corner[2]) - 1]);
                    if (i > 2)
                    {
                        triangles.Add(first);
                        triangles.Add(first + i - 2);
                        triangles.Add(first + i - 1);
                    }
                }
            }
        }
        return new Mesh { vertices = vertices.ToArray(), normals = vertexNormals.ToArray(), triangles = triangles.ToArray() };
    }

    /// <summary>
    /// Builds "Geometry" with a child holding the model, and the pivot holding the script; sends
    /// Start, then FixedUpdate and Update each frame until "Texture" is found or frameCap is reached.
    /// </summary>
    public static Scene Play(Mesh model, int newVertices, bool colorVertices)
    {
        Scene scene = new Scene();
        scene.geometry = new GameObject("Geometry");
        GameObject body = new GameObject("Model");
        body.transform.parent = scene.geometry.transform;
        body.AddComponent<MeshFilter>().sharedMesh = model;
        body.AddComponent<MeshRenderer>();

        scene.pivot = new GameObject("Pivot");
        TextureMeshGenerator generator = scene.pivot.AddComponent<TextureMeshGenerator>();
        generator.newVertices = newVertices;
        generator.colorVertices = colorVertices;
        generator.geometryMaterial = new Material { name = "Geometry" };
        generator.textureMaterial = new Material { name = "Texture" };

        scene.pivot.SendMessage("Start");
        while (scene.texture == null && scene.frames < frameCap)
        {
            scene.pivot.SendMessage("FixedUpdate");
            scene.pivot.SendMessage("Update");
            scene.frames++;
            scene.texture = GameObject.Find("Texture");
        }
        return scene;
    }

    /// <summary>
    /// One Update with Fire1 held or not and the mouse axes set, then the input is released.
    /// </summary>
    public static void Orbit(GameObject pivot, bool fire, float mouseX, float mouseY, float scroll)
    {
        if (fire)
        {
            Input.SetButton("Fire1");
        }
        Input.SetAxis("Mouse X", mouseX);
        Input.SetAxis("Mouse Y", mouseY);
        Input.SetAxis("Mouse ScrollWheel", scroll);
        pivot.SendMessage("Update");
        Input.ResetInputAxes();
    }

    /// <summary>
    /// Ends play: the scene's objects leave the live objects.
    /// </summary>
    public static void Stop(Scene scene)
    {
        Object.Destroy(scene.geometry);
        Object.Destroy(scene.pivot);
    }

    /// <summary>
    /// Positions, normals and faces; a mesh with UVs gets vt lines, one without carries each vertex
    /// colour on its v line.
    /// </summary>
    public static void SaveModel(Mesh mesh, string path)
    {
        bool flat = mesh.uv != null;
        using (StreamWriter writer = new StreamWriter(path))
        {
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                Vector3 v = mesh.vertices[i];
                Color c = mesh.colors[i];
                writer.WriteLine(flat ? $"v {v.x} {v.y} {v.z}" : $"v {v.x} {v.y} {v.z} {c.r} {c.g} {c.b}");
            }
            foreach (Vector3 n in mesh.normals)
            {
                writer.WriteLine($"vn {n.x} {n.y} {n.z}");
            }
            for (int i = 0; flat && i < mesh.uv.Length; i++)
            {
                writer.WriteLine($"vt {mesh.uv[i].x} {mesh.uv[i].y}");
            }
            for (int i = 0; i < mesh.triangles.Length; i += 3)
            {
                writer.WriteLine(flat ? "f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}" : "f {0}//{0} {1}//{1} {2}//{2}", mesh.triangles[i] + 1, mesh.triangles[i + 1] + 1, mesh.triangles[i + 2] + 1);
            }
        }
    }

    private static Vector3 ParseVector(string[] parts)
    {
        return new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
    }
}
