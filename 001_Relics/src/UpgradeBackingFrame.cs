/*
 * Draws a dark chamfered faceplate behind a row's visible upgrade cards or stat rows, as the first
 * child of that row. Attach creates the frame or reuses one found by name, then hides it and marks
 * it unfitted. Each LateUpdate measures the bounding box of the matching siblings, pads it, and
 * moves the frame onto that box. The frame is shown only after that first fit. While any card's
 * UpgradeCardFeedback reports IsEntering, fitting is put off. OnPopulateMesh builds three nested
 * octagons and four corner bars from the fitted rect.
 */
using UnityEngine;
using UnityEngine.UI;

// A single dark faceplate behind the visible field cards or stat rows,
// giving the menu one body while the rows keep their existing layout.
[RequireComponent(typeof(CanvasRenderer))]
public sealed class UpgradeBackingFrame : MaskableGraphic
{
    /// <summary>
    /// Attach looks for this child name, so calling it again on the same row reuses the existing
    /// frame instead of adding a second one.
    /// </summary>
    private const string ObjectName = "Upgrade row backing";
    private static readonly Color Fill = new Color(0.030f, 0.055f, 0.080f, 0.92f);
    private static readonly Color Rim = new Color(0.220f, 0.450f, 0.550f, 0.85f);
    private static readonly Color InnerFill = new Color(0.040f, 0.075f, 0.105f, 0.95f);
    private static readonly Color Bracket = new Color(0.350f, 0.880f, 1.000f, 1.00f);

    private bool cards;
    /// <summary>
    /// Stays false until LateUpdate has placed the frame once, so a frame that was just attached is
    /// never drawn at a stale position or size.
    /// </summary>
    private bool fitted;

    public static void Attach(RectTransform row, bool cards)
    {
        if (!row) return;
        var existing = row.Find(ObjectName);
        UpgradeBackingFrame frame;
        if (existing)
        {
            frame = existing.GetComponent<UpgradeBackingFrame>();
        }
        else
        {
            var go = new GameObject(ObjectName, typeof(RectTransform), typeof(CanvasRenderer),
                typeof(LayoutElement), typeof(UpgradeBackingFrame));
            // The row's layout group ignores this child, so the frame neither shifts the rows nor
            // gets positioned as one of them.
            go.GetComponent<LayoutElement>().ignoreLayout = true;
            var rect = (RectTransform)go.transform;
            rect.SetParent(row, false);
            // With a centred anchor, anchoredPosition is measured from the parent's centre, which
            // is the space LateUpdate computes in.
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            frame = go.GetComponent<UpgradeBackingFrame>();
            // The frame takes no clicks, so those reach the cards on top of it.
            frame.raycastTarget = false;
        }
        frame.cards = cards;
        // Resetting fitted and alpha together keeps the frame invisible until the next LateUpdate
        // has fitted it.
        frame.fitted = false;
        frame.transform.SetAsFirstSibling();
        frame.canvasRenderer.SetAlpha(0f);
    }

    // Fitted in LateUpdate so the surface follows the rows after they
    // have moved in the current frame; it waits while a card is entering.
    private void LateUpdate()
    {
        var parent = transform.parent as RectTransform;
        if (!parent) return;
        // Siblings added after Attach could push the frame forward, so it is moved back to index 0
        // every frame to keep drawing behind the rows.
        if (transform.GetSiblingIndex() != 0) transform.SetAsFirstSibling();

        bool found = false;
        // The bounds start inverted, so the first Include sets them outright.
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i) as RectTransform;
            if (!child || child == transform || !child.gameObject.activeSelf) continue;
            if (cards)
            {
                if (!child.GetComponent<UpgradeDataContainer>()) continue;
                var reveal = child.GetComponent<UpgradeCardFeedback>();
                // Returning here leaves the size and alpha untouched, so a newly attached frame
                // stays hidden until every card has finished its entrance.
                if (reveal && reveal.IsEntering) return;
            }
            else if (!child.GetComponent<UpgradePageMark>()) continue;

