/*
 * Turns touch or mouse drags on a UI image into a shared two-axis input in -1..1, moving the first
 * child image as the knob. Releasing, leaving or ending a drag recenters both the input and the
 * knob.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class JoyStick : MonoBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler, IEndDragHandler
{
    private Image bgImage;
    private Image mImage;
    /// <summary>
    /// Static, so every joystick instance writes the same value and readers need no reference to
    /// one.
    /// </summary>
    public static Vector2 InputAxis = new Vector2();

    private void Start()
    {
        mImage = transform.GetChild(0).GetComponent<Image>();
        bgImage = GetComponent<Image>();
    }

    public void ResetJoyStick()
    {
        InputAxis = Vector2.zero;
        if (mImage)
        {
            mImage.rectTransform.anchoredPosition = Vector2.zero;
        }
    }

    public virtual void OnDrag(PointerEventData ped)
    {
        Vector2 pos;

        // The pointer is mapped into the background rect's local space and clamped to 110 units
        // per axis. For example, (55, -200) becomes an input of (0.5, -1).
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(bgImage.rectTransform, ped.position, ped.pressEventCamera, out pos))
        {
            pos.x = Mathf.Clamp(pos.x, -110f, 110f);
            pos.y = Mathf.Clamp(pos.y, -110f, 110f);

            InputAxis.x = pos.x / 110.0f;
            InputAxis.y = pos.y / 110.0f;

            mImage.rectTransform.anchoredPosition = pos;
        }
    }

    public virtual void OnPointerDown(PointerEventData ped)
    {
        OnDrag(ped);
    }

    public virtual void OnPointerUp(PointerEventData ped)
    {
        InputAxis = Vector2.zero;
        mImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    public virtual void OnPointerExit(PointerEventData ped)
    {
        InputAxis = Vector2.zero;
        mImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    public virtual void OnEndDrag(PointerEventData ped)
    {
        InputAxis = Vector2.zero;
        mImage.rectTransform.anchoredPosition = Vector2.zero;
    }
}
