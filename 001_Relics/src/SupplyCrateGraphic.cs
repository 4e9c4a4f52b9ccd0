/*
 * Draws an armoured supply crate as chamfered octagonal plates into a Unity UI VertexHelper, in
 * one of three liveries chosen by an integer kind. SupplyCrateGraphic rebuilds that mesh to fit
 * its own UI rect. SupplyCardFrame reuses the public Plate helper to draw a card border with
 * accent studs. SupplyCrateWorld fills a standalone Mesh for a world object. Every plate is laid
 * out in a fixed unit space, about 300 units wide with the feet at y 0 and x 0 at the middle, then
 * multiplied by scale and offset by origin.
 */
using UnityEngine;
using UnityEngine.UI;

// Procedural armoured supply crate. Neutral teal chrome for program/Subs
// containers, amber for weapons, violet for retrofits. The same UI mesh is
// reused in the world and on choice cards.
[RequireComponent(typeof(CanvasRenderer))]
public sealed class SupplyCrateGraphic : MaskableGraphic
{
    public bool weapon;
    public int kind = -1; // -1 follow the weapon flag, 0 program/Subs, 1 weapon, 2 retrofit

    public static readonly Color RetrofitAccent = new Color(0.65f, 0.48f, 1f);

    public static Color Accent(bool weapon) =>
        weapon ? new Color(1f, 0.73f, 0.25f) : new Color(0.25f, 0.9f, 0.93f);

