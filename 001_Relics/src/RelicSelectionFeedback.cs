/*
 * Plays relic feedback on Unity UI with DOTween, and every sequence runs on unscaled time so it
 * still plays while the game is paused. The static entry points build throwaway hierarchies on the
 * root canvas: a grid that reveals random rewards, a full-screen radiance burst, and stacked proc
 * notices. Each of these is linked to its root object and destroys that root when its sequence
 * completes. The instance path, Play, flies this component's own card to a relic display container
 * or an override rect, leaving afterimages, and then destroys itself. Play must fill the instance
 * fields before its sequence callbacks read them, and OnDestroy removes any leftovers.
 */
using System.Collections.Generic;
using DG.Tweening;
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class RelicSelectionFeedback : MonoBehaviour
{
    /// <summary>
    /// Afterimages that may still be alive, kept so OnDestroy can remove them; EmitTrail prunes
    /// destroyed entries before adding a new one.
    /// </summary>
    private readonly List<GameObject> trails = new();
    /// <summary>
    /// Three notice slots shared by every static call; a slot's index sets how far below the top
    /// edge its notice stacks.
    /// </summary>
    private static readonly GameObject[] blessingNotices = new GameObject[3];
    /// <summary>
    /// Kept so OnDestroy can stop the flight if the card is destroyed early.
    /// </summary>
    private Sequence sequence;
    private GameObject flash;
    private RectTransform card;
    private RectTransform flightSpace;
    private Image icon;
    private RelicDataSO relic;
    private Color tint;
    /// <summary>
    /// Departure is computed in a callback and re-read before the second leg, while destination is
    /// recomputed on every update of that leg.
    /// </summary>
    private Vector3 departure, destination, departureScale, landingScale;
    /// <summary>
    /// Unscaled seconds since the last afterimage; reset to zero each time one spawns.
    /// </summary>
    private float trailTimer;
    /// <summary>
    /// When set, the flight ends on this rect instead of a relic display container, and the camera
    /// shake is skipped.
    /// </summary>
    private RectTransform destinationOverride;
    /// <summary>
    /// Captured when the first leg starts, so that leg begins from wherever the scale pop left the
    /// card.
    /// </summary>
    private Vector3 legStart;

    public static void PlayPandoraRewards(RelicDataSO box, IList<RelicDataSO> rewards) => PlayRandomRelicRewards(box, rewards);

    public static void PlayRandomRelicRewards(RelicDataSO source, IList<RelicDataSO> rewards)
    {
        // Returns without creating anything when there is no canvas instance, no source, or an
        // empty or null reward list.
        if (!GameCanvas.instance || !source || rewards == null || rewards.Count == 0) return;
        var canvas = GameCanvas.instance.GetComponentInParent<Canvas>();
        if (!canvas) return;
        // Parenting to the root canvas lets the reveal cover the whole screen above the game UI.
        var parent = canvas.rootCanvas.transform as RectTransform;
        var root = new GameObject("Random relic reward reveal", typeof(RectTransform), typeof(CanvasGroup));
        var rootRect = (RectTransform)root.transform;
        rootRect.SetParent(parent, false);
        rootRect.anchorMin = Vector2.zero;
        rootRect.anchorMax = Vector2.one;
        rootRect.offsetMin = rootRect.offsetMax = Vector2.zero;
        var group = root.GetComponent<CanvasGroup>();
        // The overlay must not swallow clicks or take focus while it plays.
        group.blocksRaycasts = false;
        group.interactable = false;

        var scrim = new GameObject("Reward backdrop", typeof(RectTransform), typeof(Image));
        var scrimRect = (RectTransform)scrim.transform;
        scrimRect.SetParent(rootRect, false);
        scrimRect.anchorMin = Vector2.zero;
        scrimRect.anchorMax = Vector2.one;
        scrimRect.offsetMin = scrimRect.offsetMax = Vector2.zero;
        var shade = scrim.GetComponent<Image>();
        // The backdrop starts fully transparent and is faded to 0.65 alpha at time zero of the
        // timeline.
        shade.color = new Color(.025f, .015f, .07f, 0f);
        shade.raycastTarget = false;

        var stage = new GameObject("Reward stage", typeof(RectTransform));
        var stageRect = (RectTransform)stage.transform;
        stageRect.SetParent(rootRect, false);
        stageRect.sizeDelta = new Vector2(850, 460);
        // Fits the 850x460 stage inside the parent with a 16-unit margin per side and never scales
        // above 1; Max(1, …) keeps the factor positive on tiny rects. For a 640x720 parent:
        // 608/850 = 0.715 and 688/460 = 1.50, so the scale is 0.715.
        stageRect.localScale = Vector3.one * Mathf.Min(1f, Mathf.Max(1f, parent.rect.width - 32) / 850, Mathf.Max(1f, parent.rect.height - 32) / 460);
        // Reuses the wave timer's font when that panel exists, otherwise Unity's built-in Arial.
        var font = WaveTimerPanel.instance ? WaveTimerPanel.instance.waveIndexText.font : Resources.GetBuiltinResource<Font>("Arial.ttf");
        BlessingLabel(stageRect, "Box heading", LocalizationManager.Instance.Get(source.relicName), font, 38, new Color(.87f, .65f, 1), new Vector2(0, 190), new Vector2(800, 60));
        // The localized pattern receives the reward count as its first format argument.
        BlessingLabel(stageRect, "Reward heading", string.Format(LocalizationManager.Instance.Get("randomRelicRewards"), rewards.Count), font, 25, Color.white, new Vector2(0, 143), new Vector2(800, 44));

        // SetLink kills the whole timeline if the root is destroyed early.
        var timeline = DOTween.Sequence().SetUpdate(true).SetLink(root);
        timeline.Insert(0, shade.DOFade(.65f, .15f));
        // Each column count gives scale = min(1, 825/(c·275), 1/rows), and the largest scale wins,
        // with ties keeping fewer columns. For 5 rewards: c=1 gives 0.2, c=2 gives 0.333, c=3
        // gives 0.5, c=4 gives 0.5 (a tie), and c=5 gives 0.6, so the grid is one row of 5 at 0.6.
        int columns = 1; float chosenScale = 0;
        for (int candidateColumns = 1; candidateColumns <= rewards.Count; candidateColumns++)
        {
            int rows = Mathf.CeilToInt(rewards.Count / (float)candidateColumns);
            float candidate = Mathf.Min(1, 825 / (candidateColumns * 275f), 310 / (rows * 310f));
            if (candidate > chosenScale) { columns = candidateColumns; chosenScale = candidate; }
        }
        int rowCount = Mathf.CeilToInt(rewards.Count / (float)columns);
        // The gap between reveals is capped at 0.42 s, and all reveals fit within 0.84 s after the
        // first. Three rewards give 0.42; eight give 0.12.
        float interval = rewards.Count > 1 ? Mathf.Min(.42f, .84f / (rewards.Count - 1)) : 0;
        // Last 0.1-second bucket that played a click, starting below any real bucket.
        int rarityTone = -1;
        for (int index = 0; index < rewards.Count; index++)
        {
            var reward = rewards[index];
            var color = RelicRarityOutline.ForRarity(reward.thisStuffRarity);
            int row = index / columns; int column = index % columns;
            // The last row may be short, and this count lets it be centred on its own.
            int itemsInRow = Mathf.Min(columns, rewards.Count - row * columns);
            float reveal = .18f + index * interval;

            var slotObject = new GameObject("Random relic reward " + (index + 1), typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
            var slot = (RectTransform)slotObject.transform;
            slot.SetParent(stageRect, false);
            // Columns are centred around x = 0 and rows stack downward from the top, shifted down
            // 32 to clear the headings. With 5 columns at 0.6, column 0 sits at (0 − 2)·275·0.6 =
            // −330.
            slot.anchoredPosition = new Vector2((column - (itemsInRow - 1) * .5f) * 275 * chosenScale, -32 + ((rowCount - 1) * .5f - row) * 310 * chosenScale);
            slot.sizeDelta = new Vector2(242, 280);
            // Each slot starts invisible at 40% of its final scale and pops up to chosenScale with
            // OutBack.
            slot.localScale = Vector3.one * chosenScale * .4f;
            var slotGroup = slotObject.GetComponent<CanvasGroup>();
            slotGroup.alpha = 0;
            var plate = slotObject.GetComponent<Image>();
            plate.color = new Color(.055f, .035f, .11f, .98f);
            plate.raycastTarget = false;
            RelicRarityOutline.Create(slot, color);

            var iconObject = new GameObject("Awarded relic icon", typeof(RectTransform), typeof(Image));
            var iconRect = (RectTransform)iconObject.transform;
            iconRect.SetParent(slot, false); iconRect.anchoredPosition = new Vector2(0, 27); iconRect.sizeDelta = new Vector2(132, 132);
            var iconImage = iconObject.GetComponent<Image>();
            iconImage.sprite = reward.relicIcon; iconImage.preserveAspect = true; iconImage.raycastTarget = false;
            BlessingLabel(slot, "Reward name", LocalizationManager.Instance.Get(reward.relicName), font, 27, Color.white, new Vector2(0, -72), new Vector2(220, 64));
            BlessingLabel(slot, "Reward count", "+1", font, 28, color, new Vector2(0, -119), new Vector2(180, 34));

            timeline.Insert(reveal, slotGroup.DOFade(1, .06f));
            timeline.Insert(reveal, slot.DOScale(chosenScale, .3f).SetEase(Ease.OutBack));
            var impactObject = new GameObject("Reveal impact flash", typeof(RectTransform), typeof(Image));
            var impactRect = (RectTransform)impactObject.transform;
            impactRect.SetParent(slot, false); impactRect.anchorMin = Vector2.zero; impactRect.anchorMax = Vector2.one; impactRect.offsetMin = impactRect.offsetMax = Vector2.zero;
            var impact = impactObject.GetComponent<Image>();
            impact.color = new Color(color.r, color.g, color.b, .8f); impact.raycastTarget = false;
            timeline.Insert(reveal, impact.DOFade(0, .22f));
            // Large reward sets get 4 sparks per slot instead of 12, which limits the number of
            // objects created.
            int sparkCount = rewards.Count > 12 ? 4 : 12;
            for (int spark = 0; spark < sparkCount; spark++)
            {
                float angle = spark * Mathf.PI * 2 / sparkCount;
                var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                var sparkObject = new GameObject("Reveal spark", typeof(RectTransform), typeof(Image));
                var sparkRect = (RectTransform)sparkObject.transform;
                // Sparks sit on a 125x145 ellipse around the slot and each one faces outward along
                // its angle.
                sparkRect.SetParent(slot, false); sparkRect.anchoredPosition = new Vector2(direction.x * 125, direction.y * 145);
                sparkRect.sizeDelta = new Vector2(18, 5); sparkRect.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
                var sparkImage = sparkObject.GetComponent<Image>(); sparkImage.color = color; sparkImage.raycastTarget = false;
                timeline.Insert(reveal, sparkRect.DOAnchorPos(sparkRect.anchoredPosition + direction * 65, .32f).SetEase(Ease.OutCubic));
                timeline.Insert(reveal, sparkImage.DOFade(0, .32f));
            }
            // Reveal times fall into 0.1-second buckets, and only the first reveal in a bucket
            // clicks. With a 0.06 interval, reveals at 0.18, 0.24, 0.30, 0.36 and 0.42 give
            // buckets 0, 0, 1, 1, 2, so three clicks play.
            int tone = Mathf.FloorToInt((reveal - .18f) / .1f);
            if (tone != rarityTone)
            {
                rarityTone = tone;
                // The audio manager is checked when the callback fires, not when the timeline is
                // built.
                timeline.InsertCallback(reveal, () => { if (AudioManager.instance) AudioManager.instance.PlayClip("click3"); });
            }
        }
        // Append goes after the latest reveal tween, so the screen holds for 1.35 s and then the
        // whole root fades out.
        timeline.AppendInterval(1.35f).Append(group.DOFade(0, .3f));
        // Guarded because the root may already have been destroyed.
        timeline.OnComplete(() => { if (root) Object.Destroy(root); });
    }

    public static void PlayBlessing(RelicDataSO blessing, RelicDataSO reward)
    {
        // Needs both the blessing and the granted relic; the notice shows the blessing icon on the
        // left and the reward icon on the right.
        if (!blessing || !reward) return;
        PlayRelicRadiance(blessing, new Color(1, .79f, .28f));
        // Simplified and traditional Chinese get the hard-coded Chinese heading; every other
        // language gets the English text.
        bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        PlayProcNotice(blessing, reward, chinese ? "女神祝福触发！" : "GODDESS BLESSING!", (chinese ? "额外获得 " : "Bonus: ") + LocalizationManager.Instance.Get(reward.relicName) + " ×1", new Color(1, .79f, .28f), false);
    }

    public static void PlayExtraSupply(RelicDataSO crate)
    {
        if (!crate) return;
        // The split radiance adds two tinted copies of the crate icon that fly apart horizontally.
        PlayRelicRadiance(crate, new Color(.62f, .55f, 1), true);
        bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        PlayProcNotice(crate, crate, chinese ? "薛定谔补给箱触发！" : "SCHRÖDINGER'S CRATE!", LocalizationManager.Instance.Get("relicExtraChoice"), new Color(.62f, .7f, 1), true);
    }

    /// <summary>
    /// The relic's data supplies both notice icons; the caller supplies the message, accent colour
    /// and badge text.
    /// </summary>
    public static void PlayTriggered(RelicInstance relic, string message, Color accent, string badge)
    {
        if (relic == null || !relic.Data) return;
        bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        // The display panel is notified before any visuals are built.
        RelicDisplayPanel.NotifyTriggered(relic);
        PlayRelicRadiance(relic.Data, accent);
        PlayProcNotice(relic.Data, relic.Data, LocalizationManager.Instance.Get(relic.Data.relicName) + (chinese ? "触发！" : " ACTIVATED!"), message, accent, false, badge);
    }

    /// <summary>
    /// A tinted full-screen layer fades over 0.5 s while the seal grows 0.35 → 1.15 → 1, holds 0.4
    /// s and then fades. The root is destroyed after about 1.23 s, so ray and copy tweens still
    /// running then are stopped by SetLink.
    /// </summary>
    private static void PlayRelicRadiance(RelicDataSO blessing, Color accent, bool split = false)
    {
        if (!GameCanvas.instance) return;
        var canvas = GameCanvas.instance.GetComponentInParent<Canvas>().rootCanvas;
        var root = new GameObject("Relic activation radiance", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
        var rect = (RectTransform)root.transform;
        rect.SetParent(canvas.transform, false);
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero;
        var group = root.GetComponent<CanvasGroup>();
        group.blocksRaycasts = false; group.interactable = false;
        var backdrop = root.GetComponent<Image>();
        backdrop.color = new Color(accent.r, accent.g, accent.b, .17f);
        backdrop.raycastTarget = false;
        backdrop.DOFade(0, .5f).SetUpdate(true).SetLink(root);

        var seal = new GameObject("Blessing seal", typeof(RectTransform), typeof(Image));
        var sealRect = (RectTransform)seal.transform;
        sealRect.SetParent(rect, false);
        // Anchored at the horizontal centre and 62% of the canvas height.
        sealRect.anchorMin = sealRect.anchorMax = new Vector2(.5f, .62f);
        sealRect.sizeDelta = new Vector2(190, 190);
        var sealImage = seal.GetComponent<Image>();
        sealImage.sprite = blessing.relicIcon;
        sealImage.preserveAspect = true;
        sealImage.raycastTarget = false;
        if (split)
        {
            // Sign takes only −1 and 1, giving one copy drifting 230 units left and one drifting
            // 230 units right.
            for (int sign = -1; sign <= 1; sign += 2)
            {
                var copy = new GameObject("Extra supply projection", typeof(RectTransform), typeof(Image));
                var copyRect = (RectTransform)copy.transform;
                copyRect.SetParent(sealRect, false); copyRect.sizeDelta = new Vector2(140, 140);
                var copyImage = copy.GetComponent<Image>(); copyImage.sprite = blessing.relicIcon; copyImage.preserveAspect = true; copyImage.raycastTarget = false;
                copyImage.color = new Color(accent.r, accent.g, accent.b, .7f);
                copyRect.DOAnchorPos(new Vector2(sign * 230, 0), .65f).SetEase(Ease.OutCubic).SetUpdate(true).SetLink(root);
                copyImage.DOFade(0, 1.1f).SetUpdate(true).SetLink(root);
            }
        }
        for (int index = 0; index < 16; index++)
        {
            float angle = index * Mathf.PI * 2 / 16;
            var ray = new GameObject("Golden ray", typeof(RectTransform), typeof(Image));
            var rayRect = (RectTransform)ray.transform;
            rayRect.SetParent(sealRect, false);
            // Rays become the seal's first children, so they draw behind any split copies created
            // before them.
            rayRect.SetAsFirstSibling();
            rayRect.anchoredPosition = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 165;
            // Even-indexed rays are long and odd-indexed ones are short, which alternates the
            // burst.
            rayRect.sizeDelta = new Vector2(index % 2 == 0 ? 120 : 72, 5);
            rayRect.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
            var image = ray.GetComponent<Image>(); image.color = new Color(accent.r, accent.g, accent.b, .75f); image.raycastTarget = false;
            // Rays spread from radius 165 to 165·1.55 ≈ 256 while fading out over one second.
            rayRect.DOAnchorPos(rayRect.anchoredPosition * 1.55f, 1).SetEase(Ease.OutCubic).SetUpdate(true).SetLink(root);
            image.DOFade(0, 1).SetUpdate(true).SetLink(root);
        }

        sealRect.localScale = Vector3.one * .35f;
        var sequence = DOTween.Sequence().SetUpdate(true).SetLink(root);
        sequence.Append(sealRect.DOScale(1.15f, .25f).SetEase(Ease.OutBack));
        sequence.Append(sealRect.DOScale(1, .18f));
        sequence.AppendInterval(.4f); sequence.Append(group.DOFade(0, .4f));
        sequence.OnComplete(() => Object.Destroy(root));
    }

    private static void PlayProcNotice(RelicDataSO blessing, RelicDataSO reward, string heading,
        string message, Color accent, bool extraSupply, string badge = "+1")
    {
        // Uses the root canvas so notices sit above the rest of the UI.
        if (!GameCanvas.instance || !blessing || !reward) return;
        var canvas = GameCanvas.instance.GetComponentInParent<Canvas>().rootCanvas;
        var parent = canvas.transform as RectTransform;
        // Unity's overloaded null check treats destroyed notices as empty, so finished notices
        // free their slots.
        int slot = System.Array.FindIndex(blessingNotices, item => !item);
        // With all three slots busy, the top notice is destroyed (at frame end) and the new notice
        // takes slot 0.
        if (slot < 0) { slot = 0; Object.Destroy(blessingNotices[slot]); }
        var notice = new GameObject(extraSupply ? "Extra supply choice" : "Goddess blessing reward",
            typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Outline));
        blessingNotices[slot] = notice;
        var rect = (RectTransform)notice.transform;
        rect.SetParent(parent, false);
        rect.SetAsLastSibling();
        rect.sizeDelta = new Vector2(620, 144);
        // Fits a 660x540 region inside the parent with a 16-unit margin; on a 1920x1080 canvas the
        // factor is 1.
        float scaleToFit = Mathf.Min(1, Mathf.Max(1, parent.rect.width - 32) / 660f,
            Mathf.Max(1, parent.rect.height - 32) / 540f);
        // Slot 0 sits 170 units below the top edge, and each later slot is 166 further down,
        // scaled. Slot 2 is at 502·scale below the top.
        rect.localPosition = new Vector3(parent.rect.center.x, parent.rect.yMax - (170 + slot * 166) * scaleToFit, 0);
        // Starts at 85% and grows to the fit scale in the opening tween.
        rect.localScale = Vector3.one * scaleToFit * .85f;
        var group = notice.GetComponent<CanvasGroup>();
        group.blocksRaycasts = false; group.interactable = false; group.alpha = 0;
        var outlineColor = accent;
        var background = notice.GetComponent<Image>();
        background.color = extraSupply
            ? new Color(.065f, .055f, .18f, .97f) : new Color(.14f, .09f, .025f, .97f);
        background.raycastTarget = false;
        var outline = notice.GetComponent<Outline>();
        outline.effectColor = outlineColor;
        outline.effectDistance = new Vector2(2, -2);
        var font = WaveTimerPanel.instance ? WaveTimerPanel.instance.waveIndexText.font : Resources.GetBuiltinResource<Font>("Arial.ttf");
        BlessingLabel(rect, "Heading", heading, font, 30, outlineColor, new Vector2(0, 30), new Vector2(370, 44));
        BlessingLabel(rect, "Reward", message, font, 23, Color.white, new Vector2(0, -20), new Vector2(370, 58));
        // Index 0 is the left icon from the blessing; index 1 is the right icon from the reward.
        for (int index = 0; index < 2; index++)
        {
            var icon = new GameObject(index == 0 ? "Goddess" : "Bonus relic", typeof(RectTransform), typeof(Image));
            var iconRect = (RectTransform)icon.transform;
            iconRect.SetParent(rect, false);
            iconRect.anchoredPosition = new Vector2(index == 0 ? -250 : 250, 4); iconRect.sizeDelta = new Vector2(82, 82);
            var iconImage = icon.GetComponent<Image>(); iconImage.sprite = index == 0 ? blessing.relicIcon : reward.relicIcon;
            iconImage.preserveAspect = true; iconImage.raycastTarget = false;
            iconRect.DOPunchScale(Vector3.one * .28f, .55f, 5, .6f).SetUpdate(true).SetLink(notice);
            if (extraSupply)
            {
                iconRect.DOPunchRotation(new Vector3(0, 0, index == 0 ? -18 : 18), .65f, 6, .65f).SetUpdate(true).SetLink(notice);
                // In the extra-supply variant the right icon is tinted blue and both icons wobble
                // in opposite directions.
                if (index == 1) iconImage.color = new Color(.65f, .85f, 1);
            }
        }
        // The badge sits under the right icon, at the same x offset of 250.
        BlessingLabel(rect, "Reward badge", badge, font, 27, outlineColor, new Vector2(250, -48), new Vector2(94, 34));

        for (int sparkle = 0; sparkle < 16; sparkle++)
        {
            float angle = sparkle * Mathf.PI * 2 / 16;
            var star = new GameObject("Blessing sparkle", typeof(RectTransform), typeof(Image));
            var starRect = (RectTransform)star.transform;
            starRect.SetParent(rect, false);
            starRect.sizeDelta = new Vector2(7, 7);
            starRect.localRotation = Quaternion.Euler(0, 0, 45);
            var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            // Sparkles start on a wide 275x62 ellipse that follows the notice's shape.
            starRect.anchoredPosition = new Vector2(direction.x * 275, direction.y * 62);
            var image = star.GetComponent<Image>(); image.color = outlineColor; image.raycastTarget = false;
            starRect.DOAnchorPos(starRect.anchoredPosition + direction * 50, .65f).SetEase(Ease.OutCubic).SetUpdate(true).SetLink(notice);
            image.DOFade(0, .65f).SetUpdate(true).SetLink(notice);
        }
        // The fade-in runs in parallel with a 0.25 s scale-up, then a 2 s hold and a 0.3 s fade,
        // so a notice lives about 2.55 s.
        var sequence = DOTween.Sequence().SetUpdate(true).SetLink(notice);
        sequence.Append(group.DOFade(1, .13f));
        sequence.Join(rect.DOScale(scaleToFit, .25f).SetEase(Ease.OutBack));
        sequence.AppendInterval(2);
        sequence.Append(group.DOFade(0, .3f));
        // The target y is read when the sequence is built, so the notice drifts 20 scaled units
        // above where it was placed.
        sequence.Join(rect.DOLocalMoveY(rect.localPosition.y + 20 * scaleToFit, .3f));
        sequence.OnComplete(() => { if (notice) Object.Destroy(notice); });
        // The sound plays at once and does not wait for the fade-in.
        if (AudioManager.instance) AudioManager.instance.PlayClip("upgrade");
    }

    /// <summary>
    /// Adds a bold, centred, non-clickable Text; best fit shrinks long strings down to size 16 and
    /// never enlarges them past the given size.
    /// </summary>
    private static void BlessingLabel(RectTransform parent, string name, string text, Font font,
        int fontSize, Color color, Vector2 position, Vector2 size)
    {
        var gameObject = new GameObject(name, typeof(RectTransform), typeof(Text)); var label = gameObject.GetComponent<Text>();
        label.rectTransform.SetParent(parent, false); label.rectTransform.anchoredPosition = position;
        label.rectTransform.sizeDelta = size; label.font = font; label.fontSize = fontSize;
        label.resizeTextForBestFit = true; label.resizeTextMinSize = 16; label.resizeTextMaxSize = fontSize;
        label.fontStyle = FontStyle.Bold; label.alignment = TextAnchor.MiddleCenter; label.color = color; label.raycastTarget = false;
        label.text = text;
    }

    /// <summary>
    /// The card pops to 1.12× and jumps to a departure point while shrinking to 0.58× and tilting.
    /// It then pauses, dives to the destination while scaling to the landing size, triggers the
    /// target's arrival feedback, fades out and destroys itself.
    /// </summary>
    public void Play(Image selectedIcon, RelicDataSO data, RectTransform targetOverride = null)
    {
        // All fields are assigned before the sequence is built, because its callbacks and update
        // lambdas read them later.
        destinationOverride = targetOverride;
        icon = selectedIcon; relic = data; card = transform as RectTransform;
        flightSpace = transform.parent as RectTransform;
        var group = GetComponent<CanvasGroup>();
        if (!group) group = gameObject.AddComponent<CanvasGroup>();
        group.interactable = false; group.blocksRaycasts = false;
        // Every child graphic stops taking raycasts, so the flying card cannot be clicked again.
        foreach (var graphic in GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
        if (!destinationOverride && MainCam.instance) MainCam.instance.RelicSelectionShake();
        tint = data ? RelicRarityOutline.ForRarity(data.thisStuffRarity) : new Color(1, .8f, .3f);
        // Without its own RectTransform or a RectTransform parent the card cannot fly, so it is
        // removed immediately.
        if (!card || !flightSpace) { Destroy(gameObject); return; }
        // PlayFlash reads card, flightSpace and tint, so it has to run after they are set.
        PlayFlash();
        var initialScale = transform.localScale;
        sequence = DOTween.Sequence().SetUpdate(true).SetLink(gameObject);
        sequence.Append(card.DOScale(initialScale * 1.12f, .1f).SetEase(Ease.OutBack));
        sequence.AppendCallback(() =>
        {
            // Forces layout first so the target rect reports its current position.
            Canvas.ForceUpdateCanvases();
            destination = GetDestination();
            var local = card.localPosition;
            // The departure x moves 220 left of the card, or to the destination's x if that is
            // further left, clamped so about 30% of the card stays inside the left edge. With
            // local.x = 100, destination.x = −600, xMin = −960 and a card width of 300, min(−120,
            // −600) = −600, and max(−858, −600) keeps −600.
            float cardWidth = Mathf.Abs(card.rect.width * initialScale.x) * .3f + 12;
            float x = Mathf.Max(flightSpace.rect.xMin + cardWidth, Mathf.Min(local.x - 220, destination.x));
            departure = new Vector3(x, local.y, local.z);
        });
        sequence.Append(DOTween.To(() => 0f, progress =>
        {
            card.localPosition = Vector3.LerpUnclamped(legStart, departure, progress);
            EmitTrail();
        }, 1f, .24f).SetEase(Ease.OutExpo).OnStart(() => legStart = card.localPosition));
        sequence.Join(card.DOScale(initialScale * .58f, .24f).SetEase(Ease.OutCubic));
        sequence.Join(card.DOLocalRotate(new Vector3(0, 0, 13), .15f).SetEase(Ease.OutQuad));
        sequence.Append(card.DOLocalRotate(new Vector3(0, 0, -5), .07f).SetEase(Ease.OutQuad));
        sequence.AppendInterval(.12f);
        sequence.AppendCallback(() =>
        {
            // Re-reading the actual position makes the second leg start exactly where the first
            // leg and the tilt left the card.
            departure = card.localPosition; departureScale = card.localScale;
            landingScale = GetLandingScale(initialScale);
        });
        sequence.Append(DOTween.To(() => 0f, progress =>
        {
            // Re-evaluated every update so the card follows a target that moves or re-lays out
            // during the dive.
            destination = GetDestination();
            card.localPosition = Vector3.LerpUnclamped(departure, destination, progress);
            card.localScale = Vector3.LerpUnclamped(departureScale, landingScale, progress);
            card.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(-5, 0, progress));
            EmitTrail();
        }, 1f, .34f).SetEase(Ease.InCubic));
        sequence.AppendCallback(() =>
        {
            if (destinationOverride)
            {
                // Stops earlier tweens on the override without completing them and resets its
                // scale, so repeated arrivals do not compound the punch.
                destinationOverride.DOKill(false);
                destinationOverride.localScale = Vector3.one;
                destinationOverride.DOPunchScale(Vector3.one * .1f, .22f, 3, .5f).SetUpdate(true).SetLink(destinationOverride.gameObject);
                return;
            }
            var target = FindTarget();
            if (target) target.PlayArrivalFeedback();
        });
        sequence.Append(group.DOFade(0, .07f));
        // Destroying the card also runs OnDestroy, which clears any remaining flash and
        // afterimages.
        sequence.OnComplete(() => Destroy(gameObject));
    }
    /// <summary>
    /// Returns the first active in-battle display container showing this exact relic asset, or
    /// null.
    /// </summary>
    private RelicDisplayContainer FindTarget()
    {
        if (!relic || !RelicDisplayPanel.instance || RelicDisplayPanel.instance.containerList == null) return null;
        foreach (var container in RelicDisplayPanel.instance.containerList)
            if (container && container.isActiveAndEnabled &&
                container.thisContainerType == RelicDisplayContainer.ContainerType.InBattleRelicDisplayPanel &&
                container.currentRelicDataSO == relic)
                return container;
        return null;
    }
    /// <summary>
    /// Projects the target's centre to screen space and back into flightSpace coordinates. Overlay
    /// canvases pass a null camera, as Unity expects. When there is no target or the projection
    /// fails, the result is a point 64 units in from flightSpace's top-left corner.
    /// </summary>
    private Vector3 GetDestination()
    {
        var container = destinationOverride ? null : FindTarget();
        var target = destinationOverride ? destinationOverride : container ? container.transform as RectTransform : null;
        if (target)
        {
            var targetCanvas = target.GetComponentInParent<Canvas>();
            var spaceCanvas = flightSpace.GetComponentInParent<Canvas>();
            var eventCamera = targetCanvas && targetCanvas.renderMode != RenderMode.ScreenSpaceOverlay ?
                targetCanvas.worldCamera : null;
            var spaceCamera = spaceCanvas && spaceCanvas.renderMode != RenderMode.ScreenSpaceOverlay ?
                spaceCanvas.worldCamera : null;
            Vector2 screen = RectTransformUtility.WorldToScreenPoint(eventCamera, target.TransformPoint(target.rect.center));
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(flightSpace, screen, spaceCamera, out var local))
                return new Vector3(local.x, local.y, 0);
        }
        return new Vector3(flightSpace.rect.xMin + 64, flightSpace.rect.yMax - 64, 0);
    }
    /// <summary>
    /// Measures the target in flightSpace units and divides by the card size, keeping the smaller
    /// ratio so the card fits inside. A 100x100 target and a 300x400 card at unit scales give
    /// min(0.333, 0.25) = 0.25. Without a target the result is 14% of the initial scale.
    /// </summary>
    private Vector3 GetLandingScale(Vector3 initial)
    {
        var container = destinationOverride ? null : FindTarget();
        var target = destinationOverride ? destinationOverride : container ? container.transform as RectTransform : null;
        if (target)
        {
            var targetScale = target.lossyScale; var spaceScale = flightSpace.lossyScale;
            float xScale = target.rect.width * Mathf.Abs(targetScale.x / spaceScale.x) / Mathf.Max(1, card.rect.width);
            float yScale = target.rect.height * Mathf.Abs(targetScale.y / spaceScale.y) / Mathf.Max(1, card.rect.height);
            return Vector3.one * Mathf.Min(xScale, yScale);
        }
        return initial * .14f;
    }
    /// <summary>
    /// Called on every flight update, but spawns an afterimage only after 0.045 unscaled seconds
    /// have built up.
    /// </summary>
    private void EmitTrail()
    {
        trailTimer += Time.unscaledDeltaTime;
        const float cadence = .045f;
        if (!icon || trailTimer < cadence) return;
        trailTimer = 0;
        var ghost = new GameObject("Relic flight afterimage", typeof(RectTransform), typeof(Image));
        trails.RemoveAll(item => !item);
        trails.Add(ghost);
        var rect = (RectTransform)ghost.transform;
        rect.SetParent(flightSpace, false);
        // Copies the icon's world pose and converts its world scale into flightSpace's local
        // scale, so the ghost overlays the icon exactly.
        rect.position = icon.transform.position; rect.rotation = icon.transform.rotation;
        rect.sizeDelta = icon.rectTransform.rect.size;
        var spaceScale = flightSpace.lossyScale;
        rect.localScale = new Vector3(icon.transform.lossyScale.x / spaceScale.x,
            icon.transform.lossyScale.y / spaceScale.y, 1);
        var image = ghost.GetComponent<Image>();
        image.sprite = icon.sprite; image.preserveAspect = true;
        image.color = new Color(tint.r, tint.g, tint.b, .36f); image.raycastTarget = false;
        // Keeps the card drawn above the newly added ghost.
        card.SetAsLastSibling();
        image.DOFade(0, .18f).SetUpdate(true).SetLink(ghost).OnComplete(() =>
        { if (ghost) Destroy(ghost); });
    }
    /// <summary>
    /// A faint tinted rectangle matches the card's centre, rotation, size and world scale. It is
    /// parented to flightSpace so it stays put while the card moves away.
    /// </summary>
    private void PlayFlash()
    {
        flash = new GameObject("Relic selection flash", typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)flash.transform;
        rect.SetParent(flightSpace, false);
        // Anchors at the parent's pivot before the world position is assigned.
        rect.anchorMin = rect.anchorMax = flightSpace.pivot;
        rect.position = card.TransformPoint(card.rect.center);
        rect.rotation = card.rotation;
        rect.sizeDelta = card.rect.size;
        var spaceScale = flightSpace.lossyScale;
        rect.localScale = new Vector3(card.lossyScale.x / spaceScale.x, card.lossyScale.y / spaceScale.y, 1);
        var image = flash.GetComponent<Image>();
        image.raycastTarget = false;
        image.color = new Color(tint.r, tint.g, tint.b, .045f);
        image.DOFade(0, .24f).SetUpdate(true).SetLink(flash).OnComplete(() =>
        { if (flash) Destroy(flash); });
        card.SetAsLastSibling();
    }
    /// <summary>
    /// Killing without completing skips the sequence's OnComplete, which would otherwise destroy
    /// this object a second time.
    /// </summary>
    private void OnDestroy()
    {
        sequence?.Kill(false);
        if (flash) Destroy(flash);
        foreach (var item in trails) if (item) Destroy(item);
    }
}
