// Job 18: a road is extruded from its shape along its path, with its materials, caps and a mesh collider.
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using Xunit;

public class RoadTests
{
    [Fact]
    public void WakeGeneratorBuildsRoad()
    {
        Engine.Reset();
        var path = new GameObject("Path").AddComponent<CurvySpline>();
        path.Add(new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(10, 0, 20));
        var shape = new GameObject("Shape").AddComponent<CurvySpline>();
        shape.Add(new Vector3(-1, 0, 0), new Vector3(0, 0.2f, 0), new Vector3(1, 0, 0));
        Material a = new Material("A"), b = new Material("B"), cap = new Material("Cap");
        var wake = new GameObject("Road").AddComponent<WakeGenerator>();
        wake.TrackSpline = path; wake.RoadShape = shape; wake.RoadMat = new[] { a, b }; wake.CapMat = cap;
        wake.Col = CGColliderEnum.Mesh; wake.Scale = 3;
        for (int i = 0; i < 4; i++) Engine.Step(0.02f);

        var meshes = wake.Generator.FindModules<CreateMesh>();
        var road = meshes[0].transform.GetChild(0).gameObject;
        var v = road.GetComponent<MeshFilter>().sharedMesh.vertices;
        Assert.Equal((2 * 5 + 1) * 3, v.Length);
        Assert.Equal(-3, v[0].x, 3);
        Assert.Equal(new[] { a, b }, road.GetComponent<MeshRenderer>().sharedMaterials);
        Assert.NotNull(road.GetComponent<MeshCollider>().sharedMesh);
        var caps = meshes[1].transform.GetChild(0).gameObject;
        Assert.Equal(cap, caps.GetComponent<MeshRenderer>().sharedMaterials[0]);
        Assert.Equal(6, caps.GetComponent<MeshFilter>().sharedMesh.vertices.Length);

        wake.Scale = 5; wake.SetScale();
        Assert.Equal(5, wake.Generator.FindModules<BuildShapeExtrusion>()[0].ScaleX);
    }
}
