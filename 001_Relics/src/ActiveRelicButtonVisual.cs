/*
 * Styles and animates an ability button. Build must run first: it keeps the Button, turns off its
 * built-in transition, and adds an accent edge and a cooldown bar. Unless copySlot is set, it also
 * adds an icon recess, restyles the label and adds a "›" indicator, then calls Refresh. Refresh
 * takes the sprite, availability and cooldown fraction. Every frame, Update combines the resulting
 * ready flag with hover and press state from the pointer handlers to pulse the border, tint the
 * background and ease the scale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class ActiveRelicButtonVisual :
    MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// This stays null until Build runs, and Update does nothing while it is null.
    /// </summary>
    private Button button;
    private Image background;
    private Image icon;
    private Image accentLine;
    private Outline border;
    private RectTransform progress;
    private Text action;
    private Color accent;
    private bool ready;
    private bool hovered;
    private bool pressed;
    /// <summary>
    /// Captured in Build; the hover and press scales multiply this value rather than a fixed 1.
    /// </summary>
    private Vector3 restingScale;

    public void Build(Button owner, Text label, Color tint, bool copySlot)
    {
        button = owner;
        accent = tint;
        restingScale = transform.localScale;
        // With the Selectable transition off, Update alone controls colour and scale.
        button.transition = Selectable.Transition.None;
        background = GetComponent<Image>();
        border = GetComponent<Outline>();
        if (!border) border = gameObject.AddComponent<Outline>();
        border.effectDistance = new Vector2(1.5f, -1.5f);
        var parent = (RectTransform)transform;

        // A 4-unit strip stretched down the full left edge.
        accentLine = Block("Accent edge", parent, new Vector2(0f, 0f), new Vector2(0f, 1f),
            new Vector2(4f, 0f), new Vector2(2f, 0f), tint);
        // The track is stretched across the bottom, 24 units narrower than the button, 4 high and
        // raised 5 units.
        var rail = Block("Cooldown track", parent, new Vector2(0f, 0f), new Vector2(1f, 0f),
            new Vector2(-24f, 4f), new Vector2(0f, 5f), new Color(0.03f, 0.04f, 0.07f, 0.9f));
        var progressImage = Block("Cooldown fill", rail.rectTransform, Vector2.zero, Vector2.one,
            Vector2.zero, Vector2.zero, tint);
        progress = progressImage.rectTransform;
        // Refresh moves the fill's right anchor to the completion fraction. With a zero size
        // delta, the fill covers that share of the track from its left end.
        progress.pivot = new Vector2(0f, 0.5f);

        // Copy slots get no icon, label styling or indicator, so icon and action stay null and
        // Refresh skips them.
        if (!copySlot)
        {
            var iconRecess = Block("Icon recess", parent, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                new Vector2(62f, 62f), new Vector2(44f, 2f), new Color(0.025f, 0.04f, 0.07f, 1f));
            var iconBorder = iconRecess.gameObject.AddComponent<Outline>();
            iconBorder.effectColor = new Color(tint.r, tint.g, tint.b, 0.5f);
            iconBorder.effectDistance = new Vector2(1f, -1f);
            icon = Block("Ability icon", iconRecess.rectTransform, new Vector2(.5f, .5f), new Vector2(.5f, .5f),
                new Vector2(50f, 50f), Vector2.zero, Color.white);
            icon.preserveAspect = true;

            // The recess is centred 44 units from the left and is 62 wide, so it spans 13 to 75.
            // Starting the label at 87 leaves a 12-unit gap.
            label.rectTransform.offsetMin = new Vector2(87f, 13f);
            label.rectTransform.offsetMax = new Vector2(-29f, -8f);
            label.alignment = TextAnchor.MiddleLeft;
            label.fontStyle = FontStyle.Bold;
            label.fontSize = 20;
            label.resizeTextForBestFit = true;
            label.resizeTextMinSize = 13;
            label.resizeTextMaxSize = 20;
            label.color = new Color(0.93f, 0.95f, 1f);

            var indicator = new GameObject("Activate indicator", typeof(RectTransform), typeof(Text));
            indicator.transform.SetParent(parent, false);
            action = indicator.GetComponent<Text>();
            action.font = label.font;
            action.fontSize = 26;
            action.fontStyle = FontStyle.Bold;
            action.alignment = TextAnchor.MiddleCenter;
            // Decorations ignore raycasts so pointer events reach the button itself.
            action.raycastTarget = false;
            action.text = "›";
            action.rectTransform.anchorMin = action.rectTransform.anchorMax = new Vector2(1f, 0.5f);
            action.rectTransform.anchoredPosition = new Vector2(-15f, 0f);
            action.rectTransform.sizeDelta = new Vector2(24f, 40f);
        }

        // The label was created before these blocks, so moving it last draws it on top of them.
        label.transform.SetAsLastSibling();
        foreach (var child in GetComponentsInChildren<Transform>(true)) child.gameObject.layer = gameObject.layer;
        // The button starts unavailable, with an empty cooldown bar.
        Refresh(null, false, 0f);
    }

    private static Image Block(string name, RectTransform parent, Vector2 min, Vector2 max,
        Vector2 size, Vector2 pos, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = min;
        rect.anchorMax = max;
        rect.sizeDelta = size;
        rect.anchoredPosition = pos;
        var image = go.GetComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    public void Refresh(Sprite sprite, bool available, float completion)
    {
        ready = available;
        if (icon)
        {
            icon.sprite = sprite;
            icon.color = available ? Color.white : new Color(0.66f, 0.7f, 0.77f);
        }
        // Out-of-range input is clamped, so 1.4 fills the bar and -0.2 empties it.
        if (progress) progress.anchorMax = new Vector2(Mathf.Clamp01(completion), 1f);
        if (action) action.color = new Color(accent.r, accent.g, accent.b, available ? 1f : 0.22f);
        // Pressed is cleared here so that a button becoming ready again does not start in its
        // shrunk pressed scale.
        if (!available) pressed = false;
    }

    private void Update()
    {
        if (!button) return;
        // When ready, the alpha swings between 0.46 and 0.90 about every 1.96 s. Unscaled time
        // keeps the pulse running while the time scale is zero.
        var pulse = ready ? .68f + .22f * Mathf.Sin(Time.unscaledTime * 3.2f) : .28f;
        border.effectColor = new Color(accent.r, accent.g, accent.b, hovered && ready ? 1f : pulse);
        accentLine.color = new Color(accent.r, accent.g, accent.b, ready ? 1f : 0.45f);
        var idle = new Color(0.04f, 0.06f, 0.09f, 0.97f);
        var lit = new Color(accent.r * 0.21f, accent.g * 0.21f, accent.b * 0.21f, 0.98f);
        // The lerp weight is 1 when ready and hovered, 0.65 when ready, and 0.25 when unavailable.
        background.color = Color.Lerp(idle, lit, ready ? (hovered ? 1f : 0.65f) : 0.25f);
        var target = restingScale * (pressed && ready ? .96f : hovered && ready ? 1.035f : 1f);
        // This smoothing does not depend on frame rate. At 60 fps, 1 - e^-0.3 ≈ 0.26 of the
        // remaining gap closes each frame.
        transform.localScale = Vector3.Lerp(transform.localScale, target,
            1f - Mathf.Exp(-18f * Time.unscaledDeltaTime));
    }

    public void OnPointerEnter(PointerEventData data) => hovered = true;
    public void OnPointerExit(PointerEventData data) { hovered = false; pressed = false; }
    public void OnPointerDown(PointerEventData data)
    {
        // Only a left click on an interactable button shows the press shrink.
        if (data.button == PointerEventData.InputButton.Left && button.interactable) pressed = true;
    }
    public void OnPointerUp(PointerEventData data) => pressed = false;
    /// <summary>
    /// Hover, press and scale are reset so the button does not reappear mid-animation.
    /// </summary>
    private void OnDisable()
    {
        hovered = false;
        pressed = false;
        transform.localScale = restingScale;
    }
}
