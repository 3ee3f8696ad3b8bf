// Stands for Unity UI (UnityEngine.UI, UnityEngine.EventSystems, Canvas, CanvasGroup). Here nothing is
// drawn: the components keep their values; a Button invokes onClick when it gets a pointer click while
// interactable, active and enabled; EventSystem.Click/PointerDown/PointerUp (stand-in only) deliver the
// pointer events to an object's handlers, as a tap on it would.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static readonly EventSystem instance = new EventSystem();

        /// <summary>Never null here; nothing is ever selected.</summary>
        public static EventSystem current => instance;
        public GameObject currentSelectedGameObject => null;

        /// <summary>Stand-in only: pointer down, up and click on the object, as a tap on it.</summary>
        public static bool Click(GameObject target)
        {
            PointerDown(target);
            PointerUp(target);
            return Send<IPointerClickHandler>(target, (h, e) => h.OnPointerClick(e));
        }

        /// <summary>Stand-in only.</summary>
        public static bool PointerDown(GameObject target) => Send<IPointerDownHandler>(target, (h, e) => h.OnPointerDown(e));
        /// <summary>Stand-in only.</summary>
        public static bool PointerUp(GameObject target) => Send<IPointerUpHandler>(target, (h, e) => h.OnPointerUp(e));

        /// <summary>Like ExecuteEvents.ExecuteHierarchy: the nearest object, from the target up, with an enabled handler.</summary>
        static bool Send<T>(GameObject target, Action<T, PointerEventData> call)
        {
            if (target == null || !target.activeInHierarchy) return false;
            var data = new PointerEventData(instance) { position = Input.mousePosition };
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.components.Where(c => c is T && (!(c is Behaviour b) || b.enabled)).Cast<T>().ToArray();
                foreach (var h in handlers) call(h, data);
                if (handlers.Length > 0) return true;
            }
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Animator animator => GetComponent<Animator>();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && enabled && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float current;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Setting a new value raises onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        Sprite overridden;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => overridden ?? sprite; set => overridden = value; }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get; set; }

        /// <summary>The content is a blank child when the host gave none.</summary>
        void Awake()
        {
            if (content != null) return;
            content = new GameObject("Content").AddComponent<RectTransform>();
            content.SetParent(transform, false);
        }
    }
}
