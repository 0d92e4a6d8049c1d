/*
 * Simulates an arcade car riding on four raycast wheels. Update derives signed forward speed,
 * spins and steers the wheel meshes, and leaves curSpeed as an absolute value for FixedUpdate.
 * FixedUpdate casts one suspension ray per wheel and pushes the body up. It records contacts,
 * normals and hit points, then applies drive, braking, sideways slip and steering torque depending
 * on which wheels touch ground, while feeding engine and drift audio and skid marks. Indices 0 and
 * 1 carry drive force, and 2 and 3 steer.
 */
using UnityEngine;

public class Car : MonoBehaviour
{
    public AudioClip mSplash;
    public AudioClip mCollision;
    public AudioClip mNitroStart;

    public AudioSource mEngine;
    public AudioSource mDrift;
    public AudioSource mNitro;
    public AudioSource mBase;

    //drift settings
    public float SlipMax;

    public float SkidFxMin;
    public float SkidMaxIn;
    /// <summary>
    /// Given as a layer index. Start turns it into a mask that leaves out just that layer from
    /// every wheel and shadow raycast.
    /// </summary>
    public int layerMask = 8;
    //car physics section
    //physic settings 
    public float Acceleration = 1;

    public float MaxAcceleration = 40f;
    public float MaxAccelerationVelocity = 15f;
    public float Brakes = 0.5f;
    public float smoothGas = 0.05f;
    public float smoothSteer = 0.1f;
    public float Torque = 10;
    public float FakeTorque = 10;
    public float MaxMaxVelocity = 45f;
    public float MaxVelocity = 5;
    public float MaxWheelRotation = 1;
    public float ShadowOffset = 0.002f;
    /// <summary>
    /// Must hold four transforms, because the per-wheel arrays are fixed at four and Update indexes
    /// 0 to 3 directly.
    /// </summary>
    public Transform[] Wheels;
    public Transform ShadowPlane;
    public AnimationCurve cSteer = new AnimationCurve();
    public AnimationCurve cSlip = new AnimationCurve();
    public float SlipMaxMax = 1.0f;

    // car settings
    public float TorqueForce = 9.0f;

    public float SuspensionForce = 9.0f;
    public float SuspensionLength = 0.2f;
    public float WheelOffset = 0.1f;
    public float WheelWidth = 0.01f;
    public float WheelRadius = 0.13f;

    [HideInInspector]
    public Vector2 InputAxis = new Vector2();

    [HideInInspector]
    public Vector2 LerpedInputAxis = new Vector2();

    [HideInInspector]
    public Vector2 TorqueAxis = new Vector2();

    //not accesible
    private float RotX;

    /// <summary>
    /// Wheel rest positions in car-local space, captured in Start. Each suspension ray starts here,
    /// and a wheel is never allowed above its rest height.
    /// </summary>
    private Vector3[] WheelsBegin = new Vector3[4];
    /// <summary>
    /// True when that wheel's suspension ray hit ground in the last physics step. Update reads it
    /// to decide whether a steered wheel spins.
    /// </summary>
    public bool[] WheelStatus = new bool[4];
    private Vector3[] WheelsNormals = new Vector3[4];
    private float curSpeed;
    private float SlipLerp;
    private Rigidbody mRigidbody;
    private float GasBurning;
    public float GasLerp;
    public float MaxVolumeVel = 15f;

    // skids
    private Skidmarks Skid;

    /// <summary>
    /// Per-wheel value returned by Skid.AddSkidMark and passed back on the next call. -1 is stored
    /// when the wheel stops skidding or leaves the ground.
    /// </summary>
    private int[] WheelSkids = new int[4];
    /// <summary>
    /// Inspector drag values saved here so they can be restored on landing after being lowered in
    /// the air.
    /// </summary>
    private float rDrag;
    private float rADrag;

    public Transform mSpark;
    public Transform mSplashParticle;

    /// <summary>
    /// 0 while no wheel touches ground and 1 otherwise. It is read by carStatus.
    /// </summary>
    private int carStatusInt = 1;

