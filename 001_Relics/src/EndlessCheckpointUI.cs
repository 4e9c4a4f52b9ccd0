/*
 * Shows a test-only resume button on the endless level screen, plus a second button that cycles
 * through the saved checkpoint waves. Update checks every frame whether the entry should be
 * visible and builds the buttons under the level panel the first time it is. It rescans the
 * checkpoint files at most once a second and then redraws the label. Resume asks EndlessCheckpoint
 * to queue the chosen wave and starts the level only if that request succeeds; otherwise the error
 * replaces the saved time in the label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Testing entry on the level screen (behind DebugManager.enableEndlessCheckpointEntry): resumes
/// the selected endless planet from one of its saved checkpoint waves.
/// </summary>
public class EndlessCheckpointUI : MonoBehaviour
{
    /// <summary>
    /// Created together in Build, so once entry exists next exists too.
    /// </summary>
    Button entry, next;
    Text label;
    /// <summary>
    /// Parallel lists: times[i] is the save time of checkpoint wave waves[i].
    /// </summary>
    readonly List<int> waves = new List<int>();
    readonly List<string> times = new List<string>();
    int selected;
    /// <summary>
    /// Set by a failed resume and cleared by the next attempt or by cycling.
    /// </summary>
    string error;
    float nextScan;

    void Update()
    {
        GameManager manager = GameManager.instance;
        if (!manager || !manager.titleCanvas || !manager.titleCanvas.levelChoosePanel) return;
        bool visible = DebugManager.instance && DebugManager.instance.enableEndlessCheckpointEntry && manager.currentPlanetDataSO &&
                       manager.currentPlanetDataSO.endlessLevel && manager.titleCanvas.levelChoosePanel.gameObject.activeInHierarchy;
        if (entry) { entry.gameObject.SetActive(visible); next.gameObject.SetActive(visible); }
        // Resetting the timer makes the entry rescan as soon as it is shown again.
        if (!visible) { nextScan = 0; return; }
        if (!entry) Build(manager.titleCanvas.levelChoosePanel.transform);
        // The checkpoint files are read at most once a second.
        if (Time.unscaledTime < nextScan) return;
        nextScan = Time.unscaledTime + 1f;
        // Keeps the wave number rather than the index, because the list is rebuilt and its
        // positions can shift.
        int keep = selected < waves.Count ? waves[selected] : 0;
        waves.Clear(); times.Clear();
        foreach (int wave in EndlessCheckpoint.Waves)
            if (EndlessCheckpoint.HasSnapshot(wave, manager.currentPlanetIndex, out string saved)) { waves.Add(wave); times.Add(saved); }
        // A wave that has disappeared falls back to the first entry. For example, with [10, 20,
        // 30] and 20 selected, a rescan giving [10, 30] makes IndexOf return -1, so selected
        // becomes 0.
        selected = Mathf.Max(0, waves.IndexOf(keep));
        Refresh();
    }

    void Refresh()
    {
        bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        entry.interactable = waves.Count > 0; next.interactable = waves.Count > 1;
        // An error from the last resume attempt takes the place of the save time.
        label.text = waves.Count == 0 ? (zh ? "测试：暂无检查点" : "TEST: NO CHECKPOINT")
            : (zh ? "测试：从第 " + waves[selected] + " 波继续" : "TEST: RESUME WAVE " + waves[selected]) + "\n<size=16>" +
              (error ?? times[selected]) + "</size>";
    }

    void Resume()
    {
        if (selected >= waves.Count) return;
        error = null;
        // A resume that is accepted starts the level the same way the normal go button does.
        if (EndlessCheckpoint.RequestResume(waves[selected])) GameManager.instance.titleCanvas.GoButtonClick();
        else { error = EndlessCheckpoint.LastError; Refresh(); }
    }

    void Build(Transform parent)
    {
        entry = MakeButton(parent, "Endless checkpoint resume", new Vector2(38f, -270f), new Vector2(390f, 72f), Resume);
        label = entry.GetComponentInChildren<Text>();
        next = MakeButton(parent, "Next checkpoint", new Vector2(440f, -270f), new Vector2(72f, 72f),
            () => { selected = (selected + 1) % Mathf.Max(1, waves.Count); error = null; Refresh(); });
        next.GetComponentInChildren<Text>().text = "▶";
    }

    Button MakeButton(Transform parent, string name, Vector2 position, Vector2 size, UnityEngine.Events.UnityAction action)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        // The buttons are anchored and pivoted at the panel's top-left corner, so the positions
        // are offsets from that corner.
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = position; rect.sizeDelta = size;
        Image image = go.GetComponent<Image>(); image.color = ReportUITheme.ButtonFill;
        Button button = go.GetComponent<Button>(); button.targetGraphic = image; button.onClick.AddListener(action);
        go.AddComponent<ReportButtonFeedback>();
        GameObject text = new GameObject("Label", typeof(RectTransform), typeof(Text));
        RectTransform textRect = (RectTransform)text.transform;
        textRect.SetParent(rect, false); textRect.anchorMin = Vector2.zero; textRect.anchorMax = Vector2.one;
        textRect.offsetMin = new Vector2(8, 4); textRect.offsetMax = new Vector2(-8, -4);
        Text t = text.GetComponent<Text>();
        t.font = GameManager.instance.titleCanvas.versionText.font; t.fontSize = 24; t.color = ReportUITheme.Ink;
        t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false;
        return button;
    }
}
