/*
 * Builds a full-screen overlay that offers a fixed ore bundle for watching one rewarded video,
 * plus a menu entry that opens it. ConfigureEntry adds the entry button, Open creates the single
 * overlay and preloads an ad, and Build lays out the panel once. Every frame Update rescales the
 * panel and, through Refresh, mirrors the ad service's ready, loading and retry state into the
 * button and status text. Watch hands two callbacks to OutpostAds: the reward callback grants and
 * saves the ores, and the completion callback shows the outcome. The static `active` field holds
 * the open overlay so that a second Open returns it instead of stacking another.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// 广告礼包：只允许激励视频；失败或提前关闭都不发奖。
public sealed class AdGiftPanel : MonoBehaviour
{
    /// <summary>
    /// Ores granted per colour. The reward texts hard-code "100", so they must be edited along with
    /// this value.
    /// </summary>
    public const int OreAmount = 100;
    /// <summary>
    /// The open overlay, if any. OnDestroy clears it so that the next Open can build a fresh one.
    /// </summary>
    static AdGiftPanel active;
    /// <summary>
    /// `watching` is true while an ad is showing, and `received` is set once the reward callback
    /// has granted the ores. Both stop Refresh from overwriting the final result.
    /// </summary>
    TitleCanvas owner; Text status, watchLabel; Button watch, close, copyError;
    bool watching, received; string resultMessage; float copiedMessageUntil;
    RectTransform surface;
    /// <summary>
    /// Chinese text is the default when no LocalizationManager exists, and also for both zh and
    /// zhTW.
    /// </summary>
    static bool Chinese => !LocalizationManager.Instance ||
                           LocalizationManager.Instance.CurrentLang == Lang.zh ||
                           LocalizationManager.Instance.CurrentLang == Lang.zhTW;

    /// <summary>
    /// Picks the Chinese or English string once, at call time. Panel texts built with it do not
    /// follow a later language switch.
    /// </summary>
    static string L(string zh, string en) => Chinese ? zh : en;

    public static void ConfigureEntry(TitleCanvas title)
    {
        if (!OutpostAds.AdsEnabled) return;
        if (OutpostAds.IsSupported) AddEntry(title, title.basePanel.transform);
    }

    static void AddEntry(TitleCanvas title, Transform parent)
    {
        // Looking the child up by name keeps repeated ConfigureEntry calls from adding a second
        // entry.
        if (parent.Find("Ad gift entry")) return;
        var entry = Box("Ad gift entry", parent, new Vector2(288, 104), ReportUITheme.ButtonFill);
        bool baseEntry = parent == title.basePanel.transform;
        // On the base panel the entry pins to the bottom-right corner, 40 px in and 140 px up. Any
        // other parent centres it 365 px below the middle.
        entry.anchorMin = entry.anchorMax = entry.pivot =
            baseEntry ? new Vector2(1f, 0f) : new Vector2(.5f, .5f);
        entry.anchoredPosition = baseEntry ? new Vector2(-40, 140) : new Vector2(0, -365);
        // Opts the entry out of any layout group on the parent, so its anchored position holds.
        entry.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        var b = entry.gameObject.AddComponent<Button>(); b.targetGraphic = entry.GetComponent<Image>();
        b.onClick.AddListener(() => Open(title)); MenuButtonTrim.Attach(b, false);
        entry.gameObject.AddComponent<SpaceButtonFeedback>();
        var t = Label(entry, title.versionText.font, L("广告礼包", "AD GIFT"), 28, new Vector2(0, 17), new Vector2(264, 40));
        t.fontStyle = FontStyle.Bold;
        Label(entry, title.versionText.font, L("观看广告 · 领取矿石", "Watch an ad · Get ores"), 18,
              new Vector2(0, -23), new Vector2(264, 30)).color = ReportUITheme.Accent;
        // 入口自身订阅语言变化，切换语言时刷新文字。
        var translate = entry.gameObject.AddComponent<AdGiftEntryLanguage>();
        translate.titleLabel = t;
        // Index 1 relies on the subtitle being the second Text created under the entry, right
        // after the title.
        translate.subtitleLabel = entry.GetComponentsInChildren<Text>()[1];
    }

    public static AdGiftPanel Open(TitleCanvas title)
    {
        if (!OutpostAds.AdsEnabled) return null;
        // Only one overlay can exist. A missing title returns the current `active`, which may be
        // null.
        if (active || !title) return active;
        var go = new GameObject("Ad gift overlay", typeof(RectTransform), typeof(Canvas),
                                typeof(GraphicRaycaster), typeof(Image), typeof(AdGiftPanel));
        var rt = (RectTransform)go.transform; rt.SetParent(title.transform, false);
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero;
        go.GetComponent<Image>().color = new Color(.005f, .012f, .026f, .92f);
        // An overriding sort order of 310 draws the overlay above canvases with a lower order.
        var c = go.GetComponent<Canvas>(); c.overrideSorting = true; c.sortingOrder = 310;
        active = go.GetComponent<AdGiftPanel>(); active.owner = title;
        active.Build(title.versionText.font);
        // Starts loading an ad as the panel opens, so it may be ready before Watch is pressed.
        if (Application.isPlaying && OutpostAds.IsSupported) OutpostAds.Instance.Preload();
        return active;
    }

    void Build(Font font)
    {
        surface = Box("Gift panel", transform, new Vector2(920, 620), ReportUITheme.Surface);
        var bar = Box("Accent", surface, new Vector2(920, 4), ReportUITheme.Accent);
        bar.anchoredPosition = new Vector2(0, 308);
        Label(surface, font, L("广告礼包", "AD GIFT"), 38, new Vector2(0, 236), new Vector2(840, 65)).fontStyle = FontStyle.Bold;
        // The copy button exists from the start but stays hidden until Refresh sees a diagnostic.
        // Its 3-second timer keeps the copy message on screen.
        copyError = MakeButton(surface, font, L("复制错误详情", "COPY ERROR"), new Vector2(315, 236), new Vector2(218, 44), () => {
            GUIUtility.systemCopyBuffer = OutpostAds.Instance.LastDiagnostic ?? "";
            resultMessage = L("错误详情已复制，可粘贴给开发者", "Error details copied. Send them to the developer.");
            copiedMessageUntil = Time.unscaledTime + 3f;
        });
        copyError.gameObject.SetActive(false);
        Label(surface, font, L("完整观看激励视频，即可获得以下矿石", "Complete a rewarded video to collect these ores"), 24, new Vector2(0, 170), new Vector2(840, 46)).color = ReportUITheme.Muted;
        var types = new[]{OreDataSO.OreType.Red,OreDataSO.OreType.Yellow,OreDataSO.OreType.Green};
        var names = new[] { L("红矿", "Red ore"), L("黄矿", "Yellow ore"), L("绿矿", "Green ore") };
        var ores = Resources.LoadAll<OreDataSO>("OreDataSOs");
        for (int i = 0; i < types.Length; i++)
        {
            var card = Box("Ore " + types[i], surface, new Vector2(240, 206), ReportUITheme.Inset);
            // Places the three cards at x = -268, 0 and 268.
            card.anchoredPosition = new Vector2((i - 1) * 268, 27);
            // Array.Find runs at once, so the lambda reads the current `i`. A missing asset leaves
            // `data` null, and the icon stays a white square.
            var data = Array.Find(ores, item => item.thisOreType == types[i]);
            // 奖励物品使用各自的矿石图标。
            var icon = Box("Icon", card, new Vector2(70, 70), Color.white).GetComponent<Image>();
            icon.rectTransform.anchoredPosition = new Vector2(0, 49);
            if (data) { icon.sprite = data.oreIcon; icon.preserveAspect = true; }
            icon.raycastTarget = false;
            Label(card, font, names[i], 23, new Vector2(0, -14), new Vector2(220, 36));
            Label(card, font, "+" + OreAmount, 34, new Vector2(0, -63), new Vector2(220, 46)).color = ReportUITheme.Accent;
        }
        status = Label(surface, font, "", 22, new Vector2(0, -122), new Vector2(830, 56)); status.color = ReportUITheme.Muted;
        close = MakeButton(surface, font, L("返回", "BACK"), new Vector2(-235, -216), new Vector2(260, 74), Close);
        watch = MakeButton(surface, font, L("观看广告领取", "WATCH & CLAIM"), new Vector2(155, -216), new Vector2(460, 74), Watch);
        watchLabel = watch.GetComponentInChildren<Text>();
        Label(surface, font, L("奖励直接存入矿石仓库 · 提前关闭不发放奖励", "Saved to your ore inventory · No reward for closing early"), 18, new Vector2(0, -278), new Vector2(840, 30)).color = ReportUITheme.Muted;
        // Forces a layout pass so that Fit reads the overlay's real rect on the first frame.
        Canvas.ForceUpdateCanvases();
        Fit();
        Refresh();
    }

    void Update() { Fit(); Refresh(); }
    void Fit()
    {
        if (!surface) return;
        var r = ((RectTransform)transform).rect;
        // Shrinks the panel to fit, but never scales it up. For example, a rect of 800×680 gives
        // min(1, 0.816, 1) = 0.816.
        surface.localScale = Vector3.one * Mathf.Min(1f, r.width / 980f, r.height / 680f);
    }

    void Refresh()
    {
        // Runs before the early return below, so the copy button tracks the diagnostic even during
        // or after a watch.
        if (copyError && OutpostAds.IsSupported)
            copyError.gameObject.SetActive(!string.IsNullOrEmpty(OutpostAds.Instance.LastDiagnostic));

        // Once an ad is showing or claimed, the polling stops, so the completion text stays as
        // set.
        if (!watch || received || watching) return;
        if (!OutpostAds.IsSupported)
        {
            status.text = L("请在安卓安装包中体验广告领取", "Available in the Android app");
            watch.interactable = false;
            return;
        }

        var ad = OutpostAds.Instance;
        if (ad.IsReady)
        {
            watchLabel.text = L("观看广告领取", "WATCH & CLAIM");
            if (!received)
                status.text = L("奖励：红矿、黄矿、绿矿各 100 个",
                                "Reward: 100 each of red, yellow and green ore");
        }
        else
        {
            watchLabel.text = L("加载广告 / 重试", "LOAD AD / RETRY");
            // A reported error replaces the "preparing" text.
            status.text = ad.LastError ?? L("广告准备中，请稍候…", "Preparing your ad…");
            if (ad.IsLoading) watchLabel.text = L("广告加载中…", "LOADING…");
            else if (ad.RetryInSeconds > 0) watchLabel.text = L("稍后重试 ", "RETRY IN ") + ad.RetryInSeconds + "s";
        }
        // The button is pressable only when the service is idle and either an ad is ready or no
        // retry countdown remains.
        watch.interactable = !ad.IsBusy && !ad.IsLoading && (ad.IsReady || ad.RetryInSeconds == 0);

        // 结果提示在复制后保留 3 秒，广告就绪或无错误时也保持，不被轮询覆盖。
        if (!string.IsNullOrEmpty(resultMessage) &&
            (Time.unscaledTime < copiedMessageUntil || ad.IsReady ||
             string.IsNullOrEmpty(ad.LastError)))
            status.text = resultMessage;
    }

    void Watch()
    {
        // Guards against double presses and repeat claims.
        if (watching || received || !OutpostAds.IsSupported) return;
        // The ores cannot be saved without a wallet and a loaded save file, so the ad is not shown
        // yet.
        if (!MoneyManager.instance || !GameFileManager.instance ||
            GameFileManager.instance.currentGameFile == null)
        {
            status.text = L("存档尚未就绪，请稍后重试", "Save is not ready. Please try again.");
            return;
        }
        // Locks both buttons, so the panel cannot be closed while the ad runs.
        watching = true; resultMessage = null; close.interactable = watch.interactable = false;
        OutpostAds.Instance.ShowRewarded(() => {
            // Grants through MoneyManager directly. The ores are added and saved even if the panel
            // has since been destroyed.
            GrantOres(MoneyManager.instance, () => {
                MoneyManager.instance.SaveOreToFile();
                PlayerPrefs.Save();
            });
            // 面板可能已被销毁，只在仍存在时记录结果。
            if (this) received = true;
        }, (rewarded, error) => {
            // The completion callback may arrive after the overlay is gone. In that case there is
            // nothing to update.
            if (!this) return;
            watching = false; close.interactable = true;
            // The result comes from `received`, set by the reward callback, not from the
            // `rewarded` flag.
            if (received)
            {
                status.text = L("领取成功！红矿、黄矿、绿矿各 +100",
                                "Claimed! +100 red, yellow and green ore");
                status.color = ReportUITheme.Accent;
                watchLabel.text = L("已领取", "CLAIMED");
                watch.interactable = false;
                // Refreshes the title menu's reminders after a claim.
                if (owner && owner.functionsPanel) owner.RefreshMenuReminders();
            }
            else
            {
                // Stored in `resultMessage` so that the polling in Refresh keeps showing it rather
                // than replacing it.
                resultMessage = error ??
                                L("未完成广告，未获得奖励", "Video incomplete. No reward granted.");
                status.text = resultMessage;
                watch.interactable = true;
            }
        });
    }

    public static void GrantOres(MoneyManager wallet, Action persist)
    {
        // Throws before any ore is added, so a claim is never half-granted. `persist` runs only
        // after all three colours are added.
        if (!wallet || wallet.oreWithCountList == null || persist == null)
            throw new InvalidOperationException("Ore wallet is not ready.");
        wallet.AddOre(OreDataSO.OreType.Red, OreAmount);
        wallet.AddOre(OreDataSO.OreType.Yellow, OreAmount);
        wallet.AddOre(OreDataSO.OreType.Green, OreAmount);
        persist();
    }

    /// <summary>
    /// Closing is ignored while an ad is showing.
    /// </summary>
    void Close() { if (!watching) Destroy(gameObject); }
    void OnDestroy() { if (active == this) active = null; }

    static RectTransform Box(string name, Transform parent, Vector2 size, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        // SetParent with false keeps local values, so sizeDelta is relative to the parent.
        var r = go.GetComponent<RectTransform>(); r.SetParent(parent, false); r.sizeDelta = size;
        go.GetComponent<Image>().color = color; return r;
    }

    // Box 会附带 Image；直接给 GO 添加 Text 会与图形组件冲突而报错。
    static Text Label(Transform parent, Font font, string value, int size, Vector2 position, Vector2 dimensions)
    {
        // The label gets its own object because Box objects already carry an Image.
        var go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var text = go.GetComponent<Text>();
        text.rectTransform.anchoredPosition = position;
        text.rectTransform.sizeDelta = dimensions;
        text.font = font; text.text = value; text.fontSize = size;
        text.color = ReportUITheme.Ink; text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        // Best fit shrinks the text from the requested size down to 14 when it does not fit.
        text.resizeTextForBestFit = true;
        text.resizeTextMinSize = 14;
        text.resizeTextMaxSize = size;
        return text;
    }

    static Button MakeButton(Transform parent, Font font, string label, Vector2 pos, Vector2 size, UnityEngine.Events.UnityAction action)
    {
        var r = Box(label, parent, size, ReportUITheme.ButtonFill); r.anchoredPosition = pos;
        var b = r.gameObject.AddComponent<Button>(); b.targetGraphic = r.GetComponent<Image>(); b.onClick.AddListener(action);
        // The label is inset 12 px on each side horizontally and 6 px vertically inside the
        // button.
        Label(r, font, label, 25, Vector2.zero, size - new Vector2(24, 12));
        MenuButtonTrim.Attach(b, false); return b;
    }
}

/// <summary>
/// Keeps the menu entry's two labels in step with language changes. The strings must match those in
/// AddEntry.
/// </summary>
public sealed class AdGiftEntryLanguage : MonoBehaviour
{
    /// <summary>
    /// Assigned by AddEntry right after AddComponent.
    /// </summary>
    public Text titleLabel;
    public Text subtitleLabel;
    void OnEnable()
    {
        // AddComponent calls OnEnable before AddEntry sets the labels, so this first Refresh hits
        // the null guard. The subscription still delivers later changes.
        if (LocalizationManager.Instance) LocalizationManager.Instance.OnLanguageChanged += Refresh;
        Refresh();
    }
    void OnDisable()
    {
        // Unsubscribes so that the event does not keep calling into a disabled or destroyed entry.
        if (LocalizationManager.Instance) LocalizationManager.Instance.OnLanguageChanged -= Refresh;
    }
    void Refresh()
    {
        if (!titleLabel || !subtitleLabel) return;
        // Uses the same language rule as AdGiftPanel.Chinese.
        bool chinese = !LocalizationManager.Instance ||
                       LocalizationManager.Instance.CurrentLang == Lang.zh ||
                       LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        titleLabel.text = chinese ? "广告礼包" : "AD GIFT";
        subtitleLabel.text = chinese ? "观看广告 · 领取矿石" : "Watch an ad · Get ores";
    }
}
