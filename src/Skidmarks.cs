using UnityEngine;

/// <summary>
/// Keeps the last MaxMarks skid marks in one mesh on this object's MeshFilter. Each mark that has a
/// previous one is joined to it by a quad, MarkWidth wide across the ground normal, its strength
/// (vertex alpha) from the intensity. When all marks are used, the oldest is reused.
/// </summary>
public class Skidmarks : MonoBehaviour
{
    public int MaxMarks = 512;
    public float MarkWidth = 0.1f;
    public float GroundOffset = 0.02f;

    private Vector3[] Points;
    private Vector3[] Vertices;
    private Color[] Colors;
    private int[] Triangles;
    private int MarkIndex;
    private bool Updated;
    private Mesh mMesh;

    void Start()
    {
        Points = new Vector3[MaxMarks];
        Vertices = new Vector3[MaxMarks * 4];
        Colors = new Color[MaxMarks * 4];
        Triangles = new int[MaxMarks * 6];
        mMesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mMesh;
    }

    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
    {
        int index = MarkIndex;
        MarkIndex = (MarkIndex + 1) % MaxMarks;
        Points[index] = pos + normal * GroundOffset;

        int v = index * 4;
        for (int i = 0; i < 6; i++)
        {
            Triangles[index * 6 + i] = v;
        }

        if (lastIndex != -1 && lastIndex != index)
        {
            Vector3 side = Vector3.Cross(Points[index] - Points[lastIndex], normal).normalized * MarkWidth * 0.5f;
            Vertices[v] = Points[lastIndex] + side;
            Vertices[v + 1] = Points[lastIndex] - side;
            Vertices[v + 2] = Points[index] + side;
            Vertices[v + 3] = Points[index] - side;
            for (int i = 0; i < 4; i++)
            {
                Colors[v + i] = new Color(0f, 0f, 0f, Mathf.Clamp01(intensity));
            }
            Triangles[index * 6 + 1] = v + 2;
            Triangles[index * 6 + 2] = v + 1;
            Triangles[index * 6 + 3] = v + 1;
            Triangles[index * 6 + 4] = v + 2;
            Triangles[index * 6 + 5] = v + 3;
        }

        Updated = true;
        return index;
    }

    void Update()
    {
        if (!Updated)
            return;

        Updated = false;
        mMesh.Clear();
        mMesh.vertices = Vertices;
        mMesh.colors = Colors;
        mMesh.triangles = Triangles;
        mMesh.RecalculateBounds();
    }
}
