/*
 * Builds the badge as a hierarchy of UI children under the given Text. The hierarchy is a tilted
 * root holding a shadowed border frame, layered fill images, two notches and a stretched label.
 * NewRect and NewImage create centred children, and the DemoBadgePulse added to the root animates
 * the whole badge.
 */
using UnityEngine;
using UnityEngine.UI;

// Replaces the plain demo text with a tilted badge that reads "DEMO":
// slate border, orange fill and dark type.
public static class DemoBadgeStyle
{
    private const string BadgeName = "Demo badge";
    private static readonly Color Border = new Color(0.07f, 0.11f, 0.15f, 1f);
    private static readonly Color Fill = new Color(1f, 0.58f, 0.1f, 1f);
    private static readonly Color FillDark = new Color(0.86f, 0.4f, 0.04f, 1f);
    private static readonly Color Ink = new Color(0.08f, 0.11f, 0.15f, 1f);

    public static void Apply(Text demoText)
    {
        if (!demoText) return;
        RectTransform parent = (RectTransform)demoText.transform;
        if (parent.Find(BadgeName)) return; // the badge has already been added here

        // The original text stays in place but is disabled; the badge is parented to its transform
        // and so follows it.
        demoText.enabled = false;
        RectTransform badge = NewRect(BadgeName, parent);
        badge.sizeDelta = new Vector2(176f, 64f);
        badge.localRotation = Quaternion.Euler(0f, 0f, -7f);
        badge.gameObject.AddComponent<DemoBadgePulse>();

        Image frame = NewImage("Frame", badge, Border);
        // The frame is 176x64 and the plate 164x52, which leaves a 6-unit border on each side.
        frame.rectTransform.sizeDelta = new Vector2(176f, 64f);
        Shadow plateShadow = frame.gameObject.AddComponent<Shadow>();
        plateShadow.effectColor = new Color(0f, 0f, 0f, 0.45f);
        plateShadow.effectDistance = new Vector2(4f, -5f);

        // Orange slab, a shaded bottom edge and a glossy upper band.
        Image plate = NewImage("Plate", badge, Fill);
        plate.rectTransform.sizeDelta = new Vector2(164f, 52f);
        // The shade, 26 tall and centred at -13, covers the plate's lower half from -26 to 0.
        Image shade = NewImage("Plate shade", badge, FillDark);
        shade.rectTransform.sizeDelta = new Vector2(164f, 26f);
        shade.rectTransform.anchoredPosition = new Vector2(0f, -13f);
        Image shine = NewImage("Plate shine", badge, new Color(1f, 1f, 1f, 0.28f));
        shine.rectTransform.sizeDelta = new Vector2(164f, 6f);
        // The 6-tall shine centred at 21 spans 18 to 24, just under the plate's top edge at 26.
        shine.rectTransform.anchoredPosition = new Vector2(0f, 21f);
        Image leftNotch = NewImage("Notch L", badge, Border);
        leftNotch.rectTransform.sizeDelta = new Vector2(6f, 30f);
        // The notches sit at ±70, inside the plate's half-width of 82.
        leftNotch.rectTransform.anchoredPosition = new Vector2(-70f, 0f);
        Image rightNotch = NewImage("Notch R", badge, Border);
        rightNotch.rectTransform.sizeDelta = new Vector2(6f, 30f);
        rightNotch.rectTransform.anchoredPosition = new Vector2(70f, 0f);

        RectTransform labelRect = NewRect("Label", badge);
        // The label stretches over the whole badge.
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = labelRect.offsetMax = Vector2.zero;
        Text label = labelRect.gameObject.AddComponent<Text>();
        // Falls back to the built-in runtime font when the demo text has no font.
        label.font = demoText.font ? demoText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.text = "DEMO";
        label.fontSize = 40;
        label.fontStyle = FontStyle.Bold;
        label.alignment = TextAnchor.MiddleCenter;
        // Overflow modes stop the 40-point text from wrapping or being clipped by the 176-wide
        // rect.
        label.horizontalOverflow = HorizontalWrapMode.Overflow;
        label.verticalOverflow = VerticalWrapMode.Overflow;
        label.color = Ink;
        label.raycastTarget = false;
        Shadow shadow = label.gameObject.AddComponent<Shadow>();
        shadow.effectColor = new Color(1f, 0.85f, 0.55f, 0.55f);
        shadow.effectDistance = new Vector2(0f, -2f);
    }

    private static RectTransform NewRect(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        // Centred anchors and pivot mean sizeDelta and anchoredPosition act around the parent's
        // centre.
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        return rect;
    }

    private static Image NewImage(string name, Transform parent, Color color)
    {
        RectTransform rect = NewRect(name, parent);
        Image image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        // The badge images do not catch pointer raycasts.
        image.raycastTarget = false;
        return image;
    }
}

// Gentle scale pulse driven by unscaled time, so it keeps moving while paused.
public class DemoBadgePulse : MonoBehaviour
{
    private void Update()
    {
        // Scale swings between 0.965 and 1.035 with a period of about 2π/2.6 ≈ 2.4 s.
        float scale = 1f + 0.035f * Mathf.Sin(Time.unscaledTime * 2.6f);
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}