    /// <summary>
    /// Any kind other than 1 or 2, including -1, falls through to the teal accent.
    /// </summary>
    public static Color Accent(int kind) => kind switch { 2 => RetrofitAccent, 1 => Accent(true), _ => Accent(false) };

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        Rect r = rectTransform.rect;
        // Fits a 300 by 260 design box into the rect while keeping its proportions; for a 150 by
        // 260 rect, min(0.5, 1) gives 0.5, so the crate is drawn 150 wide.
        float scale = Mathf.Min(r.width / 300f, r.height / 260f);
        // Centre the crate vertically in the rect.
        Draw(vh, r.center - new Vector2(0, 120 * scale), scale, kind >= 0 ? kind : (weapon ? 1 : 0), 0);
    }

    /// <summary>
    /// The bool overload only maps to kind 1 or 0, so it can never draw the retrofit livery.
    /// </summary>
    public static void Draw(VertexHelper vh, Vector2 origin, float scale, bool weapon, float opening)
      => Draw(vh, origin, scale, weapon ? 1 : 0, opening);

    // kind: 0 = neutral program/Subs (teal), 1 = weapon (amber), 2 = retrofit
    // upgrade (violet) — same armoured shell, its own livery and emblem.
    public static void Draw(VertexHelper vh, Vector2 origin, float scale, int kind, float opening)
    {
        // Only kind 1 takes the amber emblem branch and only kind 2 the capsule branch; every
        // other value, including -1, gets the teal diamond.
        bool amber = kind == 1;
        Color navy = new Color(.035f, .07f, .085f), panel = new Color(.22f, .34f, .36f), chrome = new Color(.43f, .57f, .57f);
        Color accent = Accent(kind);
        // feet under the shell
        Plate(vh, origin, scale, -135, 0, 70, 26, 7, navy); Plate(vh, origin, scale, 65, 0, 70, 26, 7, navy);
        // core shell, chamfered, with lapped service plates across the flanks
        Plate(vh, origin, scale, -142, 15, 284, 194, 22, navy);
        // Each later plate in the same mesh is painted over the earlier ones, so the order of
        // these calls sets which layer shows; reordering them changes the picture.
        Plate(vh, origin, scale, -134, 23, 268, 180, 17, panel);
        Plate(vh, origin, scale, -125, 33, 250, 163, 13, chrome);
        Plate(vh, origin, scale, -119, 36, 238, 151, 10, new Color(.12f, .23f, .25f));
        Plate(vh, origin, scale, -105, 49, 210, 118, 9, new Color(.17f, .30f, .31f));
        // s takes only -1 and 1, mirroring the sponsons to x -107 and 107.
        for (int s = -1; s <= 1; s += 2)
        {
            float sx = s * 107; // vented wing sponsons with tiny port squares
            Plate(vh, origin, scale, sx - 19, 36, 38, 157, 8, navy); Plate(vh, origin, scale, sx - 13, 42, 26, 149, 5, accent * new Color(.8f, .8f, .8f));
            // The two port squares sit at y 54 and 54 + 113 = 167, near the top and bottom of the
            // sponson.
            Plate(vh, origin, scale, sx - 11, 48, 7, 136, 2, accent); for (int i = 0; i < 2; i++) { Plate(vh, origin, scale, sx - 7, 54 + i * 113, 14, 14, 5, navy); Plate(vh, origin, scale, sx - 3, 60 + i * 113, 6, 5, 1, chrome); }
            for (int v = 0; v < 3; v++) Plate(vh, origin, scale, s * 68 - 13, 76 + v * 15, 26, 6, 2, navy);
        }
        // recessed face window with the emblem lit in its colours
        Plate(vh, origin, scale, -47, 69, 94, 91, 18, navy);
        Plate(vh, origin, scale, -40, 76, 80, 78, 14, accent);
        Plate(vh, origin, scale, -34, 82, 68, 66, 10, new Color(.055f, .13f, .15f));
        if (amber)
        {
            Plate(vh, origin, scale, -23, 117, 47, 14, 3, new Color(1f, .88f, .57f));
            Plate(vh, origin, scale, -24, 97, 13, 27, 2, accent); Plate(vh, origin, scale, 17, 113, 11, 22, 2, chrome); Plate(vh, origin, scale, -10, 105, 15, 5, 1, accent);
        }
        else if (kind == 2) // retrofit — a delivery capsule
        {
            Color glow = Color.Lerp(accent, Color.white, .55f);
            Plate(vh, origin, scale, -27, 89, 54, 9, 2, accent);
            Plate(vh, origin, scale, -14, 97, 28, 33, 2, glow);
            Plate(vh, origin, scale, -14, 97, 7, 33, 1, accent);
            Plate(vh, origin, scale, -20, 128, 40, 7, 2, accent);
            for (int t = 0; t < 3; t++) Plate(vh, origin, scale, -20 + t * 15, 135, 10, 8, 1, glow);
            Plate(vh, origin, scale, -4, 106, 8, 11, 1, new Color(1f, .95f, .7f));
        }
        else
        {
            Poly(vh, origin, scale, new Color(.48f, 1f, 1f), new Vector2(0, 143), new Vector2(24, 117), new Vector2(0, 88), new Vector2(-24, 117));
            Poly(vh, origin, scale, new Color(.08f, .57f, .69f), new Vector2(0, 143), new Vector2(24, 117), new Vector2(0, 88), new Vector2(6, 117));
            Poly(vh, origin, scale, Color.white, new Vector2(0, 143), new Vector2(6, 117), new Vector2(-24, 117));
        }
        // raised ribbed strake along the bottom edge
        Plate(vh, origin, scale, -70, 39, 140, 14, 4, navy);
        for (int v = 0; v < 3; v++) Plate(vh, origin, scale, -29 + v * 22, 43, 14, 5, 1, accent);
        // Opening runs 0 to 1 and lifts the lid up to 44 units; for example, 0.5 raises it 22
        // units.
        float lift = opening * 44;
        // glowing seam under the lifting lid, then the lid with its latch
        if (opening > 0) Plate(vh, origin, scale, -111, 185, 222, 13 + lift * .4f, 5, new Color(accent.r, accent.g, accent.b, opening * .65f));
        // The lid is drawn last, so its bottom at y 182 overlaps the shell top at 209 and hides it
        // while closed.
        Plate(vh, origin, scale, -150, 182 + lift, 300, 55, 13, navy);
        Plate(vh, origin, scale, -142, 190 + lift, 284, 40, 9, accent);
        Plate(vh, origin, scale, -134, 217 + lift, 268, 8, 3, Color.Lerp(accent, Color.white, .5f));
        Plate(vh, origin, scale, -136, 192 + lift, 272, 9, 2, Color.Lerp(navy, accent, .5f));
        Plate(vh, origin, scale, -24, 178 + lift, 48, 53, 6, navy); Plate(vh, origin, scale, -17, 184 + lift, 34, 40, 4, chrome); Plate(vh, origin, scale, -9, 191 + lift, 18, 20, 3, accent);
    }

    /// <summary>
    /// x and y give the lower-left corner, w and h the size and c the chamfer cut; for (0, 0, 10,
    /// 10, 2) the first corners are (2,0), (8,0) and (10,2).
    /// </summary>
    public static void Plate(VertexHelper vh, Vector2 origin, float scale, float x, float y, float w, float h, float c, Color color)
    { // octagonal panel from its lower-left corner, chamfered
      Poly(vh, origin, scale, color, new Vector2(x + c, y), new Vector2(x + w - c, y), new Vector2(x + w, y + c), new Vector2(x + w, y + h - c), new Vector2(x + w - c, y + h), new Vector2(x + c, y + h), new Vector2(x, y + h - c), new Vector2(x, y + c)); }

    /// <summary>
    /// Fan-triangulates from the first point, which only gives correct cover for convex outlines;
    /// all vertices get a zero UV.
    /// </summary>
    static void Poly(VertexHelper vh, Vector2 origin, float scale, Color color, params Vector2[] points)
    {
        int start = vh.currentVertCount;
        foreach (var point in points) vh.AddVert(origin + point * scale, color, Vector2.zero);
        // With fewer than three points no triangle is added, though the vertices still are.
        for (int i = 1; i < points.Length - 1; i++) vh.AddTriangle(start, start + i + 1, start + i);
    }
}

