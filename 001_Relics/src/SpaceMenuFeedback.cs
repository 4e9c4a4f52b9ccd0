/*
 * Styles the title menu and gives buttons SpaceButtonFeedback, rescanning its children every 0.25
 * s of unscaled time so that buttons created later are caught. Each scan styles a TitleCanvas on
 * the same object, then binds every Button and ContainerBase below it, inactive ones included.
 * Buttons are recognised by the TitleCanvas method their persistent onClick calls, and components
 * are added only when absent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Finds buttons authored or instantiated under the selected canvas.</summary>
[DisallowMultipleComponent]
public class SpaceMenuFeedback : MonoBehaviour
{
    float nextScan;

    void OnEnable() { Scan(); }

    void Update()
    {
        if (Time.unscaledTime < nextScan) return;
        Scan();
    }

    void Scan()
    {
        nextScan = Time.unscaledTime + 0.25f;
        // Styling runs before binding, so a start button already carrying TitleStartButton is
        // skipped by Bind.
        ApplyMainMenu(GetComponent<TitleCanvas>());
        foreach (Button button in GetComponentsInChildren<Button>(true)) Bind(button.gameObject);
        foreach (ContainerBase container in GetComponentsInChildren<ContainerBase>(true))
            Bind(container.gameObject);
    }

    public static void ApplyMainMenu(TitleCanvas title)
    {
        if (!title) return;
        if (title.levelChoosePanel)
            foreach (Button button in title.levelChoosePanel.GetComponentsInChildren<Button>(true))
                if (Action(button, title) == "GoButtonClick") ApplyStartStyle(button);
        if (title.functionsPanel)
        {
            RectTransform row = title.functionsPanel.transform.Find("topFunctionButtons") as RectTransform;
            if (row)
            {
                HorizontalLayoutGroup layout = row.GetComponent<HorizontalLayoutGroup>();
                // Written only when different, so each scan does not reassign it.
                if (layout && !Mathf.Approximately(layout.spacing, 36)) layout.spacing = 36;
            }
            foreach (Button button in title.functionsPanel.GetComponentsInChildren<Button>(true))
            {
                string action = Action(button, title);
                bool start = action == "LevelButtonClick";
                // With RecommendLab set, only the lab button is primary; otherwise start is
                // primary, but start is styled separately, so every trimmed button is non-primary.
                bool primary = title.RecommendLab ? action == "LabButtonClick" : start;
                if (action == "LabButtonClick" || start)
                {
                    RectTransform rect = (RectTransform)button.transform;
                    rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(0.5f, 0.5f);
                    // Lab and start become 460 by 180 buttons side by side, centred at -258 and
                    // +258 and 182 below the parent's centre; this is rewritten on every scan.
                    rect.anchoredPosition = new Vector2(start ? 258 : -258, -182);
                    rect.sizeDelta = new Vector2(460, 180);
                }
                if (start) ApplyStartStyle(button);
                else if (action == "LabButtonClick" || action == "WeaponButtonClick" ||
                         action == "LibraryButtonClick" || action == "RoundLogButtonClick" ||
                         action == "BlackMarketButtonClick")
                    MenuButtonTrim.Attach(button, primary);
            }
        }
        if (title.basePanel)
            foreach (Button button in title.basePanel.GetComponentsInChildren<Button>(true))
                if (Action(button, title) == "StartButtonClick") ApplyStartStyle(button);
    }

    static void ApplyStartStyle(Button button)
    {
        // An existing TitleStartButton marks the button as styled, so later scans stop here.
        if (button.GetComponent<TitleStartButton>()) return;
        Text label = button.GetComponentInChildren<Text>(true);
        if (!label) return;

        Image fill = button.GetComponent<Image>();
        if (!fill) fill = button.gameObject.AddComponent<Image>();
        fill.sprite = null; fill.overrideSprite = null; fill.type = Image.Type.Simple;
        fill.enabled = true; fill.raycastTarget = true; button.targetGraphic = fill;
        // Every other graphic under the button is turned off, leaving only the plain fill and the
        // label visible.
        foreach (Graphic graphic in button.GetComponentsInChildren<Graphic>(true))
            if (graphic != fill && graphic != label) graphic.enabled = false;
        SpaceButtonFeedback feedback = button.GetComponent<SpaceButtonFeedback>();
        // The feedback components are disabled rather than removed, so they no longer react.
        if (feedback) feedback.enabled = false;
        ReportButtonFeedback report = button.GetComponent<ReportButtonFeedback>();
        if (report) report.enabled = false;

        label.transform.SetParent(button.transform, false);
        label.enabled = true; label.raycastTarget = false;
        label.alignment = TextAnchor.MiddleCenter; label.fontSize = 36;
        TitleStartButton.Attach(button, label);
    }

    static string Action(Button button, TitleCanvas title)
    {
        // Only persistent listeners are checked, and the first one aimed at title wins; with none,
        // the empty name matches no action.
        for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            if (button.onClick.GetPersistentTarget(i) == title)
                return button.onClick.GetPersistentMethodName(i);
        return "";
    }

    static void Bind(GameObject target)
    {
        // Skips objects with SupplyAcceptFeedback or TitleStartButton, non-UI objects and ones
        // already bound, so each target gets at most one SpaceButtonFeedback.
        if (target.GetComponent<SupplyAcceptFeedback>() || target.GetComponent<TitleStartButton>() ||
            !(target.transform is RectTransform) || target.GetComponent<SpaceButtonFeedback>()) return;
        target.AddComponent<SpaceButtonFeedback>();
    }
}
