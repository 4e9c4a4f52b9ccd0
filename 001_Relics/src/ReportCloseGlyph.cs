using UnityEngine;
using UnityEngine.UI;

/// <summary>The report theme's close "x", drawn as two crossed bars centred on a close button.</summary>
public class ReportCloseGlyph : MaskableGraphic
{
    const string GlyphName = "Report theme close glyph";

    /// <summary>Adds the glyph to the button once; later calls only resize it to the button size.</summary>
    public static void Attach(RectTransform button, float size)
    {
        Transform old = button.Find(GlyphName);
        ReportCloseGlyph glyph = old ? old.GetComponent<ReportCloseGlyph>() : null;
        if (!glyph)
        {
            GameObject child = new GameObject(GlyphName, typeof(RectTransform), typeof(CanvasRenderer),
                typeof(LayoutElement), typeof(ReportCloseGlyph));
            child.transform.SetParent(button, false);
            child.GetComponent<LayoutElement>().ignoreLayout = true;
            glyph = child.GetComponent<ReportCloseGlyph>();
            // Not a raycast target, so clicks reach the button.
            glyph.raycastTarget = false; glyph.color = ReportUITheme.Ink;
        }
        glyph.enabled = true; glyph.gameObject.SetActive(true);
        RectTransform rect = glyph.rectTransform;
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        // The cross spans 40% of the button.
        rect.sizeDelta = Vector2.one * size * 0.4f;
        rect.SetAsLastSibling();
        glyph.SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        Rect r = rectTransform.rect;
        Vector2 c = r.center;
        float half = Mathf.Min(r.width, r.height) * 0.5f, thick = Mathf.Max(2f, half * 0.16f);
        // One bar along each diagonal, each a quad of the given half thickness.
        for (int i = 0; i < 2; i++)
        {
            Vector2 dir = new Vector2(i == 0 ? 1 : -1, 1).normalized * half * 1.41421356f;
            Vector2 side = new Vector2(-dir.y, dir.x).normalized * thick;
            int v = mesh.currentVertCount;
            mesh.AddVert(c - dir - side, color, Vector2.zero);
            mesh.AddVert(c - dir + side, color, Vector2.zero);
            mesh.AddVert(c + dir + side, color, Vector2.zero);
            mesh.AddVert(c + dir - side, color, Vector2.zero);
            mesh.AddTriangle(v, v + 1, v + 2); mesh.AddTriangle(v, v + 2, v + 3);
        }
    }
}
