/*
 * Destroys its own GameObject once Life seconds have passed since Start.
 */
using UnityEngine;

public class DeadParticle : MonoBehaviour
{
    private float mTime;
    public float Life = 2.0f;

    private void Start()
    {
        mTime = Time.time;
    }

    private void Update()
    {
        if ((Time.time - mTime) > Life)
        {
            Destroy(gameObject);
        }
    }
}
