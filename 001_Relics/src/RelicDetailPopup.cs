/*
 * Shows a floating detail card for a relic: a title, a wrapped body and, only when a dismiss
 * callback is supplied, a close button. Bind must run once before any Show, because it caches the
 * canvas group, the root canvas rect and the close button that Show reads. Bind moves the card and
 * both texts under the root canvas, and Show sizes the card to the text, scales it down to fit the
 * canvas height and clamps it beside the given world point. Hide and OnDisable both kill the
 * running fade and scale sequence.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RelicDetailPopup : MonoBehaviour
{
    /// <summary>
    /// Fade and scale sequence from the last animated Show, killed before each reposition and on
    /// hide or disable.
    /// </summary>
    Sequence animationSequence;
    CanvasGroup group;
    RectTransform rect;
    RectTransform canvasRect;
    Text title;
    Text body;
    Button closeButton;
    /// <summary>
    /// Callback for the close button; it is set by Show, cleared by Hide, and its presence decides
    /// whether the card takes input.
    /// </summary>
    System.Action dismiss;

    public void Bind(Text titleText, Text descText)
    {
        title = titleText;
        body = descText;
        rect = (RectTransform)transform;
        var rootCanvas = GetComponentInParent<Canvas>().rootCanvas;
        canvasRect = (RectTransform)rootCanvas.transform;
        // Passing true keeps the world position while the card moves under the root canvas, so
        // later positions are local to the whole canvas.
        rect.SetParent(canvasRect, true);
        group = GetComponent<CanvasGroup>();
        if (!group) group = gameObject.AddComponent<CanvasGroup>();
        // The card starts out ignoring pointer input, and every child graphic has raycasting
        // turned off, so hovering it does not disturb the element beneath; Show turns input back
        // on only for dismissible cards.
        group.blocksRaycasts = false;
        group.interactable = false;
        foreach (var graphic in GetComponentsInChildren<Graphic>(true))
            graphic.raycastTarget = false;
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        // The top-left pivot makes localPosition the card's top-left corner, which the clamping in
        // Show relies on.
        rect.pivot = new Vector2(0f, 1f);
        ConfigureText(title);
        ConfigureText(body);

        var closeObject = new GameObject("Close relic details", typeof(RectTransform), typeof(Image), typeof(Button));
        var closeRect = (RectTransform)closeObject.transform;
        closeRect.SetParent(rect, false);
        closeRect.anchorMin = closeRect.anchorMax = new Vector2(1f, 1f);
        closeRect.pivot = new Vector2(1f, 1f);
        closeRect.anchoredPosition = new Vector2(-8f, -8f);
        closeRect.sizeDelta = new Vector2(72f, 72f);
        closeObject.GetComponent<Image>().color = new Color(0.075f, 0.31f, 0.39f);
        closeButton = closeObject.GetComponent<Button>();
        closeButton.targetGraphic = closeObject.GetComponent<Image>();
        // With no callback, the button falls back to Hide.
        closeButton.onClick.AddListener(() =>
        {
            if (dismiss != null) dismiss();
            else Hide();
        });
        ReportCloseGlyph.Attach(closeRect, 72f);
        // The button stays hidden until a Show call passes onDismiss.
        closeObject.SetActive(false);
    }

    void ConfigureText(Text text)
    {
        // Both texts are laid out from the card's top-left corner, wrap to a fixed width and grow
        // downward without clipping.
        text.rectTransform.SetParent(rect, false);
        text.rectTransform.anchorMin = text.rectTransform.anchorMax = new Vector2(0f, 1f);
        text.rectTransform.pivot = new Vector2(0f, 1f);
        text.alignment = TextAnchor.UpperLeft;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.resizeTextForBestFit = false;
        text.supportRichText = true;
    }

    /// <summary>
    /// Tracing a 400x300 canvas with a callback: width 368, title width 368-36-80 = 252, and the
    /// title row is at least 72 high to clear the 72-pixel close button.
    /// </summary>
    public void Show(string heading, string description, Vector2 worldPosition, bool animate, System.Action onDismiss = null)
    {
        dismiss = onDismiss;
        group.blocksRaycasts = dismiss != null;
        group.interactable = dismiss != null;
        closeButton.gameObject.SetActive(dismiss != null);
        gameObject.SetActive(true);
        animationSequence?.Kill();
        title.text = heading;
        body.text = description;
        title.gameObject.SetActive(!string.IsNullOrEmpty(heading));
        // The width is the canvas width minus 32, capped at 540, with a floor of 100. On a
        // 400-wide canvas that gives 368.
        float width = Mathf.Min(540f, Mathf.Max(100f, canvasRect.rect.width - 32f));
        float closeWidth = dismiss != null ? 80f : 0f;
        float textWidth = width - 36f - closeWidth;
        // Widths are set before preferredHeight is read, so the measured heights reflect wrapping
        // at the final width.
        title.rectTransform.sizeDelta = new Vector2(textWidth, 0f);
        body.rectTransform.sizeDelta = new Vector2(width - 36f, 0f);
        float titleHeight = string.IsNullOrEmpty(heading) ? 0f : title.preferredHeight + 12f;
        if (dismiss != null) titleHeight = Mathf.Max(72f, titleHeight);
        float bodyHeight = body.preferredHeight;
        title.rectTransform.anchoredPosition = new Vector2(18f, -18f);
        title.rectTransform.sizeDelta = new Vector2(textWidth, titleHeight);
        body.rectTransform.anchoredPosition = new Vector2(18f, -18f - titleHeight);
        body.rectTransform.sizeDelta = new Vector2(width - 36f, bodyHeight);
        float height = titleHeight + bodyHeight + 36f;
        rect.sizeDelta = new Vector2(width, height);
        // fit is at most 1 and shrinks tall cards: a 400-high card on a 300-high canvas gives
        // (300-32)/400 = 0.67.
        float fit = Mathf.Min(1f, Mathf.Max(1f, canvasRect.rect.height - 32f) / height);
        Vector3 position = canvasRect.InverseTransformPoint(worldPosition);
        position.x += 36f;
        position.y += 24f;
        var bounds = canvasRect.rect;
        // The card opens 36 right of the point; if its scaled width would cross the right margin,
        // it flips to the left side of the point instead.
        if (position.x + width * fit > bounds.xMax - 16f)
            position.x -= width * fit + 72f;
        position.x = Mathf.Clamp(position.x, bounds.xMin + 16f, bounds.xMax - width * fit - 16f);
        // Because y is the top edge, the lower bound adds the scaled height so the bottom stays 16
        // inside the canvas.
        position.y = Mathf.Clamp(position.y, bounds.yMin + height * fit + 16f, bounds.yMax - 16f);
        position.z = 0f;
        rect.localPosition = position;
        // Moving the card to the last sibling draws it over everything else on the canvas.
        rect.SetAsLastSibling();
        group.alpha = animate ? 0f : 1f;
        rect.localScale = Vector3.one * fit * (animate ? 0.94f : 1f);
        // SetUpdate(true) runs the tween on unscaled time, so it still plays when the game is
        // paused; it fades in over 0.12 s and grows from 94% to full fit over 0.18 s.
        if (animate) animationSequence = DOTween.Sequence().SetUpdate(true).SetLink(gameObject)
            .Append(group.DOFade(1f, 0.12f))
            .Join(rect.DOScale(Vector3.one * fit, 0.18f).SetEase(Ease.OutCubic));
    }

    public void Hide()
    {
        animationSequence?.Kill();
        dismiss = null;
        gameObject.SetActive(false);
    }

    void OnDisable()
    {
        animationSequence?.Kill();
    }
}
