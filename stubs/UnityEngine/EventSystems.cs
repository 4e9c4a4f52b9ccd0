// Stand-in for the engine's UI event system (UnityEngine.EventSystems): pointer handler interfaces, pointer data,
// graphic raycasts over the canvases and a mouse pointer dispatcher driven by UnityEngine.Input.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// used never becomes true in this stub, since it has no Use method like the one Unity uses
        /// to mark event data as consumed.
        /// </summary>
        public bool used { get; private set; }
        /// <summary>
        /// The event system argument is ignored in this stub, while Unity keeps it on the event
        /// data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        public void Reset() => used = false;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public Vector2 position, pressPosition;
        public InputButton button;
        public bool dragging;
        public Camera pressEventCamera;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult { public GameObject gameObject; }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        PointerEventData pointer;
        GameObject hover, press, drag;

        protected override void OnEnable() => current = this;
        protected override void OnDisable() { if (current == this) current = null; }
        /// <summary>
        /// Only stores the object in this stub, whereas Unity also sends deselect and select events
        /// to the old and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        // Hits every raycast-target graphic under the point on a canvas with a GraphicRaycaster, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(int order, List<int> path, GameObject go)>();
            foreach (var g in Graphic.Live)
            {
                var canvas = g.isActiveAndEnabled && g.raycastTarget ? g.GetComponentInParent<Canvas>() : null;
                var raycaster = canvas ? canvas.GetComponent<GraphicRaycaster>() : null;
                if (!raycaster || !raycaster.isActiveAndEnabled || !canvas.isActiveAndEnabled || Blocked(g.transform)
                    || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, canvas.rootCanvas.eventCamera)) continue;
                var path = new List<int>();
                for (var t = g.transform; t; t = t.parent) path.Insert(0, t.GetSiblingIndex());
                hits.Add(((canvas.overrideSorting ? canvas : canvas.rootCanvas).sortingOrder, path, g.gameObject));
            }
            hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order) : Compare(b.path, a.path));
            foreach (var h in hits) raycastResults.Add(new RaycastResult { gameObject = h.go });
        }

        static bool Blocked(Transform t)
        {
            for (; t; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.blocksRaycasts) return true;
            return false;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        /// <summary>
        /// The pointer id is ignored and a fresh raycast at the mouse position is made, whereas
        /// Unity asks its current input module about the given pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId = -1)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, hits);
            return hits.Count > 0;
        }

        /// <summary>
        /// Pointer events are dispatched here for the left mouse button alone, without the input
        /// module components Unity relies on, and no end-drag or drop events are sent.
        /// </summary>
        void Update()
        {
            var d = pointer ??= new PointerEventData(this);
            d.position = Input.mousePosition;
            var hits = new List<RaycastResult>();
            RaycastAll(d, hits);
            var top = hits.Count > 0 ? hits[0].gameObject : null;
            if (top != hover)
            {
                List<GameObject> before = Chain(hover), now = Chain(top);
                foreach (var go in before) if (!now.Contains(go)) Call<IPointerExitHandler>(go, h => h.OnPointerExit(d));
                foreach (var go in now) if (!before.Contains(go)) Call<IPointerEnterHandler>(go, h => h.OnPointerEnter(d));
                hover = top;
            }
            if (Input.GetMouseButtonDown(0))
            {
                d.pressPosition = d.position; d.dragging = false;
                var canvas = top ? top.GetComponentInParent<Canvas>() : null;
                d.pressEventCamera = canvas ? canvas.rootCanvas.eventCamera : null;
                var selectable = top ? top.GetComponentInParent<Selectable>() : null;
                SetSelectedGameObject(selectable ? selectable.gameObject : null);
                press = Call<IPointerDownHandler>(Target<IPointerDownHandler>(top), h => h.OnPointerDown(d)) ?? Target<IPointerClickHandler>(top);
                drag = Target<IDragHandler>(top);
            }
            if (drag && Input.GetMouseButton(0))
            {
                if (!d.dragging && (d.position - d.pressPosition).sqrMagnitude > 100f)
                {
                    d.dragging = true;
                    Call<IBeginDragHandler>(drag, h => h.OnBeginDrag(d));
                }
                if (d.dragging) Call<IDragHandler>(drag, h => h.OnDrag(d));
            }
            if (Input.GetMouseButtonUp(0))
            {
                Call<IPointerUpHandler>(press, h => h.OnPointerUp(d));
                if (press && press == Target<IPointerClickHandler>(top)) Call<IPointerClickHandler>(press, h => h.OnPointerClick(d));
                press = drag = null; d.dragging = false;
            }
        }

        static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (var t = go ? go.transform : null; t; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        static GameObject Target<T>(GameObject go) where T : class
        {
            foreach (var o in Chain(go))
                foreach (var h in o.GetComponents<T>())
                    if (h is Behaviour b && b.isActiveAndEnabled) return o;
            return null;
        }

        static GameObject Call<T>(GameObject go, Action<T> f) where T : class
        {
            if (!go) return null;
            foreach (var h in go.GetComponents<T>()) if (h is Behaviour b && b.isActiveAndEnabled) f(h);
            return go;
        }
    }
}
