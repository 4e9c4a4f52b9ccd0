/*
 * Draws coupon ticket art as a UI mesh, with no sprite. OnPopulateMesh draws the ticket shape
 * twice: a full-size gold pass that becomes the border, then a body inset by 2 units. Unless
 * compact is set, it adds a price stub and a dashed divider, and it adds a shine band while shine
 * is in 0..1. DrawTicket cuts a rect into horizontal strips and pulls each strip's sides in by
 * Inset, which shapes the side notches and rounded corners. Callers change compact or shine and
 * then call SetVerticesDirty so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runtime-generated coupon art: a teal ticket inside a gold border with
/// notched sides and, unless compact, a gold price stub behind a dashed divider.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(CanvasRenderer))]
public sealed class CouponTicketGraphic : MaskableGraphic {
    public bool compact;
    /// <summary>
    /// Any value outside 0..1, such as the default −1, draws no shine band.
    /// </summary>
    public float shine = -1f;

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
        Rect r = rectTransform.rect;

        // Top gold edge is the ticket's opaque border.
        DrawTicket(vh, r,
            new Color(1f, .8f, .36f),
            new Color(.62f, .37f, .12f));

        // Rounded body with semicircular notches on both sides.
        Rect inner = new Rect(r.x + 2f, r.y + 2f, r.width - 4f, r.height - 4f);
        // The inner pass is drawn after the gold one and covers it, except for a 2-unit rim.
        DrawTicket(vh, inner,
            compact ? new Color(.22f, .15f, .04f) : new Color(.035f, .16f, .17f),
            new Color(.02f, .07f, .09f));

        if (!compact) {
            // Gold price stub and a dashed divider in front of it.
            float splitX = r.xMax - r.width * .3f;
            Quad(vh, new Rect(splitX + 12f, r.y + 18f,
                r.xMax - splitX - 30f, r.height - 36f),
                new Color(.98f, .72f, .26f), new Color(.76f, .45f, .12f));
            // Dashes are 6 tall and repeat every 13 units, keeping 17 units clear at the top and
            // bottom.
            for (float y = r.y + 17f; y < r.yMax - 17f; y += 13f) {
                Quad(vh, new Rect(splitX, y, 2f, 6f),
                    new Color(.85f, .66f, .31f, .6f),
                    new Color(.85f, .66f, .31f, .6f));
            }
        }

        if (shine >= 0f && shine <= 1f) {
            // shine 0 centres the 20-wide band 20 units in from the left, and 1 centres it 20 in
            // from the right. The band goes from transparent at the bottom to 16% alpha at the
            // top.
            float x = Mathf.Lerp(r.x + 20f, r.xMax - 20f, shine);
            Quad(vh, new Rect(x - 10f, r.y + 14f, 20f, r.height - 28f),
                new Color(1f, .94f, .7f, 0f), new Color(1f, .94f, .7f, .16f));
        }
    }

    static void DrawTicket(VertexHelper vh, Rect r, Color top, Color bottom) {
        // Sixty strips approximate the curves, adding 240 vertices per ticket pass.
        const int segments = 60;
        // Radii are capped in absolute size and scale with short rects. Height 190 gives notch 13
        // and corner 12; height 40 gives 6.8 and 6.
        float notch = Mathf.Min(13f, r.height * .17f);
        float corner = Mathf.Min(12f, r.height * .15f);

        for (int i = 0; i < segments; i++) {
            float y0 = r.y + r.height * i / segments;
            float y1 = r.y + r.height * (i + 1) / segments;
            float inset0 = Inset(y0, r, notch, corner);
            float inset1 = Inset(y1, r, notch, corner);
            int b = vh.currentVertCount;
            // Color runs from bottom at the first strip to top at the last, matching the strip's y
            // order.
            Color c0 = Color.Lerp(bottom, top, i / (float)segments);
            Color c1 = Color.Lerp(bottom, top, (i + 1f) / segments);
            vh.AddVert(new Vector3(r.x + inset0, y0), c0, Vector2.zero);
            vh.AddVert(new Vector3(r.xMax - inset0, y0), c0, Vector2.zero);
            vh.AddVert(new Vector3(r.xMax - inset1, y1), c1, Vector2.zero);
            vh.AddVert(new Vector3(r.x + inset1, y1), c1, Vector2.zero);
            vh.AddTriangle(b, b + 1, b + 2);
            vh.AddTriangle(b, b + 2, b + 3);
        }
    }

    /// <summary>
    /// The notch depth is the half-chord of a circle around the vertical centre. Example: notch 13,
    /// dy 5 gives √(169−25) = 12. The corner inset is corner at the very edge and 0 once edge
    /// reaches corner; edge 4 with corner 12 gives 12 − √(144−64) ≈ 3.06. The larger of the two
    /// wins.
    /// </summary>
    static float Inset(float y, Rect r, float notch, float corner) {
        float dy = Mathf.Abs(y - r.center.y);
        float notchDepth = dy < notch
            ? Mathf.Sqrt(Mathf.Max(0f, notch * notch - dy * dy))
            : 0f;
        float bottom = y - r.y;
        float top = r.yMax - y;
        float edge = Mathf.Min(bottom, top);
        float rounded = edge < corner
            ? corner - Mathf.Sqrt(Mathf.Max(0f, corner * corner -
                (corner - edge) * (corner - edge)))
            : 0f;
        return Mathf.Max(notchDepth, rounded);
    }

    /// <summary>
    /// Quad draws one rectangle as two triangles, using the bottom color on its lower edge and the
    /// top color on its upper edge.
    /// </summary>
    static void Quad(VertexHelper vh, Rect r, Color top, Color bottom) {
        int b = vh.currentVertCount;
        vh.AddVert(new Vector3(r.x, r.y), bottom, Vector2.zero);
        vh.AddVert(new Vector3(r.xMax, r.y), bottom, Vector2.zero);
        vh.AddVert(new Vector3(r.xMax, r.yMax), top, Vector2.zero);
        vh.AddVert(new Vector3(r.x, r.yMax), top, Vector2.zero);
        vh.AddTriangle(b, b + 1, b + 2);
        vh.AddTriangle(b, b + 2, b + 3);
    }
}
