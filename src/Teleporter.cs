/*
 * Teleports any rigidbody entering this trigger to Ender's position and facing, and clears its
 * linear and angular velocity.
 */
using UnityEngine;

public class Teleporter : MonoBehaviour {
public GameObject Ender;

void OnTriggerEnter(Collider other) {

		if (other.attachedRigidbody != null) {
			
			other.attachedRigidbody.transform.position = Ender.transform.position;
			other.attachedRigidbody.velocity = other.attachedRigidbody.angularVelocity=Vector3.zero;
			other.attachedRigidbody.transform.forward=Ender.transform.forward;
		}
	}
}
