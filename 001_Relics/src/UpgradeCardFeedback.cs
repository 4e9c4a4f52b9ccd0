/*
 * Plays DOTween UI animations on one field-upgrade card; For attaches the component on demand.
 * Enter hides the card, offsets it, then slides, scales and fades it back to where it was.
 * IsEntering is true until that sequence completes, and UpgradeBackingFrame polls it before
 * fitting. Success cuts any entrance short and pulses the card under a fading accent overlay. It
 * also punches the new level mark, floats a result label on GameCanvas and draws expanding rings
 * over world objects of the upgraded type. Denied shakes the icon. All tweens run on unscaled time
 * and are linked to their objects.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Purely cosmetic feedback for the field-upgrade cards. Nothing here
// touches gameplay state: the entrance fades/slides the existing card
// instances, the purchase response flashes the card and labels the
// result, and the celebration uses the theme accent colour and UI-only
// one-shot tweens.
public class UpgradeCardFeedback : MonoBehaviour
{
    private static readonly Color Accent = ReportUITheme.Accent;

    /// <summary>
    /// Both sequences are kept so the next call can kill the running one before it starts another.
    /// </summary>
    private Sequence entrance;
    private Sequence purchase;
    private CanvasGroup group;
    /// <summary>
    /// Captured when Enter starts; Success snaps back to this if it interrupts the slide.
    /// </summary>
    private Vector3 restingPosition;
    private bool entering;
    private GameObject shine;

    public bool IsEntering { get { return entering; } }

    /// <summary>
    /// An existing component is reused, so each card carries at most one added by this method.
    /// </summary>
    public static UpgradeCardFeedback For(UpgradeDataContainer card)
    {
        UpgradeCardFeedback feedback = card.GetComponent<UpgradeCardFeedback>();
        return feedback ? feedback : card.gameObject.AddComponent<UpgradeCardFeedback>();
    }

    public void Enter(int index, int direction)
    {
        if (entrance != null) entrance.Kill();
        transform.DOKill();
        group = GetComponent<CanvasGroup>();
        if (!group) group = gameObject.AddComponent<CanvasGroup>();
        restingPosition = transform.localPosition;
        entering = true;
        group.alpha = 0f;
        // The card ignores clicks while invisible or moving; the entrance's OnComplete restores
        // this.
        group.blocksRaycasts = false;
        // The horizontal start offset is direction times 28. For example, direction -1 starts the
        // card 28 units left of rest and 10 below.
        transform.localPosition = restingPosition + new Vector3(direction * 28f, -10f, 0f);
        transform.localScale = Vector3.one * 0.95f;
        // The delay is the index capped at 5, times 25 ms. Index 3 waits 0.075 s, and any index
        // from 5 up waits 0.125 s. Move and scale take 0.20 s, and the fade takes 0.15 s.
        entrance = DOTween.Sequence().SetUpdate(true).SetLink(gameObject)
            .AppendInterval(Mathf.Min(index, 5) * 0.025f)
            .Append(transform.DOLocalMove(restingPosition, 0.20f).SetEase(Ease.OutCubic))
            .Join(transform.DOScale(1f, 0.20f).SetEase(Ease.OutCubic))
            .Join(group.DOFade(1f, 0.15f));
        // Killing the sequence skips this callback, so Success clears entering and re-enables
        // raycasts itself.
        entrance.OnComplete(() => {
            entering = false;
            if (group) group.blocksRaycasts = true;
        });
    }

    public void Success(UpgradeDataContainer card, int previousLevel, WeaponType type)
    {
        if (entrance != null) entrance.Kill();
        if (entering) { transform.localPosition = restingPosition; entering = false; }
        if (group) { group.alpha = 1f; group.blocksRaycasts = true; }
        if (purchase != null) purchase.Kill();
        transform.DOKill();
        // The killed tweens may have left the card mid-scale, so the pulse below starts from 1.
        transform.localScale = Vector3.one;
        // An accent sheen over the faceplate reads as the row accepting
        // the purchase; it never blocks the next click.
        if (shine) Destroy(shine);
        // The overlay's anchors stretch from 0 to 1 with zero offsets, so it covers the whole
        // card. ignoreLayout keeps any layout group on the card from moving it.
        shine = new GameObject("Upgrade sheen", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        var imageRect = (RectTransform)shine.transform;
        imageRect.SetParent(transform, false);
        imageRect.anchorMin = Vector2.zero; imageRect.anchorMax = Vector2.one;
        imageRect.offsetMin = imageRect.offsetMax = Vector2.zero;
        shine.GetComponent<LayoutElement>().ignoreLayout = true;
        var image = shine.GetComponent<Image>();
        image.color = new Color(Accent.r, Accent.g, Accent.b, 0.24f);
        image.raycastTarget = false;
        purchase = DOTween.Sequence().SetUpdate(true).SetLink(gameObject);
        // The card grows to 1.065 over 0.08 s, then settles back over 0.23 s with an OutBack
        // overshoot. The overlay fades alongside that second step, 0.31 s in all.
        purchase.Append(transform.DOScale(1.065f, 0.08f).SetEase(Ease.OutCubic));
        purchase.Append(transform.DOScale(1f, 0.23f).SetEase(Ease.OutBack));
        purchase.Join(image.DOFade(0f, 0.23f));
        purchase.OnComplete(() => { if (shine) Destroy(shine); });

        // The mark for level n is at index n - 1, so level 3 punches mark 2. The clamp keeps
        // levels beyond the list on the last mark.
        if (card.currentLevel > previousLevel && card.levelPointList.Count > 0)
        {
            int index = Mathf.Clamp(card.currentLevel - 1, 0, card.levelPointList.Count - 1);
            var mark = card.levelPointList[index];
            if (mark)
            {
                mark.transform.DOKill();
                mark.transform.localScale = Vector3.one;
                mark.transform.DOPunchScale(Vector3.one * 0.65f, 0.35f, 4, 0.5f)
                    .SetUpdate(true).SetLink(mark.gameObject);
            }
        }
        // A level rise shows, for example, "Lv 2 → 3". Otherwise a localized word appears, using
        // the "repair" key for baseRepair and "upgrade" for everything else.
        string text = card.currentLevel > previousLevel
            ? "Lv " + previousLevel + " → " + card.currentLevel
            : "↑ " + LocalizationManager.Instance.Get(card.upgradeNameString == "baseRepair" ? "repair" : "upgrade");
        FloatingLabel(card, text);
        HighlightTargets(type);
    }

    public void Denied(UpgradeDataContainer card)
    {
        // Without an icon, a denied purchase gives no feedback.
        if (!card.iconImage) return;
        var icon = card.iconImage.transform;
        icon.DOKill();
        icon.localRotation = Quaternion.identity;
        icon.DOPunchRotation(new Vector3(0f, 0f, 9f), 0.18f, 5, 0.4f).SetUpdate(true).SetLink(gameObject);
    }

    private static void FloatingLabel(UpgradeDataContainer card, string value)
    {
        // The label borrows the price text's font, so it needs both the canvas and that text.
        if (!GameCanvas.instance || !card.priceText) return;
        var go = new GameObject("Upgrade result", typeof(RectTransform), typeof(Text));
        var rect = (RectTransform)go.transform;
        rect.SetParent(GameCanvas.instance.transform, false);
        // It is parented to the game canvas rather than the card and placed at the card's world
        // position.
        rect.position = card.transform.position;
        rect.sizeDelta = new Vector2(260f, 54f);
        var text = go.GetComponent<Text>();
        text.font = card.priceText.font;
        text.text = value;
        text.fontSize = 27;
        text.fontStyle = FontStyle.Bold;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Accent;
        text.raycastTarget = false;
        // The label rises 95 units over 0.6 s. Its fade starts at 0.38 s and lasts 0.22 s, so both
        // end together, and then the object is destroyed.
        rect.DOLocalMoveY(rect.localPosition.y + 95f, 0.6f)
            .SetEase(Ease.OutCubic).SetUpdate(true).SetLink(go);
        text.DOFade(0f, 0.22f).SetDelay(0.38f).SetUpdate(true).SetLink(go)
            .OnComplete(() => { if (go) Destroy(go); });
    }

    private static void HighlightTargets(WeaponType type)
    {
        // The base gets one ring, mining marks up to the first 6 robots, and any other type marks
        // every weapon whose current type matches.
        if (type == WeaponType.Base)
        {
            if (TheBase.instance) PulseAt(TheBase.instance.transform.position);
        }
        else if (type == WeaponType.Mining)
        {
            if (RobotManager.instance)
                for (int i = 0; i < Mathf.Min(6, RobotManager.instance.robotList.Count); i++)
                    if (RobotManager.instance.robotList[i])
                        PulseAt(RobotManager.instance.robotList[i].transform.position);
        }
        else if (WeaponManager.instance)
        {
            foreach (var weapon in WeaponManager.instance.weaponsList)
                if (weapon && weapon.currentWeaponType == type) PulseAt(weapon.transform.position);
        }
    }

    // Projects the affected object into the game canvas without moving
    // it. A short expanding ring gives immediate "this got stronger"
    // feedback, then the transient root is destroyed when it has faded.
    private static void PulseAt(Vector3 worldPosition)
    {
        if (!GameCanvas.instance || !Camera.main) return;
        var rect = GameCanvas.instance.transform as RectTransform;
        if (!rect) return;
        var canvas = rect.GetComponentInParent<Canvas>();
        // ScreenPointToLocalPointInRectangle needs a null camera for overlay canvases and the
        // canvas camera in the other modes.
        Camera camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        Vector3 screen = Camera.main.WorldToScreenPoint(worldPosition);
        // A z at or below 0 means the point is behind the main camera, so no ring is drawn.
        if (screen.z <= 0f || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screen, camera, out Vector2 local))
            return;
        var root = new GameObject("Upgrade target pulse", typeof(RectTransform));
        var ring = (RectTransform)root.transform;
        ring.SetParent(rect, false);
        ring.localPosition = local;
        ring.sizeDelta = new Vector2(90f, 90f);
        var image = RelicRarityOutline.Create(ring, Accent);
        // The ring scales from 0.55 to 1.45 of 90 units, about 50 to 130, while fading out over
        // 0.45 s.
        ring.localScale = Vector3.one * 0.55f;
        ring.DOScale(1.45f, 0.45f).SetEase(Ease.OutCubic).SetUpdate(true).SetLink(root);
        image.DOFade(0f, 0.45f).SetUpdate(true).SetLink(root)
            .OnComplete(() => { if (root) Destroy(root); });
    }

    private void OnDisable()
    {
        // Killing on disable stops these tweens from acting on the card and overlay while the
        // object is inactive.
        if (entrance != null) entrance.Kill();
        if (purchase != null) purchase.Kill();
        transform.DOKill();
        if (shine) Destroy(shine);
    }
}
