/*
 * activatenow makes the rigidbody non-kinematic so it falls. Sixty seconds later, the coroutine
 * restores the position and rotation saved in Start and makes it kinematic again.
 */
using UnityEngine;
using System.Collections;

public class Fallout : MonoBehaviour
{
    Vector3 Beginer = new Vector3();
    Vector3 Eulers = new Vector3();

	void Start ()
    {
        Beginer = transform.position;
        Eulers = transform.eulerAngles;
	
	}

    public void activatenow()
    {
        GetComponent<Rigidbody>().isKinematic = false;
        StartCoroutine(sleep());
    }
	
    IEnumerator sleep()
    {
        yield return new WaitForSeconds(60.0f);

        transform.position = Beginer;
        transform.eulerAngles = Eulers;
        GetComponent<Rigidbody>().isKinematic = true;

        yield return null;
    }
}
