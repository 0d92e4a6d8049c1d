/*
 * Drives a bike rigidbody each physics step. A downward raycast decides whether it is grounded,
 * and only then is smoothed input turned into forward force, steering torque, a sideways-velocity
 * cut and a visual lean. InputAxis is read here but never written, and it is eased into
 * LerpedInputAxis. Start must run first so the Rigidbody and AudioSource are cached. Wheel spin,
 * engine volume and handlebar angle all come from the same local velocity.
 */
using UnityEngine;

public class Bike : MonoBehaviour
{
    public Transform Seat;
    public Transform rHand;
    public Transform lHand;

    public Transform rLeg;
    public Transform lLeg;
    public Transform rKnee;
    public Transform lKnee;
    public Transform rLegGround;

    public Transform SteerHead;
    public Transform Center;

    private Rigidbody mRigidbody;
    /// <summary>
    /// Fraction of sideways velocity removed each grounded step: 1 cancels all lateral motion, 0
    /// lets the bike slide freely.
    /// </summary>
    public float Slip = 1.0f;
    public float GasLerp = 0.1f;
    public float LerpSpeed = 0.1f;
    public float Speed = 10f;
    public float MaxVelocity = 7f;
    public Transform fWHeel;
    public Transform bWheel;
    public AudioSource audioSource;

    public float Torque = 1.0f;

    //user input values
    public AnimationCurve cSteer = new AnimationCurve();

    public Vector2 InputAxis = new Vector2();

    public Vector2 LerpedInputAxis = new Vector2();
    public float WheelSpeed = 1f;

    public float DistToGround = 0.1f;
    public bool Grounded;
    private float Lean;
    private float GasBurning;

    void Start()
    {
        mRigidbody = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
    }

    /// <summary>
    /// Accumulated wheel pitch in degrees. It grows by forward speed times WheelSpeed each grounded
    /// step and is shared by both wheels.
    /// </summary>
    private float fwheelrot = 360.0f;
    // FixedUpdate is used for physics calculations  
    private void FixedUpdate()
    {
        Grounded = isGrounded();
        // In the air, drag is zeroed and the step ends, so input, lean, steering and slip are all
        // skipped until the bike lands.
        if(!Grounded)
        {
            mRigidbody.drag = 0;
            return;
        }   
        mRigidbody.drag = 1;
        LerpedInputAxis = Vector2.Lerp(LerpedInputAxis, InputAxis, LerpSpeed);

        // Velocity in the bike's local axes: z is forward speed and x is sideways drift.
        Vector3 mInverse = transform.InverseTransformDirection(mRigidbody.velocity);
   
        float Vel = mInverse.z;

        fWHeel.Rotate(fWHeel.right, Vel * WheelSpeed);

        // The spin is rebuilt from fwheelrot with y and z zeroed so the wheels only pitch, and the
        // back wheel copies the front wheel's angles.
        Vector3 wheelAngles = fWHeel.localEulerAngles;
        wheelAngles.y = 0;
        wheelAngles.z = 0;
        fwheelrot += Vel * WheelSpeed;
        wheelAngles.x = fwheelrot;
        fWHeel.localEulerAngles = wheelAngles;
        bWheel.localEulerAngles = wheelAngles;

        Vel = Mathf.Abs(Vel);

        // GasBurning eases toward current speed only at exactly full throttle and back toward zero
        // otherwise. Volume is GasBurning / 5, so a value of 2.5 gives 0.5.
        if(InputAxis.y == 1)
        {
            GasBurning = Mathf.Lerp(GasBurning, mRigidbody.velocity.magnitude, GasLerp);
        }
        else
        {
            GasBurning = Mathf.Lerp(GasBurning, 0.0f, GasLerp);
        }

        audioSource.volume = GasBurning / 5f;

        Vel = Mathf.Clamp(Vel, 0, MaxVelocity);
        // The smoothed throttle is used, so thrust ramps in at LerpSpeed per step rather than
        // jumping with the raw input.
        Vector3 force = transform.forward * Speed * LerpedInputAxis.y;
        mRigidbody.AddForce(force);
        //Slipping
        mRigidbody.velocity -= transform.right * mInverse.x * Slip;

        // Lean eases 10% per step toward -20 degrees times steer, so full right steer (x = 1)
        // heads toward a -20 degree roll. It is written into the z euler angle below, replacing
        // any roll physics produced.
        Lean = Mathf.Lerp(Lean, LerpedInputAxis.x * -20.0f, 0.1f);

        // Torque strength comes from cSteer sampled at Vel / MaxVelocity, which lies in 0..1 after
        // the clamp. The sign flips when rolling backwards, so reversing turns the opposite way.
        if (mInverse.z > 0)
        {
            mRigidbody.AddTorque(cSteer.Evaluate(Vel / MaxVelocity) * InputAxis.x * Torque * transform.up);
        }
        else
        {
            mRigidbody.AddTorque(cSteer.Evaluate(Vel / MaxVelocity) * -InputAxis.x * Torque * transform.up);
        }

        transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, Lean);

        // The handlebar rolls by 1.5 times the negated lean, so a Lean of -20 gives 30 degrees.
        SteerHead.transform.localEulerAngles = new Vector3(43.678f, 0, -Lean * 1.5f);
    }

    private bool isGrounded()
    {
        // The mask excludes only layer 10. The hit must also be closer than DistToGround and must
        // not belong to this bike's own rigidbody.
        int layermask = 1 << 10;

        layermask = ~layermask;
        RaycastHit hit;

        if (Physics.Raycast(transform.position, -Vector3.up, out hit, Mathf.Infinity, layermask))
        {
            if (hit.distance < DistToGround)
            {
                if (hit.rigidbody != mRigidbody)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
