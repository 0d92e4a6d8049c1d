using UnityEngine;
using System.Collections;

/// <summary>
/// Swings between the starting rotation and Offsete, slerping over LerpSpeed seconds and holding
/// StayTime at each end before swapping the ends.
/// </summary>
public class Rotor : MonoBehaviour {
	public Vector3 Offsete;
	public Quaternion Offset;
	private Quaternion Home;
	public float LerpSpeed;
	public float StayTime;
	private float lastStill;
	private bool Going=true;
	// Use this for initialization
	void Start () {
		Home = transform.rotation;
		Offset = Quaternion.Euler (Offsete);
	}

	void OnEnable () {
		Home = transform.rotation;
		Offset = Quaternion.Euler (Offsete);
		Going = true;
	}

	void OnDisable ()
	{
		transform.rotation = Home;
	}
	
	void FixedUpdate () {

		if (Time.time - lastStill < LerpSpeed) {
			transform.rotation=Quaternion.Slerp(Home,Offset,(Time.time-lastStill)/LerpSpeed);
		} 
		else if(Going==true) {
			// Going stays false until the coroutine finishes (or OnEnable, as deactivating the object
			// stops the coroutine), so only one hold runs at a time.
			Going=false;
				StartCoroutine(HoldThenSwap());
		}
	}

	IEnumerator HoldThenSwap()
	{
		yield return new WaitForSeconds(StayTime);
		Going=true;
		Quaternion Switcharo=Home;
		lastStill=Time.time;
		Home=Offset;
		Offset = Switcharo;
	}
}
