/*
 * Builds the relic library screen: one display card per relic, a left column of rarity filter
 * buttons, and a ban counter. Start spawns the cards, then wraps the existing scroll view in a
 * two-column layout that holds the filter panel, then shows everything. OnEnable recomputes the
 * ban limit and refreshes every time the panel is shown. A filter click sets selectedRarity, and
 * RefreshFilters then hides the cards that don't match and restyles each button through
 * CatalogFilterButton.Refresh, which redraws its RelicFilterPlate. LateUpdate keeps the four grid
 * columns sized to the viewport width.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LibraryPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one kept.
    /// </summary>
    public static LibraryPanel instance;
    /// <summary>
    /// Template card: kept inactive and cloned once per relic under its own parent, which
    /// BuildFilters searches upward from to find the ScrollRect.
    /// </summary>
    public RelicDisplayContainer containerPrefab;
    /// <summary>
    /// SpawnContainers destroys any entries already here and replaces the list with freshly spawned
    /// cards.
    /// </summary>
    public List<RelicDisplayContainer> containerList;
    public Text banRelicCountText;
    /// <summary>
    /// Overwritten in OnEnable before Start's ShowPanel reads it, so the inspector value is not
    /// what the counter shows.
    /// </summary>
    public int banCountMax = 10;
    /// <summary>
    /// Rarities in filter-button order: button k (k ≥ 1) selects filterRarities[k - 1], and button
    /// 0 means all.
    /// </summary>
    static readonly StuffRarity[] filterRarities = { StuffRarity.normal, StuffRarity.rare, StuffRarity.advanced, StuffRarity.myth, StuffRarity.legend };
    private ScrollRect relicScroll;
    private GridLayoutGroup relicGrid;
    /// <summary>
    /// Index into filterRarities, or -1 for no filter.
    /// </summary>
    private int selectedRarity = -1;
    /// <summary>
    /// Filled once by BuildFilters; while empty, RefreshFilters does nothing.
    /// </summary>
    private readonly List<CatalogFilterButton> filters = new List<CatalogFilterButton>();
    /// <summary>
    /// Last viewport width used to size the grid cells; starting at -1 makes sure the first
    /// positive width is applied.
    /// </summary>
    private float lastGridWidth = -1f;

    void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        // Half of the unlocked relics beyond the first ten, rounded and floored at zero. For
        // example, 30 unlocked gives 20 * 0.5 = 10. 23 gives 6.5, which Mathf.RoundToInt rounds to
        // the even 6. Fewer than 10 gives a negative value, which becomes 0.
        banCountMax = GameFileManager.instance.currentGameFile.unlockedRelicList.Count - 10;
        banCountMax = Mathf.RoundToInt(banCountMax * 0.5f);
        banCountMax = Mathf.Max(0, banCountMax);
        // On the first enable this runs before Start, so it covers whatever cards containerList
        // already holds and skips the filters, which do not exist yet.
        ShowPanel();
    }

    void Start()
    {
        // The cards must exist before BuildFilters, so that its first RefreshFilters counts and
        // filters them.
        SpawnContainers();
        BuildFilters();
        ShowPanel();
    }

    private void SpawnContainers()
    {
        // Hiding the template keeps it out of the grid; its clones copy that inactive state until
        // they are activated below.
        containerPrefab.gameObject.SetActive(false);
        foreach (RelicDisplayContainer rdc in containerList)
        {
            if (rdc)
                Destroy(rdc.gameObject);
        }

        containerList = new List<RelicDisplayContainer>();
        // One card per relic data asset, each set with count 1.
        foreach (RelicDataSO rd in RelicManager.instance.GetRelicDataSOs().ToArray())
        {
            RelicDisplayContainer rdc = Instantiate(containerPrefab, containerPrefab.transform.parent);
            rdc.gameObject.SetActive(true);
            rdc.SetRelicDataAndCount(rd, 1);
            containerList.Add(rdc);
        }

        // Four passes move each rarity group to the end in turn. The final sibling order is normal
        // (and any rarity not handled here) first, then rare, advanced, myth and legend, each
        // group in creation order. Changing the order of the passes changes the grid order.
        foreach (RelicDisplayContainer rdc in containerList)
        {
            if (rdc.currentRelicDataSO.thisStuffRarity == StuffRarity.rare)
            {
                rdc.transform.SetAsLastSibling();
            }
        }

        foreach (RelicDisplayContainer rdc in containerList)
        {
            if (rdc.currentRelicDataSO.thisStuffRarity == StuffRarity.advanced)
            {
                rdc.transform.SetAsLastSibling();
            }
        }

        foreach (RelicDisplayContainer rdc in containerList)
        {
            if (rdc.currentRelicDataSO.thisStuffRarity == StuffRarity.myth)
            {
                rdc.transform.SetAsLastSibling();
            }
        }

        foreach (RelicDisplayContainer rdc in containerList)
        {
            if (rdc.currentRelicDataSO.thisStuffRarity == StuffRarity.legend)
            {
                rdc.transform.SetAsLastSibling();
            }
        }
    }

    public void ShowPanel()
    {
        // Each card refreshes its own display first; RefreshFilters then decides which cards stay
        // active.
        foreach (RelicDisplayContainer rdc in containerList)
        {
            rdc.ShowContainer();
        }

        RefreshFilters();

        // Shows "BAN:", a line break, then e.g. 3/10.
        banRelicCountText.text =
            "BAN: \n" + GameFileManager.instance.currentGameFile.banRelicList.Count.ToString() + "/" +
            banCountMax.ToString() + "";
    }

    public bool HasBanRelicCount()
    {
        // True while another relic may be banned; with banCountMax 0 it is always false.
        return GameFileManager.instance.currentGameFile.banRelicList.Count < banCountMax;
    }

    private static bool Chinese
    {
        get
        {
            // Falls back to Chinese labels when no LocalizationManager exists; simplified and
            // traditional Chinese share the same strings.
            return !LocalizationManager.Instance || LocalizationManager.Instance.CurrentLang == Lang.zh ||
                   LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        }
    }

    private void BuildFilters()
    {
        // Guards against a second build, which would otherwise wrap the scroll view in another
        // container and add six more buttons.
        if (filters.Count > 0)
            return;

        // The true argument also finds a ScrollRect on an inactive object, so the search works
        // while the panel is hidden.
        relicScroll = containerPrefab.GetComponentInParent<ScrollRect>(true);
        // Without a scroll view, filters stays empty and the panel keeps its plain layout.
        if (!relicScroll || !relicScroll.viewport)
            return;

        var root = (RectTransform)relicScroll.transform;
        // The new container takes the scroll view's place in the hierarchy. It copies the anchors,
        // pivot, size, position, scale, rotation and sibling index, so the surrounding layout is
        // unchanged.
        var split = new GameObject("Library columns", typeof(RectTransform));
        var splitR = (RectTransform)split.transform;
        splitR.SetParent(root.parent, false);
        splitR.SetSiblingIndex(root.GetSiblingIndex());
        splitR.anchorMin = root.anchorMin;
        splitR.anchorMax = root.anchorMax;
        splitR.pivot = root.pivot;
        splitR.sizeDelta = root.sizeDelta;
        splitR.anchoredPosition3D = root.anchoredPosition3D;
        splitR.localScale = root.localScale;
        splitR.localRotation = root.localRotation;
        // The scroll view then fills the container except for a 254-unit strip on the left, where
        // the 218-wide filter panel sits from x 12 to 230.
        root.SetParent(splitR, false);
        root.localScale = Vector3.one;
        root.localRotation = Quaternion.identity;
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.offsetMin = new Vector2(254f, 0f);
        root.offsetMax = Vector2.zero;

        relicGrid = relicScroll.content.GetComponent<GridLayoutGroup>();
        if (relicGrid)
        {
            // Four fixed columns; RefreshGridWidth derives the cell width from this same padding
            // and spacing.
            relicGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            relicGrid.constraintCount = 4;
            relicGrid.childAlignment = TextAnchor.UpperLeft;
            relicGrid.padding = new RectOffset(18, 18, 50, 45);
            relicGrid.spacing = new Vector2(18f, 90f);
        }

        var content = relicScroll.content;
        // The content stretches across the top and grows downward: the fitter sets its height to
        // the grid's preferred height, and that height sets the scroll range.
        content.anchorMin = new Vector2(0f, 1f);
        content.anchorMax = Vector2.one;
        content.pivot = new Vector2(0.5f, 1f);
        content.sizeDelta = Vector2.zero;
        var fitter = content.GetComponent<ContentSizeFitter>();
        if (!fitter)
            fitter = content.gameObject.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        // Vertical-only scrolling that stops at the ends.
        relicScroll.horizontal = false;
        relicScroll.movementType = ScrollRect.MovementType.Clamped;
        relicScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        // The built-in scrollbars are hidden, and the horizontal one is also detached from the
        // ScrollRect.
        if (relicScroll.verticalScrollbar)
            relicScroll.verticalScrollbar.gameObject.SetActive(false);
        if (relicScroll.horizontalScrollbar)
            relicScroll.horizontalScrollbar.gameObject.SetActive(false);
        relicScroll.horizontalScrollbar = null;
        relicScroll.viewport.anchorMin = Vector2.zero;
        relicScroll.viewport.anchorMax = Vector2.one;
        relicScroll.viewport.offsetMin = Vector2.zero;
        // Pulls the viewport's right edge in by 28 units before ReportLogScrollbar.Attach runs.
        relicScroll.viewport.offsetMax = new Vector2(-28f, 0f);
        ReportLogScrollbar.Attach(relicScroll);

        var panel = new GameObject("Relic rarity filters",
            typeof(RectTransform), typeof(Image));
        var panelR = (RectTransform)panel.transform;
        panelR.SetParent(splitR, false);
        panelR.anchorMin = new Vector2(0f, 0.5f);
        panelR.anchorMax = new Vector2(0f, 0.5f);
        panelR.pivot = new Vector2(0f, 0.5f);
        panelR.anchoredPosition = new Vector2(12f, 0f);
        panelR.sizeDelta = new Vector2(218f, 560f);
        panel.GetComponent<Image>().color = new Color(0.025f, 0.065f, 0.1f, 0.96f);

        // The inclusive bound gives one more button than filterRarities has entries: six buttons,
        // where button i selects i - 1 and -1 means all. Their positions step down 90 units from y
        // 225 to -225, centred in the 560-high panel; buttons are 76 high, leaving 14-unit gaps.
        for (int i = 0; i <= filterRarities.Length; i++)
        {
            // Copied on each pass because the lambda would otherwise capture the single loop
            // variable i and see its final value.
            int selection = i - 1;
            var position = new Vector2(0f, 225 - i * 90);
            filters.Add(new CatalogFilterButton(panelR, banRelicCountText.font, position, () =>
            {
                selectedRarity = selection;
                RefreshFilters();
                // Forces a layout pass so the content already has its filtered height when the
                // scroll is stopped and reset to the top (normalized position 1).
                Canvas.ForceUpdateCanvases();
                relicScroll.StopMovement();
                relicScroll.verticalNormalizedPosition = 1f;
            }));
        }

        // Styles the buttons once, then forces a layout pass so the viewport has its new width
        // when the grid cells are first sized.
        RefreshFilters();
        Canvas.ForceUpdateCanvases();
        RefreshGridWidth();
    }

    private void LateUpdate()
    {
        // Runs every frame, but RefreshGridWidth returns early unless the viewport width has
        // changed.
        RefreshGridWidth();
    }

    private void RefreshGridWidth()
    {
        if (!relicGrid || !relicScroll || !relicScroll.viewport)
            return;
        float viewportWidth = relicScroll.viewport.rect.width;
        // Zero width means layout has not run yet. Changes under 0.1 units are ignored, so a
        // steady width causes no rebuild.
        if (viewportWidth <= 0f || Mathf.Abs(viewportWidth - lastGridWidth) < 0.1f)
            return;

        lastGridWidth = viewportWidth;
        // Splits the width left after padding and the three gaps among four columns. For example,
        // a 1000-wide viewport gives (1000 - 36 - 54) / 4 = 227.5, floored to 227. The cell height
        // is kept, and the width never drops below 1.
        float cellWidth = Mathf.Floor((viewportWidth - relicGrid.padding.horizontal -
            relicGrid.spacing.x * 3f) / 4f);
        relicGrid.cellSize = new Vector2(Mathf.Max(1f, cellWidth), relicGrid.cellSize.y);
        LayoutRebuilder.MarkLayoutForRebuild(relicScroll.content);
    }

    private void RefreshFilters()
    {
        if (filters.Count == 0)
            return;

        // Index 0 is All; indices 1 to 5 follow filterRarities, matching the button order.
        string[] names = Chinese
            ? new[] { "全部", "普通", "稀有", "高级", "神话", "传说" }
            : new[] { "All", "Common", "Rare", "Advanced", "Mythic", "Legendary" };
        int[] counts = new int[names.Length];
        // Counts include hidden cards, so each badge shows its rarity's total whatever is
        // selected. Cards without data are skipped and keep their current active state.
        foreach (RelicDisplayContainer card in containerList)
        {
            if (!card || !card.currentRelicDataSO)
                continue;
            StuffRarity rarity = card.currentRelicDataSO.thisStuffRarity;
            // counts[0] counts every card that has data; a rarity outside filterRarities adds only
            // to this total.
            counts[0]++;
            for (int i = 0; i < filterRarities.Length; i++)
                if (filterRarities[i] == rarity)
                    counts[i + 1]++;
            // Cards of a rarity not in filterRarities stay visible only under All.
            card.gameObject.SetActive(selectedRarity < 0 || rarity == filterRarities[selectedRarity]);
        }

        for (int i = 0; i < filters.Count; i++)
        {
            // All uses white; each other button takes its rarity's outline color.
            Color accent = i == 0 ? Color.white : RelicRarityOutline.ForRarity(filterRarities[i - 1]);
            bool selected = selectedRarity == i - 1;
            filters[i].Refresh(names[i], counts[i], accent, selected, Chinese);
        }
        // Marks the content so the grid and fitter recompute after cards were shown or hidden.
        if (relicScroll && relicScroll.content)
            LayoutRebuilder.MarkLayoutForRebuild(relicScroll.content);
    }
}

/// <summary>
/// Draws a filter button's background as flat quads in the rect's local space, tinted by accent.
/// Refresh sets accent and selected, then marks the vertices dirty so this mesh is rebuilt. The
/// selected state raises the alphas and adds a white frame.
/// </summary>
public sealed class RelicFilterPlate : MaskableGraphic
{
    public Color accent;
    public bool selected;

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        Rect r = rectTransform.rect;
        // With the default centred pivot, y 0 is the middle, so this tint covers the upper half up
        // to 7 units below the top; its alpha is .22 when selected and .12 otherwise.
        Quad(mesh, new Rect(r.xMin + 12f, 0f, r.width - 24f, r.height * .5f - 7f), new Color(accent.r, accent.g, accent.b, selected ? .22f : .12f));
        Quad(mesh, new Rect(r.xMin + 16f, r.yMax - 6f, r.width - 32f, 2f), new Color(accent.r, accent.g, accent.b, selected ? 1f : .5f));
        Quad(mesh, new Rect(r.xMin + 16f, r.yMin + 5f, r.width - 32f, 2f), new Color(0f, 0f, 0f, .5f));
        // Three 6x3 ticks, 10 units apart, near the bottom-right corner, the first starting 44
        // units from the right edge.
        for (int i = 0; i < 3; i++)
            Quad(mesh, new Rect(r.xMax - 44f + i * 10, r.yMin + 9f, 6f, 3f), new Color(accent.r, accent.g, accent.b, selected ? .9f : .28f));
        if (selected)
        {
            // White frame bars inset 10 units: left 5 wide, right 4 wide, top and bottom 3 high.
            Quad(mesh, new Rect(r.xMin + 1f, r.yMin + 10f, 5f, r.height - 20f), Color.white);
            Quad(mesh, new Rect(r.xMax - 5f, r.yMin + 10f, 4f, r.height - 20f), Color.white);
            Quad(mesh, new Rect(r.xMin + 10f, r.yMax - 3f, r.width - 20f, 3f), Color.white);
            Quad(mesh, new Rect(r.xMin + 10f, r.yMin, r.width - 20f, 3f), Color.white);
        }
    }

    /// <summary>
    /// Appends one rectangle as two triangles. Indices start at the current vertex count, so
    /// successive quads share one mesh. Vertices go bottom-left, top-left, top-right, bottom-right.
    /// </summary>
    private static void Quad(VertexHelper mesh, Rect r, Color color)
    {
        int i = mesh.currentVertCount;
        mesh.AddVert(new Vector2(r.xMin, r.yMin), color, Vector2.zero);
        mesh.AddVert(new Vector2(r.xMin, r.yMax), color, Vector2.zero);
        mesh.AddVert(new Vector2(r.xMax, r.yMax), color, Vector2.zero);
        mesh.AddVert(new Vector2(r.xMax, r.yMin), color, Vector2.zero);
        mesh.AddTriangle(i, i + 1, i + 2);
        mesh.AddTriangle(i, i + 2, i + 3);
    }
}

/// <summary>
/// Builds one filter button under the given parent and restyles it through Refresh. Children are
/// added in draw order, so later ones render on top: plate, outline, marker, label, status text,
/// then count badge.
/// </summary>
public sealed class CatalogFilterButton
{
    private Button button;
    private Text label;
    private Text status;
    private Text count;
    private Image marker;
    private RelicFilterPlate plate;
    private RelicRarityOutline outline;

    public CatalogFilterButton(Transform parent, Font font, Vector2 position, System.Action clicked)
    {
        var root = new GameObject("Catalog filter", typeof(RectTransform), typeof(Image), typeof(Button));
        var rect = (RectTransform)root.transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(198f, 76f);
        rect.anchoredPosition = position;

        button = root.GetComponent<Button>();
        // The root Image is the click target; the plate, marker, texts and badge turn off
        // raycastTarget so clicks reach it.
        button.targetGraphic = root.GetComponent<Image>();
        button.transition = Selectable.Transition.ColorTint;
        ColorBlock colors = button.colors;
        colors.normalColor = Color.white;
        // Components above 1 brighten the tint on hover; pressing darkens it to 70%.
        colors.highlightedColor = new Color(1.22f, 1.22f, 1.22f);
        colors.pressedColor = new Color(0.7f, 0.7f, 0.7f);
        colors.selectedColor = Color.white;
        colors.fadeDuration = 0.12f;
        button.colors = colors;

        var plateObject = new GameObject("Rarity plate", typeof(RectTransform), typeof(CanvasRenderer), typeof(RelicFilterPlate));
        var plateRect = (RectTransform)plateObject.transform;
        plateRect.SetParent(rect, false);
        plateRect.anchorMin = Vector2.zero;
        plateRect.anchorMax = Vector2.one;
        plateRect.offsetMin = plateRect.offsetMax = Vector2.zero;
        plate = plateObject.GetComponent<RelicFilterPlate>();
        plate.raycastTarget = false;
        outline = RelicRarityOutline.Create(rect, Color.white);

        var markerObject = new GameObject("Selected marker", typeof(RectTransform), typeof(Image));
        marker = markerObject.GetComponent<Image>();
        marker.raycastTarget = false;
        var markerRect = (RectTransform)markerObject.transform;
        markerRect.SetParent(rect, false);
        markerRect.anchorMin = new Vector2(0f, 0f);
        markerRect.anchorMax = new Vector2(0f, 1f);
        markerRect.pivot = new Vector2(0f, 0.5f);
        markerRect.offsetMin = new Vector2(5f, 10f);
        markerRect.offsetMax = new Vector2(11f, -10f);

        button.onClick.AddListener(() => clicked());

        var labelObject = new GameObject("Label", typeof(RectTransform), typeof(Text));
        var labelRect = (RectTransform)labelObject.transform;
        labelRect.SetParent(rect, false);
        // Shifted 17 units left of centre to clear the count badge, which spans x 47 to 91. Best
        // fit shrinks long names from size 27 down to 18.
        labelRect.sizeDelta = new Vector2(119f, 64f);
        labelRect.anchoredPosition = new Vector2(-17f, 0f);
        label = labelObject.GetComponent<Text>();
        label.font = font;
        label.fontSize = 27;
        label.alignment = TextAnchor.MiddleCenter;
        label.raycastTarget = false;
        label.resizeTextForBestFit = true;
        label.resizeTextMinSize = 18;
        label.resizeTextMaxSize = 27;

        var statusObject = new GameObject("Selection status", typeof(RectTransform), typeof(Text));
        var statusRect = (RectTransform)statusObject.transform;
        statusRect.SetParent(rect, false);
        statusRect.sizeDelta = new Vector2(119f, 22f);
        // Sits under the label; Refresh shows it only when the button is selected and then lifts
        // the label 10 units to make room.
        statusRect.anchoredPosition = new Vector2(-17f, -20f);
        status = statusObject.GetComponent<Text>();
        status.font = label.font;
        status.fontSize = 16;
        status.fontStyle = FontStyle.Bold;
        status.color = Color.white;
        status.alignment = TextAnchor.MiddleCenter;
        status.raycastTarget = false;
        var statusShadow = statusObject.AddComponent<Shadow>();
        statusShadow.effectColor = new Color(0f, 0f, 0f, .9f);
        statusShadow.effectDistance = new Vector2(0f, -1f);

        var countBackdrop = new GameObject("Count badge", typeof(RectTransform), typeof(Image));
        var countBackdropRect = (RectTransform)countBackdrop.transform;
        countBackdropRect.SetParent(rect, false);
        countBackdropRect.sizeDelta = new Vector2(44f, 38f);
        countBackdropRect.anchoredPosition = new Vector2(69f, 0f);
        countBackdrop.GetComponent<Image>().color = new Color(.015f, .025f, .045f, .85f);
        countBackdrop.GetComponent<Image>().raycastTarget = false;
        var countObject = new GameObject("Count", typeof(RectTransform), typeof(Text));
        var countRect = (RectTransform)countObject.transform;
        countRect.SetParent(countBackdropRect, false);
        countRect.sizeDelta = new Vector2(42f, 36f);
        count = countObject.GetComponent<Text>();
        count.font = label.font;
        count.fontSize = 23;
        count.alignment = TextAnchor.MiddleCenter;
        count.fontStyle = FontStyle.Bold;
        count.raycastTarget = false;
    }

    /// <summary>
    /// Applies the name, count and accent color. Selection lifts the label, shows the status line,
    /// scales the button by 1.04 and strengthens the plate, outline, marker and background.
    /// </summary>
    public void Refresh(string name, int quantity, Color color, bool selected, bool chinese)
    {
        label.text = name;
        label.rectTransform.anchoredPosition = new Vector2(-17f, selected ? 10 : 0);
        status.text = chinese ? "已选中" : "SELECTED";
        status.gameObject.SetActive(selected);
        button.transform.localScale = Vector3.one * (selected ? 1.04f : 1f);
        label.color = Color.Lerp(color, Color.white, .25f);
        count.text = quantity.ToString();
        count.color = color;
        plate.accent = color;
        plate.selected = selected;
        // Makes the plate rebuild its mesh with the new accent and selection; without it the old
        // mesh stays.
        plate.SetVerticesDirty();
        label.fontStyle = selected ? FontStyle.Bold : FontStyle.Normal;
        outline.color = selected ? Color.white : new Color(color.r, color.g, color.b, .22f);
        outline.gameObject.SetActive(true);
        marker.color = color;
        marker.gameObject.SetActive(true);
        // Multiplying a Color scales alpha too, so an unselected marker is at 65% in both color
        // and opacity.
        marker.color = color * (selected ? 1f : .65f);
        // A dark base blended 60% toward the accent when selected, 13% otherwise.
        button.GetComponent<Image>().color = selected
            ? Color.Lerp(new Color(.025f, .045f, .07f), color, .6f)
            : Color.Lerp(new Color(.015f, .025f, .045f), color, .13f);
    }
}
