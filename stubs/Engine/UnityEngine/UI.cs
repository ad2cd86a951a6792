// Stand-in for the Unity engine's UI (UnityEngine.UI, .Events, .EventSystems): plain, keeps state and fires events; no rendering or layout.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();
        internal int persistent; // the first listeners are the scene's own: RemoveAllListeners keeps them, as in Unity

        public void RemoveAllListeners() => listeners.RemoveRange(persistent, listeners.Count - persistent);

        // For Instantiate: a fresh event whose listeners on objects inside the copy point to the copies.
        internal UnityEventBase CloneFor(IDictionary<object, object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = listeners.ConvertAll(d => d.Target != null && map.TryGetValue(d.Target, out object t)
                ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (Delegate d in listeners.ToArray()) ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public void SetAllDirty() { } // only asks for a redraw; nothing is drawn here
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float _fill = 1f;
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] Image m_Image;
        public bool interactable { get; set; } = true;
        public Image image { get => m_Image != null ? m_Image : GetComponent<Image>(); set => m_Image = value; }
    }

    // The host clicks a button through IPointerClickHandler, as Unity's event system does.
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// The eventData argument is ignored in this stub, so a click with any pointer button fires
        /// onClick; Unity's Button returns early unless the left button was used.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class Scrollbar : Selectable
    {
        float _value;
        /// <summary>
        /// This stub has no onValueChanged event, so setting value notifies nothing; Unity's
        /// Scrollbar fires its event when the value changes.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    // As Unity's: the value clamped to its range; onValueChanged called when it changes, set from code or by the player.
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float _value;
        public RectTransform fillRect;
        /// <summary>
        /// Changing minValue or maxValue here does not re-clamp the current value or fire
        /// onValueChanged, unlike Unity, whose setters do both.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// This stub lacks Unity's Unrestricted (0) movement type.
        /// </summary>
        public enum MovementType { Elastic = 1, Clamped = 2 }
        public RectTransform content;
        public MovementType movementType { get; set; } = MovementType.Elastic;
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class GraphicRaycaster : BaseRaycaster { }
}