    private Transform[] WheelsUp;
    public Transform Center;

    private void Start()
    {
        // Needs a scene object named Skidmaker that carries a Skidmarks component.
        Skid = GameObject.Find("Skidmaker").GetComponent<Skidmarks>();

        gameObject.layer = 30;
        // With the default of 8, the mask is 1 << 8 = 256, then inverted so every layer except 8
        // is hit.
        layerMask = 1 << layerMask;
        layerMask = ~layerMask;

        for (int i = 0; i < Wheels.Length; i++)
        {
            WheelsBegin[i] = (transform.InverseTransformPoint(Wheels[i].transform.position));
        }

        mRigidbody = GetComponent<Rigidbody>();

        WheelsUp = new Transform[2];
        WheelsUp[0] = new GameObject("BWheel").transform;
        WheelsUp[0].transform.parent = transform;
        WheelsUp[0].position = WheelsBegin[0];
        WheelsUp[1] = new GameObject("FWheel").transform;
        WheelsUp[1].transform.parent = transform;
        WheelsUp[1].position = WheelsBegin[1];

        if (Center)
        {
            mRigidbody.centerOfMass = Center.localPosition;
        }

        for (int i = 0; i < Wheels.Length; i++)
        {
            WheelSkids[i] = -1;
        }

        rDrag = mRigidbody.drag;
        rADrag = mRigidbody.angularDrag;
    }

    /// <summary>
    /// Zeroes linear and angular velocity and sets the body non-kinematic so it stays under
    /// physics.
    /// </summary>
    public void StopMoving()
    {
        mRigidbody.isKinematic = false;
        mRigidbody.velocity = Vector3.zero;
        mRigidbody.angularVelocity = Vector3.zero;
    }

    private void Update()
    {
        // Signed speed along the car's forward axis, positive when moving forward. It is made
        // absolute at the end of Update for FixedUpdate to use.
        curSpeed = Vector3.Dot(transform.forward, mRigidbody.velocity);
        for (int i = 0; i < 4; i++)
        {
            Vector3 curAngles = Wheels[i].transform.localEulerAngles;
            curAngles.z = 0;
            curAngles.y = 0;

            // Wheels 2 and 3 turn up to 33 degrees either side with the smoothed steer input.
            if (i > 1)
            {
                curAngles.y = LerpedInputAxis.x * 33f;
            }

            // Drive wheels always roll, but steered wheels roll only while grounded. RotX is one
            // shared accumulator, so it advances once per rolling wheel each frame.
            if (i < 2 || WheelStatus[i])
            {
                RotX += curSpeed * MaxWheelRotation;
                RotX = RotX > 360f ? RotX - 360f : RotX;
                RotX = RotX < 360f ? RotX + 360f : RotX;
                curAngles.x = RotX;
            }

            Wheels[i].transform.localEulerAngles = curAngles;
        }

        curSpeed = Mathf.Abs(curSpeed);
    }

