/*
 * Builds a Curvy generator at startup that extrudes the RoadShape cross-section along the
 * TrackSpline path into a mesh, with optional end caps. Start creates the generator, waits across
 * frames until it reports initialized, parents it at this object's origin, refreshes it once and
 * only then stores it in Generator. AutoRefresh is off, so module changes take effect only on an
 * explicit Refresh. SetScale pushes the current Scale into the extrusion and refreshes, and does
 * nothing until Start has stored the generator.
 */
using System.Collections;
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;

public class WakeGenerator : MonoBehaviour
{
	public CurvySpline TrackSpline;
	public CurvySpline RoadShape;

	public Material[] RoadMat;

	public CGColliderEnum Col = CGColliderEnum.None;

	public Material CapMat;

	public float Scale;

	public bool Cap = true; 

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
		// Stored only after initialization, so the null check in SetScale ignores calls made
		// during the waiting frames.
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

		// The chain runs path and shape into the extrusion, its volume into the volume mesh, and
		// that into the main mesh.
		imPath.OutputByName["Path"].LinkTo(bExtrude.InputByName["Path"]);
		imShape.OutputByName["Shape"].LinkTo(bExtrude.InputByName["Cross"]);
		
		bExtrude.OutputByName ["Volume"].LinkTo (bVM.InputByName ["Volume"]);
		bVM.OutputByName["VMesh"].LinkTo(cmMain.InputByName["VMesh"]);

		if (Cap) {
			BuildVolumeCaps bVC = cg.AddModule<BuildVolumeCaps> ();
			CreateMesh cmCap = cg.AddModule<CreateMesh> ();

			// The cap module reads the same extrusion volume, so caps follow the same path, shape
			// and scale.
			bExtrude.OutputByName ["Volume"].LinkTo (bVC.InputByName ["Volume"]);
			bVC.OutputByName ["VMesh"].LinkTo (cmCap.InputByName ["VMesh"]);
			bVC.StartMaterial = CapMat;
		}

		// Module Properties
		imPath.Spline = TrackSpline;
		imShape.Shape = RoadShape;
		imPath.UseCache = false;

		bExtrude.Optimize = true;
		bExtrude.CrossAngleThreshold = 10;
		bExtrude.Resolution = 50;
		bExtrude.CrossOptimize = true;
		bExtrude.CrossHardEdges = true;
		bExtrude.CrossIncludeControlPoints = true;
		bExtrude.CrossMaterials = true;
		bExtrude.CrossExtendedUV = true;

		//BM to cope with multiple materials
		bVM.Split = false;
		bVM.MaterialSetttings [0].SwapUV = false;

		// BEV Properties
		bExtrude.Resolution = 50;
		bExtrude.AngleThreshold = 5;
		bExtrude.ScaleUniform = true;
		bExtrude.ScaleX = Scale;

		bVM.GenerateUV = true;
		// RoadMat must hold at least one material, because index 0 is read without a check.
		bVM.SetMaterial(0, RoadMat[0]);


		// Each extra material gets a new slot first; with three materials, two slots are added for
		// indices 1 and 2.
		for (int mat = 1; mat < RoadMat.Length; mat++) {
			bVM.AddMaterial();
			bVM.SetMaterial(mat,RoadMat[mat]);
		}
		// CM Properties
		cmMain.Collider = Col;

		//return generator
		return cg;
	}


	public void SetScale()
	{
		if ( Generator!=null && Generator.IsInitialized ) {
			// Takes the first extrusion module, the only one this generator builds.
			BuildShapeExtrusion bExtrude = Generator.FindModules<BuildShapeExtrusion>()[0];

			bExtrude.ScaleUniform = true;
			bExtrude.ScaleX = Scale;
			Generator.Refresh();

		}
	}
}
