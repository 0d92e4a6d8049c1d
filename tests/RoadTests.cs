// The scene's roads are extruded from their shape along their path, with their materials,
// caps and a mesh collider, the tunnel with a reversed inner surface; Tester replaces an editor-built one.
using System.Linq;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using Xunit;

public class RoadTests
{
    static GameObject[] Meshes(CurvyGenerator g) => g.FindModules<CreateMesh>().Select(m => m.transform.GetChild(0).gameObject).ToArray();

    [Fact]
    public void WakeGeneratorBuildsRoad()
    {
        World.Start();
        World.Run(0.1f);
        var wake = World.Find("Road").GetComponent<WakeGenerator>();
        var meshes = Meshes(wake.Generator);
        var v = meshes[0].GetComponent<MeshFilter>().sharedMesh.vertices;
        Assert.Equal((2 * 5 + 1) * 4, v.Length);
        Assert.Equal(new Vector3(58, 1, 0), v[0]);
        Assert.Equal(wake.RoadMat, meshes[0].GetComponent<MeshRenderer>().sharedMaterials);
        Assert.NotNull(meshes[0].GetComponent<MeshCollider>().sharedMesh);
        Assert.Equal(wake.CapMat, meshes[1].GetComponent<MeshRenderer>().sharedMaterials[0]);
        Assert.Equal(8, meshes[1].GetComponent<MeshFilter>().sharedMesh.vertices.Length);

        wake.Scale = 2; wake.SetScale();
        Assert.Equal(new Vector3(56, 1, 0), meshes[0].GetComponent<MeshFilter>().sharedMesh.vertices[0]);
    }

    [Fact]
    public void TunnelAddsReversedInnerSurface()
    {
        World.Start();
        World.Run(0.1f);
        var tunnel = World.Find("Tunnel").GetComponent<WakeGeneratorHollow>();
        var meshes = Meshes(tunnel.Generator);
        Mesh outer = meshes[0].GetComponent<MeshFilter>().sharedMesh, inner = meshes[1].GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(outer.vertices, inner.vertices);
        var t = outer.triangles;
        Assert.NotEmpty(t);
        Assert.Equal(t.Select((_, i) => t[i - i % 3 + (3 - i % 3) % 3]), inner.triangles);
        Assert.Equal("TunnelOuter", meshes[0].GetComponent<MeshRenderer>().sharedMaterials[0].name);
        Assert.Equal("TunnelInner", meshes[1].GetComponent<MeshRenderer>().sharedMaterials[0].name);

        tunnel.Scale = 2; tunnel.SetScale();
        Assert.Equal(new Vector3(84, 1, 0), meshes[0].GetComponent<MeshFilter>().sharedMesh.vertices[0]);
    }

    [Theory, InlineData("Click"), InlineData("ClickHollow")]
    public void TesterReplacesEditorBuiltGenerator(string tick)
    {
        World.Start();
        World.Find("RoadShape").transform.parent = World.Find("Bridge").transform;
        World.Do("set Bridge Tester." + tick + " true");
        World.Run(0.1f);
        var bridge = World.Find("Bridge");
        Assert.Null(bridge.GetComponent<CurvyGenerator>());
        var road = Meshes(tick == "Click" ? bridge.GetComponent<WakeGenerator>().Generator : bridge.GetComponent<WakeGeneratorHollow>().Generator)[0];
        Assert.Equal(new Vector3(117, 3, 0), road.transform.TransformPoint(road.GetComponent<MeshFilter>().sharedMesh.vertices[0]));
        Assert.Equal("BridgeDeck", road.GetComponent<MeshRenderer>().sharedMaterials[0].name);
        Assert.NotNull(road.GetComponent<MeshCollider>());
    }
}
