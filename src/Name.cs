/*
 * Adds a green, centred text label showing mName as a child object, and each frame keeps it Offset
 * above the object and turned toward the camera object named "Main Camera".
 */
using UnityEngine;

public class Name : MonoBehaviour
{
    public string mName = "Test";
    public TextMesh mMesh;
    public static Transform MainCam;
    public float Offset = 0.6f;

    void Start()
    {
        mMesh = new GameObject("Name").AddComponent<TextMesh>();
        mMesh.transform.parent = transform;
        mMesh.text = mName;
        mMesh.characterSize = 0.025f;
        mMesh.fontSize = 34;
        mMesh.color = Color.green;
        mMesh.alignment = TextAlignment.Center;
        MainCam  = GameObject.Find("Main Camera").transform;
        mMesh.anchor = TextAnchor.MiddleCenter;
    }

    void Update()
    {
        mMesh.transform.position = transform.position + (Vector3.up * Offset);
        mMesh.transform.LookAt(MainCam);
        // LookAt points the mesh's forward at the camera, which shows the text mirrored; reversing
        // forward makes it readable.
        mMesh.transform.forward = -mMesh.transform.forward;
    }
}
