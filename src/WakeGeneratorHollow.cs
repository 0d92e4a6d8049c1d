/*
 * Builds a Curvy generator at startup that extrudes the RoadShape cross-section along the
 * TrackSpline path into an outer mesh with OuterMat. When Hollow is set, it also builds an inner
 * surface from the same extrusion volume with InnerMat. Start waits across frames until the
 * generator is initialized, parents it at this object's origin, refreshes it once and then stores
 * it in Generator. AutoRefresh is off, so SetScale must call Refresh for a new Scale to appear.
 * SetScale does nothing before Start has stored the generator.
 */
using System.Collections;
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;

public class WakeGeneratorHollow : MonoBehaviour
{
	public CurvySpline TrackSpline;
	public CurvySpline RoadShape;

	public Material OuterMat;
	public Material InnerMat;

	public CGColliderEnum Col = CGColliderEnum.None;

	public float Scale;
	public float Inset;

	public bool Hollow = true;

	public bool reverseNormals = true;

	public CurvyGenerator Generator;

	IEnumerator Start()
	{
		// building generator takes several frames...
		CurvyGenerator Gen = buildGenerator();
		while (!Gen.IsInitialized)	// Be patient
			yield return 0;

		// Put it as a child of us
		Gen.transform.parent = transform;
		Gen.transform.localPosition = Vector3.zero;

		Gen.Refresh ();	
		Generator = Gen;
	}

	CurvyGenerator buildGenerator()
	{
		// Generate a possible shape for our placement
		CurvyGenerator cg = CurvyGenerator.Create();
		cg.AutoRefresh = false;

		// Modules & Links
		InputSplinePath imPath = cg.AddModule<InputSplinePath>();
		InputSplineShape imShape = cg.AddModule<InputSplineShape>();
	
		BuildShapeExtrusion bExtrude = cg.AddModule<BuildShapeExtrusion>();
		BuildVolumeMesh bVM = cg.AddModule<BuildVolumeMesh> ();
		CreateMesh cmMain = cg.AddModule<CreateMesh> ();

		imPath.OutputByName["Path"].LinkTo(bExtrude.InputByName["Path"]);
		imShape.OutputByName["Shape"].LinkTo(bExtrude.InputByName["Cross"]);
		
		bExtrude.OutputByName ["Volume"].LinkTo (bVM.InputByName ["Volume"]);
		bVM.OutputByName["VMesh"].LinkTo(cmMain.InputByName["VMesh"]);


		if (Hollow) {
			BuildVolumeMesh bhVM = cg.AddModule<BuildVolumeMesh> ();
			CreateMesh cmHollow = cg.AddModule<CreateMesh> ();

			// The second volume mesh reads the same extrusion volume as the outer mesh.
			bExtrude.OutputByName ["Volume"].LinkTo (bhVM.InputByName ["Volume"]);
			bhVM.OutputByName ["VMesh"].LinkTo (cmHollow.InputByName ["VMesh"]);
			// Reversing the triangle order flips which side each face shows, so the inner surface
			// can face inward.
			bhVM.ReverseTriOrder = reverseNormals;
			// HollowInset is set on the shared extrusion only in the hollow case; otherwise it
			// keeps the module's own value.
			bExtrude.HollowInset = Inset;
			bhVM.SetMaterial (0,InnerMat);
		}

		// Module Properties
		imPath.Spline = TrackSpline;
		imShape.Shape = RoadShape;
		imPath.UseCache = false;

		bExtrude.Optimize = true;
		bExtrude.CrossAngleThreshold = 10;
		bExtrude.Resolution = 50;
		bExtrude.CrossOptimize = true;
		bExtrude.CrossHardEdges = false;
		bExtrude.CrossIncludeControlPoints = false;
		bExtrude.CrossMaterials = false;
		bExtrude.CrossExtendedUV = false;

		//BM to cope with multiple materials
		bVM.Split = false;
		bVM.MaterialSetttings [0].SwapUV = false;

		// BEV Properties
		bExtrude.Resolution = 50;
		bExtrude.AngleThreshold = 5;
		bExtrude.ScaleUniform = true;
		bExtrude.ScaleX = Scale;

		bVM.GenerateUV = true;
		bVM.SetMaterial(0, OuterMat);


		// CM Properties
		cmMain.Collider = Col;

		//return generator
		return cg;
	}


	public void SetScale()
	{
		if ( Generator!=null && Generator.IsInitialized ) {
			// Takes the first extrusion module, the only one this generator builds; hollow mode
			// adds another volume mesh, not another extrusion.
			BuildShapeExtrusion bExtrude = Generator.FindModules<BuildShapeExtrusion>()[0];

			bExtrude.ScaleUniform = true;
			bExtrude.ScaleX = Scale;
			Generator.Refresh();

		}
	}
}
