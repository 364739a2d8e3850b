// Stands in for the Unity engine: UnityEngine.EventSystems (pointer-over-UI state set by the host, event data, EventTrigger, handler interfaces).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static EventSystem active;
        static EventSystem fallback;
        static bool pointerOverUI;

        /// <summary>The enabled EventSystem of the scene or, if there is none, a default one.</summary>
        public static EventSystem current
        {
            get { return active ? active : fallback ?? (fallback = new EventSystem()); }
        }

        /// <summary>The host says whether the pointer is over UI now.</summary>
        public static void SetPointerOverUI(bool over)
        {
            pointerOverUI = over;
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverUI;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return pointerOverUI;
        }

        void OnEnable()
        {
            active = this;
        }

        void OnDisable()
        {
            if (active == this)
            {
                active = null;
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick,
        Drag
    }

    /// <summary>Holds entries; the host invokes those whose eventID matches the pointer event.</summary>
    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
