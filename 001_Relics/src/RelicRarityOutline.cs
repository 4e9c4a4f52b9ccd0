/*
 * Draws a texture-free rounded-rectangle outline tinted by relic rarity. Create stretches it 4
 * units past its parent on every side and excludes it from layout and raycasts; OnPopulateMesh
 * draws a wide faint ring, then a thin near-opaque ring over it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RelicRarityOutline : MaskableGraphic
{
    /// <summary>
    /// Any rarity not listed gets the teal default.
    /// </summary>
    public static Color ForRarity(StuffRarity rarity)
    {
        return rarity switch
        {
            StuffRarity.rare => new Color(0.08f, 0.64f, 1),
            StuffRarity.advanced => new Color(0.72f, 0.2f, 1),
            StuffRarity.myth => new Color(1, 0.22f, 0.08f),
            StuffRarity.legend => new Color(1, 0.73f, 0.1f),
            _ => new Color(0.27f, 0.78f, 0.8f),
        };
    }

    public static RelicRarityOutline Create(Transform parent, Color tint)
    {
        GameObject go = new GameObject("Relic rarity outline", typeof(RectTransform), typeof(CanvasRenderer), typeof(LayoutElement), typeof(RelicRarityOutline));
        RelicRarityOutline outline = go.GetComponent<RelicRarityOutline>();
        RectTransform rect = outline.rectTransform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.one * -4;
        rect.offsetMax = Vector2.one * 4;
        go.GetComponent<LayoutElement>().ignoreLayout = true;
        outline.raycastTarget = false;
        outline.color = tint;
        return outline;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        Rect r = GetPixelAdjustedRect();
        // A collapsed rect produces an empty mesh.
        if (r.width <= 0 || r.height <= 0)
            return;
        AddRing(vh, r, 5, 0.12f);
        AddRing(vh, r, 2, 0.95f);
    }

    /// <summary>
    /// The corner radius is the smaller of 11 and 20% of the shorter side, and thickness is capped
    /// at 80% of it so the inner edge stays outside the corner centre. Corners run top-right,
    /// top-left, bottom-left, bottom-right, each swept 90° in 9 steps of 11.25°, adding an outer
    /// and an inner vertex per step.
    /// </summary>
    void AddRing(VertexHelper vh, Rect rect, float thickness, float alpha)
    {
        float radius = Mathf.Min(11, Mathf.Min(rect.width, rect.height) * 0.2f);
        thickness = Mathf.Min(thickness, radius * 0.8f);
        Color c = color;
        c.a *= alpha;
        int start = vh.currentVertCount;
        for (int corner = 0; corner < 4; corner++)
        {
            float x = corner is 0 or 3 ? rect.xMax - radius : rect.xMin + radius;
            Vector2 center = new Vector2(x, corner < 2 ? rect.yMax - radius : rect.yMin + radius);
            for (int i = 0; i <= 8; i++)
            {
                float angle = (corner * 90 + i * 90 / 8f) * Mathf.Deg2Rad;
                Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                vh.AddVert(center + direction * radius, c, Vector2.zero);
                vh.AddVert(center + direction * (radius - thickness), c, Vector2.zero);
            }
        }

        // 4 corners × 9 steps give 36 vertex pairs; each quad joins pair i to pair i+1, the
        // straight edges come from the quads between corners, and the modulo wraps pair 35 back to
        // pair 0 to close the ring.
        int segments = 36;
        for (int i = 0; i < segments; i++)
        {
            int o = start + i * 2;
            int n = start + ((i + 1) % segments) * 2;
            vh.AddTriangle(o, n, o + 1);
            vh.AddTriangle(n, n + 1, o + 1);
        }
    }
}
