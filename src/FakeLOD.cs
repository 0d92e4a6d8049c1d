/*
 * Each physics step, activates every listed object within 20 units of this transform and
 * deactivates those farther away.
 */
using UnityEngine;

public class FakeLOD : MonoBehaviour
{
    public Transform[] List;

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void FixedUpdate()
    {
        foreach (Transform trans in List)
        {
            if(Vector3.Distance(trans.position, transform.position) > 20f)
            {
                trans.gameObject.SetActive(false);
            }
            else
            {
                trans.gameObject.SetActive(true);
            }
        }
    }
}
