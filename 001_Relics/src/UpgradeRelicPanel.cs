/*
 * Lets the player spend trophies (Cup ore) to raise one relic's level by one. ShowPanel reads the
 * relic's level, max level and price, then sets the confirm button and price text.
 * ConfirmButtonClick checks these again, spends the ore, levels the relic and refreshes this panel
 * and the library. PlayUpgradeResult then builds a full-panel overlay at runtime and plays a
 * DOTween sequence that destroys the panel when it ends. The upgrading flag and the stored
 * sequence limit each panel to one upgrade and stop the animation when the panel goes away.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeRelicPanel : MonoBehaviour
{
    public RelicDataSO relicDataSO;
    public RelicDisplayContainer relicDisplayContainerCurrentLevel;
    public RelicDisplayContainer relicDisplayContainerNextLevel;
    public int price;
    public Text priceText;
    public bool moneyEnough;
    public int relicCurrentLevel;
    public int relicMaxLevel;
    public bool reachedMaxLevel;
    public Button confirmButton;

    /// <summary>
    /// Chinese text is used when no LocalizationManager exists.
    /// </summary>
    static bool Chinese => !LocalizationManager.Instance ||
        LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;

    /// <summary>
    /// Set on the first confirmed upgrade and never cleared, since the panel destroys itself when
    /// its animation ends.
    /// </summary>
    private bool upgrading;
    /// <summary>
    /// Kept so OnDestroy can kill the sequence if the panel is removed mid-animation.
    /// </summary>
    private Sequence upgradeAnimation;

    public void SetRelicDataSO(RelicDataSO _relicDataSO)
    {
        relicDataSO = _relicDataSO;
        ShowPanel();
    }

    public void ShowPanel()
    {
        relicDisplayContainerCurrentLevel.SetRelicDataAndCount(relicDataSO, 1);
        relicDisplayContainerNextLevel.SetRelicDataAndCount(relicDataSO, 1);

        price=relicDataSO.GetTrophyUpgradePrice();
        priceText.text=price.ToString();

        // Cup ore is the balance checked against the price.
        moneyEnough=MoneyManager.instance.GetOreCount(OreDataSO.OreType.Cup)>=price;
        relicCurrentLevel = relicDataSO.GetRelicLevel();
        relicMaxLevel = relicDataSO.maxLevel;
        reachedMaxLevel = relicCurrentLevel >= relicMaxLevel;
        confirmButton.gameObject.SetActive(!reachedMaxLevel);
        // At max level the button is hidden; below it, the button can be clicked only when enough
        // Cup ore is held.
        confirmButton.interactable = !reachedMaxLevel && moneyEnough;
        priceText.color = moneyEnough ? Color.white : new Color(1f, 0.35f, 0.28f);
        // The max-level message replaces the price entirely, while a shortfall note is appended
        // after it. For example, a price of 120 with too little ore reads "120 · NOT ENOUGH
        // TROPHIES" in English.
        if (reachedMaxLevel)
            priceText.text = Chinese ? "已满级" : "MAX LEVEL";
        else if (!moneyEnough)
            priceText.text += Chinese ? " · 奖杯不足" : " · NOT ENOUGH TROPHIES";
        priceText.resizeTextForBestFit = true;
    }

    public void CancelButtonClick()
    {
        Destroy(gameObject);
    }

    public void ConfirmButtonClick()
    {
        // Blocks repeat clicks while the result animation plays.
        if (upgrading) return;
        if (!relicDataSO || relicDataSO.GetRelicLevel() >= relicDataSO.maxLevel) return;
        // Price and balance are read again instead of reusing the values from ShowPanel, since ore
        // or level may have changed after it ran.
        price = relicDataSO.GetTrophyUpgradePrice();
        moneyEnough = MoneyManager.instance.GetOreCount(OreDataSO.OreType.Cup) >= price;
        if (!moneyEnough) return;

        upgrading = true;
        confirmButton.interactable = false;

        // Captured before the level-up so the result screen can show the values before and after
        // it.
        int previousLevel = relicDataSO.GetRelicLevel();
        string previousValue = relicDataSO.GetCurrentLevelValueString();

        MoneyManager.instance.SpentOre(new List<OreWithCount>
        {
            new OreWithCount
            {
                // The Cup ore asset is loaded by path so SpentOre receives an actual OreDataSO to
                // deduct.
                oreDataSO=Resources.Load<OreDataSO>("OreDataSOs/17 cup"),
                oreCount=price
            }
        });
        
        RelicManager.instance.RelicLevelUp(relicDataSO);
        ShowPanel();
        // ShowPanel re-enables the button whenever the next level is affordable, so it is disabled
        // again until the animation destroys the panel.
        confirmButton.interactable = false;
        // Redraws the library so it shows the new level.
        if (LibraryPanel.instance) LibraryPanel.instance.ShowPanel();
        PlayUpgradeResult(previousLevel, previousValue);
    }

    private void PlayUpgradeResult(int previousLevel, string previousValue)
    {
        int newLevel = relicDataSO.GetRelicLevel();
        // Reaching the max level switches the title, colour and second sound to their maxed
        // variants.
        bool maximum = newLevel >= relicDataSO.maxLevel;
        Color upgradeColor = maximum ? new Color(1f, 0.83f, 0.32f) : new Color(0.35f, 1f, 0.85f);

        // The overlay stretches over the whole panel with a near-opaque backdrop. As an Image it
        // also catches clicks aimed at the buttons underneath.
        var overlay = new GameObject("Relic upgrade result", typeof(RectTransform), typeof(Image));
        RectTransform overlayRect = (RectTransform)overlay.transform;
        overlayRect.SetParent(transform, false);
        overlayRect.anchorMin = Vector2.zero;
        overlayRect.anchorMax = Vector2.one;
        overlayRect.offsetMin = overlayRect.offsetMax = Vector2.zero;
        overlay.GetComponent<Image>().color = new Color(0.015f, 0.025f, 0.045f, 0.96f);

        var root = GetComponentInParent<Canvas>().rootCanvas.transform as RectTransform;
        var stage = new GameObject("Upgrade stage", typeof(RectTransform), typeof(CanvasGroup));
        RectTransform stageRect = (RectTransform)stage.transform;
        stageRect.SetParent(overlayRect, false);
        stageRect.sizeDelta = new Vector2(760f, 640f);

        // Shrinks the 760 x 640 stage to fit the root canvas with some margin, but never enlarges
        // it. For example, a 1600 x 544 root gives min(1, 2, 0.8) = 0.8.
        float scale = Mathf.Min(1f, root.rect.width / 800f, root.rect.height / 680f);
        stageRect.localScale = Vector3.one * scale;
        CanvasGroup group = stage.GetComponent<CanvasGroup>();
        // Starts transparent; the sequence fades it in.
        group.alpha = 0f;

        ResultLabel(stageRect, maximum ? (Chinese ? "遗物满级！" : "RELIC MAXED!") : (Chinese ? "遗物升级！" : "RELIC UPGRADED!"), new Vector2(0, 263), new Vector2(720, 60), 42, upgradeColor);

        var iconObject = new GameObject("Upgrade relic icon", typeof(RectTransform), typeof(Image));
        Image icon = iconObject.GetComponent<Image>();
        icon.rectTransform.SetParent(stageRect, false);
        icon.rectTransform.anchoredPosition = new Vector2(0, 104);
        icon.rectTransform.sizeDelta = new Vector2(164, 164);
        icon.sprite = relicDataSO.relicIcon;
        icon.preserveAspect = true;
        icon.raycastTarget = false;
        // The outline is the ring that grows to 1.65x and fades out during the animation.
        RelicRarityOutline outline = RelicRarityOutline.Create(icon.rectTransform, upgradeColor);
        outline.rectTransform.sizeDelta = new Vector2(24, 24);
        Text change = ResultLabel(stageRect, "LV " + previousLevel + "  →  LV " + newLevel + "   +1", new Vector2(0, -27), new Vector2(720, 62), 38, upgradeColor);
        ResultLabel(stageRect, (previousValue + "  →  " + relicDataSO.GetCurrentLevelValueString()), new Vector2(0, -80), new Vector2(700, 42), 28, upgradeColor);
        ResultLabel(stageRect, relicDataSO.GetDescWithCurrentLevel(), new Vector2(0, -185), new Vector2(700, 152), 26, Color.white);
        ResultLabel(stageRect, (Chinese ? "升级已保存" : "UPGRADE SAVED"), new Vector2(0, -285), new Vector2(700, 35), 20, new Color(.65f,.8f,.8f));

        // The icon and the level text start shrunk so the sequence can pop them to full size.
        icon.transform.localScale = Vector3.one * .35f;
        change.transform.localScale = Vector3.one * .7f;
        // SetUpdate(true) runs the sequence on unscaled time, so it plays even with timeScale at
        // 0. SetLink ties the sequence's life to this object.
        upgradeAnimation = DOTween.Sequence().SetUpdate(true).SetLink(gameObject);
        // From 0 to 0.12s the stage fades in while the icon overshoots to 1.25 by 0.32s. The icon
        // then settles to 1 while the level text pops in and the icon shakes. The outline expands
        // and fades from 0.12s to 0.77s.
        upgradeAnimation.Append(group.DOFade(1, .12f))
            .Join(icon.transform.DOScale(1.25f, .32f).SetEase(Ease.OutBack))
            .Append(icon.transform.DOScale(1f, .18f))
            .Join(change.transform.DOScale(1f, .26f).SetEase(Ease.OutBack))
            .Join(icon.rectTransform.DOShakeAnchorPos(.25f, 9f, 14, 70, false))
            .Insert(.12f, outline.transform.DOScale(1.65f, .65f).SetEase(Ease.OutCubic))
            .Insert(.12f, outline.DOFade(0, .65f));
        // Places 24 sparks 15 degrees apart, each starting 66 units from the icon centre and
        // flying outward. Even-numbered sparks are longer and travel farther (250) than odd ones
        // (190), fading over the same 0.12s to 0.77s window as the outline.
        for (int i = 0; i < 24; ++i)
        {
            float angleRadians = i * Mathf.PI * 2 / 24;
            Vector2 direction = new Vector2(Mathf.Cos(angleRadians), Mathf.Sin(angleRadians));
            var sparkObject = new GameObject("Upgrade spark", typeof(RectTransform), typeof(Image));
            Image spark = sparkObject.GetComponent<Image>();
            spark.rectTransform.SetParent(stageRect, false);
            spark.color = upgradeColor;
            spark.raycastTarget = false;
            spark.rectTransform.sizeDelta = new Vector2(i % 2 == 0 ? 22 : 12, 5);
            spark.rectTransform.localRotation = Quaternion.Euler(0, 0, angleRadians * Mathf.Rad2Deg);
            spark.rectTransform.anchoredPosition = new Vector2(0, 104) + direction * 66;
            upgradeAnimation.Insert(.12f, spark.rectTransform.DOAnchorPos(new Vector2(0, 104) + direction * (i % 2 == 0 ? 250 : 190), .65f).SetEase(Ease.OutCubic))
                .Insert(.12f, spark.DOFade(0, .65f));
        }
        if (AudioManager.instance) AudioManager.instance.PlayClip("upgrade");
        // The second clip plays at 0.35s, just after the icon reaches its overshoot.
        upgradeAnimation.InsertCallback(.35f, () => { if (AudioManager.instance) AudioManager.instance.PlayClip(maximum ? "upgrade full" : "unlock"); });
        // The longest tween ends at 0.77s, so the 1.1s wait runs until 1.87s and the fade-out
        // until 2.11s. After that the panel destroys itself.
        upgradeAnimation.AppendInterval(1.1f).Append(group.DOFade(0, .24f)).OnComplete(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Builds bold, centred result text with the price text's font. Best fit may shrink it to 16
    /// but never above the requested size.
    /// </summary>
    Text ResultLabel(Transform parent, string value, Vector2 position, Vector2 size, int fontSize, Color color)
    {
        var labelObject = new GameObject("Upgrade result text", typeof(RectTransform), typeof(Text));
        Text label = labelObject.GetComponent<Text>();
        label.rectTransform.SetParent(parent, false);
        label.rectTransform.anchoredPosition = position;
        label.rectTransform.sizeDelta = size;
        label.font = priceText.font;
        label.fontSize = fontSize;
        label.fontStyle = FontStyle.Bold;
        label.text = value;
        label.color = color;
        label.alignment = TextAnchor.MiddleCenter;
        label.raycastTarget = false;
        label.resizeTextForBestFit = true;
        label.resizeTextMinSize = 16;
        label.resizeTextMaxSize = fontSize;
        return label;
    }

    void OnDestroy()
    {
        // Stops a running sequence when the panel is destroyed before the sequence completes.
        upgradeAnimation?.Kill();
    }

    public static UpgradeRelicPanel NewUpgradeRelicPanel()
    {
        return Instantiate(
            Resources.Load<UpgradeRelicPanel>("Prefab/ui/upgradeRelicPanel"),
            TitleCanvas.instance.transform
        );
    }
}