    private void FixedUpdate()
    {
        // Below MaxVelocity the sideways cut is SlipMax. Above it, the cut blends toward
        // SlipMaxMax by curSpeed / MaxMaxVelocity. For example, curSpeed 20 with MaxMaxVelocity 45
        // gives a blend of 0.44, and past 45 the divisor becomes curSpeed itself, so the blend is
        // 1.
        if (curSpeed < MaxVelocity)
        {
            SlipLerp = SlipMax;
        }
        else
        {
            SlipLerp = Mathf.Lerp(SlipMax, SlipMaxMax, curSpeed / (MaxMaxVelocity < curSpeed ? curSpeed : MaxMaxVelocity));
        }

        // Throttle and steer are eased separately, so gas and steering can respond at different
        // rates.
        LerpedInputAxis.y = Mathf.Lerp(LerpedInputAxis.y, InputAxis.y, smoothGas);
        LerpedInputAxis.x = Mathf.Lerp(LerpedInputAxis.x, InputAxis.x, smoothSteer);

        RaycastHit hit;
        Vector3 normal = new Vector3();
        int PointsContact = 0;
        bool SkidMarked = false;

        Vector3 mInverse = transform.InverseTransformDirection(mRigidbody.velocity);

        for (int i = 0; i < Wheels.Length; i++)
        {
            //ground normal section
            Vector3 rayStart = transform.TransformPoint(WheelsBegin[i]);

            // A hit within SuspensionLength pushes up in proportion to compression. With length
            // 0.2 and a hit at 0.05, the damping factor is 0.75, giving normal × SuspensionForce ×
            // 0.75 × mass.
            if (Physics.Raycast(rayStart, -transform.up, out hit, SuspensionLength, layerMask))
            {
                PointsContact++;
                //suspension section
                float forceDamping = 1.0f - hit.distance / SuspensionLength;
                // Kept for the brake skid marks further down, which reuse the points of wheels 0
                // and 1.
                hitPoints[i] = hit.point;

                normal += hit.normal;
                WheelsNormals[i] = hit.normal;

                mRigidbody.AddForceAtPosition(hit.normal * SuspensionForce * forceDamping * mRigidbody.mass, rayStart);

                // The wheel sits WheelOffset above the hit point along car up. If that would lift
                // it above its rest height, it snaps back to the rest position.
                Wheels[i].transform.position = rayStart - transform.up * hit.distance + transform.up * WheelOffset;
                if (Wheels[i].transform.localPosition.y > WheelsBegin[i].y)
                {
                    Wheels[i].transform.localPosition = WheelsBegin[i];
                }

                //drifting checker
                float xVel = Mathf.Abs(mInverse.x);

                // Lateral speed above SkidFxMin counts as drifting. Drift pitch runs from 0.6 to
                // 1.0 with xVel / SkidMaxIn, and volume is capped at 0.5.
                if (xVel > SkidFxMin)
                {
                    float scaleVolm = Mathf.Clamp01(xVel / SkidMaxIn);
                    float tmpPitch = Mathf.Lerp(0.6f, 1.0f, scaleVolm);

                    SkidMarked = true;
                    mDrift.pitch = (tmpPitch);
                    mDrift.volume = Mathf.Clamp(scaleVolm, 0f, 0.5f);
                    WheelSkids[i] = Skid.AddSkidMark(hit.point, hit.normal, scaleVolm, WheelSkids[i]);
                }
                else
                {
                    // hackDrifted, set by last step's braking skid, keeps the skid values of
                    // wheels that are not sliding sideways so the brake mark continues.
                    if (!hackDrifted)
                    {
                        WheelSkids[i] = -1;
                    }
                }

                WheelStatus[i] = true;
            }
            else
            {
                WheelStatus[i] = false;
                WheelSkids[i] = -1;
            }
        }

        // Cleared after the wheel loop so it affects only the first step after a braking skid.
        hackDrifted = false;

        // With no contact the car flies freely, using zero drag and low angular drag until any
        // wheel lands.
        if (PointsContact == 0)
        {
            carStatusInt = 0;

            mRigidbody.drag = 0;
            mRigidbody.angularDrag = 0.05f;
        }
        else
        {
            carStatusInt = 1;
            mRigidbody.angularDrag = rADrag;
            mRigidbody.drag = rDrag;
        }

        normal.Normalize();
        // Forward is rebuilt perpendicular to the car's right axis and the averaged ground normal,
        // so drive force follows slopes. With no contact the normal is zero, and so is this
        // vector.
        Vector3 forward = Vector3.Cross(transform.right, normal).normalized;
        // The shadow plane is shown only with all four wheels down and a ray from 0.2 above the
        // center hitting within 0.3. It is hidden whenever fewer wheels touch ground.
        if (PointsContact == 4)
        {
            if (Physics.Raycast(transform.position + transform.up * 0.2f, -transform.up, out hit, 0.3f, layerMask))
            {
                ShadowPlane.gameObject.SetActive(true);
                ShadowPlane.transform.position = hit.point + hit.normal * ShadowOffset;
                Quaternion rotRe = ShadowPlane.rotation;
                rotRe.SetLookRotation(forward, hit.normal);
                ShadowPlane.transform.rotation = rotRe;
            }
        }
        else
        {
            ShadowPlane.gameObject.SetActive(false);
        }

        // Drive needs wheel 0 or 1 grounded. Acceleration blends from Acceleration to
        // MaxAcceleration by curSpeed / MaxAccelerationVelocity: with the defaults and curSpeed
        // 7.5, that is 1 + 39 × 0.5 = 20.5, then scaled by smoothed throttle and mass.
        if (WheelStatus[0] == true || WheelStatus[1])
        {
            Vector3 finalVelocity = forward * Mathf.Lerp(Acceleration, MaxAcceleration, Mathf.Clamp01(curSpeed / MaxAccelerationVelocity)) * LerpedInputAxis.y;

            // Full throttle starts the engine and drift sources if the engine is silent, pushes
            // the car, and eases GasBurning toward current speed.
            if (InputAxis.y == 1)
            {
                if (!mEngine.isPlaying)
                {
                    mEngine.Play();
                    mDrift.Play();
                }

                if (mInverse.z < 0f)
                {
                }

                mRigidbody.AddForce(finalVelocity * mRigidbody.mass);
                GasBurning = Mathf.Lerp(GasBurning, mRigidbody.velocity.magnitude, GasLerp * Time.deltaTime);
            }
            else
            {
                // Full reverse input while moving forward faster than seven times SkidFxMin acts
                // as a brake. It sheds 1% of forward velocity per step and lays marks under wheels
                // 0 and 1, unless a drift already marked this step.
                if (InputAxis.y == -1)
                {
                    //break
                    float zVel = mInverse.z;

                    if (zVel > SkidFxMin * 7f)
                    {
                        float scaleVolm = Mathf.Clamp01(zVel / SkidMaxIn * 20f);
                        float tmpPitch = Mathf.Lerp(0.6f, 1.0f, scaleVolm);
                        mDrift.pitch = (tmpPitch);
                        mDrift.volume = Mathf.Clamp(scaleVolm, 0f, 0.5f);

                        if (!SkidMarked)
                        {
                            WheelSkids[0] = Skid.AddSkidMark(hitPoints[0], WheelsNormals[0], scaleVolm, WheelSkids[0]);
                            WheelSkids[1] = Skid.AddSkidMark(hitPoints[1], WheelsNormals[1], scaleVolm, WheelSkids[1]);
                            hackDrifted = true;
                            SkidMarked = true;
                        }

                        mRigidbody.velocity -= transform.forward * mInverse.z * 0.01f;
                        GasBurning = Mathf.Lerp(GasBurning, 0.0f, GasLerp / 10f * Time.deltaTime);
                    }
                    else
                    {
                        if (!SkidMarked)
                        {
                            WheelSkids[0] = -1;
                            WheelSkids[1] = -1;
                        }
                        // Below the brake threshold, the same input pushes backwards, because
                        // finalVelocity carries the negative smoothed input.
                        mRigidbody.AddForce(finalVelocity * mRigidbody.mass);
                    }
                }
                else
                {
                    GasBurning = Mathf.Lerp(GasBurning, 0.0f, GasLerp / 10f * Time.deltaTime);
                }
            }
        }
        else
        {
            // With both drive wheels off the ground, TorqueAxis rolls and pitches the car instead
            // of driving it.
            GasBurning = Mathf.Lerp(GasBurning, 0.0f, GasLerp / 10f * Time.deltaTime);
            mRigidbody.AddTorque(transform.forward * -TorqueAxis.x * 0.2f);
            mRigidbody.AddTorque(transform.right * TorqueAxis.y * 0.2f);
        }

        // Engine volume and pitch scale with GasBurning / MaxVolumeVel. GasBurning 7.5 against 15
        // gives volume 0.05 and pitch 0.7.
        mEngine.volume = Mathf.Lerp(0.0f, 0.1f, Mathf.Clamp01(GasBurning / MaxVolumeVel));
        mEngine.pitch = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(GasBurning / MaxVolumeVel));

