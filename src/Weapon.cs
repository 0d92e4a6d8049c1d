using UnityEngine;

/// <summary>
/// Empty weapon placeholder; Start and Update hold no behaviour yet.
/// </summary>
public class Weapon : MonoBehaviour {


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}