            // Child local positions are relative to the parent's pivot, so no extra offset is
            // needed here; parentOffset below converts the result to centre-relative.
            Include(child, Vector2.zero, ref min, ref max);
            found = true;
            // Include the visible "Wave damage" child of a stat row too.
            if (!cards)
            {
                // This child's localPosition is relative to its stat row, so the row's own
                // localPosition is passed as the offset.
                var waveDamage = child.Find("Wave damage") as RectTransform;
                if (waveDamage && waveDamage.gameObject.activeSelf)
                    Include(waveDamage, child.localPosition, ref min, ref max);
            }
        }
        // When no rows match, the frame is hidden; the alpha check below shows it again once rows
        // return.
        if (!found) { canvasRenderer.SetAlpha(0f); return; }

        // Cards get 10 units of margin on each side and stat rows get 8. For example, rows
        // spanning x from -100 to 100 give a frame 216 wide.
        int pad = cards ? 10 : 8;
        min -= Vector2.one * pad; max += Vector2.one * pad;
        var rect = rectTransform;
        // Moves the pivot-relative box to centre-relative. For example, a 400x300 parent with
        // pivot (0.5, 1) gives an offset of (0, 150), so a box centred at y = -50 is placed at y =
        // 100.
        var parentOffset = Vector2.Scale(parent.rect.size, parent.pivot - new Vector2(0.5f, 0.5f));
        Vector2 position = (min + max) * 0.5f + parentOffset;
        Vector2 size = max - min;
        // A squared tolerance of 0.25, which is half a unit of movement, keeps the RectTransform
        // from being rewritten for tiny changes.
        if (!fitted || (rect.anchoredPosition - position).sqrMagnitude > 0.25f
            || (rect.sizeDelta - size).sqrMagnitude > 0.25f)
        {
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            // The bounds were measured without scale or rotation, so both are reset for the box to
            // map one to one.
            rect.localScale = Vector3.one; rect.localRotation = Quaternion.identity;
        }
        if (!fitted || canvasRenderer.GetAlpha() < 1f) { fitted = true; canvasRenderer.SetAlpha(1f); }
    }

    private static void Include(RectTransform child, Vector2 parentOffset, ref Vector2 min, ref Vector2 max)
    {
        Vector2 center = parentOffset + (Vector2)child.localPosition;
        var r = child.rect;
        min = Vector2.Min(min, center + r.min);
        max = Vector2.Max(max, center + r.max);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        Rect r = rectTransform.rect;
        if (r.width <= 0f || r.height <= 0f) return;

        // The chamfer is 12% of the height, capped at 12. A height of 60 gives 7.2, and a height
        // of 200 gives 12.
        float c = Mathf.Min(12f, r.height * 0.12f);
        Chamfer(vh, r, c, Fill);
        // Each inset of 2 leaves a 2-unit band of the layer beneath. The chamfer shrinks by 1 per
        // layer so the diagonal edges stay close to parallel.
        Chamfer(vh, Grow(r, -2f), c - 1f, Rim);
        Chamfer(vh, Grow(r, -4f), c - 2f, InnerFill);

        // Four fixed corner brackets make the surface legible as a menu
        // object.
        float length = Mathf.Min(30f, r.width * 0.08f), t = 3f;
        Quad(vh, new Rect(r.xMin + c, r.yMax - t, length, t), Bracket);
        Quad(vh, new Rect(r.xMax - c - length, r.yMax - t, length, t), Bracket);
        Quad(vh, new Rect(r.xMin + c, r.yMin, length, t), Bracket);
        Quad(vh, new Rect(r.xMax - c - length, r.yMin, length, t), Bracket);
    }

    /// <summary>
    /// A negative d shrinks the rect on all four sides.
    /// </summary>
    private static Rect Grow(Rect r, float d) { return new Rect(r.xMin - d, r.yMin - d, r.width + d * 2f, r.height + d * 2f); }

    private static void Chamfer(VertexHelper vh, Rect r, float c, Color color)
    {
        // Clamped because the inner layers pass c - 1 and c - 2, which go negative on short
        // frames.
        c = Mathf.Max(0f, c);
        Vector2[] points = {
            new Vector2(r.xMin + c, r.yMin), new Vector2(r.xMax - c, r.yMin),
            new Vector2(r.xMax, r.yMin + c), new Vector2(r.xMax, r.yMax - c),
            new Vector2(r.xMax - c, r.yMax), new Vector2(r.xMin + c, r.yMax),
            new Vector2(r.xMin, r.yMax - c), new Vector2(r.xMin, r.yMin + c)
        };
        int start = vh.currentVertCount;
        foreach (var point in points) vh.AddVert(point, color, Vector2.zero);
        // A fan from the first vertex turns the 8 corners into 6 triangles.
        for (int i = 1; i < points.Length - 1; i++) vh.AddTriangle(start, start + i, start + i + 1);
    }

    private static void Quad(VertexHelper vh, Rect r, Color color)
    {
        if (r.width <= 0f || r.height <= 0f) return;
        int v = vh.currentVertCount;
        vh.AddVert(new Vector2(r.xMin, r.yMin), color, Vector2.zero);
        vh.AddVert(new Vector2(r.xMin, r.yMax), color, Vector2.zero);
        vh.AddVert(new Vector2(r.xMax, r.yMax), color, Vector2.zero);
        vh.AddVert(new Vector2(r.xMax, r.yMin), color, Vector2.zero);
        // Two triangles cover the four corners, which were added in winding order.
        vh.AddTriangle(v, v + 1, v + 2); vh.AddTriangle(v, v + 2, v + 3);
    }
}
