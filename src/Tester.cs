/*
 * Runs in edit mode. Ticking Click or ClickHollow in the inspector replaces this Curvy generator
 * object with a new object that carries a WakeGenerator or a WakeGeneratorHollow. The new
 * component is set up from this generator's path and shape splines, the materials of its first
 * BuildVolumeMesh module and the ScaleX of its first BuildShapeExtrusion. The new object is first
 * placed as a child of this object to take its local zero position and rotation. It is then moved
 * to this object's parent, and this object is destroyed immediately.
 */
using UnityEngine;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.Curvy.Generator; // include the Curvy generator namespace
using FluffyUnderware.Curvy;           // include the Curvy namespace (to reference the spline)
using FluffyUnderware.Curvy.Utils;  

[ExecuteInEditMode]
public class Tester : MonoBehaviour
{
    public bool Click = false;
    public bool ClickHollow = false;

    void Start()
    {

    }

    void Update()
    {
        if (Click == true)
        {
            CurvyGenerator oldG = gameObject.GetComponent<CurvyGenerator>();

            // Requires child objects named exactly "Input Spline Path" and "Input Spline Shape",
            // carrying those input modules.
            CurvySpline InputSplinePath = transform.FindChild("Input Spline Path").GetComponent<FluffyUnderware.Curvy.Generator.Modules.InputSplinePath>().Spline;
            CurvySpline InputSplineShape = transform.FindChild("Input Spline Shape").GetComponent<FluffyUnderware.Curvy.Generator.Modules.InputSplineShape>().Shape;
			GameObject newMesh = new GameObject(oldG.transform.name);
			newMesh.transform.parent = oldG.transform;
            newMesh.transform.localPosition = Vector3.zero;
            newMesh.transform.localEulerAngles = Vector3.zero;
            WakeGenerator lWake= newMesh.AddComponent<WakeGenerator>();
            lWake.Cap = true;

            Material[] m = new Material[gameObject.GetComponent<CurvyGenerator>().FindModules<BuildVolumeMesh>(true)[0].MaterialCount];
            for (int i = 0; i < m.Length; i++)
            {
                m[i] = gameObject.GetComponent<CurvyGenerator>().FindModules<BuildVolumeMesh>(true)[0].GetMaterial(i);
            }
            lWake.RoadMat = m;
            // The cap reuses the first material, so MaterialCount must be at least 1.
            lWake.CapMat = m[0];
            lWake.RoadShape = InputSplineShape;
            lWake.TrackSpline = InputSplinePath;
            lWake.Col = CGColliderEnum.Mesh;
            lWake.Scale = oldG.FindModules<BuildShapeExtrusion>(false)[0].ScaleX;

			// The path and shape splines are moved out before the destroy; otherwise they would be
			// deleted along with this object's children.
			InputSplinePath.transform.parent = lWake.transform;
			InputSplineShape.transform.parent = lWake.transform;

			// Moving the new object up to the parent keeps it alive when this object is destroyed
			// on the next line.
			newMesh.transform.parent=oldG.transform.parent;
			DestroyImmediate(gameObject);
        }

        if (ClickHollow == true)
        {
            CurvyGenerator oldG = gameObject.GetComponent<CurvyGenerator>();

            CurvySpline InputSplinePath = transform.FindChild("Input Spline Path").GetComponent<FluffyUnderware.Curvy.Generator.Modules.InputSplinePath>().Spline;
            CurvySpline InputSplineShape = transform.FindChild("Input Spline Shape").GetComponent<FluffyUnderware.Curvy.Generator.Modules.InputSplineShape>().Shape;
			GameObject newMesh = new GameObject(oldG.transform.name);
			newMesh.transform.parent = oldG.transform;
            newMesh.transform.localPosition = Vector3.zero;
            newMesh.transform.localEulerAngles = Vector3.zero;
            WakeGeneratorHollow lWake= newMesh.AddComponent<WakeGeneratorHollow>();

            Material[] m = new Material[gameObject.GetComponent<CurvyGenerator>().FindModules<BuildVolumeMesh>(true)[0].MaterialCount];
            for (int i = 0; i < m.Length; i++)
            {
                m[i] = gameObject.GetComponent<CurvyGenerator>().FindModules<BuildVolumeMesh>(true)[0].GetMaterial(i);
            }
            // Both inner and outer faces take the first material; any other materials are copied
            // into m but not used.
            lWake.InnerMat = m[0];
            lWake.OuterMat = m[0];
            lWake.RoadShape = InputSplineShape;
            lWake.TrackSpline = InputSplinePath;
            lWake.Col = CGColliderEnum.Mesh;
            lWake.Scale = oldG.FindModules<BuildShapeExtrusion>(false)[0].ScaleX;

			InputSplinePath.transform.parent = lWake.transform;
			InputSplineShape.transform.parent = lWake.transform;
			
			newMesh.transform.parent=oldG.transform.parent;
			DestroyImmediate(gameObject);
        }

    }
}
