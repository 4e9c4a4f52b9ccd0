/*
 * Shows a short animated banner announcing that an upgrade coupon has been unlocked, using the
 * relic's icon as the emblem. Play checks that the game canvas and relic exist and notifies the
 * relic panel. It then removes any banner it built earlier, chooses a font and Chinese or English
 * text, and calls Build under the root canvas. Build creates a ticket graphic holding text labels
 * and an icon. It then runs one tween sequence that animates the banner in, sweeps a shine across
 * the ticket, holds, fades out and destroys the object. A multiplier of zero or less selects the
 * free-upgrade wording, and any other value sets the percent-off figure.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Outpost4.Relics;

/// <summary>
/// In-game announcement for an upgrade coupon, with the offered item's own
/// icon as the emblem.
/// </summary>
public static class CouponOfferFeedback {
    /// <summary>
    /// Banner from the last Play call; the next Play destroys it first, so repeated triggers
    /// replace the banner instead of stacking.
    /// </summary>
    static GameObject active;

    public static void Play(RelicInstance relic, float multiplier) {
        if (!GameCanvas.instance || relic == null) return;
        RelicDisplayPanel.NotifyTriggered(relic);
        // rootCanvas puts the banner on the topmost canvas rather than on a nested canvas under
        // GameCanvas.
        Canvas canvas = GameCanvas.instance.GetComponentInParent<Canvas>().rootCanvas;
        if (active) {
            // Deactivate at once, because Object.Destroy only takes effect at the end of the frame
            // and the old banner would otherwise overlap the new one for that frame.
            active.SetActive(false);
            Object.Destroy(active);
        }
        // Uses the wave timer's font when that panel exists, otherwise Unity's built-in Arial.
        Font font = WaveTimerPanel.instance
            ? WaveTimerPanel.instance.waveIndexText.font
            : Resources.GetBuiltinResource<Font>("Arial.ttf");
        bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh
            || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        active = Build((RectTransform)canvas.transform, relic.Data.relicIcon, multiplier, font, zh);
        if (AudioManager.instance) AudioManager.instance.PlayClip("upgrade");
    }

    public static GameObject Build(
        RectTransform parent,
        Sprite icon,
        float multiplier,
        Font font,
        bool zh
    ) {
        GameObject go = new GameObject(
            "Coupon unlocked",
            typeof(RectTransform),
            typeof(CanvasGroup),
            typeof(CouponTicketGraphic)
        );
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchorMin = rt.anchorMax = new Vector2(.5f, .8f);
        rt.sizeDelta = new Vector2(700f, 190f);
        // Shrinks the banner to fit small parents and never enlarges it. Example: a 600×1000
        // parent gives (600-40)/700 = 0.8 and (1000-30)/240 > 1, so the scale is 0.8. Max(1, …)
        // keeps the factor positive when the parent rect is tiny or zero.
        float scale = Mathf.Min(
            1f,
            Mathf.Max(1f, parent.rect.width - 40f) / 700f,
            Mathf.Max(1f, parent.rect.height - 30f) / 240f
        );
        rt.localScale = Vector3.one * scale;

        CanvasGroup cg = go.GetComponent<CanvasGroup>();
        // The group and the graphic don't take raycasts, so clicks pass through the banner to the
        // game underneath.
        cg.blocksRaycasts = false;
        cg.interactable = false;
        CouponTicketGraphic graphic = go.GetComponent<CouponTicketGraphic>();
        graphic.raycastTarget = false;
        bool free = multiplier <= 0f;

        Label(rt, "Offer heading", free
                ? (zh ? "免费升级已解锁" : "FREE UPGRADE UNLOCKED")
                : (zh ? "折扣券已生效" : "COUPON ACTIVATED"),
            font, 29, new Color(1f, .86f, .55f), new Vector2(-55f, 41f),
            new Vector2(300f, 42f));
        Label(rt, "Offer detail", free
                ? (zh ? "下次同项目升级免费" : "NEXT UPGRADE OF THIS ITEM IS FREE")
                : (zh ? "升级好价，现已解锁" : "UPGRADE SAVINGS UNLOCKED"),
            font, 21, new Color(.78f, .9f, .86f), new Vector2(-55f, -2f),
            new Vector2(300f, 34f));
        Label(rt, "Offer footer",
            zh ? "优惠项目已标记  ·  查看划线原价" : "LOOK FOR THE MARKED UPGRADE OFFERS",
            font, 15, new Color(.5f, .7f, .68f), new Vector2(-55f, -45f),
            new Vector2(310f, 28f));
        // Clamp01 bounds the result to 0–100%. Example: multiplier 0.75 gives 25%; zero or a
        // negative value gives 100%; anything above 1 gives 0%.
        int percent = Mathf.RoundToInt((1f - Mathf.Clamp01(multiplier)) * 100f);
        Label(rt, "Savings", percent + "%", font, 60,
            new Color(.13f, .09f, .025f), new Vector2(246f, 15f), new Vector2(160f, 76f));
        Label(rt, "Savings caption", zh ? "立省" : "OFF", font, 22,
            new Color(.26f, .16f, .04f), new Vector2(246f, -39f), new Vector2(150f, 32f));

        GameObject iconGo = new GameObject(
            "Coupon emblem",
            typeof(RectTransform),
            typeof(Image)
        );
        Image fx = iconGo.GetComponent<Image>();
        fx.rectTransform.SetParent(rt, false);
        fx.rectTransform.anchoredPosition = new Vector2(-273f, 3f);
        fx.rectTransform.sizeDelta = new Vector2(86f, 86f);
        fx.sprite = icon;
        fx.preserveAspect = true;
        fx.raycastTarget = false;

        // Starting pose for the entrance: 28 units up, tilted −5°, at 82% of the fitted scale and
        // fully transparent. The sequence animates each of these back to the fitted values.
        rt.anchoredPosition = new Vector2(0f, 28f);
        rt.localRotation = Quaternion.Euler(0f, 0f, -5f);
        rt.localScale = Vector3.one * scale * .82f;
        cg.alpha = 0f;

        // SetUpdate(true) runs the tweens on unscaled time, so the banner still animates while
        // timeScale is 0. SetLink ties the sequence to the banner object.
        Sequence seq = DOTween.Sequence().SetUpdate(true).SetLink(go);
        seq.Append(cg.DOFade(1f, .16f));
        // Join runs scale, slide and rotate together with the fade, so the entrance takes .38 s,
        // the longest of the four.
        seq.Join(rt.DOScale(scale, .38f).SetEase(Ease.OutBack));
        seq.Join(rt.DOAnchorPosY(0f, .38f).SetEase(Ease.OutCubic));
        seq.Join(rt.DOLocalRotate(Vector3.zero, .35f));
        // shine starts at −1, and the graphic draws the band only for values in 0..1, so the band
        // appears once the value passes 0. SetVerticesDirty is needed on each step to rebuild the
        // mesh.
        seq.Append(DOTween.To(() => graphic.shine, v => {
                graphic.shine = v;
                graphic.SetVerticesDirty();
            }, 1f, .7f)
            .SetEase(Ease.InOutSine));
        seq.AppendInterval(2.3f);
        seq.Append(cg.DOFade(0f, .3f));
        seq.Join(rt.DOAnchorPosY(18f, .3f));
        // Total lifetime is .38 + .7 + 2.3 + .3 ≈ 3.7 s before the object destroys itself.
        seq.OnComplete(() => Object.Destroy(go));
        return go;
    }

    /// <summary>
    /// Best fit lets long translations shrink down to 12 pt, never above the requested size, so
    /// they stay inside their fixed boxes.
    /// </summary>
    static void Label(
        RectTransform parent,
        string name,
        string value,
        Font font,
        int size,
        Color color,
        Vector2 p,
        Vector2 dimensions
    ) {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text));
        Text text = go.GetComponent<Text>();
        text.rectTransform.SetParent(parent, false);
        text.rectTransform.anchoredPosition = p;
        text.rectTransform.sizeDelta = dimensions;
        text.font = font;
        text.fontSize = size;
        text.resizeTextForBestFit = true;
        text.resizeTextMinSize = 12;
        text.resizeTextMaxSize = size;
        text.fontStyle = FontStyle.Bold;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = color;
        text.text = value;
        text.raycastTarget = false;
    }
}
