/*
 * Draws the report-theme button decorations as procedural meshes and holds their palette.
 * ChoiceRefreshStyle.Apply restyles a refresh button: it clears the button's sprite and attaches a
 * primary MenuButtonTrim behind the button's other children. It then creates a ChoiceRefreshStyle
 * icon child once and recolours it on each call. Both graphics take their colours from
 * ReportUITheme and rebuild their meshes whenever their vertices are marked dirty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Authors the active-state refresh marker on the existing button.</summary>
public class ChoiceRefreshStyle : MaskableGraphic
{
    public static void Apply(Button button, Text count, bool available)
    {
        if (!button) return;
        Image fill = button.GetComponent<Image>();
        if (fill)
        {
            // Without sprites the Image draws as a plain rectangle of its colour.
            fill.sprite = null; fill.overrideSprite = null; fill.type = Image.Type.Simple;
        }
        MenuButtonTrim.Attach(button, true);
        (UpgradeStateFrame.For(button.transform, false)).SetState(available);
        if (count) count.fontStyle = FontStyle.Bold;
        // Checked first so repeated calls leave a single feedback component.
        if (!button.GetComponent<ReportButtonFeedback>()) button.gameObject.AddComponent<ReportButtonFeedback>();

        // The icon is found by name, so calling Apply again reuses it; this string must match the
        // later Find, which would otherwise return null.
        if (!button.transform.Find("Report theme refresh symbol"))
        {
            GameObject symbol = new GameObject("Report theme refresh symbol", typeof(RectTransform),
                typeof(CanvasRenderer), typeof(LayoutElement), typeof(ChoiceRefreshStyle));
            RectTransform rect = (RectTransform)symbol.transform;
            rect.SetParent(button.transform, false);
            // Anchored at the left edge's midpoint, so the icon's centre sits 42 pixels from the
            // left at any button width.
            rect.anchorMin = rect.anchorMax = new Vector2(0, 0.5f);
            rect.anchoredPosition = new Vector2(42, 0); rect.sizeDelta = new Vector2(36, 36);
            symbol.GetComponent<LayoutElement>().ignoreLayout = true;
            symbol.GetComponent<ChoiceRefreshStyle>().raycastTarget = false;
        }
        // Runs on every call, so a changed flag recolours an existing icon: Accent when available,
        // Muted otherwise.
        button.transform.Find("Report theme refresh symbol").GetComponent<ChoiceRefreshStyle>()
            .color = available ? ReportUITheme.Accent : ReportUITheme.Muted;
    }

    /// <summary>
    /// Sizes are fixed pixels measured from the rect centre, so the icon does not scale with its
    /// rect.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear(); Vector2 center = rectTransform.rect.center;
        for (int arc = 0; arc < 2; arc++)
        {
            for (int i = 0; i < 14; i++)
            {
                // 14 segments of 9 degrees (0.15707964 rad) run from 25 to 151 degrees; the second
                // pass adds 180, giving 205 to 331.
                float a0 = (arc * 180 + 25 + i * 9) * Mathf.Deg2Rad, a1 = a0 + 0.15707964f;
                int v = mesh.currentVertCount;
                // Radii 12 and 15 give a 3-pixel band, and each quad is split into two triangles.
                mesh.AddVert(center + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * 12, color, Vector2.zero);
                mesh.AddVert(center + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * 15, color, Vector2.zero);
                mesh.AddVert(center + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * 15, color, Vector2.zero);
                mesh.AddVert(center + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * 12, color, Vector2.zero);
                mesh.AddTriangle(v, v + 1, v + 2); mesh.AddTriangle(v, v + 2, v + 3);
            }
            float an = (arc * 180 + 151) * Mathf.Deg2Rad;
            // The head sits at the arc's end on mid radius 13.5; side is dir turned anticlockwise,
            // so the apex 5 pixels along side makes the arrow point anticlockwise.
            Vector2 dir = new Vector2(Mathf.Cos(an), Mathf.Sin(an)), side = new Vector2(-dir.y, dir.x);
            Vector2 tip = center + dir * 13.5f;
            int h = mesh.currentVertCount;
            mesh.AddVert(tip + side * 5, color, Vector2.zero);
            mesh.AddVert(tip - side * 3 + dir * 5, color, Vector2.zero);
            mesh.AddVert(tip - side * 3 - dir * 5, color, Vector2.zero);
            mesh.AddTriangle(h, h + 1, h + 2);
        }
    }
}

/// <summary>Adds the shared colder fill and coloured rim to menu-sized panels.</summary>
public class MenuButtonTrim : MaskableGraphic
{
    /// <summary>
    /// Selects the stronger rim alpha, the longer top bracket and the extra bottom bar.
    /// </summary>
    bool primary;
    public static void Attach(Button button, bool primary)
    {
        Transform old = button.transform.Find("Report theme menu trim");
        if (old)
        {
            MenuButtonTrim existing = old.GetComponent<MenuButtonTrim>();
            // Only a changed flag marks the vertices dirty, so repeat calls with the same value
            // cause no mesh rebuild.
            if (existing && existing.primary != primary) { existing.primary = primary; existing.SetVerticesDirty(); }
            return;
        }

        GameObject child = new GameObject("Report theme menu trim", typeof(RectTransform),
            typeof(CanvasRenderer), typeof(LayoutElement), typeof(MenuButtonTrim));
        RectTransform rect = (RectTransform)child.transform;
        rect.SetParent(button.transform, false);
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        // As first sibling the trim renders before the button's other child graphics, so it stays
        // behind them.
        rect.SetAsFirstSibling();
        // Prevent a trim sibling from participating in the parent's row/column sizing.
        child.GetComponent<LayoutElement>().ignoreLayout = true;
        MenuButtonTrim trim = child.GetComponent<MenuButtonTrim>();
        trim.primary = primary; trim.raycastTarget = false; trim.SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        Rect r = rectTransform.rect;
        Color c = ReportUITheme.Accent;
        Color fill = new Color(0.005f, 0.015f, 0.025f, 0.42f);
        Color fill2 = new Color(c.r, c.g, c.b, primary ? 0.17f : 0.07f);
        // The fill blends from a dark bottom to an accent tint at the top.
        Quad(mesh, r, fill, fill2);

        Color line = new Color(c.r, c.g, c.b, primary ? 0.72f : 0.35f);
        // The border and brackets are inset 4 pixels; on a 460 by 180 rect centred at the origin,
        // the bottom border spans x -226 to 226 at y -86.
        float i = 4f;
        Line(mesh, new Rect(r.xMin + i, r.yMin + i, r.width - i * 2, 1), line);
        Line(mesh, new Rect(r.xMin + i, r.yMax - i - 1, r.width - i * 2, 1), line);
        Line(mesh, new Rect(r.xMin + i, r.yMin + i, 1, r.height - i * 2), line);
        Line(mesh, new Rect(r.xMax - i - 1, r.yMin + i, 1, r.height - i * 2), line);

        c.a = primary ? 1f : 0.8f;
        Line(mesh, new Rect(r.xMin + i, r.yMax - i - 3, primary ? 72 : 32, 3), c);
        Line(mesh, new Rect(r.xMin + i, r.yMax - i - 20, 3, 20), c);
        Line(mesh, new Rect(r.xMax - i - 32, r.yMin + i, 32, 3), c);
        Line(mesh, new Rect(r.xMax - i - 3, r.yMin + i, 3, 20), c);
        if (primary) Line(mesh, new Rect(r.center.x - 24, r.yMin + 12, 48, 2), c);
    }

    static void Line(VertexHelper mesh, Rect rect, Color color) { Quad(mesh, rect, color, color); }

    static void Quad(VertexHelper mesh, Rect rect, Color bottom, Color top)
    {
        // Skipping empty rects avoids negative-size quads; a rect 8 pixels wide, for example,
        // gives border lines of zero width.
        if (rect.width <= 0 || rect.height <= 0) return;
        int v = mesh.currentVertCount;
        mesh.AddVert(new Vector2(rect.xMin, rect.yMin), bottom, Vector2.zero);
        mesh.AddVert(new Vector2(rect.xMin, rect.yMax), top, Vector2.zero);
        mesh.AddVert(new Vector2(rect.xMax, rect.yMax), top, Vector2.zero);
        mesh.AddVert(new Vector2(rect.xMax, rect.yMin), bottom, Vector2.zero);
        mesh.AddTriangle(v, v + 1, v + 2);
        mesh.AddTriangle(v, v + 2, v + 3);
    }
}

/// <summary>The dark-blue palette shared by the report-styled panels.</summary>
public static class ReportUITheme
{
    public static readonly Color Surface = new Color(0.03f, 0.075f, 0.11f, 0.97f);
    // Wells inside a surface are darker still.
    public static readonly Color Inset = new Color(0.012f, 0.035f, 0.055f, 1f);
    public static readonly Color ButtonFill = new Color(0.075f, 0.31f, 0.39f, 1f);
    public static readonly Color Border = new Color(0.24f, 0.38f, 0.45f, 1f);
    /// <summary>
    /// Used by the trim and by the refresh icon when it is available.
    /// </summary>
    public static readonly Color Accent = new Color(0.35f, 0.88f, 1f, 1f);
    // Text colour on surfaces and button fills.
    public static readonly Color Ink = new Color(0.88f, 0.96f, 1f, 1f);
    public static readonly Color Muted = new Color(0.55f, 0.62f, 0.66f, 1f);
}
