/*
 * Pushes any rigidbody entering this trigger along the parent's up axis. Objects with a Player get
 * PForce. Others get Force, halved for a Bike Vehicle, after an optional velocity cut.
 */
using UnityEngine;

public class ForceThrower : MonoBehaviour
{
    public float Force;

    public bool Stopper;
    public float PForce = 5f;
    public float StopForce = 0.1f;

    private void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody.gameObject.GetComponent<Player>() == null)
        {
            if (Stopper)
            {
                // StopForce scales velocity, so 0.1 keeps a tenth of the speed.
                other.attachedRigidbody.velocity *= StopForce;
            }

            Vehicle vehicle = other.attachedRigidbody.gameObject.GetComponent<Vehicle>();
            if (vehicle != null && vehicle.vehicle == Vehicle.VehicleType.Bike)
            {
                other.attachedRigidbody.AddForce(transform.parent.up * Force * 0.5f);
            }
            else
            {
                other.attachedRigidbody.AddForce(transform.parent.up * Force);
            }
        }
        else
        {
            other.attachedRigidbody.AddForce(transform.parent.up * PForce);
        }
    }
}
