/*
 * Scatters a chosen number of points over a mesh in proportion to triangle area, pushes them apart
 * by mutual repulsion while snapping them back onto the surface, and then builds a new mesh from
 * them. Start reads the mesh of the object named "Geometry" and welds its vertices by position
 * into a graph of Vertex and Triangle objects. It also precomputes a local neighbourhood of mesh
 * vertices and triangles for each triangle, which later limits both the neighbour searches and the
 * surface snapping. FixedUpdate runs all relaxation phases first. It then adjusts each point's own
 * radius until every edge between neighbouring points has exactly two common neighbours, and only
 * then calls Triangulate, once. Update separately turns and zooms this object from mouse input.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextureMeshGenerator : MonoBehaviour
{
    /// <summary>
    /// Number of points to scatter; it also sets the spacing radius and the neighbourhood size, so
    /// it must be above zero.
    /// </summary>
    public int newVertices;
    /// <summary>
    /// Chooses in Triangulate between a shared-vertex mesh with random per-vertex colours and a
    /// split-vertex mesh with random texture strips.
    /// </summary>
    public bool colorVertices;
    public Material geometryMaterial;
    public Material textureMaterial;

    /// <summary>
    /// Phases still to run; FixedUpdate drains all of them in its first call.
    /// </summary>
    private int relaxationPhaseCount;
    /// <summary>
    /// Repulsion range, derived from surface area in ProcessGeometryMesh; zero before that.
    /// </summary>
    private float radius;
    /// <summary>
    /// Copied onto every point before each step, together with radius during the relaxation phases.
    /// </summary>
    private float force;
    private float drag;
    /// <summary>
    /// Set once Triangulate starts, which ends the edge balancing in FixedUpdate.
    /// </summary>
    private bool triangulated;

    private GameObject geometryContainer;
    private Mesh geometryMesh;
    /// <summary>
    /// Scattered points; each also sits in its parent triangle's textureVertices list, which
    /// FixedUpdate keeps in step as points move.
    /// </summary>
    private List<Vertex> textureVertices;
    /// <summary>
    /// Source mesh vertices keyed by position, so buffer entries at identical coordinates share one
    /// Vertex.
    /// </summary>
    private Dictionary<Vector3, Vertex> geometryVertices;
    /// <summary>
    /// Sorted largest first; each triangle's listIndex equals its place here, which the snapping
    /// code uses to index back into this list.
    /// </summary>
    private List<Triangle> geometryTriangles;
    /// <summary>
    /// Scratch map from vertex position to distance from the starting corner. It is shared by
    /// CalculateTriangleNeighbourhood and the recursive CalculateVertexNeighbourhood and is
    /// recreated for each triangle.
    /// </summary>
    private Dictionary<Vector3, float> vertexNeighbourhoodBuffer;

    private void Start()
    {
        // A fixed seed makes the scatter, the colours and the texture strips repeat on every run.
        Random.seed = 0;

        relaxationPhaseCount = 40;
        force = 0.5f;
        drag = 0.2f;
        triangulated = false;

        // Needs a scene object named "Geometry" with a MeshFilter below it; its mesh is only read.
        geometryContainer = GameObject.Find("Geometry");
        geometryMesh = geometryContainer.GetComponentInChildren<MeshFilter>().sharedMesh;
        textureVertices = new List<Vertex>();
        geometryVertices = new Dictionary<Vector3, Vertex>();
        geometryTriangles = new List<Triangle>();

        // ProcessGeometryMesh must come first, because it computes radius and the area percentiles
        // that CreateTextureVertices draws against.
        ProcessGeometryMesh();
        CreateTextureVertices();
    }

    /// <summary>
    /// Turns this object while Fire1 is held and moves it along its own z axis with the scroll
    /// wheel.
    /// </summary>
    private void Update()
    {
        if (Input.GetButton("Fire1"))
        {
            // Horizontal mouse motion becomes a turn about y and vertical motion a turn about x,
            // both doubled; the horizontal sign is flipped.
            float rotationX = -2 * Input.GetAxis("Mouse X");
            float rotationY = 2 * Input.GetAxis("Mouse Y");
            Vector3 rotation = new Vector3(rotationY, rotationX, 0f);
            // Re-expresses the angle vector in local axes, since Rotate and Translate work in self
            // space by default.
            rotation = transform.InverseTransformDirection(rotation);
            transform.Rotate(rotation);
        }

        // Scroll input is doubled and inverted before becoming a z offset.
        float zoom = -2 * Input.GetAxis("Mouse ScrollWheel");
        Vector3 translation = new Vector3(0f, 0f, zoom);
        translation = transform.InverseTransformDirection(translation);
        transform.Translate(translation);
    }
    /// <summary>
    /// Relaxes the points, then balances their radii until the neighbour graph can be turned into
    /// triangles, and triangulates once.
    /// </summary>
    private void FixedUpdate()
    {
        // Because the count is decremented inside this loop, every phase runs during the first
        // FixedUpdate call.
        while (relaxationPhaseCount > 0)
        {
            for (int i = 0; i < textureVertices.Count; i++)
            {
                // Neighbours are rebuilt from scratch each phase, and radius, force and drag are
                // reset to the shared values.
                textureVertices[i].vertexNeighbours = new List<Vertex>();
                textureVertices[i].radius = radius;
                textureVertices[i].force = force;
                textureVertices[i].drag = drag;

                // Candidates come only from the parent triangle and its precomputed neighbourhood,
                // which keeps each search local instead of scanning every point.
                List<Vertex> extractedTextureVertices = ExtractTextureVertices(textureVertices[i].parent, textureVertices[i].position);
                
                for (int j = 0; j < extractedTextureVertices.Count; j++)
                {
                    float distance = (textureVertices[i].position - extractedTextureVertices[j].position).magnitude;
                    // The position test drops points sitting exactly on this one, which also
                    // excludes the point itself.
                    if (distance <= radius && textureVertices[i].position != extractedTextureVertices[j].position)
                    {
                        textureVertices[i].vertexNeighbours.Add(extractedTextureVertices[j]);
                        // The vector points from the neighbour to this point, so the push is away
                        // from it and grows as the gap shrinks.
                        textureVertices[i].AddForce(textureVertices[i].position - extractedTextureVertices[j].position);
                    }
                }

                textureVertices[i].Reposition();

                // Pulls the moved point back onto the mesh; the returned index is the listIndex of
                // the triangle it landed on.
                PointIndex closestPointDetails = ClosestPointOnGeometrySurface(textureVertices[i].parent, textureVertices[i].position);
                textureVertices[i].position = closestPointDetails.position;

                // When the point changed triangle, it moves from the old triangle's list to the
                // new one so later neighbour searches find it.
                if (textureVertices[i].parent.listIndex != closestPointDetails.index)
                {
                    geometryTriangles[textureVertices[i].parent.listIndex].textureVertices.Remove(textureVertices[i]);
                    geometryTriangles[closestPointDetails.index].textureVertices.Add(textureVertices[i]);
                    textureVertices[i].parent = geometryTriangles[closestPointDetails.index];
                }
            }
            relaxationPhaseCount--;
        }

        // Runs on every FixedUpdate until Triangulate sets the flag.
        if (!triangulated)
        {
            int missingEdges = 0;
            int duplicateEdges = 0;
            for (int i = 0; i < textureVertices.Count; i++)
            {
                // Unlike the phases above, radius is not reset here, so each point's adjustments
                // carry over from step to step.
                textureVertices[i].vertexNeighbours = new List<Vertex>();
                textureVertices[i].force = force;
                textureVertices[i].drag = drag;

                // Scans all points with this point's own radius, so once radii diverge one point
                // can list another that does not list it back.
                for (int j = 0; j < textureVertices.Count; j++)
                {
                    float distance = (textureVertices[i].position - textureVertices[j].position).magnitude;
                    if (distance <= textureVertices[i].radius && i != j)
                    {
                        textureVertices[i].vertexNeighbours.Add(textureVertices[j]);
                        textureVertices[i].AddForce(textureVertices[i].position - textureVertices[j].position);
                    }
                }

                textureVertices[i].Reposition();

                PointIndex closestPointDetails = ClosestPointOnGeometrySurface(textureVertices[i].parent, textureVertices[i].position);
                textureVertices[i].position = closestPointDetails.position;

                if (textureVertices[i].parent.listIndex != closestPointDetails.index)
                {
                    geometryTriangles[textureVertices[i].parent.listIndex].textureVertices.Remove(textureVertices[i]);
                    geometryTriangles[closestPointDetails.index].textureVertices.Add(textureVertices[i]);
                    textureVertices[i].parent = geometryTriangles[closestPointDetails.index];
                }
            }

            // Every neighbour pair is tested as an edge; a well-formed edge has exactly two common
            // neighbours, one third corner on each side.
            for (int i = 0; i < textureVertices.Count; i++)
            {
                for (int j = 0; j < textureVertices[i].vertexNeighbours.Count; j++)
                {
                    Edge edgeBuffer = new Edge(textureVertices[i], textureVertices[i].vertexNeighbours[j]);

                    // Code 0 means fewer than two common neighbours, so the radius grows slightly
                    // to pick up more points.
                    if (CleanUpEdge(edgeBuffer) == 0)
                    {
                        missingEdges++;
                        // A radius of 1 grows to 1.0001 here, and the growth repeats for each
                        // short edge of this point.
                        textureVertices[i].radius += textureVertices[i].radius * 0.0001f;
                    }
                    else if (CleanUpEdge(edgeBuffer) == 1)
                    {
                        // Code 1 means more than two common neighbours; the shrink step is nine
                        // times the growth step, so 1 becomes 0.9991.
                        duplicateEdges++;
                        textureVertices[i].radius -= textureVertices[i].radius * 0.0009f;
                    }
                }
            }

            // Triangulates only once every edge of every point has exactly two common neighbours.
            if (missingEdges == 0 && duplicateEdges == 0 && !triangulated)
            {
                Triangulate();
            }
        }
    }
    /// <summary>
    /// Turns the source mesh into a welded graph of Vertex and Triangle objects, then derives the
    /// spacing radius, the area percentiles and the triangle neighbourhoods.
    /// </summary>
    private void ProcessGeometryMesh()
    {
        float surfaceArea = 0f;
        // Each group of three entries in the index buffer is one triangle.
        for (int i = 0; i < geometryMesh.triangles.Length / 3; i++)
        {
            int vertexIndexA = geometryMesh.triangles[(i * 3)];
            int vertexIndexB = geometryMesh.triangles[(i * 3) + 1];
            int vertexIndexC = geometryMesh.triangles[(i * 3) + 2];
            Vector3 pointA = geometryMesh.vertices[vertexIndexA];
            Vector3 pointB = geometryMesh.vertices[vertexIndexB];
            Vector3 pointC = geometryMesh.vertices[vertexIndexC];
            // The face normal is the mean of its three vertex normals.
            Vector3 normal = (geometryMesh.normals[vertexIndexA] + geometryMesh.normals[vertexIndexB] + geometryMesh.normals[vertexIndexC]) / 3f;

            Vertex vertexA;
            Vertex vertexB;
            Vertex vertexC;
            // Buffer vertices at the same position are merged, and the merged Vertex collects
            // every buffer index that shares it.
            if (!geometryVertices.ContainsKey(pointA))
            {
                vertexA = new Vertex(pointA, vertexIndexA, radius, null);
                geometryVertices.Add(pointA, vertexA);
            }
            else
            {
                geometryVertices[pointA].indices.Add(vertexIndexA);
                vertexA = geometryVertices[pointA];
            }
            if (!geometryVertices.ContainsKey(pointB))
            {
                vertexB = new Vertex(pointB, vertexIndexB, radius, null);
                geometryVertices.Add(pointB, vertexB);
            }
            else
            {
                geometryVertices[pointB].indices.Add(vertexIndexB);
                vertexB = geometryVertices[pointB];
            }
            if (!geometryVertices.ContainsKey(pointC))
            {
                vertexC = new Vertex(pointC, vertexIndexC, radius, null);
                geometryVertices.Add(pointC, vertexC);
            }
            else
            {
                geometryVertices[pointC].indices.Add(vertexIndexC);
                vertexC = geometryVertices[pointC];
            }

            // Links each pair of corners as mutual neighbours, skipping pairs already linked
            // through another triangle.
            if (!vertexA.vertexNeighbours.Contains(vertexB))
            {
                vertexA.vertexNeighbours.Add(vertexB);
            }
            if (!vertexA.vertexNeighbours.Contains(vertexC))
            {
                vertexA.vertexNeighbours.Add(vertexC);
            }
            if (!vertexB.vertexNeighbours.Contains(vertexA))
            {
                vertexB.vertexNeighbours.Add(vertexA);
            }
            if (!vertexB.vertexNeighbours.Contains(vertexC))
            {
                vertexB.vertexNeighbours.Add(vertexC);
            }
            if (!vertexC.vertexNeighbours.Contains(vertexA))
            {
                vertexC.vertexNeighbours.Add(vertexA);
            }
            if (!vertexC.vertexNeighbours.Contains(vertexB))
            {
                vertexC.vertexNeighbours.Add(vertexB);
            }

            // The index i*3 is the triangle's offset in the index buffer and is unique per
            // triangle, which the neighbourhood search uses as a key.
            Triangle triangle = new Triangle(vertexA, vertexB, vertexC, normal, i * 3);
            vertexA.triangleNeighbours.Add(triangle);
            vertexB.triangleNeighbours.Add(triangle);
            vertexC.triangleNeighbours.Add(triangle);
            geometryTriangles.Add(triangle);
            surfaceArea += triangle.area;
        }

        // Spacing is the side of a square holding one point's share of area, scaled by 1.25: area
        // 100 with 400 points gives 1.25 * sqrt(0.25) = 0.625.
        radius = 1.25f * Mathf.Sqrt(surfaceArea / newVertices);
        // Triangle.CompareTo sorts largest first.
        geometryTriangles.Sort();
        float areaPercentile = 0f;
        // Builds running area fractions: areas 6, 3 and 1 give percentiles 0.6, 0.9 and 1.0.
        for (int i = 0; i < geometryTriangles.Count; i++)
        {
            float areaPercent = geometryTriangles[i].area / surfaceArea;
            areaPercentile += areaPercent;
            geometryTriangles[i].areaPercentile = areaPercentile;
            geometryTriangles[i].listIndex = i;
        }
        // Forcing the last value to exactly 1 lets any random draw up to 1 find a triangle despite
        // float rounding; the mesh needs at least one triangle.
        geometryTriangles[geometryTriangles.Count - 1].areaPercentile = 1f;

        CalculateTriangleNeighbourhood(surfaceArea);

        // Only the renderer's material changes; the mesh data stays as read.
        geometryContainer.GetComponentInChildren<MeshRenderer>().material = geometryMaterial;
    }
    /// <summary>
    /// For each triangle, gathers the mesh vertices near its corners and every triangle touching
    /// them. ExtractTextureVertices and ClosestPointOnGeometrySurface later search only these
    /// lists.
    /// </summary>
    private void CalculateTriangleNeighbourhood(float surfaceArea)
    {
        // This limit is compared with straight-line distances; area 100 with 400 points gives 0.5.
        float neighbourhoodRadius = 2 * (surfaceArea / newVertices);

        for (int i = 0; i < geometryTriangles.Count; i++)
        {
            // Seeding the three corners at distance 0 marks them visited; Dictionary.Add throws if
            // two corners share a position.
            vertexNeighbourhoodBuffer = new Dictionary<Vector3, float>();
            vertexNeighbourhoodBuffer.Add(geometryTriangles[i].a.position, 0f);
            vertexNeighbourhoodBuffer.Add(geometryTriangles[i].b.position, 0f);
            vertexNeighbourhoodBuffer.Add(geometryTriangles[i].c.position, 0f);
            Dictionary<int, Triangle> traversedTrianglesBuffer = new Dictionary<int, Triangle>();
            // The triangle itself is seeded, so it is always in its own triangleNeighbourhood.
            traversedTrianglesBuffer.Add(geometryTriangles[i].index, geometryTriangles[i]);

            // Each walk measures distance from its own starting corner, passed as source.
            CalculateVertexNeighbourhood(geometryTriangles[i].a, geometryTriangles[i].a, neighbourhoodRadius);
            CalculateVertexNeighbourhood(geometryTriangles[i].b, geometryTriangles[i].b, neighbourhoodRadius);
            CalculateVertexNeighbourhood(geometryTriangles[i].c, geometryTriangles[i].c, neighbourhoodRadius);

            foreach (Vector3 key in vertexNeighbourhoodBuffer.Keys)
            {
                // Every gathered vertex, corners included, joins the triangle's vertex list, and
                // every triangle touching it joins the triangle list once, keyed by index.
                geometryTriangles[i].geometryVertexNeighbourhood.Add(geometryVertices[key]);

                foreach (Triangle triangle in geometryVertices[key].triangleNeighbours)
                {
                    if (!traversedTrianglesBuffer.ContainsKey(triangle.index))
                    {
                        traversedTrianglesBuffer.Add(triangle.index, triangle);
                    }
                }
            }

            foreach (int key in traversedTrianglesBuffer.Keys)
            {
                geometryTriangles[i].triangleNeighbourhood.Add(traversedTrianglesBuffer[key]);
            }

        }
    }
    /// <summary>
    /// Depth-first walk along mesh edges that records each vertex within neighbourhoodRadius of
    /// source and continues only from those, so the walk stays inside a sphere around source.
    /// </summary>
    private void CalculateVertexNeighbourhood(Vertex neighbour, Vertex source, float neighbourhoodRadius)
    {
        for (int i = 0; i < neighbour.vertexNeighbours.Count; i++)
        {
            float distance = (source.position - neighbour.vertexNeighbours[i].position).magnitude;
            // The buffer doubles as the visited set, so each position is recorded and expanded at
            // most once per triangle.
            if (distance <= neighbourhoodRadius && !vertexNeighbourhoodBuffer.ContainsKey(neighbour.vertexNeighbours[i].position))
            {
                vertexNeighbourhoodBuffer.Add(neighbour.vertexNeighbours[i].position, distance);
                CalculateVertexNeighbourhood(neighbour.vertexNeighbours[i], source, neighbourhoodRadius);
            }
        }
    }
    /// <summary>
    /// Scatters newVertices points, choosing each one's triangle with probability proportional to
    /// its area.
    /// </summary>
    private void CreateTextureVertices()
    {
        for (int i = 0; i < newVertices; i++)
        {
            float randomTriangle = Random.value;
            // Finds the first triangle whose running fraction reaches the draw: with percentiles
            // 0.6, 0.9 and 1.0, a draw of 0.75 picks the second.
            Triangle parentTriangle = geometryTriangles.Find(x => x.areaPercentile >= randomTriangle);
            Vector3 randomPosition = GetRandomPointInTriangle(parentTriangle);
            // indices[0] starts as the scatter order i, which equals the point's position in
            // textureVertices.
            Vertex textureVertex = new Vertex(randomPosition, i, radius, parentTriangle);
            textureVertices.Add(textureVertex);
            parentTriangle.textureVertices.Add(textureVertex);
        }
    }

    /// <summary>
    /// Returns a point spread uniformly inside the triangle.
    /// </summary>
    private Vector3 GetRandomPointInTriangle(Triangle target)
    {
        float r1 = Random.value;
        float r2 = Random.value;
        // The square root of r2 spreads points evenly over the area instead of bunching them near
        // corner a, and the three weights always add up to 1; r1 = 0.5 and r2 = 0.25 give weights
        // 0.5, 0.25 and 0.25.
        float baryA = 1 - Mathf.Sqrt(r2);
        float baryB = (1 - r1) * Mathf.Sqrt(r2);
        float baryC = r1 * Mathf.Sqrt(r2);

        Vector3 randomPosition = target.a.position * baryA + target.b.position * baryB + target.c.position * baryC;
        return randomPosition;
    }
    /// <summary>
    /// Gathers the points in a triangle and its neighbourhood that are not at notIncluded, the
    /// querying point's position.
    /// </summary>
    private List<Vertex> ExtractTextureVertices(Triangle triangle, Vector3 notIncluded)
    {
        // This local list shadows the field of the same name; the field is not read or changed
        // here.
        List<Vertex> textureVertices = new List<Vertex>();

        foreach (Vertex vertex in triangle.textureVertices)
        {
            if (vertex.position != notIncluded)
            {
                textureVertices.Add(vertex);
            }
        }

        foreach (Triangle textureTriangle in triangle.triangleNeighbourhood)
        {
            // The neighbourhood holds the triangle itself, whose points are already added above.
            if (textureTriangle == triangle)
            {
                continue;
            }
            foreach (Vertex vertex in textureTriangle.textureVertices)
            {
                if (vertex.position != notIncluded)
                {
                    textureVertices.Add(vertex);
                }
            }
        }
        return textureVertices;
    }
    /// <summary>
    /// Snaps a position onto the mesh by first picking the nearest mesh vertex in the parent's
    /// neighbourhood and then the nearest point on the triangles around that vertex. Only those
    /// triangles are ever tested.
    /// </summary>
    private PointIndex ClosestPointOnGeometrySurface(Triangle parent, Vector3 position)
    {
        // The list always starts with the parent's three corners, so index 0 exists.
        Vertex closestGeometryVertex = parent.geometryVertexNeighbourhood[0];
        for (int i = 1; i < parent.geometryVertexNeighbourhood.Count; i++)
        {
            if ((closestGeometryVertex.position - position).magnitude > (parent.geometryVertexNeighbourhood[i].position - position).magnitude)
            {
                closestGeometryVertex = parent.geometryVertexNeighbourhood[i];
            }
        }

        // Every mesh vertex came from a triangle, so triangleNeighbours has at least one entry;
        // ties keep the earlier triangle.
        Vector3 closestPoint = ClosestPointOnTriangle(closestGeometryVertex.triangleNeighbours[0], position);
        int closestPointIndex = closestGeometryVertex.triangleNeighbours[0].listIndex;
        for (int i = 1; i < closestGeometryVertex.triangleNeighbours.Count; i++)
        {
            if ((position - closestPoint).magnitude > (position - ClosestPointOnTriangle(closestGeometryVertex.triangleNeighbours[i], position)).magnitude)
            {
                closestPoint = ClosestPointOnTriangle(closestGeometryVertex.triangleNeighbours[i], position);
                closestPointIndex = closestGeometryVertex.triangleNeighbours[i].listIndex;
            }
        }

        return new PointIndex(closestPoint, closestPointIndex);
    }

    /// <summary>
    /// Finds the point of the triangle nearest P by writing it as A + s*B + t*C with s, t &gt;= 0
    /// and s + t &lt;= 1, then minimizing the squared distance over that region.
    /// </summary>
    private Vector3 ClosestPointOnTriangle(Triangle triangle, Vector3 P)
    {
        Vector3 A = triangle.a.position;
        Vector3 B = triangle.b.position - A;
        Vector3 C = triangle.c.position - A;

        var a00 = Vector3.Dot(B, B);
        var a01 = Vector3.Dot(B, C);
        var a11 = Vector3.Dot(C, C);
        // det equals the squared length of B cross C, so it is zero only for a degenerate
        // triangle.
        var det = (a00 * a11) - (a01 * a01);

        // b0 and b1 are half the slopes of the squared distance at corner A.
        var a = A - P;
        var b0 = Vector3.Dot(B, a);
        var b1 = Vector3.Dot(C, a);

        // s and t are the unconstrained minimum multiplied by det, so the face test below compares
        // s + t with det instead of 1.
        float s = (a01 * b1) - (a11 * b0);
        float t = (a01 * b0) - (a00 * b1);

        // Squared length of the edge from corner b to corner c, used when clamping to that edge.
        var hypotenuse = a00 - (2 * a01) + a11;

        // The region is chosen by which constraints the unconstrained minimum breaks, and each
        // outside region clamps to an edge or a corner.
        if (s + t <= det)
        {
            if (s < 0)
            {
                if (t < 0)
                {
                    if (b1 > b0)
                    {
                        // Min on edge t = 0
                        s = b0 >= 0 ? 0 : -b0 >= a00 ? 1 : -b0 / a00;
                        t = 0;
                    }
                    else
                    {
                        // Min on edge s = 0
                        t = b1 >= 0 ? 0 : -b1 >= a11 ? 1 : -b1 / a11;
                        s = 0;
                    }
                }
                else
                {
                    // Min on edge s = 0
                    s = 0;
                    t = b1 >= 0 ? 0 : -b1 >= a11 ? 1 : -b1 / a11;
                }
            }
            else if (t < 0)
            {
                // Min on edge t = 0
                s = b0 >= 0 ? 0 : -b0 >= a00 ? 1 : -b0 / a00;
                t = 0;
            }
            else
            {
                // Min on face 
                var inverseDet = 1 / det;

                // A at the origin, B = (1,0,0), C = (0,1,0) and P = (0.25,0.25,1) give det 1 and s
                // = t = 0.25, so the result is (0.25,0.25,0).
                s *= inverseDet;
                t *= inverseDet;
            }
        }
        else if (s < 0)
        {
            // Half the slopes along s and t at corner c (s = 0, t = 1)
            var slopeS = a01 + b0;
            var slopeT = a11 + b1;

            if (slopeT > slopeS)
            {
                // Min on edge s + t = 1
                var numer = slopeT - slopeS;

                s = numer >= hypotenuse ? 1 : numer / hypotenuse;
                t = 1 - s;
            }
            else
            {
                // Min on edge s = 0
                s = 0;
                t = slopeT <= 0 ? 1 : b1 >= 0 ? 0 : -b1 / a11;
            }
        }
        else if (t < 0)
        {
            // Half the slopes along t and s at corner b (s = 1, t = 0)
            var slopeT = a01 + b1;
            var slopeS = a00 + b0;

            if (slopeS > slopeT)
            {
                // Min on edge s + t = 1
                var numer = slopeS - slopeT;

                t = numer >= hypotenuse ? 1 : numer / hypotenuse;
                s = 1 - t;
            }
            else
            {
                // Min on edge t = 0
                s = slopeS <= 0 ? 1 : b0 >= 0 ? 0 : -b0 / a00;
                t = 0;
            }
        }
        else
        {
            // Min on edge s + t = 1
            var numer = a11 + b1 - a01 - b0;

            if (numer <= 0)
            {
                s = 0;
            }
            else
            {
                s = numer >= hypotenuse ? 1 : numer / hypotenuse;
            }
            t = 1 - s;
        }

        var closestPoint = A + (s * B) + (t * C);
        return closestPoint;
    }

    /// <summary>
    /// Builds a new mesh from the point neighbour graph on a copy of the Geometry object, parented
    /// to this transform.
    /// </summary>
    private void Triangulate()
    {
        // Set first so later FixedUpdate calls skip the balancing block.
        triangulated = true;

        // The copy brings along the original's components and children; only its material and mesh
        // are replaced below.
        GameObject textureContainer = Instantiate(geometryContainer, transform.position, transform.rotation) as GameObject;
        textureContainer.transform.parent = transform;
        textureContainer.name = "Texture";

        textureContainer.GetComponentInChildren<MeshRenderer>().material = textureMaterial;
        List<Triangle> textureTriangles = new List<Triangle>();

        if (colorVertices)
        {
            Vector3[] vertices = new Vector3[textureVertices.Count];
            Vector3[] normals = new Vector3[textureVertices.Count];
            Color[] colors = new Color[textureVertices.Count];

            for (int i = 0; i < textureVertices.Count; i++)
            {
                // Index i matches the point's slot in the vertex array, which the index buffer
                // below refers to.
                textureVertices[i].indices[0] = i;
                vertices[i] = textureVertices[i].position;
                normals[i] = textureVertices[i].parent.normal;

                // Each colour is picked with about a one-third chance.
                float randomNumber = Random.value;
                Color vertexColor = Color.white;

                if (randomNumber < 0.33)
                {
                    vertexColor = Color.red;
                }
                else if (randomNumber < 0.66)
                {
                    vertexColor = Color.green;
                }
                else
                {
                    vertexColor = Color.blue;
                }

                colors[i] = vertexColor;

                Vertex source = textureVertices[i];

                // A triangle is emitted for source with neighbours A and B whenever B is also a
                // neighbour of A.
                for (int j = 0; j < source.vertexNeighbours.Count; j++)
                {
                    Vertex vertexA = source.vertexNeighbours[j];
                    for (int k = 0; k < source.vertexNeighbours.Count; k++)
                    {
                        if (k != j)
                        {
                            for (int l = 0; l < vertexA.vertexNeighbours.Count; l++)
                            {
                                if (source.vertexNeighbours[k].position == vertexA.vertexNeighbours[l].position)
                                {
                                    Vertex vertexB = source.vertexNeighbours[k];
                                    Triangle newTriangle = new Triangle(source, vertexA, vertexB, source.parent.normal, -1);
                                    textureTriangles.Add(newTriangle);
                                    source.triangleNeighbours.Add(newTriangle);
                                    vertexA.triangleNeighbours.Add(newTriangle);
                                    vertexB.triangleNeighbours.Add(newTriangle);
                                    // Dropping source from A and B stops points handled later,
                                    // which search through those lists, from forming this triangle
                                    // again from their side.
                                    vertexA.vertexNeighbours.Remove(source);
                                    vertexB.vertexNeighbours.Remove(source);
                                }
                            }
                        }
                    }
                }
            }

            // Corners are written through indices[0], the point's slot in the shared vertex array.
            int[] triangles = new int[textureTriangles.Count * 3];

            for (int i = 0; i < textureTriangles.Count; i++)
            {
                triangles[i * 3] = textureTriangles[i].a.indices[0];
                triangles[i * 3 + 1] = textureTriangles[i].b.indices[0];
                triangles[i * 3 + 2] = textureTriangles[i].c.indices[0];
            }

            Mesh newMesh = new Mesh();
            newMesh.vertices = vertices;
            newMesh.normals = normals;
            newMesh.triangles = triangles;
            newMesh.colors = colors;

            textureContainer.GetComponentInChildren<MeshFilter>().mesh = newMesh;
        }
        else
        {
            for (int i = 0; i < textureVertices.Count; i++)
            {
                textureVertices[i].indices[0] = i;
                Vertex source = textureVertices[i];

                for (int j = 0; j < source.vertexNeighbours.Count; j++)
                {
                    Vertex vertexA = source.vertexNeighbours[j];
                    for (int k = 0; k < source.vertexNeighbours.Count; k++)
                    {
                        if (k != j)
                        {
                            for (int l = 0; l < vertexA.vertexNeighbours.Count; l++)
                            {
                                if (source.vertexNeighbours[k].position == vertexA.vertexNeighbours[l].position)
                                {
                                    Vertex vertexB = source.vertexNeighbours[k];
                                    Triangle newTriangle = new Triangle(source, vertexA, vertexB, source.parent.normal, -1);
                                    textureTriangles.Add(newTriangle);
                                    source.triangleNeighbours.Add(newTriangle);
                                    vertexA.triangleNeighbours.Add(newTriangle);
                                    vertexB.triangleNeighbours.Add(newTriangle);
                                    vertexA.vertexNeighbours.Remove(source);
                                    vertexB.vertexNeighbours.Remove(source);
                                }
                            }
                        }
                    }
                }
            }

            // Each triangle gets three vertices of its own so it can carry a flat normal and its
            // own texture coordinates.
            int[] triangles = new int[textureTriangles.Count * 3];
            Vector3[] vertices = new Vector3[textureTriangles.Count * 3];
            Vector3[] normals = new Vector3[textureTriangles.Count * 3];
            Vector2[] uv = new Vector2[textureTriangles.Count * 3];
            Color[] colors = new Color[textureTriangles.Count * 3];

            for (int i = 0; i < textureTriangles.Count; i++)
            {
                vertices[i * 3] = textureTriangles[i].a.position;
                vertices[i * 3 + 1] = textureTriangles[i].b.position;
                vertices[i * 3 + 2] = textureTriangles[i].c.position;
                // The normal is the mean of the parent-triangle normals of the three corners.
                Vector3 normal = (textureTriangles[i].a.parent.normal + textureTriangles[i].b.parent.normal + textureTriangles[i].c.parent.normal) / 3f;
                normals[i * 3] = normal;
                normals[i * 3 + 1] = normal;
                normals[i * 3 + 2] = normal;

                float randomNumber = Random.value;
                // √3/2 is the height of an equilateral triangle with side 1.
                float cutHeight = Mathf.Sqrt(3) / 2;

                // Picks one of four equal strips across u, each mapped as a triangle with its apex
                // midway along the strip.
                if (randomNumber < 0.25)
                {
                    uv[i * 3] = new Vector2(0, 0);
                    uv[i * 3 + 1] = new Vector2(0.25f, 0);
                    uv[i * 3 + 2] = new Vector2(0.125f, cutHeight);
                }
                else if (randomNumber < 0.5)
                {
                    uv[i * 3] = new Vector2(0.25f, 0);
                    uv[i * 3 + 1] = new Vector2(0.5f, 0);
                    uv[i * 3 + 2] = new Vector2(0.375f, cutHeight);
                }
                else if (randomNumber < 0.75)
                {
                    uv[i * 3] = new Vector2(0.5f, 0);
                    uv[i * 3 + 1] = new Vector2(0.75f, 0);
                    uv[i * 3 + 2] = new Vector2(0.625f, cutHeight);
                }
                else
                {
                    uv[i * 3] = new Vector2(0.75f, 0);
                    uv[i * 3 + 1] = new Vector2(1, 0);
                    uv[i * 3 + 2] = new Vector2(0.875f, cutHeight);
                }

                colors[i * 3] = Color.white;
                colors[i * 3 + 1] = Color.white;
                colors[i * 3 + 2] = Color.white;

                // The index buffer is sequential because no vertex is shared.
                triangles[i * 3] = i * 3;
                triangles[i * 3 + 1] = i * 3 + 1;
                triangles[i * 3 + 2] = i * 3 + 2;
            }

            Mesh newMesh = new Mesh();
            newMesh.vertices = vertices;
            newMesh.normals = normals;
            newMesh.uv = uv;
            newMesh.triangles = triangles;
            newMesh.colors = colors;

            textureContainer.GetComponentInChildren<MeshFilter>().mesh = newMesh;
        }
    }

    // Returns wether to split or merge the edge
    private int CleanUpEdge(Edge edge)
    {
        // Draws the edge for one frame in the scene view: green for too few shared neighbours, red
        // for too many, blue for exactly two.
        int neighbours = CalculateEdgeNeighbours(edge);

        if (neighbours < 2)
        {
            Debug.DrawLine(edge.a.position, edge.b.position, Color.green);
            return 0;
        }
        else if (neighbours > 2)
        {
            Debug.DrawLine(edge.a.position, edge.b.position, Color.red);
            return 1;
        }
        Debug.DrawLine(edge.a.position, edge.b.position, Color.blue);
        return 2;
    }
    /// <summary>
    /// Counts pairs of neighbour entries of the two ends that sit at the same position. An edge
    /// inside a well-formed patch, with one third corner on each side, gives 2, and a repeated
    /// position counts once per match.
    /// </summary>
    private int CalculateEdgeNeighbours(Edge edge)
    {
        int neighbourCount = 0;

        for (int i = 0; i < edge.a.vertexNeighbours.Count; i++)
        {
            // Entries at an end's own position are skipped, so the ends themselves never count.
            if (edge.a.position != edge.a.vertexNeighbours[i].position)
            {
                for (int j = 0; j < edge.b.vertexNeighbours.Count; j++)
                {
                    if (edge.b.position != edge.b.vertexNeighbours[j].position)
                    {
                        if (edge.a.vertexNeighbours[i].position == edge.b.vertexNeighbours[j].position)
                        {
                            neighbourCount++;
                        }
                    }
                }
            }
        }

        return neighbourCount;
    }
}
