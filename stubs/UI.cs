// Stand-in for Unity's events and UI (UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems)
// and TextMeshPro (TMPro): the widgets hold their values, a changed value raises its event, and the
// raycaster hits the active images under the pointer by their boxes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>An event whose listeners run in the order they were added.</summary>
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }
    public abstract class UnityEventOf<TAction> : UnityEventBase where TAction : System.Delegate
    {
        protected List<TAction> listeners = new List<TAction>();
        public void AddListener(TAction call) => listeners.Add(call);
        internal override UnityEventBase Copy()
        {
            var copy = (UnityEventOf<TAction>)MemberwiseClone();
            copy.listeners = new List<TAction>(listeners);
            return copy;
        }
    }
    public class UnityEvent : UnityEventOf<UnityAction>
    {
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) { a(); } }
    }
    public class UnityEvent<T0> : UnityEventOf<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToList()) { a(arg0); } }
    }
    public class UnityEvent<T0, T1, T2> : UnityEventOf<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in listeners.ToList()) { a(arg0, arg1, arg2); } }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Here this is the Image on the same object, unlike Unity, where image answers the
        /// Selectable's targetGraphic when that is an Image.
        /// </summary>
        public Image image => GetComponent<Image>();
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        private bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) { return; }
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        private float current;
        /// <summary>
        /// Changing minValue or maxValue here leaves the current value as it is, unlike Unity,
        /// which clamps it again and may raise onValueChanged.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp(wholeNumbers ? Mathf.RoundToInt(value) : value, minValue, maxValue);
                if (clamped == current) { return; }
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
        /// <summary>
        /// wholeNumbers is ignored here, unlike Unity, which rounds this value just as the value
        /// setter does.
        /// </summary>
        public void SetValueWithoutNotify(float value) => current = Mathf.Clamp(value, minValue, maxValue);
    }
    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        private float current;
        public float size { get; set; } = 0.2f;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == current) { return; }
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class RectOffset
    {
        public int right;
    }
    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
    }

    /// <summary>Hits the active images under the pointer, topmost (last drawn) first.</summary>
    public class GraphicRaycaster : Behaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Only Image components are hit here, unlike Unity, which tests every Graphic with
            // raycastTarget set, text included, and orders the hits by depth.
            IEnumerable<Image> hits = GetComponentsInChildren<Image>()
                .Where(i => i.enabled && i.raycastTarget && i.rectTransform != null && i.rectTransform.Contains(eventData.position));
            resultAppendList.AddRange(hits.Reverse().Select(i => new RaycastResult { gameObject = i.gameObject }));
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
