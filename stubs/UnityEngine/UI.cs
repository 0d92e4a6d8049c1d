// Part of the stand-in of the Unity engine: UI components, pointer events, the ad service and the social-platforms namespace.
using System;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>();
    }
    public class Image : Graphic { public float fillAmount = 1; }
    public class Text : Graphic { public string text = ""; }
    public class Slider : Behaviour
    {
        float v;
        public float minValue, maxValue = 1;
        public float value { get => v; set => v = Mathf.Clamp(value, minValue, maxValue); }
    }
    public class InputField : Behaviour { public string text = ""; }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public class PointerEventData { public Vector2 position, delta; public Camera pressEventCamera; }
}

namespace UnityEngine.Advertisements
{
    public enum PlacementState { Ready, NotAvailable, Disabled, Waiting, NoFill }
    public enum ShowResult { Failed, Skipped, Finished }
    public class ShowOptions { public Action<ShowResult> resultCallback; }
    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        public static void Initialize(string gameId, bool testMode) => isInitialized = true;
        public static PlacementState GetPlacementState(string placementId) => isInitialized ? PlacementState.Ready : PlacementState.NotAvailable;
        public static bool IsReady(string placementId) => isInitialized;
        public static void Show(string placementId, ShowOptions options)
        {
            Console.WriteLine("Ad \"" + placementId + "\" plays to the end");
            options.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    static class Placeholder { }
}
