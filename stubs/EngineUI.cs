// Stand-in for the Unity engine's UI, events and pointer input (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): graphics with colours and rects, buttons and toggles, UnityEvent, and an event
// system that raycasts the pointer against graphics and 2D colliders and sends the pointer messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Button : MonoBehaviour, EventSystems.IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Unity also skips the click when the Button is not interactable; this stub has no such
        /// state.
        /// </summary>
        public void OnPointerClick(EventSystems.PointerEventData eventData) { if (isActiveAndEnabled) onClick.Invoke(); }
    }

    public class Toggle : MonoBehaviour, EventSystems.IPointerClickHandler
    {
        public Graphic graphic;
        ToggleGroup groupValue;
        bool isOnValue;

        public ToggleGroup group
        {
            get => groupValue;
            set { groupValue?.toggles.Remove(this); groupValue = value; if (value != null) value.toggles.Add(this); }
        }
        /// <summary>In a group that allows no switch-off, the last toggle on can't be turned off.</summary>
        public bool isOn
        {
            get => isOnValue;
            set
            {
                if (!value && groupValue != null && !groupValue.allowSwitchOff && !groupValue.toggles.Any(t => t != this && t.isOnValue)) value = true;
                if (isOnValue == value) return;
                isOnValue = value;
                if (value && groupValue != null) foreach (Toggle t in groupValue.toggles.ToArray()) if (t != this) t.isOn = false;
                // This stub switches the graphic's GameObject on and off and raises no
                // onValueChanged; Unity's Toggle instead fades the graphic's alpha and leaves its
                // object active.
                if (graphic != null) graphic.gameObject.SetActive(value);
            }
        }
        public void OnPointerClick(EventSystems.PointerEventData eventData) { if (isActiveAndEnabled) isOn = !isOn; }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class LayoutGroup : MonoBehaviour { }
    public class HorizontalLayoutGroup : LayoutGroup { }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position, pressPosition, delta;
        public GameObject pointerPress, pointerDrag;
        public bool dragging, eligibleForClick;
        public PointerEventData(EventSystem eventSystem) { }
    }

    /// <summary>
    /// Sends pointer messages to the topmost thing under the pointer: a graphic with raycastTarget whose world
    /// rect holds the point (the last drawn wins), else a 2D collider there; the message goes to the first
    /// object up the parents with an enabled handler.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        static EventSystem instance;
        static PointerEventData data;
        /// <summary>
        /// When no event system exists this stub adds one to the main camera; Unity's
        /// EventSystem.current is then null.
        /// </summary>
        public static EventSystem current => instance ? instance : instance = Camera.main.gameObject.AddComponent<EventSystem>();
        public bool IsPointerOverGameObject() { GameObject hit = Raycast(Input.mousePosition); return hit != null && hit.GetComponent<Graphic>() != null; }

        internal static GameObject Raycast(Vector2 screen)
        {
            Vector2 world = Camera.main.ScreenToWorldPoint(screen);
            GameObject top = null;
            foreach (GameObject go in EngineLoop.AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                Graphic g = go.GetComponent<Graphic>();
                if (g == null || !g.enabled || !g.raycastTarget || !((RectTransform)go.transform).WorldRect().Contains(world)) continue;
                top = go;
            }
            if (top != null) return top;
            return Physics2D.OverlapPointAll(world)?.FirstOrDefault()?.gameObject;
        }

        /// <summary>As Unity's ExecuteEvents: the first object up the parents with an enabled handler gets it, on all its handlers.</summary>
        static T[] Handlers<T>(GameObject go) where T : class
        {
            for (Transform t = go != null && go ? go.transform : null; t != null; t = t.parent)
            {
                T[] found = t.gameObject.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToArray();
                if (found.Length > 0) return found;
            }
            return new T[0];
        }
        static GameObject HandlerObject<T>(GameObject go) where T : class => (Handlers<T>(go).FirstOrDefault() as Component)?.gameObject;

        internal static void Dispatch()
        {
            Vector2 pos = Input.mousePosition;
            GameObject hit = null;
            if (Input.buttonDown || Input.button || Input.buttonUp) hit = Raycast(pos);
            if (Input.buttonDown)
            {
                data = new PointerEventData(current) { position = pos, pressPosition = pos, eligibleForClick = true };
                foreach (var h in Handlers<IPointerDownHandler>(hit)) h.OnPointerDown(data);
                data.pointerPress = HandlerObject<IPointerDownHandler>(hit) ?? HandlerObject<IPointerClickHandler>(hit);
                data.pointerDrag = HandlerObject<IDragHandler>(hit);
                return;
            }
            if (data == null) return;
            data.delta = pos - data.position;
            data.position = pos;
            // A drag begins once the pointer is 5 pixels from the press point; Unity's default
            // pixelDragThreshold is 10.
            if (data.pointerDrag != null && (data.dragging || (pos - data.pressPosition).magnitude >= 5f) && data.delta != Vector2.zero)
            {
                if (!data.dragging)
                {
                    data.dragging = true;
                    data.eligibleForClick = false;
                    foreach (var h in Handlers<IBeginDragHandler>(data.pointerDrag)) h.OnBeginDrag(data);
                }
                foreach (var h in Handlers<IDragHandler>(data.pointerDrag)) h.OnDrag(data);
            }
            if (Input.buttonUp)
            {
                PointerEventData d = data;
                data = null;
                foreach (var h in Handlers<IPointerUpHandler>(d.pointerPress)) h.OnPointerUp(d);
                if (d.eligibleForClick && d.pointerPress != null && HandlerObject<IPointerClickHandler>(hit) == d.pointerPress)
                    foreach (var h in Handlers<IPointerClickHandler>(hit)) h.OnPointerClick(d);
                if (d.dragging) foreach (var h in Handlers<IEndDragHandler>(d.pointerDrag)) h.OnEndDrag(d);
            }
        }
        internal static void Reset() { data = null; }
    }
}
