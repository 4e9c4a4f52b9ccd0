/*
 * Adds DOTween motion to choice cards. Two components are attached to a card on demand by their
 * static entry points: ChoiceCardEntrance plays a staggered pop-in, and ChoiceCardHover scales,
 * tilts and fades a rarity outline. Every sequence uses SetUpdate(true), so it runs on unscaled
 * time and also plays while the game is paused. SetLink ties each sequence's lifetime to the
 * card's GameObject.
 */
using DG.Tweening;
using UnityEngine;

public class ChoiceCardEntrance : MonoBehaviour
{
    private Sequence motion;
    /// <summary>
    /// Reuses the card's existing animator or adds one, so calling this again restarts the entrance
    /// instead of stacking a second one.
    /// </summary>
    public static void Play(ContainerBase card, int index)
    {
        ChoiceCardEntrance animator = card.GetComponent<ChoiceCardEntrance>();
        if(!animator) animator = card.gameObject.AddComponent<ChoiceCardEntrance>();
        animator.Begin(index);
    }

    private void Begin(int index)
    {
        // Killing the old motion runs its OnKill, which makes the card visible again. The card is
        // reset to its hidden start pose after that, so the order of these steps matters.
        motion?.Kill(false);
        transform.DOKill(false);
        var group = GetComponent<CanvasGroup>();
        if(!group) group = gameObject.AddComponent<CanvasGroup>();
        group.alpha = 0;
        group.blocksRaycasts = false;
        // The tilt direction alternates by index (even -9°, odd +9°), and the Y rotation is twice
        // the Z rotation.
        float direction = index % 2 == 0 ? -9f : 9f;
        transform.localScale = new Vector3(.68f, .78f, 1);
        transform.localRotation = Quaternion.Euler(0, direction * 2, direction);
        motion = DOTween.Sequence().SetTarget(transform).SetUpdate(true).SetLink(gameObject);
        // Staggered start: index 0 waits 0.06 s and index 2 waits 0.22 s. The sound plays as each
        // card begins to move.
        motion.AppendInterval(.06f + index * .08f).AppendCallback(() =>
            {
                if (AudioManager.instance) AudioManager.instance.PlayClip("open box");
            })
            .Append(transform.DOScale(new Vector3(1.035f, 1.06f, 1), .27f).SetEase(Ease.OutCubic))
            .Join(transform.DOLocalRotate(new Vector3(0, 0, -direction * .18f), .29f).SetEase(Ease.OutCubic))
            .Join(group.DOFade(1, .16f))
            .Append(transform.DOScale(Vector3.one, .19f).SetEase(Ease.OutSine))
            .Join(transform.DOLocalRotate(Vector3.zero, .19f).SetEase(Ease.OutSine))
            .OnKill(() =>
            {
                // OnKill fires both when the sequence finishes and when it is killed early, so an
                // interrupted entrance still ends opaque, clickable and upright. The checks cover
                // a card that has already been destroyed.
                if (group)
                {
                    group.alpha = 1;
                    group.blocksRaycasts = true;
                }

                if (transform) transform.localRotation = Quaternion.identity;
            });
    }

    /// <summary>
    /// Disabling the card mid-entrance kills the motion, and OnKill snaps it to its final state.
    /// </summary>
    private void OnDisable() => motion?.Kill(false);
}

public class ChoiceCardHover : MonoBehaviour
{
    private RelicRarityOutline glow;
    private Sequence motion;
    /// <summary>
    /// Hovering grows the card to 1.075 with an OutBack overshoot, tilts it -1.5° and fades the
    /// outline in, then plays one breath down to 1.06 and back. Un-hovering reverses this without
    /// the breath.
    /// </summary>
    public static void Set(Component card, bool hovering, Color tint)
    {
        ChoiceCardHover animator = card.GetComponent<ChoiceCardHover>();
        if(!animator) animator = card.gameObject.AddComponent<ChoiceCardHover>();
        animator.motion?.Kill(false);
        card.transform.DOKill(false);
        // The outline is created lazily with zero alpha, so it starts invisible.
        if(!animator.glow) animator.glow = RelicRarityOutline.Create(card.transform, new Color(tint.r, tint.g, tint.b, 0));
        animator.glow.DOKill(false);
        // Updates the tint but keeps the current alpha, so the fade continues from where it was.
        animator.glow.color = new Color(tint.r, tint.g, tint.b, animator.glow.color.a);
        animator.motion = DOTween.Sequence().SetTarget(card.transform).SetUpdate(true).SetLink(card.gameObject)
            .Append(card.transform.DOScale(hovering ? 1.075f : 1, .2f).SetEase(Ease.OutBack))
            .Join(card.transform.DOLocalRotate(new Vector3(0, 0, hovering ? -1.5f : 0), .22f).SetEase(Ease.OutCubic));
        animator.glow.DOFade(hovering ? 1 : 0, .16f).SetUpdate(true).SetLink(card.gameObject);
        if (hovering)
        {
            animator.motion.Append(card.transform.DOScale(1.06f, .45f).SetEase(Ease.InOutSine))
                .Append(card.transform.DOScale(1.075f, .45f).SetEase(Ease.InOutSine));
        }
    }

    /// <summary>
    /// Stops the motion, hides the outline at once and resets rotation, but leaves the scale
    /// wherever the last tween stopped.
    /// </summary>
    public static void Clear(Component card)
    {
        var animator = card.GetComponent<ChoiceCardHover>();
        if (!animator) return;
        animator.motion?.Kill(false);
        if (animator.glow)
        {
            animator.glow.DOKill(false);
            animator.glow.color = Color.clear;
        }

        card.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Stops pending motion and the outline fade so no tween keeps running on a disabled card.
    /// </summary>
    private void OnDisable()
    {
        motion?.Kill(false);
        if (glow) glow.DOKill(false);
    }
}
