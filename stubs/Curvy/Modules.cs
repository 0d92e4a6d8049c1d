// A small working replacement of the Curvy Splines plug-in: the generator modules.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator.Modules
{
    public class InputSplinePath : CGModule
    {
        public CurvySpline Spline;
        public bool UseCache;
        public InputSplinePath() : base(new string[0], "Path") { }
        /// <summary>
        /// Only the spline's control points are output, joined by straight lines, and UseCache is
        /// ignored. Curvy instead samples the curve between the control points.
        /// </summary>
        internal override void Process() =>
            Out(new CGShape { Points = Spline.ControlPoints.Select(t => Generator.transform.InverseTransformPoint(t.position)).ToArray() });
    }

    public class InputSplineShape : CGModule
    {
        public CurvySpline Shape;
        public InputSplineShape() : base(new string[0], "Shape") { }
        internal override void Process() =>
            Out(new CGShape { Points = Shape.ControlPoints.Select(t => Shape.transform.InverseTransformPoint(t.position)).ToArray() });
    }

    // Each path segment is split into max(1, Resolution / 10) equal pieces; samples = segments * pieces + 1.
    public class BuildShapeExtrusion : CGModule
    {
        public int Resolution = 50;
        public float ScaleX = 1, CrossAngleThreshold, AngleThreshold, HollowInset;
        public bool Optimize, CrossOptimize, CrossHardEdges, CrossIncludeControlPoints, CrossMaterials, CrossExtendedUV, ScaleUniform = true;
        public BuildShapeExtrusion() : base(new[] { "Path", "Cross" }, "Volume") { }

        /// <summary>
        /// Optimize, the angle thresholds, HollowInset and the cross options have no effect in this
        /// stub. Curvy applies them when it extrudes the shape.
        /// </summary>
        internal override void Process()
        {
            Vector3[] p = In<CGShape>("Path").Points, c = In<CGShape>("Cross").Points;
            int k = Mathf.Max(1, Resolution / 10);
            float sy = ScaleUniform ? ScaleX : 1;
            var v = new List<Vector3>();
            for (int s = 0; s < p.Length - 1; s++)
                for (int q = 0; q <= k; q++)
                {
                    if (q == k && s < p.Length - 2) break;
                    Vector3 d = p[s + 1] - p[s];
                    if (q == 0 && s > 0) d = d.normalized + (p[s] - p[s - 1]).normalized;
                    Vector3 right = Vector3.Cross(Vector3.up, d).normalized, up = Vector3.Cross(d.normalized, right);
                    Vector3 at = Vector3.Lerp(p[s], p[s + 1], (float)q / k);
                    foreach (var x in c) v.Add(at + right * (x.x * ScaleX) + up * (x.y * sy));
                }
            Out(new CGVolume { Points = v.ToArray(), CrossCount = c.Length });
        }
    }

    public class CGMaterialSettings { public Material Material; public bool SwapUV; }

    public class BuildVolumeMesh : CGModule
    {
        public bool Split, GenerateUV = true, ReverseTriOrder;
        public List<CGMaterialSettings> MaterialSetttings = new List<CGMaterialSettings> { new CGMaterialSettings() };
        public BuildVolumeMesh() : base(new[] { "Volume" }, "VMesh") { }

        public int MaterialCount => MaterialSetttings.Count;
        public int AddMaterial() { MaterialSetttings.Add(new CGMaterialSettings()); return MaterialCount - 1; }
        public void SetMaterial(int index, Material mat) => MaterialSetttings[index].Material = mat;
        public Material GetMaterial(int index) => MaterialSetttings[index].Material;

        // Quads of the shape's segment j go to material j % MaterialCount.
        internal override void Process()
        {
            var vol = In<CGVolume>("Volume");
            int n = vol.CrossCount;
            var tris = MaterialSetttings.Select(_ => new List<int>()).ToArray();
            for (int i = 0; i < vol.Samples - 1; i++)
                for (int j = 0; j < n - 1; j++)
                {
                    int a = i * n + j, b = a + 1, c = a + n, d = c + 1;
                    tris[j % tris.Length].AddRange(ReverseTriOrder ? new[] { a, b, c, b, d, c } : new[] { a, c, b, b, c, d });
                }
            // No UVs are built here, whatever GenerateUV says, and Split is ignored. Curvy
            // generates UVs when GenerateUV is set.
            Out(new CGVMesh { Vertices = vol.Points, Triangles = tris.Select(t => t.ToArray()).ToArray(), Materials = MaterialSetttings.Select(m => m.Material).ToArray() });
        }
    }

    public class BuildVolumeCaps : CGModule
    {
        public Material StartMaterial;
        public BuildVolumeCaps() : base(new[] { "Volume" }, "VMesh") { }

        // A fan over the first cross-section (facing back) and one over the last (facing forward).
        internal override void Process()
        {
            var vol = In<CGVolume>("Volume");
            int n = vol.CrossCount;
            var t = new List<int>();
            for (int j = 1; j < n - 1; j++) t.AddRange(new[] { 0, j, j + 1, n, n + j + 1, n + j });
            Out(new CGVMesh { Vertices = vol.Points.Take(n).Concat(vol.Points.Skip(vol.Points.Length - n)).ToArray(), Triangles = new[] { t.ToArray() }, Materials = new[] { StartMaterial } });
        }
    }

    public class CreateMesh : CGModule
    {
        public CGColliderEnum Collider = CGColliderEnum.None;
        public CreateMesh() : base(new[] { "VMesh" }, "Mesh") { }

        internal override void Process()
        {
            var vm = In<CGVMesh>("VMesh");
            var go = transform.childCount > 0 ? transform.GetChild(0).gameObject : null;
            if (go == null)
            {
                go = new GameObject("Created Mesh");
                go.transform.parent = transform;
                go.transform.localPosition = Vector3.zero;
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>();
            }
            var mesh = new Mesh { vertices = vm.Vertices, subMeshCount = vm.Triangles.Length };
            for (int i = 0; i < vm.Triangles.Length; i++) mesh.SetTriangles(vm.Triangles[i], i);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterials = vm.Materials;
            if (Collider == CGColliderEnum.Mesh) (go.GetComponent<MeshCollider>() ?? go.AddComponent<MeshCollider>()).sharedMesh = mesh;
        }
    }
}
