/*
 * Adds a "continue last run" button and a confirmation dialog to the title screen, all built in
 * code. Configure attaches or reuses the component on the TitleCanvas and records it as the static
 * instance. Update polls RunRecovery every quarter second, creates the button on first use and
 * shows it only when a snapshot exists and no other mode or modal is active. Both resuming and the
 * new-game check go through one modal, whose confirm callback either queues the resume or discards
 * the snapshot. `entering` keeps a resume from being confirmed twice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>Adds a resumable-run flow to the vanilla title screen without scene/component assets.</summary>
public sealed class RunRecoveryUI : MonoBehaviour
{
    static RunRecoveryUI instance;
    TitleCanvas title;
    Button entry;
    Text entryLabel;
    GameObject modal;
    Text message;
    float nextRefresh;
    /// <summary>
    /// Set while a queued resume is entering the game, which hides the entry button and ignores
    /// further confirms.
    /// </summary>
    bool entering;

    /// <summary>
    /// Chinese text is used when no localization manager exists or the language is zh or zhTW; L
    /// picks between the two given strings.
    /// </summary>
    static bool Chinese { get { return LocalizationManager.Instance == null || LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW; } }
    static string L(string zh, string en) { return Chinese ? zh : en; }
    Font Font { get { return title.versionText ? title.versionText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); } }
    /// <summary>
    /// Reuses an existing component, so calling it more than once never stacks copies.
    /// </summary>
    public static void Configure(TitleCanvas title) { RunRecoveryUI ui = title.GetComponent<RunRecoveryUI>(); if (!ui) ui = title.gameObject.AddComponent<RunRecoveryUI>(); ui.title = title; instance = ui; }
    void Update()
    {
        // Throttles the check to once every 0.25 s of unscaled time and reloads the recovery state
        // each time.
        if (!title || !GameFileManager.instance || Time.unscaledTime < nextRefresh) return; nextRefresh = Time.unscaledTime + .25f; RunRecovery.Load();
        // Created once and pinned to the top-right corner, 28 px in from the right and 24 px down.
        if (!entry) { entry = MakeButton(title.transform, "Continue unfinished exploration", new Vector2(420, 88), ShowResume, out entryLabel); RectTransform r = (RectTransform)entry.transform; r.anchorMin = r.anchorMax = r.pivot = Vector2.one; r.anchoredPosition = new Vector2(-28, -24); entry.gameObject.AddComponent<RunRecoveryVisual>(); SupplyAcceptFeedback.AttachPrimary(entry, entryLabel, false); }
        // The button is shown only on the base or functions panel, with a snapshot present and no
        // resume, training range or update-log modal active.
        bool show = RunRecovery.Available != null && !entering && !TrainingRange.IsActive && !UpdateLogPanel.ModalOpen && (title.basePanel.activeInHierarchy || title.functionsPanel.gameObject.activeInHierarchy);
        // Also hidden while the dialog is open.
        entry.gameObject.SetActive(show && modal == null);
        if (show) entryLabel.text = L("继续上次探索", "CONTINUE LAST RUN") + "\n<size=18>" + RunName() + "</size>";
    }
    string RunName()
    {
        EndlessCheckpoint.Snapshot snapshot = RunRecovery.Available; if (snapshot == null) return "";
        string planet = L("星球 ", "Planet ") + snapshot.planet;
        // Starts from "Planet N" and switches to the display name of the level asset whose name
        // equals the snapshot's planetAsset.
        foreach (LevelDataSO candidate in Resources.LoadAll<LevelDataSO>("levelDataSOs")) if (candidate.name == snapshot.planetAsset) { planet = candidate.GetDisplayName(); break; }
        return planet + L(" · 第 ", " · Wave ") + snapshot.wave + L(" 波", "");
    }
    /// <summary>Called by TitleCanvas before its vanilla New Game controls can be confirmed.</summary>
    public static bool AllowNewRun(Action start)
    {
        // Returning true lets the caller start its new game right away, either because a resume is
        // already requested or because nothing is saved.
        RunRecovery.Load(); if (RunRecovery.Requested || RunRecovery.Available == null) return true;
        // Without a live instance the start is blocked and no dialog can be shown.
        if (!instance) return false;
        // If the discard fails, the error is shown and the dialog stays open; only a successful
        // discard closes it and runs start. The method returns false so the caller waits for this
        // dialog.
        instance.ShowDialog(L("开始新的探索？", "START A NEW RUN?"), instance.RunName() + "\n\n" + L("开始新探索会替换这份未完成进度。", "Starting a new run replaces this unfinished exploration."), L("开始新探索", "START NEW RUN"), () => { if (!RunRecovery.Discard()) { instance.ShowError(); return; } instance.Close(); start(); });
        return false;
    }
    void ShowResume() { ShowDialog(L("继续上次探索", "CONTINUE LAST RUN"), RunName() + "\n\n" + L("将从这一波开始前恢复。武器、遗物、本局资源与基地生命将恢复到保存时的状态。", "Resume from the start of this wave with your saved weapons, relics, run resources and base health.") + (RunRecovery.UsedBackup ? "\n" + L("已找到上一份完整备份。", "The previous complete backup is available.") : ""), L("继续探索", "CONTINUE"), () =>
        { if (entering) return; if (!RunRecovery.QueueResume()) { ShowError(); return; } entering = true; try { title.GoButtonClick(); Close(); } catch (Exception ex) { entering = false; RunRecovery.RestoreFailed(ex); ShowError(); } }); }
    /// <summary>
    /// Writes into the open dialog's body label, so it shows only while a dialog exists.
    /// </summary>
    void ShowError() { if (message) message.text = L("暂时无法恢复或更新这份记录，存档已保留。请稍后重试。", "This saved run could not be restored or updated. Your save has been kept; please try again later."); }
    void ShowDialog(string heading, string body, string action, Action confirm)
    {
        // Only one dialog at a time; later requests are ignored until Close.
        if (modal) return;
        RectTransform root = Box(title.transform, "Run recovery dialog", new Color(.005f, .012f, .026f, .90f)); modal = root.gameObject; modal.AddComponent<RunRecoveryVisual>();
        // Stretches over the whole title canvas. Its own Canvas overrides sorting at order 310,
        // and the GraphicRaycaster lets its buttons receive clicks.
        root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one; root.offsetMin = root.offsetMax = Vector2.zero; Canvas c = modal.AddComponent<Canvas>(); c.overrideSorting = true; c.sortingOrder = 310; modal.AddComponent<GraphicRaycaster>();
        RectTransform dialog = Box(root, "Saved exploration", ReportUITheme.Surface); dialog.sizeDelta = new Vector2(780, 430);
        // Shrinks the 780 by 430 dialog so it fits in 840 by 490 with margin; a 672 px wide canvas
        // gives 672/840 = 0.8.
        RectTransform canvasRect = title.transform as RectTransform; dialog.localScale = Vector3.one * Mathf.Min(1f, canvasRect.rect.width / 840f, canvasRect.rect.height / 490f);
        Label(dialog, heading, 32, new Vector2(0, 155), new Vector2(700, 58)); message = Label(dialog, body, 24, new Vector2(0, 20), new Vector2(700, 190));
        Button ok = MakeButton(dialog, "Continue", new Vector2(360, 76), confirm, out Text okLabel); ((RectTransform)ok.transform).anchoredPosition = new Vector2(160, -150); okLabel.text = action;
        SupplyAcceptFeedback.AttachPrimary(ok, okLabel, false); Button no = MakeButton(dialog, "Later", new Vector2(220, 76), Close, out Text noLabel); ((RectTransform)no.transform).anchoredPosition = new Vector2(-220, -150); noLabel.text = L("返回", "BACK");
        // Preselects the confirm button for keyboard or gamepad navigation.
        if (EventSystem.current) EventSystem.current.SetSelectedGameObject(ok.gameObject);
    }
    /// <summary>
    /// The dialog is deactivated first because Destroy takes effect later. Setting nextRefresh to 0
    /// makes Update re-check the button state on the next frame.
    /// </summary>
    void Close() { if (modal) { modal.SetActive(false); Destroy(modal); } modal = null; nextRefresh = 0; }
    void OnDisable() { Close(); entering = false; }
    /// <summary>
    /// Clears the static reference only when it still points at this component.
    /// </summary>
    void OnDestroy() { if (instance == this) instance = null; }
    RectTransform Box(Transform parent, string name, Color color) { GameObject g = new GameObject(name, typeof(RectTransform), typeof(Image)); g.transform.SetParent(parent, false); g.GetComponent<Image>().color = color; return (RectTransform)g.transform; }
    /// <summary>
    /// Labels best-fit down to 16 pt, with the requested size as the maximum.
    /// </summary>
    Text Label(Transform parent, string text, int size, Vector2 position, Vector2 dimensions) { GameObject g = new GameObject("Label", typeof(RectTransform), typeof(Text)); g.transform.SetParent(parent, false); Text t = g.GetComponent<Text>(); t.text = text; t.font = Font; t.fontSize = size; t.color = Color.white; t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false; t.rectTransform.anchoredPosition = position; t.rectTransform.sizeDelta = dimensions; t.resizeTextForBestFit = true; t.resizeTextMinSize = 16; t.resizeTextMaxSize = size; return t; }
    /// <summary>
    /// The Action is wrapped in a lambda because onClick listeners take a UnityAction.
    /// </summary>
    Button MakeButton(Transform parent, string name, Vector2 dimensions, Action action, out Text caption) { RectTransform r = Box(parent, name, ReportUITheme.ButtonFill); r.sizeDelta = dimensions; Button b = r.gameObject.AddComponent<Button>(); b.targetGraphic = r.GetComponent<Image>(); b.onClick.AddListener(() => action()); caption = Label(r, "", 26, Vector2.zero, dimensions - new Vector2(24, 12)); return b; }
}
