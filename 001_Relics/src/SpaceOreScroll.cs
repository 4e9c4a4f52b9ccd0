/*
 * Turns the money panel into a fixed-width scrollable ore list pinned near the canvas's top-right
 * corner. Awake turns off the panel's own layout components and builds a masked viewport, a
 * content rect, a ScrollRect, a scrollbar and a toggle button. Refresh moves the panel's ore rows
 * into the content and stacks the visible ones 64 px apart. On the title screen every ore row
 * shows; in play only gold rows show unless the list is expanded. LateUpdate refits the panel
 * every frame and collapses it when the game moves between title and play.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpaceOreScroll : MonoBehaviour {
    MoneyPanel panel;
    RectTransform root, content, viewport, canvasRect;
    ScrollRect scroll;
    RectTransform toggleRect;
    Text toggleLabel;
    bool expanded;
    bool inGame;
    int visibleRows;
    /// <summary>
    /// True when a GameManager exists and its state is not Title.
    /// </summary>
    bool IsInGame => GameManager.instance && GameManager.instance.thisGameState != GameManager.GameState.Title;

    public bool ContainsPointer() {
        var canvas = GetComponentInParent<Canvas>();
        // Overlay canvases need a null camera for RectTransformUtility; other render modes pass
        // the canvas camera.
        return isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint (root, Input.mousePosition, canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null);
    }

    void Awake () {
        panel = GetComponent<MoneyPanel>();
        root = (RectTransform) transform;
        canvasRect = (RectTransform) GetComponentInParent<Canvas>().rootCanvas.transform;
        // Disabled so they do not override the size and positions set by hand in Fit and Refresh.
        foreach (var layout in GetComponents<LayoutGroup>()) layout.enabled = false;
        foreach (var fitter in GetComponents<ContentSizeFitter>()) fitter.enabled = false;
        // A separate panel image is hidden; this object's Image becomes the background instead.
        if (panel.panelImage && panel.panelImage.gameObject != gameObject) panel.panelImage.gameObject.SetActive (false);

        var image = GetComponent<Image>(); if (!image) image = gameObject.AddComponent<Image>();
        image.enabled = true;
        image.color = new Color (.025f, .045f, .065f, .96f);
        image.raycastTarget = true;

        viewport = NewRect ("Ore viewport", root);
        viewport.anchorMin = Vector2.zero; viewport.anchorMax = Vector2.one;
        // The 20 px right inset leaves room for the scrollbar; Refresh later changes the bottom
        // inset.
        viewport.offsetMin = new Vector2 (8f, 10f); viewport.offsetMax = new Vector2 (-20f, -10f);
        viewport.gameObject.AddComponent<RectMask2D>();

        content = NewRect ("Ore rows", viewport);
        content.anchorMin = new Vector2 (0f, 1f); content.anchorMax = Vector2.one;
        // Anchored and pivoted at the top, so content grows downward and position zero shows the
        // first row.
        content.pivot = new Vector2 (.5f, 1f); content.anchoredPosition = Vector2.zero;

        scroll = gameObject.AddComponent<ScrollRect>();
        scroll.viewport = viewport; scroll.content = content; scroll.horizontal = false; scroll.vertical = true;
        // The low deceleration rate makes scroll inertia die out quickly.
        scroll.movementType = ScrollRect.MovementType.Elastic; scroll.scrollSensitivity = 35f; scroll.decelerationRate = .08f;

        var bar = NewRect ("Ore scrollbar", root);
        bar.anchorMin = new Vector2 (1f, 0f); bar.anchorMax = Vector2.one;
        bar.offsetMin = new Vector2 (-12f, 12f); bar.offsetMax = new Vector2 (-5f, -12f);
        bar.gameObject.AddComponent<Image>().color = new Color (.12f, .2f, .25f, 1f);
        var handle = NewRect ("Handle", bar);
        handle.anchorMin = Vector2.zero; handle.anchorMax = Vector2.one;
        handle.offsetMin = handle.offsetMax = Vector2.zero;
        var handleImage = handle.gameObject.AddComponent<Image>();
        handleImage.color = new Color (.35f, .8f, .9f, .9f);
        var scrollbar = bar.gameObject.AddComponent<Scrollbar>();
        scrollbar.handleRect = handle; scrollbar.targetGraphic = handleImage; scrollbar.direction = Scrollbar.Direction.BottomToTop;
        scroll.verticalScrollbar = scrollbar; scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

        toggleRect = NewRect ("Toggle other ores", root);
        toggleRect.anchorMin = toggleRect.anchorMax = new Vector2 (.5f, 0f);
        toggleRect.pivot = new Vector2 (.5f, 0f); toggleRect.anchoredPosition = new Vector2 (0f, 6f);
        toggleRect.sizeDelta = new Vector2 (210f, 42f);
        var toggleImage = toggleRect.gameObject.AddComponent<Image>();
        toggleImage.color = new Color (.08f, .2f, .26f, 1f);
        var toggleButton = toggleRect.gameObject.AddComponent<Button>();
        toggleButton.targetGraphic = toggleImage;
        toggleButton.onClick.AddListener (ToggleOtherOres);
        var label = NewRect ("Label", toggleRect); label.anchorMin = Vector2.zero; label.anchorMax = Vector2.one;
        label.offsetMin = label.offsetMax = Vector2.zero;
        toggleLabel = label.gameObject.AddComponent<Text>();
        toggleLabel.font = panel.oreCountContainerPrefab.countText.font;
        toggleLabel.fontSize = 20;
        toggleLabel.alignment = TextAnchor.MiddleCenter;
        toggleLabel.color = new Color (.7f, .94f, 1f);
        toggleLabel.raycastTarget = false;
        // Set before Refresh so its first comparison sees no change in state.
        inGame = IsInGame;

        Refresh();
        Fit();
    }

    void OnEnable () {
        // Each time the panel is shown it starts collapsed and scrolled to the top.
        expanded = false;
        Refresh();
        ResetScroll();
    }

    void ToggleOtherOres () {
        expanded = !expanded;
        Refresh();
        ResetScroll();
    }

    void ResetScroll () {
        if (!scroll) return;
        // Stopping movement first keeps elastic inertia from carrying on after the jump to the
        // top.
        scroll.StopMovement();
        content.anchoredPosition = Vector2.zero;
        scroll.verticalNormalizedPosition = 1f;
    }

    static RectTransform NewRect (string name, Transform parent) {
        var r = new GameObject (name, typeof (RectTransform), typeof (CanvasRenderer)).GetComponent<RectTransform>();
        r.SetParent (parent, false);
        return r;
    }

    void LateUpdate () {
        // Checked every frame so the list collapses when play starts or ends.
        if (inGame != IsInGame) { expanded = false; Refresh(); ResetScroll(); }
        Fit();
    }

    void Fit () {
        if (!canvasRect || !root.parent) return;
        var parentScale = root.parent.lossyScale;
        var canvasScale = canvasRect.lossyScale;
        // Divides out the parent's scale so the panel keeps the canvas's scale; a parent at .5
        // under a canvas at 1 gives local scale 2.
        root.localScale = new Vector3 (canvasScale.x / parentScale.x, canvasScale.y / parentScale.y, 1f);
        // A top-right pivot makes the position set below the panel's top-right corner.
        root.pivot = Vector2.one;
        // 64 px per row plus 20 padding, at least 84, plus 48 for the toggle in play. Three rows
        // give 212, or 260 in play. The height is then capped so 190 px of canvas stays free, with
        // a floor of 80.
        float rows = Mathf.Max (84, visibleRows * 64 + 20) + (inGame ? 48 : 0);
        float maximum = Mathf.Max (80f, canvasRect.rect.height - 190f);
        root.sizeDelta = new Vector2 (230f, Mathf.Min (maximum, rows));
        // Places that corner 22 px in from the canvas's right edge and 110 px below its top.
        root.position = canvasRect.TransformPoint (new Vector3 (canvasRect.rect.xMax - 22f, canvasRect.rect.yMax - 110f, 0f));
    }

    public void Refresh () {
        // Does nothing before Awake has built the content.
        if (!content) return;
        // Crossing between title and play collapses the list and scrolls it back to the top.
        if (inGame != IsInGame) { expanded = false; ResetScroll(); }
        inGame = IsInGame;
        toggleRect.gameObject.SetActive (inGame);
        var chinese = LocalizationManager.Instance.CurrentLang == Lang.zh;
        var traditionalChinese = LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        toggleLabel.text = expanded
            ? (chinese ? "收起矿石  -" : traditionalChinese ? "收起礦石  -" : "Collapse ores  -")
            : (chinese ? "展开矿石  +" : traditionalChinese ? "展開礦石  +" : "Expand ores  +");
        // In play the viewport and scrollbar are raised to clear the 42 px toggle button that sits
        // 6 px above the bottom.
        viewport.offsetMin = new Vector2 (8f, inGame ? 58 : 10);
        ((RectTransform) scroll.verticalScrollbar.transform).offsetMin = new Vector2 (-12f, inGame ? 60 : 12);
        visibleRows = 0;
        for (int i = 0; i < panel.oreCountContainerList.Count; i++) {
            var ore = panel.oreCountContainerList[i];
            // A row shows on the title screen, when expanded, or for gold ores.
            bool show = !inGame || expanded || ore.oreDataSO.thisOreType == OreDataSO.OreType.Gold;
            ore.gameObject.SetActive (show);
            if (!show) continue;
            var r = (RectTransform) ore.transform;
            r.SetParent (content, false);
            r.localScale = Vector3.one * .82f;
            r.anchorMax = r.anchorMin = new Vector2 (.5f, 1f);
            r.pivot = new Vector2 (.5f, .5f);
            // Rows at .82 scale with centres 64 px apart, starting 32 below the top: row 0 at -32,
            // row 1 at -96.
            r.anchoredPosition = new Vector2 (0f, -32 - visibleRows * 64);
            // Sibling order follows the visual order of the visible rows.
            r.SetSiblingIndex (visibleRows++);
        }
        // Content height counts only the visible rows, so the scroll range matches what is shown.
        content.sizeDelta = new Vector2 (0f, visibleRows * 64);
        Fit();
    }
}
