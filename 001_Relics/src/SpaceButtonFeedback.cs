/*
 * Animates a UI element's scale for hover, press and success, and spawns a fading pulse on the
 * root canvas at each left-click press. Pointer events and PlaySuccess only store times and flags
 * and set animating. LateUpdate sums the effects each frame on unscaled time, then snaps back to
 * the resting scale once all of them have settled. OnDisable resets that state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Adds a shared interaction response to ordinary graphical buttons and item cards.</summary>
[DisallowMultipleComponent]
public class SpaceButtonFeedback : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    static readonly Color Accent = new Color(0.35f, 0.88f, 1f, 1f);
    Vector3 restingScale; ContainerBase container; Selectable selectable;
    /// <summary>
    /// Times start at -10 so both curves read as finished until they are first set.
    /// </summary>
    bool hovered, animating; float amount, velocity, pressTime = -10f, successTime = -10f;
    bool completedSuccess;

    public void PlaySuccess(bool completed)
    { completedSuccess = completed; successTime = Time.unscaledTime; animating = true; }

    void Awake()
    {
        container = GetComponent<ContainerBase>();
        selectable = GetComponent<Selectable>();
        restingScale = container ? Vector3.one : transform.localScale;
        Transform old = transform.Find("Space interaction glow");
        if (old) Destroy(old.gameObject);
    }

    bool Available { get { return isActiveAndEnabled && (!selectable || selectable.IsInteractable()); } }

    public void OnPointerEnter(PointerEventData data) { if (Available) { hovered = true; animating = true; } }
    public void OnPointerExit(PointerEventData data) { hovered = false; }
    /// <summary>
    /// With a ContainerBase present nothing happens here, so the press plays only when Press is
    /// called directly.
    /// </summary>
    public void OnPointerDown(PointerEventData data) { if (!container) Press(data); }
    public void OnPointerUp(PointerEventData data) { }

    public void Press(PointerEventData data)
    {
        if (!Available || data.button != PointerEventData.InputButton.Left) return;
        pressTime = Time.unscaledTime; animating = true;

        // A unique child of the root canvas avoids mutating the button's nested
        // transform hierarchy.
        Canvas src = GetComponentInParent<Canvas>();
        if (!src) return;
        RectTransform layer = src.rootCanvas.transform as RectTransform;
        Vector2 p;
        if (!layer || !RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, data.position, data.pressEventCamera, out p)) return;
        RelicRarityOutline ring = RelicRarityOutline.Create(layer, Accent);
        ring.name = "Space click pulse";
        RectTransform rt = ring.rectTransform;
        // The point is relative to the root canvas pivot, so anchoring the pulse at that pivot
        // makes anchoredPosition equal the point.
        rt.anchorMin = rt.anchorMax = layer.pivot; rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(32, 32); rt.anchoredPosition = p;
        rt.localRotation = Quaternion.Euler(0, 0, 45); rt.localScale = Vector3.one * 0.5f;
        // Unscaled updates keep the pulse running when the time scale is zero; the 2 s destroy
        // covers a fade that never completes.
        rt.DOScale(2.6f, 0.32f).SetEase(Ease.OutCubic).SetUpdate(true);
        ring.DOFade(0, 0.32f).SetUpdate(true).OnComplete(() => { if (ring) Destroy(ring.gameObject); });
        Destroy(ring.gameObject, 2f);
    }

    void LateUpdate()
    {
        if (!animating) return;
        if (!Available) hovered = false;
        // Clamping to 0.05 s stops a long frame from jumping the hover blend.
        float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
        amount = Mathf.SmoothDamp(amount, hovered ? 1f : 0f, ref velocity, 0.09f,
                                  Mathf.Infinity, dt);
        float elapsed = Time.unscaledTime - pressTime;
        // The press dips to -0.11 by 0.08 s, then eases back with a sine overshoot until 0.34 s;
        // at 0.21 s the lerp gives -0.055 and the bump +0.11, so the result is +0.055.
        float press = elapsed < 0.08f ? -0.11f * Mathf.Sin(elapsed / 0.08f * Mathf.PI * 0.5f) :
                      elapsed < 0.34f ?
                      Mathf.Lerp(-0.11f, 0, (elapsed - 0.08f) / 0.26f) +
                      0.11f * Mathf.Sin((elapsed - 0.08f) / 0.26f * Mathf.PI) : 0;
        float successElapsed = Time.unscaledTime - successTime;
        float successDuration = completedSuccess ? 0.7f : 0.48f;
        // This is one damped sine cycle: 0.26 over 0.7 s when completed, else 0.18 over 0.48 s; at
        // 0.175 s a completed success gives 0.26 × 0.75^1.5 ≈ 0.169.
        float success = successElapsed < successDuration
            ? (completedSuccess ? 0.26f : 0.18f) *
              Mathf.Sin(successElapsed / successDuration * Mathf.PI * 2f) *
              Mathf.Pow(1f - successElapsed / successDuration, 1.5f)
            : 0f;
        float idle = hovered ? Mathf.Sin(Time.unscaledTime * 4f) * 0.004f * amount : 0;
        // X takes only 0.65 of the press, so presses squash height more than width; full hover
        // alone gives a scale of 1.065.
        transform.localScale = Vector3.Scale(restingScale,
            new Vector3(1f + 0.065f * amount + press * 0.65f + idle + success,
                        1f + 0.065f * amount + press + idle + success, 1f));
        if (!hovered && elapsed >= 0.34f && successElapsed >= successDuration &&
            amount < 0.001f)
        { transform.localScale = restingScale; animating = false; }
    }

    void OnDisable()
    {
        hovered = animating = false; amount = velocity = 0; pressTime = -10f; successTime = -10f;
        transform.localScale = restingScale;
    }
}
