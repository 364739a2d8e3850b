// Stands in for the Unity engine: UnityEngine.UI (graphics and controls keep their values and raise their events; nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Only named by TMPro's ITextElement; no canvas update runs here.</summary>
    public enum CanvasUpdate
    {
    }

    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        [SerializeField] bool on;

        /// <summary>A change raises onValueChanged; turning on switches the group's others off; a group
        /// that allows no switch-off keeps its last toggle on (and still reports it, as Unity does).</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                if (group && (on || !group.allowSwitchOff && !group.AnyTogglesOn()))
                {
                    on = true;
                    group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(on);
            }
        }
    }

    /// <summary>Its members are the toggles under the same root whose group is this one.</summary>
    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;

        IEnumerable<Toggle> Members()
        {
            return transform.root.GetComponentsInChildren<Toggle>(true).Where(t => t.group == this);
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in Members().Where(t => t != toggle && t.isOn).ToList())
            {
                t.isOn = false;
            }
        }

        internal bool AnyTogglesOn()
        {
            return Members().Any(t => t.isOn);
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1;
        public bool wholeNumbers;
        [SerializeField] float current;

        /// <summary>Clamped to minValue..maxValue (rounded when wholeNumbers); a change raises onValueChanged.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float v = Math.Clamp(value, minValue, maxValue);
                if (wholeNumbers)
                {
                    v = MathF.Round(v);
                }
                if (v == current)
                {
                    return;
                }
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float current;

        public float value
        {
            get { return current; }
            set { current = Math.Clamp(value, 0f, 1f); }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>For the host: ends the edit of what was typed into text, raising onEndEdit.</summary>
        public void EndEdit()
        {
            onEndEdit.Invoke(text);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition;
    }
}
