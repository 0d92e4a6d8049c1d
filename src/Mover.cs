/*
 * Moves the object back and forth in FixedUpdate between its start position and that position plus
 * Offset. Each leg eases in with Lerp, and the object pauses StayTime seconds at each end;
 * disabling it snaps it back to the start.
 */
using UnityEngine;

public class Mover : MonoBehaviour
{
    public Vector3 Offset = new Vector3();

    private Vector3 Home;
    private bool Going = true;
    public float LerpSpeed;
    public float StayTime;
    private bool Still;
    private float lastStill;

    void Start()
    {
        Home = transform.position;
    }

    void OnEnable()
    {
        Home = transform.position;
    }

    void OnDisable()
    {
        transform.position = Home;
    }

    void FixedUpdate()
    {
        if (Still)
        {
            if (Time.time - lastStill > StayTime)
                Still = false;
            else
                return;
        }
        if (Going)
        {
            // Each step covers LerpSpeed of the remaining gap, so a value of 0.1 closes 10%. The
            // gap never reaches zero, so the 0.01 threshold is what ends a leg.
            transform.position = Vector3.Lerp(transform.position, Home + Offset, LerpSpeed);
            if (Vector3.Distance(transform.position, Home + Offset) < 0.01f)
            {
                Going = false;
                Still = true;
                lastStill = Time.time;
            }
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, Home, LerpSpeed);
            if (Vector3.Distance(transform.position, Home) < 0.01f)
            {
                Going = true;
                Still = true;
                lastStill = Time.time;
            }
        }
    }
}
