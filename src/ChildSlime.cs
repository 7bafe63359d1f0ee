/*
 * Places a decorative object on a deforming grid of vertices. At construction it picks a random
 * point inside a triangle of three neighbouring vertices, stored as three weights. Each Update
 * recomputes the position from the current vertex positions, tilts and turns the object from the
 * local slope, and optionally stretches it from the neighbour spacing. Rows are xmax vertices
 * wide, so every index up to vertex + xmax + 1 must exist in the array passed to Update. The
 * static defXDist and defYDist are divisors in the stretch step and must be set before any
 * stretching child updates.
 */
using UnityEngine;

internal class FingerData
{
    public Vector3 averageLocalDelta;

    public FingerData()
    {
        averageLocalDelta = Vector3.zero;
    }
}

public class ChildSlime
{
    public static float defXDist;
    public static float defYDist;

    public GameObject go;
    public readonly int v;
    private float rPart1;
    private float rPart2;
    private float rPart3;
    private float zdelta;
    private float baseZRotation;
    private float stretchX;
    private float stretchY;
    private float zRotation;
    private int p2IndexDelta;
    private int p3IndexDelta;
    private int pright;
    private int pbelow;
    private bool allow3dRotation;
    private bool allowStretch;
    private Vector3 defLocalScale;

    public ChildSlime(
        GameObject go,
        int vertex,
        int xmax,
        float scale,
        float height,
        bool allow3dRotation,
        bool allowStretch
    )
    {
        // The offset combines a random amount of up to 0.05 with the given height, both
        // subtracted; Update subtracts a further 0.2.
        zdelta = -Random.Range(0.0f, 0.05f) - height;
        // Stretchable children turn only slightly, within plus or minus 20 degrees, while others
        // may face any direction.
        baseZRotation = allowStretch ? Random.Range(-20f, 20f) : Random.Range(0f, 360f);
        v = vertex;

        Init(go, vertex, xmax, scale, allow3dRotation, true, allowStretch);
    }

    /// <summary>
    /// The offset and rotation are taken as given here, and scale randomising and stretching are
    /// off; the triangle and weights are still chosen at random in Init.
    /// </summary>
    public ChildSlime(
        GameObject go,
        int vertex,
        int xmax,
        float scale,
        bool allow3dRotation,
        float zdelta,
        float zrotation
    )
    {
        this.zdelta = zdelta;
        baseZRotation = zrotation;
        v = vertex;

        Init(go, vertex, xmax, scale, allow3dRotation, false, false);
    }

    private void Init(
        GameObject go,
        int vertex,
        int xmax,
        float scale,
        bool allow3dRotation,
        bool randomizeScale,
        bool allowStretch
    )
    {
        this.go = go;
        // The given scale multiplies the object's existing scale. defLocalScale is captured only
        // after the random factor, so stretching works from the final size.
        go.transform.localScale = go.transform.localScale * scale;
        if (randomizeScale)
        {
            go.transform.localScale = go.transform.localScale * Random.Range(0.8f, 1f);
        }

        float r1 = Random.Range(0f, 1f);
        float r2 = Random.Range(0f, 1f);

        // The square root keeps the sampled points uniform over the triangle, and the three
        // weights always sum to 1. For example, r1 = 0.25 and r2 = 0.5 give rr1 = 0.5 and weights
        // 0.5, 0.25 and 0.25.
        float rr1 = Mathf.Sqrt(r1);

        rPart1 = 1f - rr1;
        rPart2 = rr1 * (1f - r2);
        rPart3 = rr1 * r2;

        // A coin flip picks between the two triangles of a grid cell. Both share v and the
        // diagonal vertex v + xmax + 1, and they differ in using either the vertex below or the
        // vertex to the right.
        if (Random.Range(0, 2) == 0)
        {
            p2IndexDelta = xmax;
            p3IndexDelta = xmax + 1;
        }
        else
        {
            p2IndexDelta = 1;
            p3IndexDelta = xmax + 1;
        }

        stretchX = stretchY = 1f;
        pright = vertex + 1;
        pbelow = vertex + xmax;

        this.allow3dRotation = allow3dRotation;
        this.allowStretch = allowStretch;
        defLocalScale = go.transform.localScale;
        go.transform.localEulerAngles = new Vector3(0, 0, baseZRotation);
        zRotation = baseZRotation;
    }

    public void Update(Vector3[] verts)
    {
        int p2 = v + p2IndexDelta;
        int p3 = v + p3IndexDelta;

        float x = rPart1 * verts[v].x + rPart2 * verts[p2].x + rPart3 * verts[p3].x;
        float y = rPart1 * verts[v].y + rPart2 * verts[p2].y + rPart3 * verts[p3].y;
        // The weighted blend of the three vertices is the sampled point; the object's own offset
        // and the fixed 0.2 are then subtracted from z.
        float z = rPart1 * verts[v].z + rPart2 * verts[p2].z + rPart3 * verts[p3].z
            + zdelta - 0.2f;

        go.transform.position = new Vector3(x, y, z);

        float rX = 0;
        float rY = 0;

        if (allow3dRotation)
        {
            // Depth differences become tilt at 200 degrees per unit, clamped to plus or minus 20.
            // A difference of 0.05 gives 10 degrees.
            rX = (verts[p2].z - verts[v].z) * 200f;
            rY = (verts[p3].z - verts[v].z) * 200f;

            rX = Mathf.Clamp(rX, -20, 20);
            rY = Mathf.Clamp(rY, -20, 20);
        }

        // When the right neighbour has the same x, the slope would divide by zero, so the turn
        // keeps its last smoothed value.
        if (verts[pright].x != verts[v].x)
        {
            // The slope to the right neighbour, times 20 and clamped to plus or minus 20, is added
            // to the base turn. A slope of 0.5 adds 10 degrees, and the result is blended in at 10
            // percent per Update.
            float rZ = baseZRotation + Mathf.Clamp((verts[pright].y - verts[v].y) / (verts[pright].x - verts[v].x) * 20, -20, 20);
            zRotation = zRotation * 0.9f + rZ * 0.1f;
        }
        go.transform.localEulerAngles = new Vector3(rX, rY, zRotation);

        if (allowStretch)
        {
            // Current spacing divided by the default spacing gives the stretch on each axis,
            // clamped between 0.8 and 1.2.
            float dStretchX = Mathf.Clamp((verts[pright].x - verts[v].x) / defXDist, 0.8f, 1.2f);
            float dStretchY = Mathf.Clamp((verts[pbelow].y - verts[v].y) / defYDist, 0.8f, 1.2f);

            // Each axis also grows when the other shrinks. dStretchX = 1 with dStretchY = 0.8
            // gives shtmp = 1 × (0.2 × 0.4 + 1) = 1.08 and swtmp = 0.8. The results are then
            // blended in at 5 percent per Update.
            float shtmp = dStretchX * ((1f - dStretchY) * 0.4f + 1f);
            float swtmp = dStretchY * ((1f - dStretchX) * 0.4f + 1f);

            stretchX = stretchX * 0.95f + shtmp * 0.05f;
            stretchY = stretchY * 0.95f + swtmp * 0.05f;

            go.transform.localScale = new Vector3(stretchX * defLocalScale.x, stretchY * defLocalScale.y, defLocalScale.z);
        }
    }

    public void Destroy()
    {
        Object.Destroy(go);
        // The reference is cleared once Unity is asked to destroy the object.
        go = null;
    }
}
