/*
 * Turns pointer drags into camera drags. Each drag, press or release stores the pointer delta in
 * the static InputAxis and, unless ScopedIn is set, sends it scaled by Speed to Follow.Drag on the
 * main camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// example custom control. shows OnDrag, OnPointerDown and OnPointerUp
public class UIRotate : MonoBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler
{
    public float Speed = 1f;
	public static Vector3 InputAxis;
	private Follow mFollow;
	public static bool ScopedIn=false;
	
	void Start(){
		mFollow = Camera.main.GetComponent<Follow>();   	
	}
    public virtual void OnDrag(PointerEventData ped)
    {
        InputAxis.x = ped.delta.x;
        InputAxis.y = ped.delta.y;
		// InputAxis is still updated while scoped in; only the camera drag is skipped.
		if(ScopedIn)
			return;
		mFollow.Drag(InputAxis*Speed);
    }
    public virtual void OnPointerDown(PointerEventData ped)
    {
        OnDrag(ped);
    }

    public virtual void OnPointerUp(PointerEventData ped)
    {
        OnDrag(ped);
    }
}
