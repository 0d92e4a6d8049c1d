using UnityEngine;

/// <summary>
/// Needs a Camera on the same object.
/// </summary>
public class FPS : MonoBehaviour {

	public TextMesh mText;

	public float timeTaken;
	public int updates;

	// Use this for initialization
	void Start () {
		Debug.Log("Camer Depth is "+GetComponent<Camera>().depthTextureMode);
		GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}
	
	// Update is called once per frame
	void Update () 
	{
		timeTaken += Time.deltaTime;
		updates++;

		// Shows frames counted over at least one second; any overshoot is discarded.
		if (timeTaken >= 1f) {
			timeTaken = 0f;
			mText.text = "FPS: "+updates;
			updates = 0;
		}
	}
}
