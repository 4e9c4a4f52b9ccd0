/*
 * Adds hover and press feedback to a UI button and draws an animated accent frame behind its
 * caption. Attach puts a feedback component on the button and creates a child frame graphic. Each
 * frame, Update reads the pointer flags set by the event handlers, eases an emphasis value, scales
 * the button and writes strength and phase into the frame. It then marks the frame dirty so
 * OnPopulateMesh rebuilds its geometry from those values. AttachPrimary applies primary-button
 * styling before calling Attach.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class SupplyAcceptFeedback : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    Button button;
    SupplyAcceptFrame frame;
    Text caption;
    bool hover, pressed;
    float emphasis;
    bool brightPrimary;

    public static void AttachPrimary(Button button, Text caption, bool brighter = false)
    {
        Image image = button.GetComponent<Image>();
        image.color = brighter ? new Color(.62f, .36f, .1f) : new Color(.3f, .16f, .045f);
        // With no Selectable transition and the renderer tint reset to white, only the Update
        // logic changes the button's look.
        button.transition = Selectable.Transition.None;
        image.canvasRenderer.SetColor(Color.white);
        caption.fontStyle = FontStyle.Bold;
        caption.rectTransform.anchorMin = Vector2.zero;
        caption.rectTransform.anchorMax = Vector2.one;
        caption.rectTransform.offsetMin = new Vector2(54, 10);
        caption.rectTransform.offsetMax = new Vector2(-54, -10);
        caption.resizeTextForBestFit = true;
        caption.resizeTextMinSize = 18;
        // Best fit can only shrink the caption from its current size, down to 18.
        caption.resizeTextMaxSize = caption.fontSize;
        // AttachPrimary must call Attach before the GetComponent on the next line, because Attach
        // is what adds the component being looked up.
        Attach(button, caption, brighter ? new Color(1, .86f, .48f) : new Color(1, .76f, .3f));
        button.GetComponent<SupplyAcceptFeedback>().brightPrimary = brighter;
    }

    public static void Attach(Button button, Text caption, Color accent)
    {
        var feedback = button.gameObject.AddComponent<SupplyAcceptFeedback>();
        feedback.button = button; feedback.caption = caption;
        // The frame is drawn as a separate child graphic, so the button's own Image keeps its
        // colour.
        var holder = new GameObject("Supply reward frame", typeof(RectTransform), typeof(CanvasRenderer), typeof(SupplyAcceptFrame));
        var rect = (RectTransform)holder.transform; rect.SetParent(button.transform, false);
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero;
        // As the first sibling, the frame renders before the caption and the other children, so it
        // sits behind them.
        rect.SetAsFirstSibling(); feedback.frame = holder.GetComponent<SupplyAcceptFrame>();
        // With raycasting off, the frame never takes pointer events that the button's handlers
        // need.
        feedback.frame.accent = accent; feedback.frame.raycastTarget = false;
    }

    void Update()
    {
        bool enabled = button && button.IsInteractable();
        // This is frame-rate-independent smoothing: at 60 fps the step is about 1 - exp(-0.233) ≈
        // 0.21 of the gap. Unscaled time keeps it moving while the game's time scale is zero.
        emphasis = Mathf.Lerp(emphasis, enabled && hover ? 1 : 0, 1 - Mathf.Exp(-14f * Time.unscaledDeltaTime));
        // A press shrinks the button to 0.97. Otherwise it grows up to 1.025 at full emphasis.
        transform.localScale = Vector3.one * (pressed && enabled ? 0.97f : 1f + emphasis * 0.025f);
        // On a bright primary button, strength pulses between 0.84 and 0.96, plus up to 0.16 from
        // hover. On other buttons it pulses between 0.6 and 0.84. The pulse period is 2π/2.8 ≈
        // 2.24 s, and a disabled button gets a flat 0.18.
        frame.strength = enabled ? (brightPrimary ? 0.9f : 0.72f) + (brightPrimary ? 0.06f : 0.12f) * Mathf.Sin(Time.unscaledTime * 2.8f) + emphasis * 0.16f : 0.18f;
        // The phase cycles from 0 to 1 every 3.125 s. A value of -1 turns off the sweep in
        // OnPopulateMesh.
        frame.phase = enabled ? Mathf.Repeat(Time.unscaledTime * 0.32f, 1f) : -1f;
        // Writing fields on the graphic does not trigger a rebuild by itself, so the vertices are
        // marked dirty every frame.
        frame.SetVerticesDirty();
        caption.color = enabled ? Color.Lerp(Color.white, frame.accent, emphasis * 0.25f) : new Color(.52f, .58f, .6f);
    }

    public void OnPointerEnter(PointerEventData e) { hover = true; }
    /// <summary>
    /// Exit also clears the pressed flag, so dragging off and releasing elsewhere does not leave
    /// the button shrunk.
    /// </summary>
    public void OnPointerExit(PointerEventData e) { hover = pressed = false; }
    public void OnPointerDown(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) pressed = true; }
    public void OnPointerUp(PointerEventData e) { pressed = false; }
    /// <summary>
    /// Update stops running while the component is disabled, so the scale is reset here.
    /// </summary>
    void OnDisable() { hover = pressed = false; transform.localScale = Vector3.one; }
}

public sealed class SupplyAcceptFrame : MaskableGraphic
{
    public Color accent; public float strength; public float phase;

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear(); var r = rectTransform.rect;
        // Five outlines are drawn at insets of 2, 4, 6, 8 and 10 px. The alpha factors are 0.85,
        // 0.13, 0.065, 0.043 and 0.0325 of strength, so the glow fades inward.
        for (int layer = 0; layer < 5; layer++)
        {
            var c = accent; c.a = strength * (layer == 0 ? 0.85f : .13f / layer); const float off = 2f; float inset = off + layer * 2f;
            Quad(mesh, new Rect(r.xMin + inset, r.yMin + inset, r.width - inset * 2, 2), c);
            Quad(mesh, new Rect(r.xMin + inset, r.yMax - inset - 2, r.width - inset * 2, 2), c);
            Quad(mesh, new Rect(r.xMin + inset, r.yMin + inset, 2, r.height - inset * 2), c);
            Quad(mesh, new Rect(r.xMax - inset - 2, r.yMin + inset, 2, r.height - inset * 2), c);
        }
        var bright = accent; bright.a = strength;
        Quad(mesh, new Rect(r.xMin + 3f, r.yMax - 7f, 52f, 4f), bright);
        Quad(mesh, new Rect(r.xMax - 55f, r.yMin + 3f, 52f, 4f), bright);
        // This bar is centred on local x = 0, the pivot, not on the rect's centre.
        Quad(mesh, new Rect(-28f, r.yMin + 10f, 56f, 2f), bright);
        if (phase >= 0f)
        {
            // The centre travels from 100 px left of the rect to 100 px right of it, so the sweep
            // enters and leaves fully.
            float center = Mathf.Lerp(r.xMin - 100f, r.xMax + 100f, phase);
            for (int band = 0; band < 12; band++)
            {
                // Twelve 8 px bands cover center-48 to center+48. They are clipped 10 px inside
                // the edges, and a band is skipped when clipping leaves nothing.
                float left = Mathf.Max(r.xMin + 10f, center - 48f + band * 8f);
                float right = Mathf.Min(r.xMax - 10f, center - 40f + band * 8f);
                // The sine profile makes the middle bands strongest, at about 0.1 × strength,
                // fading toward both ends.
                var sweep = accent; sweep.a = Mathf.Sin((band + .5f) / 12f * Mathf.PI) * strength * .10f;
                if (right > left) Quad(mesh, new Rect(left, r.yMin + 10f, right - left, r.height - 20f), sweep);
            }
        }
        for (int side = -1; side <= 1; side += 2)
        {
            // Each side draws a right-pointing chevron at ±(width/2 - 30) from the pivot.
            float x = side * (r.width * .5f - 30f);
            Line(mesh, new Vector2(x - 5f, 8f), new Vector2(x + 3f, 0f), bright);
            Line(mesh, new Vector2(x + 3f, 0f), new Vector2(x - 5f, -8f), bright);
        }
    }

    static void Line(VertexHelper mesh, Vector2 a, Vector2 b, Color color)
    {
        // The perpendicular offset of 1.5 px on each side gives a 3 px-thick quad.
        Vector2 n = new Vector2(-(b - a).y, (b - a).x).normalized * 1.5f;
        int v = mesh.currentVertCount;
        mesh.AddVert(a - n, color, Vector2.zero); mesh.AddVert(a + n, color, Vector2.zero);
        mesh.AddVert(b + n, color, Vector2.zero); mesh.AddVert(b - n, color, Vector2.zero);
        mesh.AddTriangle(v, v+1, v+2); mesh.AddTriangle(v, v+2, v+3);
    }

    static void Quad(VertexHelper mesh, Rect r, Color color)
    {
        // Indices are based on the current vertex count, so many quads and lines can share one
        // VertexHelper.
        int v = mesh.currentVertCount;
        mesh.AddVert(new Vector2(r.xMin, r.yMin), color, Vector2.zero);
        mesh.AddVert(new Vector2(r.xMin, r.yMax), color, Vector2.zero);
        mesh.AddVert(new Vector2(r.xMax, r.yMax), color, Vector2.zero);
        mesh.AddVert(new Vector2(r.xMax, r.yMin), color, Vector2.zero);
        mesh.AddTriangle(v,v+1,v+2); mesh.AddTriangle(v,v+2,v+3);
    }
}
