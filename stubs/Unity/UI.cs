// Stand-in for Unity's UI, events and event system: the components keep their state, the host clicks and selects.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Behaviour
    {
        public bool isOn { get; set; }
    }

    /// <summary>The value stays between minValue and maxValue, as a dragged handle does.</summary>
    public class Slider : Behaviour
    {
        float current, max = 1f;

        /// <summary>
        /// Setting minValue doesn't re-clamp the current value in this stub, unlike Unity's Slider,
        /// which clamps it at once.
        /// </summary>
        public float minValue { get; set; }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                this.value = current;
            }
        }

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp(value, minValue, max); }
        }
    }

    public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public struct RaycastResult { }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Only stores the object here; Unity also sends deselect and select events to the old
            // and new selections.
            currentSelectedGameObject = selected;
        }

        void OnEnable()
        {
            current = this;
        }
    }
}