        // The drift source is enabled only in steps where some skid mark was laid.
        if (SkidMarked)
        {
            mDrift.enabled = true;

            if (!mDrift.isPlaying)
            {
                mDrift.Play();
            }
        }
        else
        {
            mDrift.enabled = false;
        }

        //slipping section
        if (WheelStatus[0] == true && WheelStatus[1] == true && WheelStatus[2] == true && WheelStatus[3] == true)
        {
            // The sideways cut applies only with all four wheels down: the local x velocity times
            // SlipLerp is removed, so 1 kills all drift.
            mRigidbody.velocity -= transform.right * mInverse.x * SlipLerp;
        }

        // Steering torque acts about the averaged ground normal whenever a steered wheel touches
        // ground. cSteer is sampled at curSpeed / MaxVelocity, clamped to 0..1, and the sign flips
        // when rolling backwards.
        if (WheelStatus[2] == true || WheelStatus[3] == true)
        {
            forward = normal;

            curSpeed = Mathf.Clamp(curSpeed, 0f, MaxVelocity);

            float forwardSpeed = Vector3.Dot(mRigidbody.velocity, transform.forward);
            if (forwardSpeed > 0)
                mRigidbody.AddTorque(cSteer.Evaluate(curSpeed / MaxVelocity) * LerpedInputAxis.x * Torque * forward * mRigidbody.mass);
            else
                mRigidbody.AddTorque(cSteer.Evaluate(curSpeed / MaxVelocity) * -LerpedInputAxis.x * Torque * forward * mRigidbody.mass);
        }
    }

    /// <summary>
    /// Returns 0 in the air, 1 for full throttle, -1 for full reverse input and 2 otherwise. Only
    /// inputs of exactly ±1 count.
    /// </summary>
    public int carStatus()
    {
        if (carStatusInt == 0)
            return 0;

        if (InputAxis.y == 1)
            return 1;
        if (InputAxis.y == -1)
            return -1;

        return 2;
    }

    private Vector3[] hitPoints = new Vector3[4];
    private bool hackDrifted;

    /// <summary>
    /// Impacts with an impulse above 0.9 play the collision clip and spawn a spark at each contact,
    /// facing backwards. An impulse of 3 gives pitch 0.72 and volume 0.2, with volume capped at
    /// 0.8.
    /// </summary>
    private void OnCollisionEnter(Collision col)
    {
        float force = col.impulse.magnitude;

        if (force > 0.9f)
        {
            mBase.pitch = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(force / 5f));
            mBase.PlayOneShot(mCollision, Mathf.Clamp(force / 15f, 0.0f, 0.8f));

            for (int i = 0; i < col.contacts.Length; i++)
            {
                Transform spark = Instantiate(mSpark, col.contacts[i].point, Quaternion.identity);
                spark.forward = -transform.forward;
            }
        }
    }

    private float lastSlide;
    private bool inCollision;

    /// <summary>
    /// Sustained contact uses a lower 0.5 threshold, and lastSlide limits it to one burst per 0.1
    /// seconds.
    /// </summary>
    private void OnCollisionStay(Collision col)
    {
        float force = col.impulse.magnitude;

        if (force > 0.5f & Time.time - lastSlide > 0.1f)
        {
            lastSlide = Time.time;

            mBase.pitch = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(force / 5f));
            mBase.PlayOneShot(mCollision, Mathf.Clamp(force / 15f, 0.0f, 0.8f));

            for (int i = 0; i < col.contacts.Length; i++)
            {
                Transform spark = Instantiate(mSpark, col.contacts[i].point, Quaternion.identity);
                spark.forward = -transform.forward;
            }
        }
    }
}
