/*
 * Plays a one-shot animation after a weapon is picked. The card pops, swings left, then flies and
 * shrinks into the matching UpgradePageMark, which gets a punch and a glow, and finally the card
 * fades and destroys itself. Play builds one DOTween sequence on unscaled time. Its callbacks fill
 * shared fields (departure, destination, scales) that later steps read, so step order matters. The
 * flash and afterimages are spawned into the parent rect and are also removed in OnDestroy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class WeaponSelectionFeedback : MonoBehaviour
{
    private Sequence sequence;
    private GameObject flash;
    private RectTransform card;
    private RectTransform flightSpace;
    private Image icon;
    private WeaponDataSO weapon;
    private Color tint;
    private Vector3 departure;
    private Vector3 destination;
    private Vector3 departureScale;
    private Vector3 landingScale;
    /// <summary>
    /// Unscaled time gathered since the last afterimage.
    /// </summary>
    private float trailTimer;
    /// <summary>
    /// Card position captured when the first flight leg starts.
    /// </summary>
    private Vector3 legStart;
    private readonly System.Collections.Generic.List<GameObject> trails = new System.Collections.Generic.List<GameObject>();

    public void Play(Image selectedIcon, WeaponDataSO data)
    {
        icon = selectedIcon;
        weapon = data;
        card = transform as RectTransform;
        flightSpace = transform.parent as RectTransform;

        var group = GetComponent<CanvasGroup>();
        if (!group) group = gameObject.AddComponent<CanvasGroup>();
        group.interactable = false;
        group.blocksRaycasts = false;
        // Turns off raycasts on the card and all its children so the moving card takes no clicks.
        foreach (var graphic in GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
        if (MainCam.instance) MainCam.instance.RelicSelectionShake();
        tint = new Color(0.28f, 0.88f, 1f);
        // Card and parent must both be RectTransforms; otherwise the object is destroyed without
        // animating, after the shake has already run.
        if (!card || !flightSpace)
        {
            Destroy(gameObject);
            return;
        }

        PlayFlash();
        Vector3 initialScale = transform.localScale;
        // SetUpdate(true) runs the sequence independently of Time.timeScale, and SetLink kills it
        // when this GameObject is destroyed.
        sequence = DOTween.Sequence().SetUpdate(true).SetLink(gameObject);
        sequence.Append(card.DOScale(initialScale * 1.12f, 0.1f).SetEase(Ease.OutBack));
        sequence.AppendCallback(() =>
        {
            Canvas.ForceUpdateCanvases();
            destination = GetDestination();
            Vector3 start = card.localPosition;
            // Departure x is 220 left of the start, or the destination x if that lies further
            // left, but stays at least a margin from the left edge. Example: start 100,
            // destination -400, xMin -500 and card width 200 at scale 1 give a margin of 72, so
            // min(-120, -400) = -400 and max(-428, -400) = -400.
            float margin = Mathf.Abs(card.rect.width * initialScale.x) * 0.3f + 12f;
            float xDeparture = Mathf.Max(flightSpace.rect.xMin + margin, Mathf.Min(start.x - 220f, destination.x));
            departure = new Vector3(xDeparture, start.y, start.z);
        });
        // A 0-to-1 tween used as progress; legStart is read OnStart because the card has only
        // reached its position once the pop step ends.
        sequence.Append(DOTween.To(() => 0f, progress =>
        {
            card.localPosition = Vector3.LerpUnclamped(legStart, departure, progress);
            EmitTrail();
        }, 1f, 0.24f).SetEase(Ease.OutExpo).OnStart(() => legStart = card.localPosition));
        // Scale and tilt run alongside the first leg; the tilt reaches 13 degrees and then settles
        // to -5.
        sequence.Join(card.DOScale(initialScale * 0.58f, 0.24f).SetEase(Ease.OutCubic));
        sequence.Join(card.DOLocalRotate(new Vector3(0f, 0f, 13f), 0.15f).SetEase(Ease.OutQuad));
        sequence.Append(card.DOLocalRotate(new Vector3(0f, 0f, -5f), 0.07f).SetEase(Ease.OutQuad));
        sequence.AppendInterval(0.12f);
        sequence.AppendCallback(() =>
        {
            // The second leg starts wherever the first leg left the card.
            departure = card.localPosition;
            departureScale = card.localScale;
            landingScale = GetLandingScale(initialScale);
        });
        sequence.Append(DOTween.To(() => 0f, progress =>
        {
            // The destination is recomputed every frame, so the card follows the mark if it moves.
            destination = GetDestination();
            card.localPosition = Vector3.LerpUnclamped(departure, destination, progress);
            card.localScale = Vector3.LerpUnclamped(departureScale, landingScale, progress);
            // Eases the rotation from the -5 left by the previous step back to 0.
            card.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(-5f, 0f, progress));
            EmitTrail();
        }, 1f, 0.34f).SetEase(Ease.InCubic));
        sequence.AppendCallback(() =>
        {
            // Without a matching mark, the card lands on the fallback corner and no punch or glow
            // plays.
            UpgradePageMark target = FindTarget();
            if (target)
            {
                // Kills running tweens and resets the scale so repeated punches don't compound.
                target.transform.DOKill();
                target.transform.localScale = Vector3.one;
                target.transform.DOPunchScale(Vector3.one * 0.24f, 0.32f, 4, 0.5f).SetUpdate(true).SetLink(target.gameObject);
                RelicRarityOutline glow = RelicRarityOutline.Create(target.transform, tint);
                glow.DOFade(0f, 0.4f).SetUpdate(true).SetLink(glow.gameObject).OnComplete(() =>
                {
                    if (glow) Destroy(glow.gameObject);
                });
            }
        });
        sequence.Append(group.DOFade(0f, 0.07f));
        // Destroying triggers OnDestroy, which cleans up the flash and trails.
        sequence.OnComplete(() => Destroy(gameObject));
    }

    private UpgradePageMark FindTarget()
    {
        // Returns the first active mark whose branch weapon type matches the selected weapon, or
        // null when weapon, panel or list is missing.
        if (!weapon || !UpgradePanel.instance || UpgradePanel.instance.markList == null) return null;
        foreach (var mark in UpgradePanel.instance.markList)
        {
            if (mark && mark.isActiveAndEnabled && mark.currentUpgradeBranchDataSO &&
                mark.currentUpgradeBranchDataSO.thisWeaponType == weapon.thisWeaponType) return mark;
        }
        return null;
    }

    private Vector3 GetDestination()
    {
        UpgradePageMark target = FindTarget();
        if (target && target.transform is RectTransform targetRect)
        {
            Canvas targetCanvas = target.GetComponentInParent<Canvas>();
            Canvas parentCanvas = flightSpace.GetComponentInParent<Canvas>();
            // Screen-space overlay canvases need a null camera for RectTransformUtility
            // conversions.
            Camera targetCamera = targetCanvas && targetCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? targetCanvas.worldCamera : null;
            Camera parentCamera = parentCanvas && parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? parentCanvas.worldCamera : null;
            // Converts the mark's rect center to a screen point, then into local coordinates of
            // flightSpace.
            Vector2 screen = RectTransformUtility.WorldToScreenPoint(targetCamera, targetRect.TransformPoint(targetRect.rect.center));
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(flightSpace, screen, parentCamera, out Vector2 local)) return new Vector3(local.x, local.y, 0f);
        }
        // Fallback destination: 64 units inside the top-left corner of flightSpace.
        return new Vector3(flightSpace.rect.xMin + 64f, flightSpace.rect.yMax - 64f, 0f);
    }

    private Vector3 GetLandingScale(Vector3 initial)
    {
        UpgradePageMark target = FindTarget();
        if (target && target.transform is RectTransform targetRect)
        {
            Vector3 targetScale = targetRect.lossyScale;
            Vector3 parentScale = flightSpace.lossyScale;
            // The ratios of lossy scales convert the mark's size into flightSpace units, and card
            // sizes are floored at 1 before dividing.
            float widthScale = Mathf.Abs(targetScale.x / parentScale.x);
            float heightScale = Mathf.Abs(targetScale.y / parentScale.y);
            float width = targetRect.rect.width * widthScale / Mathf.Max(1f, card.rect.width);
            float height = targetRect.rect.height * heightScale / Mathf.Max(1f, card.rect.height);
            // Takes the smaller fit so the card fits inside the mark: mark 80x60 and card 200x100
            // at equal scales give 0.4 and 0.6, so 0.4.
            return Vector3.one * Mathf.Min(width, height);
        }
        // Without a mark, the card shrinks to 14% of its initial scale.
        return initial * 0.14f;
    }

    private void EmitTrail()
    {
        trailTimer += Time.unscaledDeltaTime;
        // Spawns at most one afterimage per 0.045 s of unscaled time; the timer keeps accumulating
        // when no icon is set.
        if (!icon || trailTimer < 0.045f) return;
        trailTimer = 0f;
        GameObject trail = new GameObject("Weapon flight afterimage", typeof(RectTransform), typeof(Image));
        // Drops already-destroyed afterimages so the list holds only live ones.
        trails.RemoveAll(item => !item);
        trails.Add(trail);
        RectTransform rect = (RectTransform)trail.transform;
        rect.SetParent(flightSpace, false);
        rect.position = icon.transform.position;
        rect.rotation = icon.transform.rotation;
        rect.sizeDelta = icon.rectTransform.rect.size;
        // Divides the icon's world scale by the world scale of flightSpace so the afterimage
        // matches the icon's on-screen size.
        rect.localScale = new Vector3(icon.transform.lossyScale.x / flightSpace.lossyScale.x, icon.transform.lossyScale.y / flightSpace.lossyScale.y, 1f);
        Image image = trail.GetComponent<Image>();
        image.sprite = icon.sprite;
        image.preserveAspect = true;
        image.color = new Color(tint.r, tint.g, tint.b, 0.36f);
        image.raycastTarget = false;
        // Keeps the card drawn above the newly added afterimage.
        card.SetAsLastSibling();
        image.DOFade(0f, 0.18f).SetUpdate(true).SetLink(trail).OnComplete(() =>
        {
            if (trail) Destroy(trail);
        });
    }

    private void PlayFlash()
    {
        flash = new GameObject("Weapon selection flash", typeof(RectTransform), typeof(Image));
        RectTransform rect = (RectTransform)flash.transform;
        rect.SetParent(flightSpace, false);
        // Stretched anchors with zero offsets make the flash cover all of flightSpace.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        Image image = flash.GetComponent<Image>();
        image.raycastTarget = false;
        // A faint tint at 0.1 alpha that fades out over 0.18 s.
        image.color = new Color(tint.r, tint.g, tint.b, 0.1f);
        image.DOFade(0f, 0.18f).SetUpdate(true).SetLink(flash).OnComplete(() => { if (flash) Destroy(flash); });
        card.SetAsLastSibling();
    }

    private void OnDestroy()
    {
        // The sequence is null if Play destroyed the object before building it, so the
        // null-conditional call is needed.
        sequence?.Kill();
        if (flash) Destroy(flash);
        foreach (GameObject trail in trails) if (trail) Destroy(trail);
    }
}
