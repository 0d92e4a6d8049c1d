/*
 * Each frame, turns this object to face directly away from Networker.mMain's position.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private void Update()
    {
        if(Networker.mMain.transform != null)
        {
            transform.forward = transform.position - Networker.mMain.transform.position;
        }
    }
}
