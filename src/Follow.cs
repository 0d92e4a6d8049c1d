/*
 * Drives a chase camera through two helper transforms. R1 orbits the target at MaxMaxDistance, and
 * R2 sits above R1 along an eased up offset. Each frame, the camera copies R2's position and its
 * rotation with OffsetZ added to the pitch. The SetFor methods only change distances and offsets.
 * R1 and R2 must exist before Update, CenterCamera or Drag run with a target, and Retarget creates
 * them on first use.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
    public Transform Target;
    public float OffsetY;
    public float OffsetZ;
    public float Speed;
    public float LerpAngle;
    public float MaxMaxDistance = 5;

    public GameObject R1;
    public GameObject R2;

    private Vector3 rotation = new Vector3();
    private Vector3 Direction = new Vector3();
    private Vector3 oldUp;

    private float lastTwo;
    private bool Dragged;

    private void Start()
    {
    }

    public void SetForChar()
    {
        MaxMaxDistance = 1.52f;
        OffsetY = 0.86f;
        OffsetZ = -8.98f;
    }

    public void SetForCar()
    {
        MaxMaxDistance = 2f;
        OffsetY = 0.8f;
        OffsetZ = -10f;
    }

    public void SetForBike()
    {
        MaxMaxDistance = 1.52f;
        OffsetY = 0.86f;
        OffsetZ = -8.98f;
    }

    public void SetForPlane(int BigOrSmall)
    { 
        if(BigOrSmall == 0)
        {
            MaxMaxDistance = 3.58f;
            OffsetY = 1.84f;
            OffsetZ = -8.21f;
        }
        else
        {
            MaxMaxDistance = 8.91f;
            OffsetY = 3.69f;
            OffsetZ = -6.16f;
        }
    }

    /// <summary>
    /// The first call creates the rig at the camera's current position. Every call then snaps the
    /// camera behind the new target.
    /// </summary>
    public void Retarget(Transform Car)
    {
        if (R1 == null)
        {
            R1 = new GameObject("R1");
            R2 = new GameObject("R2");
            Vector3 oldPos = transform.position;
            R2.transform.position = oldPos;
            R1.transform.position = oldPos;
        }
        Target = Car;
        CenterCamera();
    }

    /// <summary>
    /// Places R1 MaxMaxDistance behind the target, raises R2 by OffsetY along the target's up, and
    /// points the camera at the target with no easing.
    /// </summary>
    public void CenterCamera()
    {
        R1.transform.position = Target.position + (-Target.forward * MaxMaxDistance);
        R2.transform.position = R1.transform.position + Target.up * OffsetY;
        transform.position = R2.transform.position;
        R2.transform.LookAt(Target);
        transform.rotation = R2.transform.rotation;
    }

    /// <summary>
    /// Same placement, but along the given direction instead of behind; passing the target's
    /// forward puts the camera in front.
    /// </summary>
    public void CenterCamera(Vector3 Direction)
    {
        R1.transform.position = Target.position + (Direction * MaxMaxDistance);
        R2.transform.position = R1.transform.position + Target.up * OffsetY;
        transform.position = R2.transform.position;
        R2.transform.LookAt(Target);
        transform.rotation = R2.transform.rotation;
    }

    private void Update()
    {
        if (!Target)
            return;

        // R1 keeps its current bearing from the target but is pulled back to exactly
        // MaxMaxDistance, so the camera trails the target's movement.
        R1.transform.position = Target.position + (R1.transform.position - Target.position).normalized * MaxMaxDistance;
        Quaternion newUp = Quaternion.identity;
        // While Main.isGrounded, the height offset eases toward the target's up times OffsetY at
        // Speed per second. Otherwise the last offset is kept.
        if (Main.isGrounded)
        {
            lastTwo = Time.time;
            oldUp = Vector3.Lerp(oldUp, Target.up * OffsetY, Speed * Time.deltaTime);

            R1.transform.forward = (Target.position - R1.transform.position).normalized;
            R2.transform.position = R1.transform.position + oldUp;
            newUp = Quaternion.LookRotation(Target.position - R2.transform.position);
        }
        else
        {
            lastTwo = Time.time;
            R2.transform.position = R1.transform.position + oldUp;
            newUp = Quaternion.LookRotation(Target.position - R2.transform.position);
        }

        // Rotation eases toward looking at the target at LerpAngle per second rather than
        // snapping.
        R2.transform.rotation = Quaternion.Slerp(R2.transform.rotation, newUp, LerpAngle * Time.deltaTime);

        rotation = R2.transform.localEulerAngles;
        // OffsetZ is added to the pitch in degrees.
        rotation.x += OffsetZ;
        transform.localEulerAngles = rotation;
        transform.position = R2.transform.position;
    }

    /// <summary>
    /// Orbits the rig around the target by a drag delta in degrees: x turns about R2's up and y
    /// about its right, keeping MaxMaxDistance and the current height offset. The first call aligns
    /// R1 to face the target.
    /// </summary>
    public void Drag(Vector3 Drag)
    {
        if (!Dragged)
        {
            R1.transform.forward = (Target.position - R1.transform.position).normalized;
        }
        Dragged = true;
        lastTwo = Time.time;
        R1.transform.position = Target.position - R1.transform.forward * MaxMaxDistance;
        R2.transform.position = R1.transform.position + oldUp;

        R1.transform.forward = (Target.position - R1.transform.position).normalized;

        R1.transform.RotateAround(Target.position, R2.transform.up, -Drag.x);
        R1.transform.RotateAround(Target.position, R2.transform.right, Drag.y);

        R2.transform.position = R1.transform.position + oldUp;
        R2.transform.forward = Target.position - R2.transform.position;

        Direction = R2.transform.forward;
    }
}
