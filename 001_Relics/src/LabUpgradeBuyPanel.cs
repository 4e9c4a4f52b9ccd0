/*
 * Shows the details panel for one lab upgrade: its level, its description, and the ores its next
 * level costs. SetUpgradeContainer picks the upgrade, and ShowPanel then reloads the saved level
 * and affordability and rebuilds the price grid. On mobile platforms Awake switches the panel to a
 * centred, tappable card. That card gets a dimmed backdrop, a close button and a buy button whose
 * style is refreshed every quarter second. Elsewhere the panel is a tooltip that ignores input and
 * sits beside the hovered upgrade, clamped inside the root canvas. Each frame LateUpdate
 * repositions the panel and hides it when its upgrade is gone or hidden.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LabUpgradeBuyPanel : MonoBehaviour
{
    /// <summary>
    /// Full-screen dimming layer for the touch layout. It is a sibling of the panel, not a child,
    /// so OnDestroy must remove it separately.
    /// </summary>
    private GameObject touchBackdrop;
    private Button purchaseButton;
    private LabPurchaseButtonStyle purchaseStyle;
    /// <summary>
    /// Unscaled time before which LateUpdate skips RefreshPurchaseButton, limiting it to one call
    /// per 0.25 seconds.
    /// </summary>
    private float nextPurchaseRefresh;

    public LabUpgradeContainer currentContainer;
    public Text contentText;
    public Text priceText;
    public Image containerImage;
    /// <summary>
    /// Template row that lives inside the price row. Its parent is taken as the price row, and it
    /// stays inactive while clones of it are shown.
    /// </summary>
    public OreCountContainer oreCountContainerPrefab;
    public List<OreCountContainer> oreCountContainerList;
    public Text buyText;

    /// <summary>
    /// Mobile platforms get the centred touch layout; all others get the hover tooltip.
    /// </summary>
    public static bool TouchDetails => Application.isMobilePlatform;

    /// <summary>
    /// Runs from Awake before any content is shown, and only on touch platforms. hoverGroup must
    /// already exist here.
    /// </summary>
    private void ConfigureTouchDetails()
    {
        hoverGroup.blocksRaycasts = true;
        hoverGroup.interactable = true;
        var panel = (RectTransform)transform;
        panel.sizeDelta = new Vector2(540f, 720f);
        var root = (RectTransform)GetComponentInParent<Canvas>().rootCanvas.transform;
        // Fits a 580 by 760 footprint (the 540 by 720 panel plus margins) into the root canvas,
        // never enlarging it. For example, a 460 by 760 root gives min(1, 0.793, 1) = 0.793.
        var broadFit   = root.rect.width  / 580f;
        var narrowFit  = root.rect.height / 760f;
        var readableFit = Mathf.Min(1f, broadFit, narrowFit);
        // Divides by the parent's lossy scale so the chosen fit is measured in root-canvas units
        // whatever scaling sits in between.
        restingScale = new Vector3(
            readableFit * root.lossyScale.x / panel.parent.lossyScale.x,
            readableFit * root.lossyScale.y / panel.parent.lossyScale.y, 1f);
        panel.localScale = restingScale;

        touchBackdrop = new GameObject("Lab details backdrop", typeof(RectTransform), typeof(Image));
        var backdrop = (RectTransform)touchBackdrop.transform;
        backdrop.SetParent(transform.parent, false);
        backdrop.anchorMin = Vector2.zero; backdrop.anchorMax = Vector2.one; backdrop.offsetMin = backdrop.offsetMax = Vector2.zero;
        touchBackdrop.GetComponent<Image>().color = new Color(0f, .015f, .03f, .75f);

        // Buttons are recognised by the method name wired to their persistent onClick, not by
        // reference. Renaming HideUpgradeBuyPanel or TryBuy in the inspector wiring would leave
        // them untouched.
        foreach (var button in GetComponentsInChildren<Button>(true))
        {
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                var method = button.onClick.GetPersistentMethodName(i);
                bool closeButton = method == "HideUpgradeBuyPanel";
                if (!closeButton && method != "TryBuy") continue;

                button.gameObject.SetActive(true); button.enabled = true;
                var image = button.GetComponent<Image>();
                if (image) image.enabled = true;
                var rect = (RectTransform)button.transform;
                rect.SetParent(transform, false);
                // The close button sits near the top edge, centred at (206, -60) and 104 tall, so
                // it spans down to -112. The buy button is centred 56 above the bottom and 80
                // tall, so its top is at 96.
                rect.anchorMin = rect.anchorMax = new Vector2(.5f, closeButton ? 1f : 0f);
                rect.pivot = new Vector2(.5f, .5f);
                rect.anchoredPosition = closeButton ? new Vector2(206f, -60f) : new Vector2(0f, 56f);
                rect.sizeDelta = closeButton ? new Vector2(104f, 104f) : new Vector2(480f, 80f);
                if (closeButton)
                {
                    var layoutElement = button.GetComponent<LayoutElement>();
                    if (!layoutElement) layoutElement = button.gameObject.AddComponent<LayoutElement>();
                    // Stops any layout group on the panel from moving the close button off its
                    // hand-set position.
                    layoutElement.ignoreLayout = true;
                    ReportCloseGlyph.Attach(rect, 104f);
                }

                // If several buttons call TryBuy, the last one found becomes the styled purchase
                // button.
                if (!closeButton) purchaseButton = button;
            }
        }

        if (buyText && purchaseButton)
        {
            buyText.transform.SetParent(purchaseButton.transform, false);
            buyText.rectTransform.anchorMin = Vector2.zero;
            buyText.rectTransform.anchorMax = Vector2.one;
            buyText.rectTransform.offsetMin = buyText.rectTransform.offsetMax = Vector2.zero;
            buyText.alignment = TextAnchor.MiddleCenter;
            buyText.gameObject.SetActive(true);
            purchaseStyle = LabPurchaseButtonStyle.Attach(purchaseButton, buyText);
        }
        contentText.rectTransform.anchorMin = Vector2.zero; contentText.rectTransform.anchorMax = Vector2.one;
        // The bottom inset of 248 clears the buy button and a two-row price grid (112 + 2 × 44 =
        // 200). The top inset of -120 clears the close button, which reaches down to -112.
        contentText.rectTransform.offsetMin = new Vector2(24f, 248f);
        contentText.rectTransform.offsetMax = new Vector2(-24f, -120f);
        contentText.resizeTextForBestFit = true;
        contentText.resizeTextMinSize = 18;
        contentText.resizeTextMaxSize = 28;
    }

    private void OnDestroy()
    {
        if (touchBackdrop) Destroy(touchBackdrop);
    }

    private Vector3 restingScale;
    private CanvasGroup hoverGroup;
    private Tween entrance;

    /// <summary>
    /// restingScale is captured before ConfigureTouchDetails may overwrite it. Later the entrance
    /// tween and OnDisable restore the scale to this value.
    /// </summary>
    private void Awake()
    {
        restingScale = transform.localScale;
        hoverGroup = GetComponent<CanvasGroup>();
        if (!hoverGroup) hoverGroup = gameObject.AddComponent<CanvasGroup>();
        // The touch layout returns early, so the hover-only setup below never runs on mobile.
        if (TouchDetails) { ConfigureTouchDetails(); return; }
        // The hover tooltip must not block raycasts, or it would take the pointer away from the
        // upgrade under it.
        hoverGroup.blocksRaycasts = false;
        hoverGroup.interactable = false;

        if (buyText)
        {
            buyText.gameObject.SetActive(TouchDetails);
            if (TouchDetails) buyText.text = LocalizationManager.Instance.Get("buy");
        }
        RefreshPurchaseButton();
        foreach (var button in GetComponentsInChildren<Button>(true))
        {
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                var method = button.onClick.GetPersistentMethodName(i);
                if (method == "HideUpgradeBuyPanel")
                    button.gameObject.SetActive(false);
                else if (method == "TryBuy")
                {
                    // Only the Button component and its Image are disabled, so the buy button's
                    // object stays active but neither draws nor reacts.
                    button.enabled = false;
                    var image = button.GetComponent<Image>();
                    if (image) image.enabled = false;
                }
            }
        }
    }

    private void OnDisable()
    {
        if (touchBackdrop) touchBackdrop.SetActive(false);
        // Kills any unfinished entrance tween so it cannot keep scaling a hidden panel.
        if (entrance != null) entrance.Kill();
        // A hover scale is a short pop, not a pinned posture.
        transform.localScale = restingScale;
    }

    void Start()
    {
        // Keeps the template row from showing as an extra price entry.
        oreCountContainerPrefab.gameObject.SetActive(false);
    }

    public void SetUpgradeContainer(LabUpgradeContainer container)
    {
        // OnEnable zeroes alpha, so alpha 0 means the panel has just been shown again. That case
        // replays the entrance even for the same upgrade.
        bool changed = currentContainer != container || hoverGroup.alpha == 0f;
        currentContainer = container;
        ShowPanel();
        UpdatePos();
        if (changed)
        {
            if (entrance != null) entrance.Kill();
            transform.localScale = restingScale * 0.94f;
            hoverGroup.alpha = 0f;
            // Scales from 94% to full over 0.16 s and fades in over 0.12 s. SetUpdate(true) runs
            // the animation on unscaled time, so it still plays while the game is paused.
            entrance = DOTween.Sequence()
                .Append(transform.DOScale(restingScale, .16f).SetEase(Ease.OutCubic))
                .Join(hoverGroup.DOFade(1f, .12f))
                .SetUpdate(true);
        }
    }
    private void OnEnable()
    {
        // Starting transparent avoids a one-frame flash at full opacity before SetUpgradeContainer
        // fades the panel in.
        if (hoverGroup) hoverGroup.alpha = 0f;
        // The backdrop is raised first and then the panel, so the panel draws above the dimming
        // layer.
        if (TouchDetails && touchBackdrop)
        {
            touchBackdrop.SetActive(true);
            touchBackdrop.transform.SetAsLastSibling();
            transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Reused buffer for GetWorldCorners, so UpdatePos allocates nothing each frame.
    /// </summary>
    readonly Vector3[] corners = new Vector3[4];

    public void ShowPanel()
    {
        if (!currentContainer) return;
        // The level is read from the save file on every call rather than trusted from the
        // container.
        currentContainer.level = GameFileManager.instance.GetUpgradeTreeLevel(currentContainer.labUpgradeDataSO.name);
        // Endless research whose level is unlocked counts as at least level 1.
        if (currentContainer.IsEndlessResearch && GameFileManager.instance.currentGameFile.unlockedLevelList.Contains(currentContainer.labUpgradeDataSO.levelDataSO.name))
            currentContainer.level = Mathf.Max(1, currentContainer.level);
        currentContainer.GetPrice();

        // A platform-blocked upgrade is never marked sold out, so its lock text shows instead.
        currentContainer.sellOut = !currentContainer.PlatformBlocked && currentContainer.level >= currentContainer.GetMaxLevel();
        currentContainer.moneyEnough = true;
        // Affordability fails if any single ore falls short of its cost.
        foreach (var pair in currentContainer.oreWithCountPriceList)
            if (MoneyManager.instance.GetOreCount(pair.oreDataSO) < pair.oreCount)
                currentContainer.moneyEnough = false;

        contentText.text = currentContainer.level + " / " + currentContainer.GetMaxLevel() + "\n" + currentContainer.GetContentString();

        if (currentContainer.PlatformBlocked)
        {
            currentContainer.moneyEnough = false;
            contentText.text = currentContainer.PlatformLockText + "\n" + contentText.text;
        }

        // Unaffordable or blocked upgrades dim the image to 30% grey.
        if (currentContainer.moneyEnough) containerImage.color = Color.white;
        else containerImage.color = new Color(0.3f, 0.3f, 0.3f);

        ShowPricePanel();
        if (buyText)
        {
            buyText.gameObject.SetActive(TouchDetails);
            if (TouchDetails) buyText.text = LocalizationManager.Instance.Get("buy");
        }
        RefreshPurchaseButton();
    }

    public void TryBuy()
    {
        if (!currentContainer) return;
        currentContainer.TryBuy();
        // Re-reading state right after the attempt refreshes the level, prices and affordability.
        ShowPanel();
    }

    void LateUpdate()
    {
        // Hides the panel once its upgrade is destroyed, disabled or flagged hidden.
        if (!currentContainer || !currentContainer.isActiveAndEnabled || currentContainer.hide)
        {
            gameObject.SetActive(false);
            return;
        }

        UpdatePos();
        if (Time.unscaledTime >= nextPurchaseRefresh)
        {
            nextPurchaseRefresh = Time.unscaledTime + .25f;
            RefreshPurchaseButton();
        }
    }

    void RefreshPurchaseButton()
    {
        // Only the touch layout has a styled buy button. The checks also skip the call while no
        // upgrade is set yet.
        if (!TouchDetails || !purchaseStyle || !currentContainer || !currentContainer.labUpgradeDataSO)
            return;
        // Sold-out state comes from the saved level, not from the container's sellOut flag.
        bool sold = LabUpgradeAvailability.SavedLevel(currentContainer.labUpgradeDataSO) >= currentContainer.GetMaxLevel();
        bool purchaseable = !currentContainer.hide
            && LabUpgradeAvailability.CanPurchase(currentContainer.labUpgradeDataSO,
                currentContainer.rootContainer ? currentContainer.rootContainer.labUpgradeDataSO : null);
        purchaseStyle.SetState(purchaseable, sold,
            currentContainer.PlatformBlocked ? currentContainer.PlatformLockText : null);
    }

    void UpdatePos()
    {
        if (!currentContainer) return;
        Canvas canvas = GetComponentInParent<Canvas>();
        if (!canvas) return;
        var root = (RectTransform)canvas.rootCanvas.transform;
        var rect = (RectTransform)transform;

        if (TouchDetails)
        {
            // A centred, screen-space scaled detail surface: touch gets readable
            // descriptions and visible choices without the cramped pointer anchor.
            transform.position = root.TransformPoint(root.rect.center);
            return;
        }

        // Works in root-canvas local space so the offsets and the 12-unit margins are in canvas
        // units.
        Vector3 origin = root.InverseTransformPoint(currentContainer.transform.position);
        // Converts the panel's local width to root units using the same scale chain as
        // restingScale.
        float width = rect.rect.width * Mathf.Abs(rect.parent.lossyScale.x * restingScale.x / root.lossyScale.x);
        // The panel goes to the left unless that would cross the left margin. Example: xMin -960,
        // width 540, origin.x -300 gives -950 < -948, so it flips right.
        float side = origin.x - width - 110f < root.rect.xMin + 12f ? 1f : -1f;
        // Puts the panel edge 110 units from the upgrade on the chosen side. With pivot 0.5 and
        // width 540, the right-side offset is 110 + 270 = 380. The panel is also raised 20 units.
        float offsetX = side < 0
            ? -110f - width * (1f - rect.pivot.x)
            : 110f + width * rect.pivot.x;
        transform.position = root.TransformPoint(origin + new Vector3(offsetX, 20f, 0f));

        rect.GetWorldCorners(corners);
        Vector3 min = root.InverseTransformPoint(corners[0]);
        Vector3 max = root.InverseTransformPoint(corners[2]);
        Vector3 correction = Vector3.zero;
        // Shifts the panel back inside a 12-unit margin on each axis. The lower or left edge takes
        // priority when both edges overflow.
        if (min.x < root.rect.xMin + 12f)
            correction.x = root.rect.xMin + 12f - min.x;
        else if (max.x > root.rect.xMax - 12f)
            correction.x = root.rect.xMax - 12f - max.x;
        if (min.y < root.rect.yMin + 12f)
            correction.y = root.rect.yMin + 12f - min.y;
        else if (max.y > root.rect.yMax - 12f)
            correction.y = root.rect.yMax - 12f - max.y;
        transform.position += root.TransformVector(correction);
    }

    public void ShowPricePanel()
    {
        // Old rows are deactivated before Destroy because destruction waits until the end of the
        // frame, and they must not show beside the new rows meanwhile.
        oreCountContainerPrefab.gameObject.SetActive(false);
        foreach (var container in oreCountContainerList)
            if (container) { container.gameObject.SetActive(false); Destroy(container.gameObject); }
        oreCountContainerList.Clear();

        var priceRow = (RectTransform)oreCountContainerPrefab.transform.parent;
        priceRow.SetParent(transform, false);
        // Layout groups and size fitters are turned off so they cannot override the grid positions
        // set by hand below.
        foreach (var layout in priceRow.GetComponents<LayoutGroup>()) layout.enabled = false;
        foreach (var fitter in priceRow.GetComponents<ContentSizeFitter>()) fitter.enabled = false;
        priceRow.localScale = Vector3.one;
        priceRow.anchorMin = priceRow.anchorMax = new Vector2(.5f, 0f);
        priceRow.pivot = new Vector2(.5f, 0f);
        // On touch the grid starts at 112, above the buy button's top at 96. The tooltip uses 14.
        priceRow.anchoredPosition = new Vector2(0f, TouchDetails ? 112f : 14f);

        // A sold-out upgrade shows no price rows. With zero amounts, columns is 1 and rows is 0,
        // so the row has no height and the loop does not run.
        int amountCount = currentContainer.sellOut ? 0 : currentContainer.oreWithCountPriceList.Count;
        int columns = Mathf.Min(2, Mathf.Max(1, amountCount));
        // At most two columns. For example, 3 costs give columns = 2 and rows = 2.
        int rows = Mathf.CeilToInt(amountCount / (float)columns);
        float containerWidth = ((RectTransform)transform).rect.width - 24f;
        float columnWidth = containerWidth / columns;
        priceRow.sizeDelta = new Vector2(containerWidth, rows * 44f);
        for (int i = 0; i < amountCount; i++)
        {
            OreCountContainer container = Instantiate(oreCountContainerPrefab, priceRow);
            container.gameObject.SetActive(true);
            container.SetOreWithCount(currentContainer.oreWithCountPriceList[i]);
            oreCountContainerList.Add(container);

            int row = i / columns;
            int rowCount = Mathf.Min(columns, amountCount - row * columns);
            var rect = (RectTransform)container.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(.5f, 1f);
            rect.pivot = new Vector2(.5f, .5f);
            rect.localScale = Vector3.one;
            rect.sizeDelta = new Vector2(columnWidth, 44f);
            // A row with fewer items is centred. For 3 items, item 0 goes to x = -0.5 ×
            // columnWidth, and item 2 sits alone on row 1 at x = 0, y = -66.
            rect.anchoredPosition = new Vector2((i % columns - (rowCount - 1) * .5f) * columnWidth, -22f - row * 44f);

            var icon = container.iconImage.rectTransform;
            icon.anchorMin = icon.anchorMax = new Vector2(.5f, .5f);
            icon.pivot = new Vector2(.5f, .5f);
            // The icon sits left of centre and the count text right of it. The text spans 0.62 of
            // the column, so the two do not overlap.
            icon.anchoredPosition = new Vector2(-columnWidth * .29f, 0f);
            icon.sizeDelta = new Vector2(32f, 32f);
            container.iconImage.preserveAspect = true;

            var text = container.countText;
            text.rectTransform.anchorMin = text.rectTransform.anchorMax = new Vector2(.5f, .5f);
            text.rectTransform.pivot = new Vector2(.5f, .5f);
            text.rectTransform.anchoredPosition = new Vector2(columnWidth * .15f, 0f);
            text.rectTransform.sizeDelta = new Vector2(columnWidth * .62f, 40f);
            text.alignment = TextAnchor.MiddleCenter; text.fontSize = 24;
            text.resizeTextForBestFit = true; text.resizeTextMinSize = 14; text.resizeTextMaxSize = 24;

            rect.localScale = Vector3.one * .85f;
            // Each row pops from 85% to full size, starting 25 ms after the previous one. SetLink
            // ends the tween when its row is destroyed.
            rect.DOScale(1f, .22f).SetEase(Ease.OutBack).SetDelay(i * .025f).SetUpdate(true).SetLink(container.gameObject);
        }
    }
}
