/*
 * Gives one front end to a plane, bike or car controller. Start fetches the component that matches
 * vehicle, and the Set and Get methods route the input and torque axes to it.
 */
using UnityEngine;

public class Vehicle : MonoBehaviour {

	public enum VehicleType{Plane,Bike,Car}
	public VehicleType vehicle;
	public Rigidbody mRigidbody;
	public Car mCar;
	public PlaneScript mPlane;
	public Bike mBike;
	// Use this for initialization
	void Start () {
		mRigidbody=GetComponent<Rigidbody>();
		// Only the field for the selected type is fetched; the other two keep whatever the
		// inspector assigned.
		switch(vehicle)
		{
		case VehicleType.Plane:
			mPlane=GetComponent<PlaneScript>();
			break;
		case VehicleType.Bike:
			mBike=GetComponent<Bike>();
			break;
		case VehicleType.Car:
			mCar=GetComponent<Car>();
			break;
		}
	}

	public void SetInputAxis(Vector2 InputAxis)
	{
		switch(vehicle)
		{
		case VehicleType.Plane:
			mPlane.InputAxis = InputAxis;
			break;
		case VehicleType.Bike:
			mBike.InputAxis = InputAxis;
			break;
		case VehicleType.Car:
			mCar.InputAxis = InputAxis;
			// For a car, the input also drives the torque, with y negated: (0.5, 1) becomes (0.5,
			// -1).
			mCar.TorqueAxis=new Vector2(InputAxis.x,-InputAxis.y);
			break;
		}
	}

	public void SetTorqueAxis(Vector2 InputAxis)
	{
		switch(vehicle)
		{
		case VehicleType.Plane:
			mPlane.TorqueAxis = InputAxis;
			break;
		case VehicleType.Bike:
			// Bikes ignore torque input.
			break;
		case VehicleType.Car:
			mCar.TorqueAxis=new Vector2(InputAxis.x,-InputAxis.y);
			break;
		}
	}

	public Vector2 GetInputAxis()
	{
		switch(vehicle)
		{
		case VehicleType.Plane:
			// A plane reports the static JoyStick.InputAxis, not mPlane's stored value.
			return JoyStick.InputAxis;
		case VehicleType.Bike:
			return mBike.InputAxis;
		case VehicleType.Car:
			return mCar.InputAxis;
		}
		return Vector2.zero;
	}
	
	public Vector3 GetTorqueAxis()
	{
		switch(vehicle)
		{
		case VehicleType.Plane:
			return mPlane.TorqueAxis;
		case VehicleType.Bike:
			break;
		case VehicleType.Car:
			return mCar.TorqueAxis;
		}
		// Bikes return zero; the Vector2 becomes a Vector3 with z equal to 0.
		return Vector2.zero;
	}
}
