/*
 * Draws a health bar as a row of box segments, each worth two points when there is room. SetHealth
 * takes current and trailing health as fractions of the base's maximum, skips input that has not
 * changed, and marks the mesh dirty. OnPopulateMesh then draws, for each segment, a dark
 * background, the orange trailing fill and the current fill on top.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws health as segments of two points each, with a delayed drain trail.
/// </summary>
public class SegmentedHealthGraphic : MaskableGraphic {
    private float current = -1f;
    private float trail = -1f;
    private int capacity = 2;
    private float maximum = 10f;

    public void SetHealth(float value, float delayed) {
        // Without a base the maximum defaults to 10; otherwise it is lifeMax, at least 1.
        float targetMaximum = TheBase.instance ? Mathf.Max(1, TheBase.instance.lifeMax) : 10;
        int targetCapacity = Mathf.Clamp(Mathf.CeilToInt(targetMaximum / 2f), 1, 4096);
        if (Mathf.Approximately(current, value) && Mathf.Approximately(trail, delayed) &&
            Mathf.Approximately(maximum, targetMaximum)) {
            return;
        }

        maximum = targetMaximum;
        capacity = targetCapacity;
        current = value;
        trail = delayed;
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
        Rect r = rectTransform.rect;
        // Segments are at least about 6 units wide: a 30-wide rect with maximum 20 gets 5 slots
        // instead of 10, so each slot then holds 4 points.
        int slots = Mathf.Min(capacity, Mathf.Max(1, Mathf.FloorToInt(r.width / 6f)));
        float valuePerSlot = capacity <= slots ? 2 : maximum / slots;
        
        float w = r.width / slots;
        float gap = Mathf.Min(1.5f, w * 0.18f);
        // Red at zero, blending to teal at half health and above.
        Color bright = Color.Lerp(new Color(1f, .28f, .22f), new Color(.2f, .88f, .69f), Mathf.Clamp01(current * 2f));
        for (int i = 0; i < slots; i++) {
            Rect outer = new Rect(r.xMin + i * w + gap * .5f, r.yMin + 2, w - gap, r.height - 4);
            Quad(vh, outer, new Color(.07f, .14f, .19f, .95f));
            // The last slot may hold less: with maximum 9, the fifth slot covers only 1 point.
            float localMax = Mathf.Min(valuePerSlot, maximum - i * valuePerSlot);
            float t = Mathf.Clamp01((trail * maximum - i * valuePerSlot) / Mathf.Max(.001f, localMax));
            if (t > 0) {
                Quad(vh, new Rect(outer.x, outer.y, outer.width * t, outer.height), new Color(1f, .65f, .25f, .75f));
            }
            // At current 0.5 of maximum 10, which is 5 points, slot 2 gets (5 - 4) / 2 = 0.5, so
            // it is half filled.
            float cur = Mathf.Clamp01((current * maximum - i * valuePerSlot) / Mathf.Max(.001f, localMax));
            if (cur > 0) {
                Quad(vh, new Rect(outer.x, outer.y, outer.width * cur, outer.height), bright);
            }
        }
    }

    private static void Quad(VertexHelper vh, Rect r, Color color) {
        if (r.width <= 0 || r.height <= 0) {
            return;
        }

        int v = vh.currentVertCount;
        vh.AddVert(new Vector2(r.xMin, r.yMin), color, Vector2.zero);
        vh.AddVert(new Vector2(r.xMin, r.yMax), color, Vector2.zero);
        vh.AddVert(new Vector2(r.xMax, r.yMax), color, Vector2.zero);
        vh.AddVert(new Vector2(r.xMax, r.yMin), color, Vector2.zero);
        vh.AddTriangle(v, v + 1, v + 2);
        vh.AddTriangle(v, v + 2, v + 3);
    }
}
