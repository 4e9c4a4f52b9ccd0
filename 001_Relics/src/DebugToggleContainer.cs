/*
 * One row of the debug options list, bound to a DebugManager flag named by debugContent. Start
 * restyles the toggle's box, its mark and its label, then reads the stored flag. While enabled,
 * the row writes toggle changes back to DebugManager. It also relabels itself on language changes,
 * using a localization key built from the flag name.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugToggleContainer : MonoBehaviour
{
    public string debugContent;
    public Toggle currentToggle;
    public Text contentText;

    public bool currentValue;

    /// <summary>
    /// Cached so that OnDisable unsubscribes from the same instance it subscribed to.
    /// </summary>
    private LocalizationManager localization;

    private void Start()
    {
        StyleToggle();
        ShowContainer();
    }

    private void OnEnable()
    {
        currentToggle.onValueChanged.AddListener(OnChangeValue);
        localization = LocalizationManager.Instance;
        if (localization) localization.OnLanguageChanged += RefreshLabel;
        // While debugContent is still empty, the row is not read here; Start shows it later.
        if (!string.IsNullOrEmpty(debugContent)) ShowContainer();
    }

    private void OnDisable()
    {
        currentToggle.onValueChanged.RemoveListener(OnChangeValue);
        if (localization) localization.OnLanguageChanged -= RefreshLabel;
    }

    private void StyleToggle()
    {
        var background = currentToggle.targetGraphic as Image;
        if (background)
        {
            background.sprite = null;
            background.overrideSprite = null;
            background.type = Image.Type.Simple;
            background.color = ReportUITheme.ButtonFill;
            RectTransform rect = background.rectTransform;
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // The box is a 30 square whose centre sits 20 in from the left anchor, so it spans 5
            // to 35.
            rect.anchoredPosition = new Vector2(20f, 0f);
            rect.sizeDelta = new Vector2(30f, 30f);
            rect.localScale = Vector3.one;
        }

        var mark = currentToggle.graphic as Image;
        if (mark)
        {
            mark.name = "Report theme debug selected mark";
            mark.sprite = null;
            mark.overrideSprite = null;
            mark.type = Image.Type.Simple;
            mark.color = ReportUITheme.Accent;
            mark.raycastTarget = false;
            RectTransform rect = mark.rectTransform;
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(16f, 16f);
            rect.localScale = Vector3.one;
        }

        currentToggle.transition = Selectable.Transition.ColorTint;
        var colors = currentToggle.colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f);
        colors.pressedColor = new Color(0.75f, 0.85f, 0.9f, 1f);
        colors.selectedColor = new Color(1.12f, 1.22f, 1.25f, 1f);
        colors.fadeDuration = 0.12f;
        currentToggle.colors = colors;

        contentText.color = ReportUITheme.Ink;
        contentText.alignment = TextAnchor.MiddleLeft;
        contentText.resizeTextForBestFit = true;
        contentText.resizeTextMinSize = 16;
        contentText.resizeTextMaxSize = 22;
        contentText.horizontalOverflow = HorizontalWrapMode.Wrap;
        RectTransform labelRect = contentText.rectTransform;
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        // A 46 left inset keeps the stretched label clear of that box.
        labelRect.offsetMin = new Vector2(46f, 4f);
        labelRect.offsetMax = new Vector2(-8f, -4f);
    }

    private void RefreshLabel()
    {
        if (string.IsNullOrEmpty(debugContent)) return;
        // Looks up "debugOption_" plus the flag name, and falls back to the raw name when no
        // localization manager exists.
        contentText.text = LocalizationManager.Instance ? LocalizationManager.Instance.Get("debugOption_" + debugContent) : debugContent;
    }

    public void ShowContainer()
    {
        currentValue = DebugManager.instance.GetValue(debugContent);
        // Set without notifying, so a refresh does not run OnChangeValue, write the value back or
        // grant wealth.
        currentToggle.SetIsOnWithoutNotify(currentValue);
        RefreshLabel();
    }

    public void OnChangeValue(bool value)
    {
        // Read before SetValue overwrites the stored value, so wealth is granted only when rich or
        // richInPlanet goes from off to on. The call passes true for richInPlanet.
        bool turnedOn = value && !DebugManager.instance.GetValue(debugContent);
        currentValue = value;
        DebugManager.instance.SetValue(debugContent, currentValue);
        if (turnedOn && MoneyManager.instance && (debugContent == "rich" || debugContent == "richInPlanet"))
            MoneyManager.instance.ApplyDebugWealth(debugContent == "richInPlanet");
    }
}
