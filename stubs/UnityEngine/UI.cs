// Stand-in for the engine's UI module (UnityEngine.UI): graphics that hold their values and build their vertex lists,
// and the selectable controls with their events. Nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper : System.IDisposable
    {
        readonly List<Vector3> positions = new List<Vector3>();
        readonly List<Color> colors = new List<Color>();
        readonly List<int> indices = new List<int>();
        public int currentVertCount => positions.Count;
        public void Clear() { positions.Clear(); colors.Clear(); indices.Clear(); }
        /// <summary>
        /// uv0 is dropped and only position and colour are kept, so FillMesh writes no UVs, unlike
        /// Unity's VertexHelper.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { positions.Add(position); colors.Add(color); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => AddVert(position, color, (Vector4)uv0);
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void FillMesh(Mesh mesh) { mesh.Clear(); mesh.SetVertices(positions); mesh.SetColors(colors); mesh.SetTriangles(indices, 0); }
        public void Dispose() => Clear();
    }

    // Dirty graphics are rebuilt (OnPopulateMesh into their own VertexHelper) by Canvas.ForceUpdateCanvases, once per frame.
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> all = new List<Graphic>();
        static readonly HashSet<Graphic> dirty = new HashSet<Graphic>();
        Color tint = Color.white;
        CanvasRenderer cr;
        internal VertexHelper populated;
        protected Graphic() => all.Add(this);

        public virtual Color color { get => tint; set { tint = value; SetVerticesDirty(); } }
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer { get { if (!cr) cr = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); return cr; } }
        public Rect GetPixelAdjustedRect() => rectTransform.rect;
        public virtual void SetVerticesDirty() => dirty.Add(this);
        protected override void OnEnable() => SetVerticesDirty();

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, Vector2.zero);
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, Vector2.zero);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal static Graphic[] Live { get { all.RemoveAll(g => !g); return all.ToArray(); } }

        internal static void RebuildDirty()
        {
            var list = new List<Graphic>(dirty);
            dirty.Clear();
            foreach (var g in list)
            {
                if (!g || !g.isActiveAndEnabled) continue;
                try { g.OnPopulateMesh(g.populated ??= new VertexHelper()); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>
    /// Image does not override OnPopulateMesh, so it builds Graphic's plain quad whatever its
    /// sprite; Unity's Image builds its mesh from the sprite.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Simple }
        Sprite main, over;
        public Sprite sprite { get => main; set { main = value; SetVerticesDirty(); } }
        public Sprite overrideSprite { get => over ? over : main; set { over = value; SetVerticesDirty(); } }
        public Type type;
        public bool preserveAspect;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class Text : MaskableGraphic
    {
        string content = "";
        public virtual string text { get => content; set { value ??= ""; if (content != value) { content = value; SetVerticesDirty(); } } }
        public Font font;
        public int fontSize = 14, resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool resizeTextForBestFit, supportRichText = true;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public float lineSpacing = 1f;

        // Estimated from the glyph count: wide (CJK) glyphs are one em, others 0.55 em; lines wrap at the rect width.
        public float preferredHeight
        {
            get
            {
                string plain = supportRichText ? Regex.Replace(content, "<[^>]*>", "") : content;
                float width = rectTransform ? rectTransform.rect.width : 0f;
                int lines = 0;
                foreach (var line in plain.Split('\n'))
                {
                    float w = 0f;
                    foreach (char c in line) w += c > '\u2e7f' ? fontSize : fontSize * .55f;
                    lines += horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f ? Mathf.Max(1, Mathf.CeilToInt(w / width)) : 1;
                }
                // For example, fontSize 20 and ten Latin characters give w = 110; in a 50-wide
                // rect with wrapping that is ceil(2.2) = 3 lines, so the height is 3 * 20 * 1.15 =
                // 69 at lineSpacing 1, where Unity measures real glyphs.
                return lines * fontSize * 1.15f * lineSpacing;
            }
        }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float fadeDuration;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }
        public bool interactable = true;
        public Graphic targetGraphic;
        /// <summary>
        /// transition and colors are only held: no state change tints targetGraphic here, as
        /// Unity's Selectable does.
        /// </summary>
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(.96f, .96f, .96f), pressedColor = new Color(.78f, .78f, .78f),
            selectedColor = new Color(.96f, .96f, .96f), disabledColor = new Color(.78f, .78f, .78f, .5f), fadeDuration = .1f
        };

        // A CanvasGroup above with interactable off disables the control too.
        public bool IsInteractable()
        {
            if (!interactable) return false;
            // Every CanvasGroup up to the root is checked; Unity stops at a group with
            // ignoreParentGroups set, which this walk never does.
            for (var t = transform; t; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>()) if (g.enabled && !g.interactable) return false;
            return true;
        }

        protected bool Clicked(PointerEventData eventData) => eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (Clicked(eventData)) onClick.Invoke(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        bool on;
        ToggleGroup toggleGroup;

        public ToggleGroup group
        {
            get => toggleGroup;
            set { if (toggleGroup) toggleGroup.toggles.Remove(this); toggleGroup = value; if (value) value.toggles.Add(this); }
        }
        public bool isOn { get => on; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        /// <summary>
        /// A click always flips the toggle, even the one that is on in its group; Unity keeps it on
        /// unless the group allows switching off.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (Clicked(eventData)) isOn = !isOn; }

        void Set(bool value, bool notify)
        {
            if (on == value) return;
            on = value;
            if (graphic) graphic.canvasRenderer.SetAlpha(on ? 1f : 0f);
            if (on && toggleGroup) foreach (var other in toggleGroup.toggles.ToArray()) if (other != this && other) other.isOn = false;
            if (notify) onValueChanged.Invoke(on);
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public RectTransform fillRect, handleRect;
        float max = 1f, current;

        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }
        public float normalizedValue { get => max > 0f ? current / max : 0f; set => Set(value * max, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        // The fill spans 0..value and the handle sits at value, left to right.
        void Set(float input, bool notify)
        {
            // The range is always 0 to maxValue, where Unity's Slider also has a minValue; with
            // maxValue 2, input 3 is stored as 2 and normalizedValue becomes 1.
            input = Mathf.Clamp(input, 0f, max);
            bool changed = current != input;
            current = input;
            if (fillRect) fillRect.anchorMax = new Vector2(normalizedValue, fillRect.anchorMax.y);
            if (handleRect) handleRect.anchorMin = handleRect.anchorMax = new Vector2(normalizedValue, handleRect.anchorMin.y);
            if (changed && notify) onValueChanged.Invoke(current);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, BottomToTop }
        public RectTransform handleRect;
        public Direction direction;
    }

    public class Dropdown : Selectable
    {
        public class OptionData { public string text; public OptionData(string text) => this.text = text; }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText, itemText;
        public RectTransform template;
        public List<OptionData> options = new List<OptionData>();
        int current;

        public int value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        public void ClearOptions() { options.Clear(); current = 0; RefreshShownValue(); }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        void RefreshShownValue() { if (captionText) captionText.text = current < options.Count ? options[current].text : ""; }

        void Set(int input, bool notify)
        {
            if (input == current || options.Count == 0) return;
            current = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(current);
        }
    }

    public class InputField : Selectable
    {
        // Focused while it is the selected object of the current event system.
        public bool isFocused => EventSystem.current && EventSystem.current.currentSelectedGameObject == gameObject;
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public MovementType movementType;
        public float scrollSensitivity = 1f, decelerationRate = .135f;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;

        // No inertia is simulated, so there is no movement to stop.
        public void StopMovement() { }

        // 1 shows the top of the content, 0 its bottom; both rects are measured in the view's space.
        public float verticalNormalizedPosition
        {
            get
            {
                var (c, v) = Bounds();
                return c.height <= v.height ? (v.yMin > c.yMin ? 1f : 0f) : (v.yMin - c.yMin) / (c.height - v.height);
            }
            set
            {
                if (!content) return;
                var (c, v) = Bounds();
                content.anchoredPosition += new Vector2(0f, v.yMin - value * (c.height - v.height) - c.yMin);
            }
        }

        (Rect content, Rect view) Bounds()
        {
            var view = viewport ? viewport : (RectTransform)transform;
            if (!content) return (view.rect, view.rect);
            var r = content.rect;
            Vector2 min = view.InverseTransformPoint(content.TransformPoint(r.min)), max = view.InverseTransformPoint(content.TransformPoint(r.max));
            return (Rect.MinMaxRect(min.x, min.y, max.x, max.y), view.rect);
        }
    }
}
