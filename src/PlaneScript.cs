/*
 * Flies a rigidbody each physics step from InputAxis and TorqueAxis. Throttle pushes along the
 * nose, velocity is bent toward the nose, and lift grows with forward speed. Torque rolls, yaws or
 * pitches the plane depending on whether a downward ray finds ground.
 */
using UnityEngine;

public class PlaneScript : MonoBehaviour
{

    //Dynamic lift kicks in at full power once banked at 90 degrees. Meaning the plane has to bank a lot to keep flying.       

    Rigidbody rb;
    public float turnBooster = 0.01f;
    public float liftBooster = 100.0f;
    public float enginePower = 1500.0f;
    public float Ground = 0.2f;
    public float drag = 0.01f;
    public float Torque = 1.0f;

    public float UpLift;

    public Vector2 InputAxis = new Vector2();
    public Vector2 TorqueAxis = new Vector2();

    public bool Grounded = false;
    public bool OnA = false;
    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    public float maxLift = 100f;
    public float distToGround = 0.1f;

    void FixedUpdate()
    {
        float velocity = rb.velocity.magnitude;
        // Keeps the speed but turns the velocity turnBooster of the way toward the nose each step.
        rb.velocity = Vector3.Lerp(rb.velocity, transform.forward * rb.velocity.magnitude, turnBooster);

        if (InputAxis.y > 0.0f)
        {
            rb.AddForce(transform.forward * InputAxis.y * enginePower);
        }
        else if (InputAxis.y < 0.0f)
        {
            // Any negative throttle gives a fixed 45% reverse push, e.g. 675 with an enginePower
            // of 1500.
            rb.AddForce(transform.forward * -enginePower * 0.45f);
        }

        Vector3 localVelocity = transform.InverseTransformDirection(rb.velocity);

        // Only forward local speed produces lift: 0.5 * 100 gives 50, and results outside 0 to
        // maxLift are clamped.
        UpLift = localVelocity.z * liftBooster;
        UpLift = Mathf.Clamp(UpLift, 0f, maxLift);
        rb.AddForce(Vector3.up * UpLift);
        rb.AddForce(transform.up * UpLift * (Mathf.Abs(Vector3.Dot(transform.right, Vector3.up)) * 0.5f));

        // The assignment stores the ray result in Grounded as well as testing it.
        if (Grounded = isGrounded())
        {
            rb.AddTorque(TorqueAxis.x * transform.up * Ground);
            rb.AddTorque(TorqueAxis.x * transform.forward * -1 * Torque);
        }
        else
        {
            // In the air, OnA turns the roll input into yaw.
            if (!OnA)
            {
                rb.AddTorque(TorqueAxis.x * transform.forward * -1 * Torque);
            }
            else
            {
                rb.AddTorque(TorqueAxis.x * transform.up * Ground);
            }
        }
        rb.AddTorque(TorqueAxis.y * transform.right * Torque);

        // Drag grows with speed, e.g. 0.01 * 50 = 0.5, and is capped at 1.
        rb.drag = Mathf.Clamp(drag * velocity, 0f, 1f);
        rb.angularDrag = 0.05f * velocity;
    }

    private bool isGrounded()
    {
        RaycastHit hit;
        Physics.Raycast(transform.position + (Vector3.up * 0.1f), -Vector3.up, out hit);
        if (hit.collider != null && hit.distance < distToGround && hit.rigidbody != rb)
        {
            return true;
        }
        return false;
    }
}