[RequireComponent(typeof(CanvasRenderer))]
public sealed class SupplyCardFrame : MaskableGraphic
{
    /// <summary>
    /// Colour of the corner-stud lights, set by the caller.
    /// </summary>
    public Color accent;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        Rect r = rectTransform.rect;
        // card frame in the neutral crate's teal chrome, corner studs lit in the accent
        SupplyCrateGraphic.Plate(vh, Vector2.zero, 1, r.xMin, r.yMin, r.width, r.height, 26, new Color(.025f, .055f, .065f));
        SupplyCrateGraphic.Plate(vh, Vector2.zero, 1, r.xMin + 6, r.yMin + 6, r.width - 12, r.height - 12, 22, new Color(.28f, .43f, .44f));
        SupplyCrateGraphic.Plate(vh, Vector2.zero, 1, r.xMin + 12, r.yMin + 14, r.width - 24, r.height - 28, 18, new Color(.055f, .14f, .16f));
        // Header band 90 units tall, ending 24 units below the rect's top edge.
        SupplyCrateGraphic.Plate(vh, Vector2.zero, 1, r.xMin + 22, r.yMax - 114, r.width - 44, 90, 12, new Color(.085f, .2f, .22f));
        for (int sx = -1; sx <= 1; sx += 2) for (int sy = -1; sy <= 1; sy += 2)
            {
                // The four sx and sy sign pairs place one stud 30 units in from each corner,
                // measured from local zero.
                float x = sx * (r.width / 2 - 30), y = sy * (r.height / 2 - 30);
                SupplyCrateGraphic.Plate(vh, Vector2.zero, 1, x - 8, y - 8, 16, 16, 5, new Color(.025f, .055f, .065f));
                SupplyCrateGraphic.Plate(vh, Vector2.zero, 1, x - 3, y - 2, 6, 4, 1, accent);
            }
    }
}

public sealed class SupplyCrateWorld : MonoBehaviour
{
    Mesh mesh;
    Material material;
    /// <summary>
    /// The -1 sentinel keeps the first SetOpening(0) from being skipped by the change check.
    /// </summary>
    float opening = -1;
    bool weapon;
    int kind = -1; // -1 = follow the weapon flag, 2 = retrofit

    public static SupplyCrateWorld CreateRetrofit(Transform parent)
    {
        var c = Create(parent, true); // weapon flag is overridden by the retrofit kind
        // Create has already drawn weapon colours at opening 0, so opening is reset to -1 here;
        // without that, SetOpening(0) would see no change and keep the amber mesh.
        c.kind = 2; c.opening = -1;   // repaint: retrofit colours, sealed
        c.SetOpening(0);
        return c;
    }

    public static SupplyCrateWorld Create(Transform parent, bool weapon)
    {
        var go = new GameObject("Armoured supply crate", typeof(MeshFilter), typeof(MeshRenderer));
        go.transform.SetParent(parent, false);
        var c = go.AddComponent<SupplyCrateWorld>();
        c.weapon = weapon;
        c.mesh = new Mesh { name = "Supply crate artwork" };
        // Each crate owns its own mesh and material, and both are destroyed in OnDestroy.
        c.material = new Material(Shader.Find("Sprites/Default"));
        go.GetComponent<MeshFilter>().sharedMesh = c.mesh;
        var renderer = go.GetComponent<MeshRenderer>(); renderer.sharedMaterial = c.material; renderer.sortingOrder = 26;
        c.SetOpening(0); return c;
    }

    public void SetOpening(float value)
    {
        value = Mathf.Clamp01(value);
        // Changes smaller than 0.001 skip the redraw, so repeated calls with the same value cost
        // nothing.
        if (Mathf.Abs(opening - value) < .001f) return;
        opening = value;
        using var vh = new VertexHelper();
        // At scale 0.005 the 300-unit-wide design becomes 1.5 world units wide.
        SupplyCrateGraphic.Draw(vh, Vector2.zero, .005f, kind >= 0 ? kind : (weapon ? 1 : 0), value);
        vh.FillMesh(mesh);
        // In linear colour space, each vertex colour is converted from gamma with Color.linear, so
        // the crate's colours show as written.
        if (QualitySettings.activeColorSpace == ColorSpace.Linear)
        {
            var colors = mesh.colors;
            for (int i = 0; i < colors.Length; i++) colors[i] = colors[i].linear;
            mesh.colors = colors;
        }
    }

    /// <summary>
    /// Destroy is used in play mode and DestroyImmediate in edit mode, because Destroy is not
    /// allowed outside play mode.
    /// </summary>
    void OnDestroy() { if (Application.isPlaying) { Destroy(mesh); Destroy(material); } else { DestroyImmediate(mesh); DestroyImmediate(material); } }
}
