/*
 * Shows the player's relics as one container per entry of RelicManager's relic list and, in the
 * in-battle variant, turns itself into a clamped vertical scroll view with a column grid, a
 * scrollbar and a heading that counts kinds and items. SpawnContainers is the entry point: it
 * first runs ConfigureBattleLayout, which builds the scroll view only once and only for the
 * in-battle prefab type, then replaces all containers. Trigger notifications reach the panel
 * through the static instance and are collected in a set, and LateUpdate plays each matching
 * container's feedback once and empties the set. LateUpdate also recomputes columns and height
 * whenever the panel width changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RelicDisplayPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points here, so the most recently
    /// awakened panel receives notifications.
    /// </summary>
    public static RelicDisplayPanel instance;
    public RelicDisplayContainer containerPrefab;
    public List<RelicDisplayContainer> containerList;
    public HorizontalLayoutGroup horizontalLayoutGroup;  // 水平布局组件
    /// <summary>
    /// Non-null only after the battle layout has been built, and used throughout as the "battle
    /// mode" flag.
    /// </summary>
    RectTransform scrollContent;
    GridLayoutGroup battleGrid;
    float lastWidth;
    Text relicHeading;
    Scrollbar visibleScrollbar;
    public float containerDistance = 150;
    public bool needSort = true;
    /// <summary>
    /// A set, so several triggers of the same relic within one frame produce a single feedback.
    /// </summary>
    readonly HashSet<RelicDataSO> pendingTriggers = new();

    /// <summary>
    /// Dropped when there is no panel, the panel is inactive or data is null, so triggers while
    /// hidden never play later.
    /// </summary>
    public static void NotifyTriggered(RelicDataSO data)
    {
        if (instance && instance.isActiveAndEnabled && data)
        {
            instance.pendingTriggers.Add(data);
        }
    }

    public static void NotifyTriggered(Outpost4.Relics.RelicInstance relic)
    {
        if (relic == null)
        {
            return;
        }

        // Temporary relics are shown through a modular relic looked up by key, "blueprint" when
        // this is the manager's BlueprintRelic and "copyJoker" otherwise; a failed lookup passes
        // null, which the other overload ignores.
        if (relic.IsTemporary && RelicManager.instance)
        {
            NotifyTriggered(RelicManager.instance.GetModularRelic(RelicManager.instance.BlueprintRelic == relic ? "blueprint" : "copyJoker")?.Data);
            return;
        }

        NotifyTriggered(relic.Data);
    }

    /// <summary>
    /// Puts a 16-unit track on the right edge, 2 units in and 6 short at top and bottom, with a
    /// handle filling it; AutoHide hides it while the content fits. The heading is parented to
    /// root's parent and uses the title canvas font, so GameManager.instance must exist.
    /// </summary>
    void BuildScrollIndicator(RectTransform root, ScrollRect scroll)
    {
        GameObject trackObject = new GameObject("Relic scrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
        trackObject.transform.SetParent(root, false);
        RectTransform track = (RectTransform)trackObject.transform;
        track.anchorMin = new Vector2(1, 0);
        track.anchorMax = Vector2.one;
        track.pivot = new Vector2(1, 0.5f);
        track.sizeDelta = new Vector2(16, -12);
        track.anchoredPosition = new Vector2(-2, 0);
        trackObject.GetComponent<Image>().color = new Color(0.1f, 0.2f, 0.25f, 0.8f);

        GameObject handleObject = new GameObject("Handle", typeof(RectTransform), typeof(Image));
        handleObject.transform.SetParent(track, false);
        RectTransform handle = (RectTransform)handleObject.transform;
        handle.anchorMin = Vector2.zero;
        handle.anchorMax = Vector2.one;
        handle.offsetMin = handle.offsetMax = Vector2.zero;
        Image handleImage = handleObject.GetComponent<Image>();
        handleImage.color = new Color(0.35f, 0.85f, 0.95f, 0.95f);
        visibleScrollbar = trackObject.GetComponent<Scrollbar>();
        visibleScrollbar.handleRect = handle;
        visibleScrollbar.targetGraphic = handleImage;
        visibleScrollbar.direction = Scrollbar.Direction.BottomToTop;
        scroll.verticalScrollbar = visibleScrollbar;
        scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

        GameObject headingObject = new GameObject("Owned relic count", typeof(RectTransform), typeof(Text));
        headingObject.transform.SetParent(root.parent, false);
        RectTransform heading = (RectTransform)headingObject.transform;
        heading.anchorMax = heading.anchorMin = new Vector2(0, 1);
        heading.pivot = new Vector2(0, 1);
        heading.anchoredPosition = new Vector2(12, -2);
        heading.sizeDelta = new Vector2(root.rect.width, 26);
        relicHeading = headingObject.GetComponent<Text>();
        relicHeading.font = GameManager.instance.titleCanvas.versionText.font;
        relicHeading.fontSize = 20;
        relicHeading.color = Color.white;
        relicHeading.alignment = TextAnchor.MiddleLeft;
        relicHeading.raycastTarget = false;

        // Top pivot plus the -30 offset moves the viewport down under the 26-unit heading.
        root.pivot = new Vector2(0.5f, 1);
        root.anchoredPosition = new Vector2(root.anchoredPosition.x, -30);
    }

    /// <summary>
    /// Height follows the grid: 12+12 padding, 64 per row and 28 between rows. With 10 relics in 4
    /// columns, rows = 3 and desired = 24 + 192 + 56 = 272, then clamped between 190 and half the
    /// parent height minus 110 (460 without a parent).
    /// </summary>
    void FitRelicHeight()
    {
        if (!battleGrid)
        {
            return;
        }

        RectTransform rect = (RectTransform)transform;
        RectTransform parent = rect.parent as RectTransform;
        int count = containerList == null ? 0 : containerList.Count;
        // Max(1, …) keeps the division valid before columns are computed.
        int rows = Mathf.CeilToInt(count / (float)Mathf.Max(1, battleGrid.constraintCount));
        float desired = 24 + rows * 64 + Mathf.Max(0, rows - 1) * 28;
        float maxHeight = parent ? Mathf.Max(190, parent.rect.height * 0.5f - 110) : 460;
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Clamp(desired, 190, maxHeight));
        if (relicHeading)
        {
            // Both Chinese variants share the Chinese text.
            bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
            int owned = 0;
            if (containerList != null)
                foreach (RelicDisplayContainer item in containerList)
                    if (item)
                        owned += item.relicWithCount.relicDataSOCount;
            relicHeading.text = zh
                ? "遗物 " + count + " 种 / " + owned + " 件"
                : "RELICS: " + count + " types / " + owned + " items";
            // Desired exceeds the applied height only when the maximum clamped it, so the scroll
            // hint appears exactly when rows are hidden.
            if (desired > rect.rect.height)
                relicHeading.text += zh ? " · 滚轮或拖动查看全部" : " · Scroll to view all";
        }
    }

    /// <summary>
    /// The heading lives under the parent, not this object, so its visibility and destruction must
    /// be handled by hand here and below.
    /// </summary>
    void OnEnable()
    {
        if (relicHeading)
            relicHeading.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        // Clears queued triggers so stale feedback does not play on re-enable.
        pendingTriggers.Clear();
        if (relicHeading)
            relicHeading.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
        if (relicHeading)
            Destroy(relicHeading.gameObject);
    }

    /// <summary>
    /// Existing layout groups are disabled so they do not position the new content; the clear Image
    /// with raycasts on lets drags and the wheel work over empty areas, and RectMask2D clips rows
    /// outside the viewport.
    /// </summary>
    void ConfigureBattleLayout()
    {
        if (scrollContent || !containerPrefab || containerPrefab.thisContainerType != RelicDisplayContainer.ContainerType.InBattleRelicDisplayPanel)
        {
            return;
        }

        foreach (LayoutGroup layout in GetComponents<LayoutGroup>())
            layout.enabled = false;
        RectTransform viewport = (RectTransform)transform;
        if (!GetComponent<RectMask2D>())
            gameObject.AddComponent<RectMask2D>();
        Image background = GetComponent<Image>();
        if (!background)
            background = gameObject.AddComponent<Image>();
        background.color = Color.clear;
        background.raycastTarget = true;

        // Content is top-anchored and stretches horizontally; its height comes from the fitter.
        // The 32 right padding leaves room for the 16-unit scrollbar.
        GameObject contentObject = new GameObject("Battle relic rows", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
        scrollContent = contentObject.GetComponent<RectTransform>();
        scrollContent.SetParent(viewport, false);
        scrollContent.anchorMin = new Vector2(0, 1);
        scrollContent.anchorMax = Vector2.one;
        scrollContent.pivot = new Vector2(0.5f, 1);
        scrollContent.sizeDelta = Vector2.zero;
        battleGrid = contentObject.GetComponent<GridLayoutGroup>();
        battleGrid.cellSize = new Vector2(64, 64);
        battleGrid.spacing = new Vector2(28, 28);
        battleGrid.padding = new RectOffset(12, 32, 12, 12);
        battleGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        contentObject.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        ScrollRect scroll = GetComponent<ScrollRect>();
        if (!scroll)
            scroll = gameObject.AddComponent<ScrollRect>();
        scroll.viewport = viewport;
        scroll.content = scrollContent;
        scroll.horizontal = false;
        scroll.vertical = true;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        scroll.scrollSensitivity = 48;  // 鼠标滚轮速度
        BuildScrollIndicator(viewport, scroll);
        UpdateColumns();
    }

    void LateUpdate()
    {
        if (battleGrid && !Mathf.Approximately(lastWidth, ((RectTransform)transform).rect.width))
        {
            UpdateColumns();
        }

        if (pendingTriggers.Count == 0)
        {
            return;
        }

        // Destroyed containers compare false and are skipped.
        if (containerList != null)
        {
            foreach (RelicDisplayContainer container in containerList)
            {
                if (container && container.currentRelicDataSO && pendingTriggers.Contains(container.currentRelicDataSO))
                {
                    container.PlayTriggerFeedback();
                }
            }
        }

        pendingTriggers.Clear();
    }

    /// <summary>
    /// n columns need n cells and n-1 gaps, hence the extra +28: width 400 gives (400 - 44 + 28) /
    /// 92 = 4.17, so 4 columns, never fewer than 1.
    /// </summary>
    void UpdateColumns()
    {
        lastWidth = ((RectTransform)transform).rect.width;
        battleGrid.constraintCount = Mathf.Max(1, Mathf.FloorToInt((lastWidth - 12 - 32 + 28) / (64 + 28)));
        FitRelicHeight();
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        SpawnContainers();
    }
    /// <summary>
    /// Public, so it can be called again to refresh; the scroll position is saved first so a
    /// rebuild keeps the view, with 1 (top) when not in battle mode.
    /// </summary>
    public void SpawnContainers()
    {
        ConfigureBattleLayout();
        float oldScrollPosition = scrollContent ? GetComponent<ScrollRect>().verticalNormalizedPosition : 1;
        // Hiding the template means clones start inactive until their data is set.
        containerPrefab.gameObject.SetActive(false);
        // 销毁之前可能已经生成的containers
        foreach (RelicDisplayContainer container in containerList)
        {
            if (container)
            {
                // Destroy is deferred to the end of the frame, so deactivating removes old
                // containers from layout and view immediately.
                container.gameObject.SetActive(false);
                Destroy(container.gameObject);
            }
        }

        containerList = new List<RelicDisplayContainer>();
        foreach (var item in RelicManager.instance.relicWithCountList)
        {
            RelicDisplayContainer relicDisplayContainer = Instantiate(containerPrefab, scrollContent ? scrollContent : transform);
            // 52 fits the icon inside the 64-unit grid cell and must be set before
            // SetRelicWithCount.
            if (scrollContent)
                relicDisplayContainer.iconSize = 52;
            relicDisplayContainer.SetRelicWithCount(item);
            // 设置container是否为激活状态
            relicDisplayContainer.gameObject.SetActive(true);
            containerList.Add(relicDisplayContainer);
            // Moves the count label to the cell's top-right corner, sized for the smaller cell.
            if (scrollContent && relicDisplayContainer.countText)
            {
                RectTransform countRect = relicDisplayContainer.countText.rectTransform;
                countRect.anchorMin = countRect.anchorMax = Vector2.one;
                countRect.pivot = Vector2.one;
                countRect.anchoredPosition = new Vector2(-2, -2);
                countRect.sizeDelta = new Vector2(32, 22);
                relicDisplayContainer.countText.fontSize = 18;
                relicDisplayContainer.countText.alignment = TextAnchor.UpperRight;
            }
        }

        if (scrollContent)
        {
            FitRelicHeight();
            // The content size must be current before restoring the normalized position, or it
            // would apply to the old height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);
            GetComponent<ScrollRect>().verticalNormalizedPosition = oldScrollPosition;
        }
    }

    /// <summary>
    /// Adds a grid offset to each container's current position, six per row going down: index 7
    /// gives x = 1, y = 1, so (150, -150) with the default distance.
    /// </summary>
    void SortContainers()
    {
        if (!needSort)
        {
            return;
        }

        int x = 0, y = 0;

        for (int i = 0; i < containerList.Count; i++)
        {
            containerList[i].transform.position += new Vector3(x, -y, 0) * containerDistance;
            x++;
            if (x >= 6)
            {
                x = 0;
                y++;
            }
        }
    }
}
