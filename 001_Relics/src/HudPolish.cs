/*
 * Builds runtime Unity UI on top of existing game state. PolishedHudBar.Apply hides a Slider's own
 * images and adds a drawn track whose layers, or a segmented health graphic, follow the slider's
 * normalizedValue every LateUpdate with eased and trailing values. The most recent health bar is
 * kept in a static field, so ShowAutoRepair only works after Apply has run for a health slider.
 * DuplicateRelicToast picks a random relic that the current save could gain one more copy of, and
 * Show builds a tweened notice that destroys itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A compact overlay for the existing HP and ETA sliders. The original sliders remain the source of
/// truth; auto repair is announced without changing the player's real health.
/// </summary>
public class PolishedHudBar : MonoBehaviour
{
    /// <summary>
    /// Each Apply with isHealth overwrites this, so only the latest health bar receives repair
    /// notices.
    /// </summary>
    static PolishedHudBar baseBar;
    Text repairLabel;
    Image repairFlash;
    /// <summary>
    /// Unscaled time at which the repair notice ends; LateUpdate derives both fades from it.
    /// </summary>
    float repairUntil;

    public static void Apply(Slider slider, Text text, bool isHealth)
    {
        // A missing slider or one already carrying the component is skipped, so repeated calls
        // never stack overlays.
        if (!slider || slider.GetComponent<PolishedHudBar>()) return;

        var bar = slider.gameObject.AddComponent<PolishedHudBar>();
        bar.source = slider; bar.health = isHealth;
        if (isHealth) baseBar = bar;
        // Passing true also hides inactive child images; the slider keeps supplying the value but
        // draws nothing itself.
        foreach (var img in slider.GetComponentsInChildren<Image>(true))
            img.enabled = false;
        slider.interactable = false;

        var trackGO = new GameObject("Refined HUD track", typeof(RectTransform), typeof(Image));
        var track = (RectTransform)trackGO.transform;
        track.SetParent(slider.transform, false);
        track.anchorMin = new Vector2(0, 0.5f); track.anchorMax = new Vector2(1, 0.5f);
        track.anchoredPosition = Vector2.zero;
        // The track spans the slider's full width, is centred vertically, and is 26 px tall for
        // health or 14 px otherwise.
        track.sizeDelta = new Vector2(0, isHealth ? 26 : 14);
        var bg = trackGO.GetComponent<Image>();
        bg.color = new Color(0.025f, 0.065f, 0.1f, 0.95f); bg.raycastTarget = false;
        var outline = RelicRarityOutline.Create(track, new Color(0.25f, 0.52f, 0.63f, 0.75f));

        // The lag layer is created first so the live fill, as a later sibling, draws over it.
        bar.lag = Layer(track, "Trailing health", new Color(1, 0.65f, 0.24f, 0.8f));
        bar.fill = Layer(track, "Live fill", new Color(0.18f, 0.8f, 0.72f));
        bar.lag.gameObject.SetActive(isHealth);
        // Health bars turn off both plain layers and draw through a segments graphic inset 5 px
        // sideways and 2 px vertically, which sends LateUpdate down its segments branch.
        if (isHealth)
        {
            bg.enabled = true; bg.color = new Color(0.025f, 0.05f, 0.075f, 1);
            outline.enabled = true; outline.color = new Color(0.25f, 0.42f, 0.48f, 1);
            bar.fill.gameObject.SetActive(false); bar.lag.gameObject.SetActive(false);
            var segGO = new GameObject("Health segments", typeof(RectTransform), typeof(CanvasRenderer), typeof(SegmentedHealthGraphic));
            var seg = (RectTransform)segGO.transform;
            seg.SetParent(track, false);
            seg.anchorMin = Vector2.zero; seg.anchorMax = Vector2.one;
            seg.offsetMin = new Vector2(5, 2); seg.offsetMax = new Vector2(-5, -2);
            bar.segments = segGO.GetComponent<SegmentedHealthGraphic>();
            bar.segments.raycastTarget = false;
        }
        if (text)
        {
            text.color = Color.white; text.fontStyle = FontStyle.Bold; text.raycastTarget = false;
            // Moving the label to the end of its parent's children makes it draw after its
            // siblings.
            text.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Stretches a new image over root with a 3 px inset on every side and disables raycasts so it
    /// never catches clicks.
    /// </summary>
    static Image Layer(RectTransform root, string name, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        var rt = (RectTransform)go.transform; rt.SetParent(root, false);
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(3, 3); rt.offsetMax = new Vector2(-3, -3);
        var img = go.GetComponent<Image>(); img.color = color; img.raycastTarget = false;
        return img;
    }

    public static void ShowAutoRepair(float amount)
    {
        // Does nothing until a health bar exists, and ignores zero or negative amounts.
        if (!baseBar || amount <= 0) return;
        baseBar.ShowRepair(amount);
    }

    void ShowRepair(float amount)
    {
        // The label and glow are built once and reused. The glow goes on the segments' parent
        // track, which exists only on health bars, the only kind baseBar can hold.
        if (!repairLabel)
        {
            var go = new GameObject("Auto repair notice", typeof(RectTransform), typeof(Text));
            var rt = (RectTransform)go.transform; rt.SetParent(transform, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1); rt.pivot = new Vector2(0.5f, 0);
            rt.anchoredPosition = new Vector2(0, 8); rt.sizeDelta = new Vector2(280, 36);
            repairLabel = go.GetComponent<Text>();
            repairLabel.font = UpgradePanel.instance && UpgradePanel.instance.pageMarkPrefab ? UpgradePanel.instance.pageMarkPrefab.nameText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            repairLabel.fontSize = 23; repairLabel.fontStyle = FontStyle.Bold; repairLabel.alignment = TextAnchor.MiddleCenter;
            repairLabel.raycastTarget = false;
            repairFlash = Layer((RectTransform)segments.transform.parent, "Repair glow", new Color(0.25f, 1, 0.65f, 0));
        }
        Lang lang = LocalizationManager.Instance.CurrentLang;
        // "0.##" prints 3 as "3", 12.5 as "12.5" and 1.456 as "1.46". A new repair replaces the
        // text rather than adding to it.
        repairLabel.text = (lang == Lang.zh || lang == Lang.zhTW ? "自动维修 +" : "AUTO REPAIR +") + amount.ToString("0.##");
        repairLabel.gameObject.SetActive(true);
        // Each call restarts the 2.2 second window; unscaled time keeps it running while the game
        // is paused.
        repairUntil = Time.unscaledTime + 2.2f;
    }

    void LateUpdate()
    {
        if (repairLabel)
        {
            float left = repairUntil - Time.unscaledTime;
            repairLabel.gameObject.SetActive(left > 0);
            // Alpha is left / 0.4 clamped, so the label stays solid until its last 0.4 s; with 0.2
            // s left the alpha is 0.5.
            repairLabel.color = new Color(0.35f, 1f, 0.68f, Mathf.Clamp01(left / 0.4f));
            // The glow pulses between 65% and 100% of 0.22 alpha and fades over the last second.
            // With 0.5 s left: 0.11 × (0.65 + 0.35 × sin 7) ≈ 0.097.
            repairFlash.color = new Color(0.25f, 1, 0.65f, left > 0 ? 0.22f * Mathf.Clamp01(left) * (0.65f + 0.35f * Mathf.Sin(left * 14)) : 0);
        }
        float value = source.normalizedValue;
        // displayed starts at -1 as a marker, so the first frame snaps both values to the slider
        // instead of sweeping up from zero.
        if (displayed < 0) displayed = delayed = value;
        // This exponential smoothing does not depend on frame rate. At 60 fps, 1 − e^(−0.3) ≈ 0.26
        // of the gap closes each frame.
        displayed = Mathf.Lerp(displayed, value, 1f - Mathf.Exp(-18 * Time.unscaledDeltaTime));
        // The trailing value jumps up on gains but drains at 0.4 per second on losses; a drop from
        // 1.0 to 0.6 takes one second to catch up.
        delayed = value >= delayed ? value : Mathf.MoveTowards(delayed, value, Time.unscaledDeltaTime * 0.4f);
        if (segments)
        {
            var segRT = (RectTransform)segments.transform.parent;
            // Resets the track's height to 26 every frame, overriding any other change to it.
            segRT.sizeDelta = new Vector2(segRT.sizeDelta.x, 26);
            segments.SetHealth(displayed, delayed);
        }
        else
        {
            fill.rectTransform.anchorMax = new Vector2(displayed, 1);
            lag.rectTransform.anchorMax = new Vector2(delayed, 1);
            float width = ((RectTransform)fill.transform.parent).rect.width;
            // The 3 px insets remove 6 px of width, so a layer whose anchor span is 6 px or less
            // would have no visible width and is hidden instead.
            fill.enabled = displayed * width > 6; lag.enabled = delayed * width > 6;
            // With value 0.25 the colour sits halfway between red and teal, and it is fully teal
            // from 0.5 up; non-health bars stay a fixed blue.
            fill.color = health
                ? Color.Lerp(new Color(1, 0.25f, 0.2f), new Color(0.18f, 0.85f, 0.69f), Mathf.Clamp01(value * 2f))
                : new Color(0.22f, 0.7f, 1f);
        }
    }

    Slider source;
    Image fill, lag;
    bool health;
    SegmentedHealthGraphic segments;
    /// <summary>
    /// -1 is the "not yet sampled" marker checked in LateUpdate.
    /// </summary>
    float displayed = -1, delayed;
}

/// <summary>A non-blocking notice for a successful golden-bag duplicate.</summary>
public static class DuplicateRelicToast
{
    public static RelicDataSO RollCandidate()
    {
        // Returns null when the manager, the file manager or the current save is missing.
        if (!RelicManager.instance || !GameFileManager.instance || GameFileManager.instance.currentGameFile == null) return null;
        var file = GameFileManager.instance.currentGameFile;
        var candidates = new System.Collections.Generic.List<RelicDataSO>();
        foreach (var data in Resources.LoadAll<RelicDataSO>("RelicDataSOs"))
        {
            // Unlock and ban lists are matched by asset name, while ownership is counted by
            // relicName.
            if (data && file.unlockedRelicList.Contains(data.name) && !file.banRelicList.Contains(data.name) &&
                !RelicD3135.IsBanned(data))
            {
                int owned = RelicManager.instance.GetRelicCount(data.relicName);
                // Only relics already owned and still below their cap qualify; with maxCount 3,
                // counts 1 and 2 pass and 0 or 3 do not.
                if (owned > 0 && owned < data.maxCount) candidates.Add(data);
            }
        }
        if (candidates.Count <= 0) return null;
        // Random.Range with ints excludes the upper bound, so every candidate is equally likely.
        return candidates[Random.Range(0, candidates.Count)];
    }

    public static void Show(RelicDataSO data, Transform parent, Font font)
    {
        if (!data || !parent) return;
        bool chinese = LocalizationManager.Instance && (LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW);
        string name = LocalizationManager.Instance ? LocalizationManager.Instance.Get(data.relicName) : data.relicName;
        // The count is whatever RelicManager reports at the moment Show runs.
        int count = RelicManager.instance ? RelicManager.instance.GetRelicCount(data.relicName) : 0;
        var rarity = RelicRarityOutline.ForRarity(data.thisStuffRarity);
        var gold = new Color(1f, 0.82f, 0.32f);
        if (!font) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        var rootGO = new GameObject("Duplicate relic toast", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
        var root = (RectTransform)rootGO.transform; root.SetParent(parent, false);
        // The 560×120 toast is centred horizontally at 72% of the parent's height, and being last
        // sibling it draws above the other children.
        root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.72f);
        root.pivot = new Vector2(0.5f, 0.5f);
        root.sizeDelta = new Vector2(560, 120);
        root.SetAsLastSibling();
        var bg = root.GetComponent<Image>(); bg.color = new Color(0.03f, 0.06f, 0.09f, 0.95f);
        bg.raycastTarget = false;
        RelicRarityOutline.Create(root, rarity);

        var iconFrameGO = new GameObject("Icon frame", typeof(RectTransform), typeof(Image));
        var iconFrame = (RectTransform)iconFrameGO.transform; iconFrame.SetParent(root, false);
        iconFrame.anchorMin = iconFrame.anchorMax = new Vector2(0, 0.5f);
        iconFrame.anchoredPosition = new Vector2(70, 0);
        iconFrame.sizeDelta = new Vector2(92, 92);
        var frameImg = iconFrameGO.GetComponent<Image>(); frameImg.color = new Color(rarity.r, rarity.g, rarity.b, 0.18f);
        frameImg.raycastTarget = false;

        var iconGO = new GameObject("Icon", typeof(RectTransform), typeof(Image));
        var icon = (RectTransform)iconGO.transform; icon.SetParent(iconFrame, false);
        icon.sizeDelta = new Vector2(78, 78);
        var iconImg = iconGO.GetComponent<Image>(); iconImg.sprite = data.relicIcon;
        iconImg.preserveAspect = true; iconImg.raycastTarget = false;

        // Labels keep default centre anchors, so at x = 70 a 400 px label spans −130 to 270. The
        // icon frame, 70 px in from the left edge, covers −256 to −164, so the text sits to its
        // right.
        Label(root, font, chinese ? "黄金包装袋 · 复制成功" : "GOLDEN BAG · RELIC COPIED", 22, gold, new Vector2(70, 26));
        Label(root, font, name + "  <color=#FFFFFF>×" + count + "</color>", 32, rarity, new Vector2(70, -18), true);

        var canvas = rootGO.GetComponent<CanvasGroup>();
        // The group starts invisible and never blocks raycasts, so the toast never takes input.
        canvas.alpha = 0; canvas.blocksRaycasts = false; canvas.interactable = false;
        root.localScale = Vector3.one * 0.75f;
        // SetUpdate(true) runs the sequence on unscaled time, and SetLink ends it if the root is
        // destroyed early.
        var sequence = DG.Tweening.DOTween.Sequence().SetUpdate(true).SetLink(rootGO);
        sequence.Append(canvas.DOFade(1, 0.18f));
        sequence.Join(root.DOScale(1, 0.3f).SetEase(DG.Tweening.Ease.OutBack));
        sequence.Insert(0.12f, icon.DOPunchScale(Vector3.one * 0.35f, 0.45f, 6, 0.6f));
        // The full toast lasts about 2.72 seconds: a 0.57 second entrance (the icon punch inserted
        // at 0.12 s outlasts the 0.3 second scale), a 1.8 second hold and a 0.35 second exit.
        sequence.AppendInterval(1.8f);
        sequence.Append(canvas.DOFade(0, 0.35f));
        // The rise target is read once at build time: 30 px above the starting position.
        sequence.Join(root.DOAnchorPosY(root.anchoredPosition.y + 30, 0.35f));
        sequence.OnComplete(() => { if (rootGO) Object.Destroy(rootGO); });
    }

    /// <summary>
    /// Best fit shrinks text from the requested size down to 16 to fit the 400×44 box; the shadow
    /// sits 2 px below at 60% black.
    /// </summary>
    static void Label(RectTransform parent, Font font, string text, int size, Color color, Vector2 pos, bool bold = false)
    {
        var go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        var rt = (RectTransform)go.transform; rt.SetParent(parent, false);
        rt.anchoredPosition = pos; rt.sizeDelta = new Vector2(400, 44);
        var label = go.GetComponent<Text>();
        label.font = font; label.text = text; label.fontSize = size; label.color = color;
        label.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
        label.alignment = TextAnchor.MiddleLeft; label.supportRichText = true;
        label.resizeTextForBestFit = true; label.resizeTextMinSize = 16; label.resizeTextMaxSize = size;
        label.raycastTarget = false;
        var shadow = go.AddComponent<Shadow>();
        shadow.effectColor = new Color(0, 0, 0, 0.6f); shadow.effectDistance = new Vector2(0, -2);
    }
}
