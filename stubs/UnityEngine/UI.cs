// Stand-in for the game engine's UI and event system: plain components with only the members that the plugins call; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public Font font;
        public string text;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public class Button : MonoBehaviour
    {
        public Graphic targetGraphic;
        public UnityEvent onClick = new UnityEvent();
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public enum EventTriggerType { PointerEnter, PointerExit }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        /// <summary>
        /// Here current is set in Awake. Unity sets it when the event system is enabled.
        /// </summary>
        void Awake() => current = this;
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }

    public class EventTrigger : MonoBehaviour
    {
        public class Entry
        {
            public EventTriggerType eventID;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }

        public List<Entry> triggers = new List<Entry>();

        // Called as the pointer enters or leaves the object: runs the entries for that event
        public void OnPointerEnter(BaseEventData eventData) => Run(EventTriggerType.PointerEnter, eventData);
        public void OnPointerExit(BaseEventData eventData) => Run(EventTriggerType.PointerExit, eventData);

        void Run(EventTriggerType eventID, BaseEventData eventData)
        {
            foreach (var entry in triggers)
                if (entry.eventID == eventID) entry.callback.Invoke(eventData);
        }
    }
}
