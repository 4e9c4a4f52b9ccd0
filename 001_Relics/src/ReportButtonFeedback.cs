using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Hover and press response of report-themed buttons: an accent rim fades in on hover and turns
/// ink-bright while pressed. It tints rather than scales, so it can share a button with
/// SpaceButtonFeedback.
/// </summary>
[DisallowMultipleComponent]
public class ReportButtonFeedback : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    Selectable selectable; RelicRarityOutline rim; bool hovered, pressed; float amount;

    void Awake() { selectable = GetComponent<Selectable>(); }

    bool Available { get { return isActiveAndEnabled && (!selectable || selectable.IsInteractable()); } }

    public void OnPointerEnter(PointerEventData data) { hovered = Available; }
    public void OnPointerExit(PointerEventData data) { hovered = pressed = false; }
    public void OnPointerDown(PointerEventData data) { pressed = Available && data.button == PointerEventData.InputButton.Left; }
    public void OnPointerUp(PointerEventData data) { pressed = false; }

    void LateUpdate()
    {
        if (!Available) hovered = pressed = false;
        float target = hovered || pressed ? 1f : 0f;
        if (!rim && target == 0f) return;
        if (!rim)
        {
            rim = RelicRarityOutline.Create(transform, Color.clear);
            // The "Report theme " prefix keeps the rim visible when restyling hides other graphics.
            rim.name = "Report theme hover rim";
        }
        // Unscaled and capped, so the rim still responds in paused menus and after a hitch.
        amount = Mathf.MoveTowards(amount, target, Mathf.Min(Time.unscaledDeltaTime, 0.05f) * 8f);
        Color c = pressed ? ReportUITheme.Ink : ReportUITheme.Accent;
        c.a = amount * (pressed ? 1f : 0.8f);
        rim.color = c;
    }

    void OnDisable()
    {
        hovered = pressed = false; amount = 0;
        if (rim) rim.color = Color.clear;
    }
}
