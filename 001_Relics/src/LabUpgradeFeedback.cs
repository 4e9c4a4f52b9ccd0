/*
 * Draws an overlay on a lab upgrade node with three looks. While the node's ore prices can be
 * paid, a frame pulses and chevrons rise above the node. A sold-out node gets a completed frame.
 * After a purchase, a short flash of rings and rays plays while a text toast floats up. Refresh
 * finds or builds the layer and its badge and toast texts under the node, then recomputes state
 * from the node. Play runs Refresh and then stamps the start time. Update polls affordability,
 * requests redraws and animates the toast, and OnPopulateMesh builds all the geometry from the
 * same timing fields with the Frame, Line and Quad helpers.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (CanvasRenderer))]
public class LabUpgradeFeedback : MaskableGraphic {
    /// <summary>
    /// Colour of the toast and the flash when the purchase sells the node out.
    /// </summary>
    static readonly Color Gold = new Color (1f, 0.76f, 0.25f);
    /// <summary>
    /// Starting at -10 keeps t far above 1, so no flash draws until Play sets the time; at
    /// unscaledTime 0, t = 10 / .65, about 15.
    /// </summary>
    float started = -10f;
    LabUpgradeContainer owner;
    Text badge, toast;
    /// <summary>
    /// Set by Refresh when the node is sold out and not platform-blocked; it draws the completed
    /// frame and keeps the badge shown after a toast.
    /// </summary>
    bool completed;
    /// <summary>
    /// Chosen in Play from sellOut; it lengthens the animation to .95 s and uses gold, three rings
    /// and twelve rays instead of two and eight.
    /// </summary>
    bool completionBurst;
    /// <summary>
    /// Cached result of the throttled poll in Update; only a change in value forces a redraw.
    /// </summary>
    bool affordable;
    float nextAffordabilityCheck;
    float nextIdleFrame;
    Color upgradeColor;
    Color completedColor;

    /// <summary>
    /// Scales the first price ore's colour to 55%, or a fallback cyan when the node has no prices,
    /// with alpha forced to 1; (1, .8, .2) becomes (.55, .44, .11).
    /// </summary>
    public static Color CompletedColor (LabUpgradeContainer node) {
        Color c = node.oreWithCountPriceList.Count > 0 ? node.oreWithCountPriceList[0].oreDataSO.oreColor : new Color (.3f, .9f, 1f);
        return new Color (c.r * .55f, c.g * .55f, c.b * .55f, 1f);
    }

    /// <summary>
    /// Looks children up by name, so repeated calls reuse one layer and one pair of labels instead
    /// of stacking new objects.
    /// </summary>
    public static LabUpgradeFeedback Refresh (LabUpgradeContainer node) {
        var existing = node.transform.Find ("Lab upgrade feedback");
        var layer = existing ? existing.GetComponent<LabUpgradeFeedback>() : null;
        if (!layer) {
            // With ignoreLayout the node's layout group leaves the overlay alone, and the anchors
            // set below stretch it over the whole node.
            var g = new GameObject ("Lab upgrade feedback", typeof (RectTransform), typeof (CanvasRenderer), typeof (LayoutElement), typeof (LabUpgradeFeedback));
            g.transform.SetParent (node.transform, false);
            g.GetComponent<LayoutElement>().ignoreLayout = true;
            layer = g.GetComponent<LabUpgradeFeedback>();
            layer.rectTransform.anchorMin = Vector2.zero;
            layer.rectTransform.anchorMax = Vector2.one;
            layer.rectTransform.offsetMin = layer.rectTransform.offsetMax = Vector2.zero;
            // Not a raycast target, so clicks reach the node underneath.
            layer.raycastTarget = false;
        }
        layer.owner = node;
        // If the field is empty but a child with the name exists, it is reattached instead of
        // duplicated.
        if (!layer.badge) {
            var child = layer.transform.Find ("Completed");
            layer.badge = child ? child.GetComponent<Text>() : layer.Label ("Completed", node, 19);
            layer.badge.rectTransform.anchoredPosition = new Vector2 (0f, 82f);
        }
        if (!layer.toast) {
            var child = layer.transform.Find ("Upgrade gain");
            layer.toast = child ? child.GetComponent<Text>() : layer.Label ("Upgrade gain", node, 30);
            layer.toast.gameObject.SetActive (false);
        }
        layer.completed = !node.PlatformBlocked && node.sellOut;
        // Zero makes the next Update poll affordability at once.
        layer.nextAffordabilityCheck = 0f;
        // Toast and flash colour for a normal purchase: the first ore's colour moved 35% toward
        // white.
        layer.upgradeColor = node.oreWithCountPriceList.Count > 0 ? Color.Lerp (node.oreWithCountPriceList[0].oreDataSO.oreColor, Color.white, .35f) : new Color (.3f, .9f, 1f);
        // A blocked node shows its lock text in grey; otherwise the badge reads the localized
        // "max" entry in the completed colour.
        layer.badge.text = node.PlatformBlocked ? node.PlatformLockText : LocalizationManager.Instance.Get ("max");
        layer.completedColor = CompletedColor (node);
        layer.badge.color = node.PlatformBlocked ? new Color (.7f, .74f, .8f) : layer.completedColor;
        layer.badge.gameObject.SetActive ((layer.completed || node.PlatformBlocked) && !node.hide);
        // Hiding the node disables the layer, which runs OnDisable and resets the animation state.
        layer.enabled = !node.hide;
        // Colours and the completed flag may have changed, so the mesh is rebuilt.
        layer.SetVerticesDirty();
        return layer;
    }

    /// <summary>
    /// Builds a bold, centred, 190 by 42 text child in the node title's font, with a dark shadow 2
    /// px below, and no raycast target.
    /// </summary>
    Text Label (string name, LabUpgradeContainer node, int size) {
        var g = new GameObject (name, typeof (RectTransform), typeof (CanvasRenderer), typeof (Text));
        g.transform.SetParent (transform, false);
        var t = g.GetComponent<Text>();
        t.font = node.titleText.font; t.fontSize = size; t.fontStyle = FontStyle.Bold; t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false;
        t.rectTransform.sizeDelta = new Vector2 (190f, 42f);
        var s = g.AddComponent<Shadow>(); s.effectColor = new Color (0f, 0f, 0f, .9f); s.effectDistance = new Vector2 (0f, -2f);
        return t;
    }

    /// <summary>
    /// Refresh comes first so state reflects the node as it is now; stamping started then starts
    /// both the toast in Update and the flash in OnPopulateMesh from t = 0. On sell out the badge
    /// stays hidden until Update ends the toast.
    /// </summary>
    public static void Play (LabUpgradeContainer node) {
        var layer = Refresh (node);
        layer.started = Time.unscaledTime;
        layer.completionBurst = node.sellOut;
        layer.toast.text = node.sellOut ? LocalizationManager.Instance.Get ("max") : "+1";
        layer.toast.gameObject.SetActive (true);
        if (node.sellOut) layer.badge.gameObject.SetActive (false);
        var button = node.GetComponent<SpaceButtonFeedback>();
        if (button) button.PlaySuccess (node.sellOut);
        layer.SetVerticesDirty();
    }

    void Update () {
        if (!owner) return;
        // Throttled to every .2 s of unscaled time, so it keeps working while the time scale is
        // zero.
        if (Time.unscaledTime >= nextAffordabilityCheck) {
            nextAffordabilityCheck = Time.unscaledTime + .2f;
            // Not available when blocked, hidden, sold out, without upgrade data, without a money
            // manager, or when a root container exists at level 0.
            var available = !owner.PlatformBlocked && !owner.hide && !owner.sellOut && owner.labUpgradeDataSO && (!owner.rootContainer || owner.rootContainer.level > 0) && MoneyManager.instance;
            if (available) {
                foreach (var ore in owner.oreWithCountPriceList) {
                    // Any ore without data or with too small a count makes it unaffordable; an
                    // empty price list stays available.
                    if (!ore.oreDataSO || MoneyManager.instance.GetOreCount (ore.oreDataSO) < ore.oreCount) { available = false; break; }
                }
            }
            if (affordable != available) {
                affordable = available;
                SetVerticesDirty();
            }
        }
        // While affordable the pulse needs redraws, capped at about 30 per second and skipped when
        // the renderer is culled.
        if (affordable && !canvasRenderer.cull && Time.unscaledTime >= nextIdleFrame) {
            nextIdleFrame = Time.unscaledTime + (1f / 30f);
            SetVerticesDirty();
        }
        // Same duration as in OnPopulateMesh, so the toast and the flash end together.
        float duration = completionBurst ? .95f : .65f;
        float t = (Time.unscaledTime - started) / duration;
        if (toast.gameObject.activeSelf) {
            if (t >= 1f) {
                toast.gameObject.SetActive (false);
                // When the toast ends, the badge returns to its resting state: shown if completed
                // or blocked.
                badge.gameObject.SetActive (completed || (owner && owner.PlatformBlocked));
            }
            else {
                // Ease-out cubic: the toast rises from 25 to 90 px, grows to 1.25 scale at
                // mid-time and fades over the second half; at t = .5, eased = .875 and y is about
                // 82.
                float eased = 1f - Mathf.Pow (1f - t, 3f);
                toast.rectTransform.anchoredPosition = new Vector2 (0f, 25f + 65f * eased);
                toast.rectTransform.localScale = Vector3.one * (1f + .25f * Mathf.Sin (t * Mathf.PI));
                Color c = completionBurst ? Gold : upgradeColor;
                c.a = 1f - Mathf.SmoothStep (0f, 1f, Mathf.InverseLerp (.5f, 1f, t));
                toast.color = c;
            }
            SetVerticesDirty();
        }
    }

    /// <summary>
    /// Resets timing so a re-enabled layer does not resume an old flash, and forces an immediate
    /// affordability poll; the toast is hidden and the badge set to its resting state.
    /// </summary>
    protected override void OnDisable () {
        started = -10f;
        affordable = false;
        nextAffordabilityCheck = nextIdleFrame = 0f;
        if (toast) toast.gameObject.SetActive (false);
        if (badge) badge.gameObject.SetActive ((completed || (owner && owner.PlatformBlocked)) && !(owner && owner.hide));
        base.OnDisable();
    }

    /// <summary>
    /// Layers in order: affordable glow, completed frame (a faint 8 px band under a solid 3 px
    /// line), then the flash only while 0 &lt;= t &lt; 1.
    /// </summary>
    protected override void OnPopulateMesh (VertexHelper vh) {
        vh.Clear();
        var r = rectTransform.rect;
        if (affordable && owner && !owner.hide && !owner.sellOut) DrawAvailableUpgrade (vh, r);
        if (completed) { Frame (vh, r, 8f, Tint (completedColor, .12f)); Frame (vh, r, 3f, Tint (completedColor, 1f)); }
        float duration = completionBurst ? .95f : .65f;
        float t = (Time.unscaledTime - started) / duration;
        if (t < 0f || t >= 1f) return;
        Color c = completionBurst ? Gold : upgradeColor;
        float maximum = Mathf.Max (r.width, r.height) * .5f;
        // Full-node flash whose alpha falls from .32 as (1 - t) cubed.
        Quad (vh, r.min, r.max, Tint (c, .32f * Mathf.Pow (1f - t, 3f)));
        int ringCount = completionBurst ? 3 : 2;
        for (int ring = 0; ring < ringCount; ring++) {
            // Each ring starts .12 of the duration after the previous one, and ringTime is its own
            // progress. On a 200 by 100 node maximum is 100, so a normal ring grows from 90 to 170
            // and a sell-out ring to 215.
            float ringTime = Mathf.Clamp01 (t - ring * .12f);
            if (t < ring * .12f) continue;
            float radius = maximum * (.9f + (completionBurst ? 1.25f : .8f) * (1f - Mathf.Pow (1f - ringTime, 3f)));
            // Each circle is drawn as 40 straight segments whose width shrinks to zero as the ring
            // finishes.
            for (int i = 0; i < 40; i++) Line (vh, r.center + Direction (i / 40f) * radius, r.center + Direction ((i + 1) / 40f) * radius, (completionBurst ? 4f : 2.5f) * (1f - ringTime), Tint (c, (1f - t) * .8f));
        }
        int rays = completionBurst ? 12 : 8;
        for (int i = 0; i < rays; i++) {
            // The .0625-turn offset rotates the rays by 22.5 degrees. Rays start just outside the
            // rings' starting radius, move outward and shorten from 16 px to nothing.
            Vector2 direction = Direction (i / (float) rays + .0625f);
            float inner = maximum * (1f + t * 1.1f);
            Line (vh, r.center + direction * inner, r.center + direction * (inner + 16f * (1f - t)), 3f * (1f - t), Tint (Color.Lerp (c, Color.white, .5f), 1f - t));
        }
    }

    /// <summary>
    /// Runs on a 1.6 s cycle. The glow frame sits 5 px outside the node and its width and alpha
    /// follow a sine. A sweep frame grows from 7 to 24 px out while fading, and two chevrons above
    /// the node rise 12 px.
    /// </summary>
    void DrawAvailableUpgrade (VertexHelper vh, Rect r) {
        float phase = Mathf.Repeat (Time.unscaledTime / 1.6f, 1f);
        float pulse = .5f + .5f * Mathf.Sin (phase * Mathf.PI * 2f);
        Color c = Color.Lerp (ReportUITheme.Accent, Color.white, .25f);
        var glow = new Rect (r.xMin - 5f, r.yMin - 5f, r.width + 10f, r.height + 10f);
        Frame (vh, glow, 11f + pulse * 5f, Tint (c, .1f + pulse * .1f));
        Frame (vh, glow, 3f + pulse, Tint (c, .65f + pulse * .3f));
        float expansion = 7f + phase * 17f;
        var sweep = new Rect (r.xMin - expansion, r.yMin - expansion, r.width + expansion * 2f, r.height + expansion * 2f);
        Frame (vh, sweep, 2f, Tint (c, .45f * (1f - phase)));
        float rise = phase * 12f;
        for (int i = 0; i < 2; i++) {
            var origin = new Vector2 (r.center.x, r.yMax + 18f + i * 11 + rise);
            var color = Tint (c, (.5f + .5f * Mathf.Sin (phase * Mathf.PI)) * (1f - phase * .5f));
            Line (vh, origin + new Vector2 (-9f, -7f), origin, 3.5f, color);
            Line (vh, origin, origin + new Vector2 (9f, -7f), 3.5f, color);
        }
    }

    static Vector2 Direction (float phase) => new Vector2 (Mathf.Cos (phase * Mathf.PI * 2f), Mathf.Sin (phase * Mathf.PI * 2f));

    static Color Tint (Color color, float alpha) { color.a = alpha; return color; }

    /// <summary>
    /// Walks the rectangle's edge clockwise from the top-left; phases 0, .25, .5 and .75 give the
    /// top-left, top-right, bottom-right and bottom-left corners.
    /// </summary>
    static Vector2 Edge (Rect r, float phase) {
        float t = phase * 4f;
        if (t < 1f) return Vector2.Lerp (new Vector2 (r.xMin, r.yMax), r.max, t);
        if (t < 2f) return Vector2.Lerp (r.max, new Vector2 (r.xMax, r.yMin), t - 1f);
        if (t < 3f) return Vector2.Lerp (new Vector2 (r.xMax, r.yMin), r.min, t - 2f);
        return Vector2.Lerp (r.min, new Vector2 (r.xMin, r.yMax), t - 3f);
    }

    static void Frame (VertexHelper vh, Rect r, float width, Color color) {
        // Four edge lines, then 8 by 8 squares at the corners to fill the gaps where the thick
        // lines meet.
        for (int i = 0; i < 4; i++) Line (vh, Edge (r, i * .25f), Edge (r, (i + 1) * .25f), width, color);
        for (int i = 0; i < 4; i++) {
            var p = Edge (r, i * .25f);
            Quad (vh, p - Vector2.one * 4f, p + Vector2.one * 4f, color);
        }
    }

    /// <summary>
    /// Indices are relative to currentVertCount, so each shape is appended after what is already in
    /// the helper.
    /// </summary>
    static void Quad (VertexHelper vh, Vector2 min, Vector2 max, Color color) {
        int i = vh.currentVertCount;
        vh.AddVert (min, color, Vector2.zero);
        vh.AddVert (new Vector2 (min.x, max.y), color, Vector2.zero);
        vh.AddVert (max, color, Vector2.zero);
        vh.AddVert (new Vector2 (max.x, min.y), color, Vector2.zero);
        vh.AddTriangle (i, i + 1, i + 2);
        vh.AddTriangle (i, i + 2, i + 3);
    }

    static void Line (VertexHelper vh, Vector2 a, Vector2 b, float width, Color color) {
        // Perpendicular offset of half the width on each side; if a equals b it normalizes to zero
        // and the quad has no area.
        var offset = new Vector2 (-(b.y - a.y), b.x - a.x).normalized * width * .5f;
        int i = vh.currentVertCount;
        vh.AddVert (a - offset, color, Vector2.zero);
        vh.AddVert (a + offset, color, Vector2.zero);
        vh.AddVert (b + offset, color, Vector2.zero);
        vh.AddVert (b - offset, color, Vector2.zero);
        vh.AddTriangle (i, i + 1, i + 2);
        vh.AddTriangle (i, i + 2, i + 3);
    }
}
