/*
 * Replaces the base's sprite with a retrofit appearance chosen by BaseRetrofit.ActiveId, plays a
 * construction transition over it, and shows a HUD box with a toggleable details panel on the game
 * canvas. LateUpdate drives the view: it calls Refresh whenever the displayed id falls behind the
 * active one, and otherwise keeps the HUD placed and fades the swap flash. BeginConstruction,
 * ConstructionProgress and EndConstruction must run in that order and take over the replacement's
 * colour and scale until they finish. BaseRetrofitConstructionFx draws the effect mesh for that
 * transition, BaseRetrofitCard forwards hover and click on a choice card to its panel, and
 * BaseRetrofitResearch names, links, describes and inserts the retrofit research nodes of the lab
 * tree.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class BaseRetrofitView : MonoBehaviour
{
    /// <summary>
    /// The base's own renderer, found lazily in Refresh. originalEnabled is the enabled state it
    /// had when found, restored on id 0 and in OnDestroy.
    /// </summary>
    SpriteRenderer original;
    /// <summary>
    /// A child of the original's transform, created on the first non-zero id and reused afterwards,
    /// so its local position and scale are in the original's space.
    /// </summary>
    SpriteRenderer replacement;
    bool originalEnabled;
    /// <summary>
    /// The retrofit id last applied. It is compared against BaseRetrofit.ActiveId each frame to
    /// trigger Refresh.
    /// </summary>
    int displayed;
    GameObject hud;
    GameObject detail;
    Text progress;
    /// <summary>
    /// Seconds of highlight left after the appearance changes, counted down from 0.65 in
    /// LateUpdate.
    /// </summary>
    float flash;
    bool constructing;
    Vector3 constructionScale;
    /// <summary>
    /// The view's own position expressed in the original's local space, which is where the
    /// foundation line sits.
    /// </summary>
    Vector3 groundAnchor;
    float foundationY;

    public Bounds VisualBounds => replacement
        ? replacement.bounds
        : (original ? original.bounds : new Bounds(transform.position, Vector3.one));

    /// <summary>
    /// Puts the replacement's local point at height foundationY on the ground anchor. That point
    /// lands at position.y + foundationY * scale.y, which equals groundAnchor.y. It must be rerun
    /// whenever the scale changes.
    /// </summary>
    void PlaceFoundation()
    {
        var position = replacement.transform.localPosition;
        position.y = groundAnchor.y - foundationY * replacement.transform.localScale.y;
        replacement.transform.localPosition = position;
    }

    public void BeginConstruction()
    {
        // Construction needs both renderers. Without them the call does nothing and constructing
        // stays false, so the later calls return early too.
        if (!replacement || !original) return;
        constructing = true;
        // Stores the final scale so ConstructionProgress can shrink from it and EndConstruction
        // can restore it.
        constructionScale = replacement.transform.localScale;
        // The new appearance starts fully transparent while the old sprite shows. LateUpdate
        // leaves the colour alone while constructing is true.
        replacement.color = Color.clear;
        original.enabled = originalEnabled;
        if (hud) hud.SetActive(false);
    }

    public void ConstructionProgress(float progress)
    {
        if (!constructing || !replacement || !original) return;
        // Maps progress 0.12..0.80 onto 0..1 with easing. For example, progress 0.46 gives (0.34 /
        // 0.68) = 0.5, smoothed to 0.5. The result is scale 0.91 of the stored scale and alpha
        // 0.5, tinted halfway from the accent to the original's colour.
        var materialPhase = Mathf.SmoothStep(0f, 1f,
            Mathf.Clamp01((progress - 0.12f) / 0.68f));
        // The old sprite vanishes once progress reaches 0.4, while the new one is still partly
        // transparent.
        original.enabled = progress < 0.4f && originalEnabled;
        replacement.transform.localScale = constructionScale
            * Mathf.Lerp(0.82f, 1f, materialPhase);
        PlaceFoundation();
        var color = Color.Lerp(BaseRetrofitCatalog.Get(displayed).Accent,
            original.color, materialPhase);
        color.a = materialPhase;
        replacement.color = color;
    }

    public void EndConstruction()
    {
        // Without this guard, EndConstruction would overwrite scale with an unset
        // constructionScale when no construction began.
        if (!constructing) return;
        constructing = false;
        if (replacement)
        {
            replacement.transform.localScale = constructionScale;
            PlaceFoundation();
            replacement.color = original ? original.color : Color.white;
        }
        if (original) original.enabled = false;
        if (hud) hud.SetActive(true);
    }

    public void Refresh()
    {
        // Id 0 means no retrofit: the original sprite is restored and the HUD is hidden.
        int id = BaseRetrofit.ActiveId;
        if (!original && TheBase.instance)
        {
            original = TheBase.instance.baseSpriteRenderer;
            if (original) originalEnabled = original.enabled;
        }
        if (!original)
        {
            // With no base renderer yet, nothing is applied and displayed keeps its old value.
            // LateUpdate therefore retries every frame until TheBase provides one.
            return;
        }
        if (id == 0)
        {
            if (replacement) replacement.gameObject.SetActive(false);
            original.enabled = originalEnabled;
            if (hud) hud.SetActive(false);
            if (detail) detail.SetActive(false);
            displayed = 0;
            return;
        }
        var def = BaseRetrofitCatalog.Get(id);
        // An unknown id or one without a sprite leaves the current appearance and displayed as
        // they are, so LateUpdate keeps calling Refresh.
        if (def == null || !def.Sprite) return;
        if (!replacement)
        {
            var root = new GameObject("Retrofitted base appearance");
            root.transform.SetParent(original.transform, false);
            replacement = root.AddComponent<SpriteRenderer>();
        }
        replacement.sprite = def.Sprite;
        // Fits the new sprite to the original's width and to 1.45 times its height, taking the
        // tighter limit. For example, an original of 2×2 and a new sprite of 4×2 give min(0.5,
        // 1.45) = 0.5.
        float scale = Mathf.Min(original.sprite.bounds.size.x / def.Sprite.bounds.size.x,
            (original.sprite.bounds.size.y * 1.45f) / def.Sprite.bounds.size.y);
        replacement.transform.localScale = Vector3.one * scale;
        // Centres the new sprite horizontally on the original and aligns bottom edges.
        // PlaceFoundation then replaces the y value.
        replacement.transform.localPosition = new Vector3(
            original.sprite.bounds.center.x - def.Sprite.bounds.center.x * scale,
            original.sprite.bounds.min.y - def.Sprite.bounds.min.y * scale, 0f);
        groundAnchor = original.transform.InverseTransformPoint(transform.position);
        foundationY = BaseRetrofitCatalog.FoundationY(id);
        PlaceFoundation();
        replacement.sortingLayerID = original.sortingLayerID;
        replacement.sortingOrder = original.sortingOrder;
        replacement.gameObject.SetActive(true);
        original.enabled = false;
        // The flash plays only when the id actually changed, not on a repeat Refresh of the same
        // id.
        if (displayed != id) flash = 0.65f;
        displayed = id;
        // The HUD is rebuilt on every successful Refresh, because it shows the current
        // definition's sprite and name.
        BuildHud(def);
    }

    void BuildHud(BaseRetrofitCatalog.Definition def)
    {
        // Earlier HUD objects are destroyed first, so repeated refreshes never stack boxes on the
        // canvas.
        if (hud) Destroy(hud);
        if (detail) Destroy(detail);
        if (!GameManager.instance || !GameManager.instance.gameCanvas) return;
        var parent = GameManager.instance.gameCanvas.transform;
        var box = BaseRetrofitPanel.Box(parent, "Retrofit status", Vector2.zero,
            new Vector2(220f, 66f), new Color(0.035f, 0.055f, 0.085f, 0.95f));
        hud = box.gameObject;
        box.anchorMin = box.anchorMax = new Vector2(0f, 1f);
        box.pivot = new Vector2(0f, 1f);
        box.anchoredPosition = new Vector2(24f, -156f);
        var icon = BaseRetrofitPanel.Box(box, "Core icon", new Vector2(-78f, 0f),
            new Vector2(54f, 54f), Color.white).GetComponent<Image>();
        icon.sprite = def.Sprite;
        icon.preserveAspect = true;
        icon.raycastTarget = false;
        progress = BaseRetrofitPanel.Label(box, def.Name, new Vector2(28f, 0f),
            new Vector2(152f, 56f), 20, def.Accent);
        var d = BaseRetrofitPanel.Box(parent, "Retrofit details", Vector2.zero,
            new Vector2(396f, 280f), new Color(0.025f, 0.045f, 0.075f, 0.98f));
        detail = d.gameObject;
        d.anchorMin = d.anchorMax = new Vector2(0f, 1f);
        d.pivot = new Vector2(0f, 1f);
        d.anchoredPosition = new Vector2(24f, -230f);
        BaseRetrofitPanel.Label(d, def.Name, new Vector2(0f, 101f),
            new Vector2(370f, 44f), 27, def.Accent);
        BaseRetrofitPanel.Label(d, def.Description, new Vector2(0f, 8f),
            new Vector2(360f, 136f), 22, Color.white);
        var close = BaseRetrofitPanel.Box(d, "Close", new Vector2(0f, -103f),
            new Vector2(180f, 44f), new Color(0.13f, 0.25f, 0.34f));
        BaseRetrofitPanel.Label(close, BaseRetrofitCatalog.Text("retrofit_close", "关闭", "CLOSE"),
            Vector2.zero, new Vector2(170f, 40f), 21, Color.white);
        // Both listeners read the detail field when clicked, so they always act on the panel built
        // last.
        close.gameObject.AddComponent<Button>().onClick
            .AddListener(() => detail.SetActive(false));
        detail.SetActive(false);
        // Clicking the status box toggles the details and immediately repositions them beside the
        // box.
        box.gameObject.AddComponent<Button>().onClick
            .AddListener(() =>
            {
                detail.SetActive(!detail.activeSelf);
                PlaceHud();
            });
    }

    void LateUpdate()
    {
        // Refresh either applies the new id or returns early. The rest of this frame's work is
        // skipped until displayed matches.
        if (displayed != BaseRetrofit.ActiveId)
        {
            Refresh();
            return;
        }
        PlaceHud();
        if (replacement && displayed != 0 && original && !constructing)
        {
            // Re-disabled every frame, so other code enabling the base renderer cannot make both
            // sprites show at once.
            original.enabled = false;
            flash = Mathf.Max(0f, flash - Time.unscaledDeltaTime);
            // The tint runs from the cyan highlight at flash 0.65 to the original's colour at 0.
            replacement.color = Color.Lerp(original.color,
                                           new Color(0.55f, 0.95f, 1f), flash / 0.65f);
        }
        if (progress && displayed == BaseRetrofit.Evolution
            && TempDataManager.instance)
        {
            int victories = TempDataManager.instance.retrofitCompletedWaves;
            // Evolution status text. With 13 completed waves it reads "+20% · 3/10", with 4 waves
            // "+8% · 4/10", and from 20 waves on the supply part shows the completion text.
            string support = victories >= 20
                ? BaseRetrofitCatalog.Text("retrofit_evolution_supply_complete", "补给 2/2", "Supplies 2/2")
                : (victories % 10) + "/10";
            progress.text = BaseRetrofitCatalog.Get(displayed).Name + "\n+"
                + Mathf.Min(20, victories * 2) + "% · " + support;
        }
    }

    void PlaceHud()
    {
        if (!hud) return;
        var rect = (RectTransform)hud.transform;
        var parentRect = rect.parent as RectTransform;
        if (!parentRect) return;
        // Default top-left offset, the same one BuildHud uses.
        float x = 24f, yTop = -156f;
        var relicPanel = RelicDisplayPanel.instance;
        // When the relic panel is visible in the same canvas, the box moves under its bottom-left
        // corner (corners[0]). It is indented 12 units, kept at least 8 from the left edge, and
        // placed 14 below that corner, but never higher than -156.
        if (relicPanel && relicPanel.isActiveAndEnabled
            && relicPanel.transform.root == rect.root)
        {
            var corners = new Vector3[4];
            ((RectTransform)relicPanel.transform).GetWorldCorners(corners);
            var local = parentRect.InverseTransformPoint(corners[0]);
            x = Mathf.Max(8f, local.x - parentRect.rect.xMin + 12f);
            yTop = Mathf.Min(yTop, local.y - parentRect.rect.yMax - 14f);
        }
        var position = new Vector2(x, yTop);
        // Writes only when the target differs by more than 0.5 units, so unchanged frames don't
        // dirty the layout.
        if ((rect.anchoredPosition - position).sqrMagnitude > 0.25f)
        {
            rect.anchoredPosition = position;
        }
        if (detail && detail.activeSelf)
        {
            var panel = (RectTransform)detail.transform;
            // A top-left pivot makes localPosition the panel's top-left corner, which the clamping
            // below assumes.
            if (panel.pivot != new Vector2(0f, 1f)) panel.pivot = new Vector2(0f, 1f);
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // The details open 12 units right of the status box's top-right corner (corners[2]).
            var top = parentRect.InverseTransformPoint(corners[2]);
            var local = new Vector3(top.x + 12f, top.y, 0f);
            var area = parentRect.rect;
            float width = panel.rect.width, height = panel.rect.height;
            // Clamps the panel inside the parent with an 8-unit margin: first the right edge, then
            // the top, then the bottom. The bottom check runs last, so it wins when the panel is
            // taller than the area.
            if (local.x + width > area.xMax - 8f) local.x = area.xMax - 8f - width;
            if (local.y > area.yMax - 8f) local.y = area.yMax - 8f;
            if (local.y - height < area.yMin + 8f) local.y = area.yMin + 8f + height;
            if ((panel.localPosition - local).sqrMagnitude > 0.25f)
            {
                panel.localPosition = local;
            }
        }
    }

    void OnDestroy()
    {
        // Restores the base sprite's state and removes the canvas objects, so nothing this view
        // created outlives it.
        if (original) original.enabled = originalEnabled;
        if (hud) Destroy(hud);
        if (detail) Destroy(detail);
    }
}

/// <summary>
/// Progress runs 0..1 and shapes every element drawn below.
/// </summary>
public sealed class BaseRetrofitConstructionFx : MaskableGraphic
{
    public float Progress;

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        // The mesh is rebuilt from scratch from Progress and the rect size each time it is
        // populated.
        mesh.Clear();
        float progress = Mathf.Clamp01(Progress), width = rectTransform.rect.width,
              height = rectTransform.rect.height;
        // Fades in over the first eighth of progress and out over the last fifth. At progress 0.1
        // that gives 0.8 × 1 = 0.8, and at 0.9 it gives 1 × 0.5 = 0.5.
        float alpha = Mathf.Clamp01(progress * 8f) * Mathf.Clamp01((1f - progress) * 5f);
        var baseline = new Vector2(0f, -height * 0.43f);
        // Three flattened elliptical rings on the baseline, each made of three 1.55-radian arcs
        // spaced a third of a turn apart. Even and odd rings rotate in opposite directions, and
        // each outer ring is wider and fainter.
        for (int ring = 0; ring < 3; ++ring)
        {
            float r = width * (0.55f + ring * 0.10f);
            float offset = progress * (ring % 2 == 0 ? 7f : -6f) + ring;
            for (int symmetry = 0; symmetry < 3; ++symmetry)
            Arc(mesh, baseline, new Vector2(r, r * 0.24f),
                offset + symmetry * Mathf.PI * 2f / 3f,
                1.55f, 2.5f, alpha * (0.75f - ring * 0.15f));
        }
        // 28 rising streaks spread by the golden ratio and golden angle. Each rises from the
        // bottom as p grows, moves inward from 0.8 to 0.22 of the width, and is brightest halfway
        // up.
        for (int i = 0; i < 28; ++i)
        {
            float p = Mathf.Repeat(i * 0.618034f + progress * 1.5f, 1f);
            float ang = i * 2.39996f + progress * 5f, r = width * Mathf.Lerp(0.8f, 0.22f, p);
            var from = new Vector2(Mathf.Cos(ang) * r, -height * 0.4f + p * height);
            Line(mesh, from, from + new Vector2(Mathf.Cos(ang) * -5f, 14f + p * 12f),
                 2f, alpha * Mathf.Sin(p * Mathf.PI) * 0.9f);
        }
        // A horizontal sweep line that climbs from the baseline to the top 2.2 times over the
        // whole progress. Three stacked widths give a soft glow around a thin core.
        float fold = Mathf.Repeat(progress * 2.2f, 1f);
        float sweepY = Mathf.Lerp(-height * 0.43f, height * 0.52f, fold);
        Vector2 left = new Vector2(-width * 0.58f, sweepY), right = new Vector2(width * 0.58f, sweepY);
        Line(mesh, left, right, 18f, alpha * 0.07f);
        Line(mesh, left, right, 6f, alpha * 0.18f);
        Line(mesh, left, right, 1.5f, alpha * 0.85f);
        // Peaks at progress 0.36 and returns to zero at 0.72, drawing three beams that converge on
        // the baseline.
        float inward = Mathf.Sin(Mathf.Clamp01(progress / 0.72f) * Mathf.PI) * alpha;
        for (int edge = -1; edge <= 1; ++edge)
        {
            var outer = new Vector2(edge * width * 0.72f, height * 0.7f);
            var inner = baseline + new Vector2(edge * width * 0.16f, 0f);
            Line(mesh, outer, inner, 12f, inward * 0.06f);
            Line(mesh, outer, inner, 2f, inward * 0.38f);
        }
        // Final third: an ellipse and 20 rays expand outward while handoff fades them to nothing
        // at progress 1.
        if (progress > 0.66f)
        {
            float expand = Mathf.Clamp01((progress - 0.66f) / 0.34f), handoff = 1f - expand;
            Arc(mesh, Vector2.zero, new Vector2(width * 0.7f, height * 0.6f)
                * Mathf.Lerp(0.35f, 1.5f, expand), 0f, Mathf.PI * 2f, 3f, handoff * 0.85f);
            for (int ray = 0; ray < 20; ++ray)
            {
                float ang = ray * Mathf.PI * 2f / 20f;
                var direction = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                var end = Vector2.Scale(direction, new Vector2(width * 0.6f, height * 0.5f))
                          * Mathf.Lerp(0.2f, 1.45f, expand);
                Line(mesh, end, end + direction * (9f + 18f * expand), 2f, handoff);
            }
        }
    }

    void Arc(VertexHelper mesh, Vector2 center, Vector2 radius, float start, float sweep,
             float width, float alpha)
    {
        // The segment count grows with the sweep. A 1.55-radian arc uses ceil(27.9) = 28 segments,
        // and a full turn uses 114.
        int steps = Mathf.CeilToInt(sweep * 18f);
        for (int i = 0; i < steps; ++i)
        {
            float a = start + sweep * i / steps, b = start + sweep * (i + 1) / steps;
            Line(mesh, center + new Vector2(Mathf.Cos(a) * radius.x, Mathf.Sin(a) * radius.y),
                 center + new Vector2(Mathf.Cos(b) * radius.x, Mathf.Sin(b) * radius.y),
                 width, alpha);
        }
    }

    void Line(VertexHelper mesh, Vector2 a, Vector2 b, float width, float alpha)
    {
        // Offsets both ends by half the width along the perpendicular to build a quad. Identical
        // endpoints give a zero normal and a degenerate, invisible quad.
        var normal = new Vector2(-(b - a).y, (b - a).x).normalized * (width * 0.5f);
        var color = this.color;
        // Per-element alpha scales the graphic's own colour alpha, so the Graphic colour still
        // tints and fades everything.
        color.a *= Mathf.Clamp01(alpha);
        int start = mesh.currentVertCount;
        mesh.AddVert(a - normal, color, Vector2.zero);
        mesh.AddVert(a + normal, color, Vector2.zero);
        mesh.AddVert(b + normal, color, Vector2.zero);
        mesh.AddVert(b - normal, color, Vector2.zero);
        mesh.AddTriangle(start, start + 1, start + 2);
        mesh.AddTriangle(start, start + 2, start + 3);
    }
}

public sealed class BaseRetrofitCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public BaseRetrofitPanel Panel;
    public int Id;
    public Color Accent;
    /// <summary>
    /// Hover highlighting stops once the panel records a selection. Clicks are still forwarded, and
    /// only the left button chooses.
    /// </summary>
    public void OnPointerEnter(PointerEventData e)
    { if (Panel && !Panel.SelectionMade) ChoiceCardHover.Set(this, true, Accent); }
    public void OnPointerExit(PointerEventData e)
    { if (Panel && !Panel.SelectionMade) ChoiceCardHover.Set(this, false, Accent); }
    public void OnPointerClick(PointerEventData e)
    { if (e.button == PointerEventData.InputButton.Left && Panel) Panel.Choose(Id); }
}

public static class BaseRetrofitResearch
{
    public const string Feature = "Retrofit 00 unlock";
    public const string Prerequisite = "LabUpgradeDataSOs/base/03 titanium";
    /// <summary>
    /// Parents must appear before their children here, because Attach looks up nodes[ParentId(id)]
    /// while iterating. Ids 3, 5, 7 and 8 follow 2, 1, 5 and 3.
    /// </summary>
    public static readonly int[] ExtraIds = { 1, 2, 3, 5, 7, 8 };

    public static string NodeName(int id) => id == 0 ? Feature : "Retrofit " + id.ToString("00") + " unlock";
    public static LabUpgradaDataSO Data(int id) => Resources.Load<LabUpgradaDataSO>("LabUpgradeDataSOs/base/retrofit/" + NodeName(id));
    /// <summary>
    /// Branch layout: 3 under 2, 5 under 1, 7 under 5, 8 under 3, and every other id under the root
    /// node 0.
    /// </summary>
    public static int ParentId(int id) => id == 3 ? 2 : (id == 5 ? 1 : (id == 7 ? 5 : (id == 8 ? 3 : 0)));
    /// <summary>
    /// The root node requires the base research named by Prerequisite. An extra style requires its
    /// parent's node, and any other data falls back to the root node.
    /// </summary>
    public static LabUpgradaDataSO PrerequisiteFor(LabUpgradaDataSO data)
    {
        if (data.name == Feature) return Resources.Load<LabUpgradaDataSO>(Prerequisite);
        foreach (var id in ExtraIds) if (data.name == NodeName(id)) return Data(ParentId(id));
        return Data(0);
    }
    public static bool FeatureUnlocked => BaseRetrofit.ChannelEnabled && GameFileManager.instance
        && GameFileManager.instance.currentGameFile != null && GameFileManager.instance.GetUpgradeTreeLevel(Feature) > 0;
    /// <summary>
    /// Ballistic and Energy need only the feature itself, and any other valid id also needs its own
    /// node researched.
    /// </summary>
    public static bool IsStyleUnlocked(int id) => FeatureUnlocked && BaseRetrofit.ValidId(id)
        && (id == BaseRetrofit.Ballistic || id == BaseRetrofit.Energy
            || GameFileManager.instance.GetUpgradeTreeLevel(NodeName(id)) > 0);
    public static HashSet<int> UnlockedIds()
    {
        var result = new HashSet<int>();
        if (!FeatureUnlocked) return result;
        result.Add(BaseRetrofit.Ballistic); result.Add(BaseRetrofit.Energy);
        foreach (var id in ExtraIds) if (GameFileManager.instance.GetUpgradeTreeLevel(NodeName(id)) > 0) result.Add(id);
        return result;
    }
    public static string Description(LabUpgradaDataSO data)
    {
        // Chinese text is used when no localization manager exists or the language is simplified
        // or traditional Chinese.
        bool zh = !LocalizationManager.Instance || LocalizationManager.Instance.CurrentLang == Lang.zh
                  || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        if (data.name == Feature)
            return zh
                ? "解锁基地改造\n每次星球探索第一波战斗后，获得一次基地改造机会。\n初始开放：弹道军械基地、能量核心基地（二选一）。\n后续研究可解锁更多流派，达到三种后每次随机三选一。"
                : "UNLOCK BASE RETROFITS\nOne retrofit after the first wave of each planet run.\nStarts with Ballistic Arsenal and Energy Core (choose one of two).\nResearch more styles to unlock three-option offers.";
        foreach (var id in ExtraIds) if (data.name == NodeName(id))
            return (zh ? "解锁：" : "UNLOCK: ") + BaseRetrofitCatalog.Get(id).Name + "\n" + BaseRetrofitCatalog.Get(id).Description;
        return data.upgradeDesc;
    }
    public static bool HasAffordableResearch()
    {
        if (!BaseRetrofit.ChannelEnabled) return false;
        if (LabUpgradeAvailability.CanPurchase(Data(0), Resources.Load<LabUpgradaDataSO>(Prerequisite))) return true;
        // True if the root node or any extra node can be bought, each checked against its own
        // prerequisite data.
        return System.Linq.Enumerable.Any(ExtraIds, id => LabUpgradeAvailability.CanPurchase(Data(id), Data(ParentId(id))));
    }

    public static void Attach(LabPanel panel)
    {
        var all = panel.upgradeTreeRoot.GetComponentsInChildren<LabUpgradeContainer>(true);
        var prerequisite = Resources.Load<LabUpgradaDataSO>(Prerequisite);
        // Only an active node holding the prerequisite research can serve as the clone template
        // and the branch's anchor.
        var template = System.Linq.Enumerable.FirstOrDefault(all, n =>
            n.labUpgradeDataSO == prerequisite && n.gameObject.activeInHierarchy);
        if (!template) { Debug.LogError("Missing third base-health research for retrofit branch"); return; }
        var staging = new GameObject("Retrofit research staging");
        // Clones are instantiated under an inactive object, so their components don't wake up
        // until each one is configured and activated.
        staging.SetActive(false);
        var root = Create(panel, template, template, 0, all, staging.transform);
        var nodes = new Dictionary<int, LabUpgradeContainer> { { 0, root } };
        foreach (var id in ExtraIds) nodes[id] = Create(panel, template, nodes[ParentId(id)], id, all, staging.transform);
        // Every node has been reparented out of staging by then, so only the empty holder is
        // destroyed.
        Dispose(staging);
    }
    static LabUpgradeContainer Create(LabPanel panel, LabUpgradeContainer template, LabUpgradeContainer parent,
                                      int id, LabUpgradeContainer[] nodes, Transform staging)
    {
        var data = Data(id);
        var existing = System.Linq.Enumerable.FirstOrDefault(nodes, n => n.labUpgradeDataSO == data);
        // A node already in the tree is reused and only relinked to its parent.
        if (existing) { existing.rootContainer = parent; return existing; }
        var n = Object.Instantiate(template, staging);
        n.gameObject.SetActive(false);
        n.name = NodeName(id); n.labUpgradeDataSO = data; n.rootContainer = parent; n.lastContainer = null;
        n.level = 0; n.hide = true; n.sellOut = false;
        // A line object copied along with the template would point at the template's parent, so it
        // is removed and the link is cleared.
        if (n.rootLine && n.rootLine.transform.IsChildOf(n.transform)) Dispose(n.rootLine.gameObject);
        n.rootLine = null;
        if (n.containerOutline) n.containerOutline.labUpgradeContainer = n;
        n.transform.SetParent(template.transform.parent, false);
        // Each node sits 320 units right of its parent and id × 110 units higher. For example, id
        // 7 under node 5 is offset by (320, 770).
        n.transform.localPosition = parent.transform.localPosition + new Vector3(320f, id * 110f, 0f);
        n.gameObject.SetActive(true);
        return n;
    }
    static void Dispose(Object value)
    {
        // Destroy is deferred and works only in play mode, so edit-mode calls use
        // DestroyImmediate.
        if (Application.isPlaying) Object.Destroy(value); else Object.DestroyImmediate(value);
    }
}
