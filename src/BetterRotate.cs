using UnityEngine;

/// <summary>
/// Turns its object steadily about Torque (a local axis), Speed degrees a second.
/// </summary>
public class BetterRotate : MonoBehaviour
{
    public Vector3 Torque = Vector3.up;
    public float Speed = 45f;

    void Update()
    {
        transform.Rotate(Torque, Speed * Time.deltaTime);
    }
}
