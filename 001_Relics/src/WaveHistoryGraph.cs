/*
 * Renders a line graph into this UI element's mesh. It first draws five faint horizontal grid
 * lines, then plots the `metric` column of each sample from left to right, scaled against the
 * largest value found. Every grid line, segment and point marker becomes a quad built by the
 * shared `Line` helper.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws one metric of the recorded samples as a line graph.
/// </summary>
public class WaveHistoryGraph : MaskableGraphic
{
    public List<double[]> samples;
    public int metric;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        var r = rectTransform.rect;
        const int rows = 4;
        for (int i = 0; i <= rows; i++)
            Line(vh, new Vector2(r.xMin, r.yMin + r.height * i / rows), new Vector2(r.xMax, r.yMin + r.height * i / rows),
                 1f, new Color(0.3f, 0.45f, 0.55f, 0.3f));

        if (samples == null || samples.Count == 0) return;
        const int maxPoints = 1500;
        // Starting at 1 keeps data that never exceeds 1 on a 0–1 scale and avoids dividing by zero
        // when every value is 0.
        double maxV = 1;
        foreach (var s in samples) maxV = System.Math.Max(maxV, s[metric]);
        int n = Mathf.Min(samples.Count, maxPoints);
        Vector2 prev = Vector2.zero;
        for (int i = 0; i < n; i++)
        {
            // Spreads the n points evenly over all samples. With 3000 samples and n = 1500, point
            // 1499 maps to index 2999, so the first and last samples are both plotted.
            int idx = n == 1 ? 0 : Mathf.RoundToInt(i * (samples.Count - 1f) / (n - 1));
            var p = new Vector2(n == 1 ? r.center.x : r.xMin + r.width * i / (n - 1),
                                r.yMin + (float)(samples[idx][metric] / maxV) * (r.height - 6));
            if (i > 0) Line(vh, prev, p, 2.5f, color);
            // Each point gets a short horizontal tick when there are 60 or fewer points. Otherwise
            // only the final point gets one.
            if (n <= 60 || i == n - 1) Line(vh, p - Vector2.right * 2f, p + Vector2.right * 2f, 4f, color);
            prev = p;
        }
    }

    private static void Line(VertexHelper vh, Vector2 a, Vector2 b, float width, Color tint)
    {
        // The width is split half to each side of the segment. A zero-length segment normalizes to
        // zero, which leaves a flat quad.
        var perp = new Vector2(-(b - a).y, (b - a).x).normalized * width * 0.5f;
        int i0 = vh.currentVertCount;
        vh.AddVert(a - perp, tint, Vector2.zero);
        vh.AddVert(a + perp, tint, Vector2.zero);
        vh.AddVert(b + perp, tint, Vector2.zero);
        vh.AddVert(b - perp, tint, Vector2.zero);
        vh.AddTriangle(i0, i0 + 1, i0 + 2);
        vh.AddTriangle(i0, i0 + 2, i0 + 3);
    }
}
