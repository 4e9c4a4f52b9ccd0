/*
 * Builds and runs a modal update-log overlay on the title screen, made entirely in code.
 * TryShowOnStartup decides once per session whether to open it after a short real-time delay, and
 * ConfigureEntry turns the version label into a button that also opens it. Open creates an overlay
 * canvas, and Build lays out the panel, scroll view and continue button. RefreshText loads a
 * localized text asset and rebuilds one row per line, and it runs again on language change. Close
 * fades the panel out and destroys it, and OnDestroy unsubscribes, clears the static handle and
 * restores the earlier UI selection.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Post-title version log with wheel/drag scrolling.
public class UpdateLogPanel : MonoBehaviour
{
    /// <summary>
    /// Set by the first TryShowOnStartup call, so later visits to the title in the same session
    /// never auto-open the log.
    /// </summary>
    static bool startupHandled;
    /// <summary>
    /// Holds the one open panel; Open refuses to build another while it is set, and OnDestroy
    /// clears it.
    /// </summary>
    static UpdateLogPanel active;
    RectTransform surface;
    CanvasGroup group;
    Text heading, subtitle, closeLabel;
    RectTransform logContent;
    Font logFont;
    ScrollRect scroll;
    GameObject previousSelection;
    Sequence motion;
    bool closing;
    /// <summary>
    /// Uses Unity's object-to-bool conversion, so a destroyed panel reads as closed even before
    /// OnDestroy clears the field.
    /// </summary>
    public static bool ModalOpen { get { return active; } }

    /// <summary>
    /// Resets the statics at the start of each play session, so values from an earlier run in the
    /// editor do not carry over.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetSession()
    {
        startupHandled = false;
        active = null;
    }
    /// <summary>
    /// True for both simplified and traditional Chinese; false when no LocalizationManager exists.
    /// </summary>
    static bool Chinese { get { return LocalizationManager.Instance &&
        (LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW); } }

    /// <summary>
    /// Example: firstGame false, alreadyHandled false, returningFromBattle false gives true; any
    /// one of them true gives false.
    /// </summary>
    public static bool ShouldOpenAtStartup(bool firstGame, bool alreadyHandled, bool returningFromBattle)
    {
        return !firstGame && !alreadyHandled && !returningFromBattle;
    }
    public static void TryShowOnStartup(TitleCanvas title, bool firstGame)
    {
        bool returning = PassSceneTempDataManager.instance && PassSceneTempDataManager.instance.backFromFight;
        bool open = ShouldOpenAtStartup(firstGame, startupHandled, returning);
        // Marked as handled even when the log is not opened, so only the first title visit of a
        // session gets the chance.
        startupHandled = true;
        if (open && title) title.StartCoroutine(OpenAfterStartup(title));
    }
    static IEnumerator OpenAfterStartup(TitleCanvas title)
    {
        // Uses real time so the wait still ends when timeScale is 0, then checks that the title is
        // still alive and enabled.
        yield return new WaitForSecondsRealtime(0.35f);
        if (title && title.isActiveAndEnabled) Open(title);
    }
    public static void ConfigureEntry(TitleCanvas title)
    {
        // Without a version label there is no entry point, so nothing is configured.
        if (!title.versionText) return;
        Button button = title.versionText.GetComponent<Button>();
        if (!button) button = title.versionText.gameObject.AddComponent<Button>();
        button.targetGraphic = title.versionText;
        title.versionText.raycastTarget = true;
        title.versionText.resizeTextForBestFit = true;
        title.versionText.resizeTextMinSize = 14;
        // The best-fit maximum is at least 20, so a smaller font size can still grow to 20.
        title.versionText.resizeTextMaxSize = Mathf.Max(20, title.versionText.fontSize);
        button.onClick.AddListener(() => Open(title));
        UpdateVersionLabel(title);
    }
    public static void UpdateVersionLabel(TitleCanvas title)
    {
        if (title.versionText) title.versionText.text = Application.version + (Chinese ? " · 更新日志" : " · UPDATE LOG");
    }
    public static void Open(TitleCanvas title)
    {
        if (active || !title) return;
        // The overlay gets its own canvas sorted at 300 so it draws over the title, and its dark,
        // mostly opaque image covers the whole screen.
        GameObject layer = new GameObject("Update log overlay", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(Image), typeof(UpdateLogPanel));
        RectTransform rt = (RectTransform)layer.transform;
        rt.SetParent(title.transform, false); Stretch(rt);
        layer.GetComponent<Canvas>().overrideSorting = true; layer.GetComponent<Canvas>().sortingOrder = 300;
        layer.GetComponent<Image>().color = new Color(.005f,.012f,.026f,.88f);
        active = layer.GetComponent<UpdateLogPanel>(); active.Build(title);
    }
    void Build(TitleCanvas title)
    {
        // Font fallback order: the upgrade panel's page mark font, then the version label's font,
        // then Unity's built-in runtime font.
        Font font = UpgradePanel.instance && UpgradePanel.instance.pageMarkPrefab
            ? UpgradePanel.instance.pageMarkPrefab.nameText.font
            : title.versionText ? title.versionText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        surface = Box("Log panel", transform, new Color(.035f,.062f,.09f)); surface.sizeDelta = new Vector2(1060, 820);
        group = surface.gameObject.AddComponent<CanvasGroup>();
        RectTransform accent = Box("Top accent", surface, new Color(.30f,.80f,.88f));
        accent.anchorMin = new Vector2(0,1); accent.anchorMax = Vector2.one; accent.pivot = new Vector2(.5f,1); accent.sizeDelta=new Vector2(0,4);
        heading = Label("Heading", surface, font, 34, new Vector2(42,-30), new Vector2(976,54)); heading.color=new Color(.7f,.94f,1);
        subtitle = Label("Subtitle", surface, font, 19, new Vector2(42,-92), new Vector2(976,30)); subtitle.color=new Color(.56f,.66f,.73f);
        RectTransform viewport = Box("Scrollable log", surface, new Color(.021f,.040f,.061f));
        // Insets leave 106 units at the bottom for the continue button and 140 at the top for the
        // heading and subtitle.
        viewport.anchorMin=Vector2.zero; viewport.anchorMax=Vector2.one; viewport.offsetMin=new Vector2(32,106); viewport.offsetMax=new Vector2(-32,-140);
        scroll = viewport.gameObject.AddComponent<ScrollRect>(); scroll.horizontal=false; scroll.movementType=ScrollRect.MovementType.Clamped; scroll.scrollSensitivity=45; scroll.decelerationRate=.09f;
        RectTransform inner = Box("Viewport", viewport, Color.clear); Stretch(inner); inner.offsetMin=new Vector2(20,12); inner.offsetMax=new Vector2(-28,-12);
        // RectMask2D clips rows that scroll outside the inner viewport.
        inner.gameObject.AddComponent<RectMask2D>(); logFont=font; RectTransform content = new GameObject("Release notes", typeof(RectTransform)).GetComponent<RectTransform>(); content.SetParent(inner,false); logContent=content;
        content.anchorMin=new Vector2(0,1); content.anchorMax=Vector2.one; content.pivot=new Vector2(.5f,1); content.sizeDelta=Vector2.zero; content.anchoredPosition=Vector2.zero;
        // Rows stretch to the full width and take their preferred text height, and the fitter
        // grows the content, which sets the scroll range.
        VerticalLayoutGroup log = content.gameObject.AddComponent<VerticalLayoutGroup>(); log.childControlWidth=true; log.childControlHeight=true; log.childForceExpandWidth=true; log.childForceExpandHeight=false;
        content.gameObject.AddComponent<ContentSizeFitter>().verticalFit=ContentSizeFitter.FitMode.PreferredSize;
        scroll.viewport=inner; scroll.content=content; ReportLogScrollbar.Attach(scroll);
        RectTransform btn = Box("Continue", surface, new Color(.075f,.31f,.39f)); btn.anchorMin=btn.anchorMax=new Vector2(.5f,0); btn.anchoredPosition=new Vector2(0,55); btn.sizeDelta=new Vector2(360,76);
        Button button = btn.gameObject.AddComponent<Button>(); button.targetGraphic=btn.GetComponent<Image>(); button.onClick.AddListener(Close);
        closeLabel=Label("Continue label",btn,font,28,Vector2.zero,Vector2.zero); Stretch(closeLabel.rectTransform); closeLabel.alignment=TextAnchor.MiddleCenter; SupplyAcceptFeedback.AttachPrimary(button, closeLabel, false);
        if (LocalizationManager.Instance) LocalizationManager.Instance.OnLanguageChanged += RefreshText;
        // Forcing a canvas update gives the overlay rect a real size before the fit scale is
        // computed.
        RefreshText(); Canvas.ForceUpdateCanvases();
        // The reference size is the 1060x820 panel plus a 60-unit margin. Example: a 960x540
        // overlay gives min(1, 0.857, 0.614) = 0.614.
        float fit=Mathf.Min(1f,((RectTransform)transform).rect.width/1120f,((RectTransform)transform).rect.height/880f);
        // The panel starts at 95% of its fitted scale and fully transparent, then the sequence
        // grows and fades it in.
        surface.localScale=Vector3.one*fit*.95f; group.alpha=0;
        // Ignores timeScale and is killed along with the overlay object.
        motion=DOTween.Sequence().SetUpdate(true).SetLink(gameObject);
        motion.Append(surface.DOScale(fit,.25f).SetEase(Ease.OutCubic)); motion.Join(group.DOFade(1,.18f));
        // The earlier selection is kept so OnDestroy can restore it, and the continue button gets
        // keyboard and gamepad focus.
        if (EventSystem.current) { previousSelection=EventSystem.current.currentSelectedGameObject; EventSystem.current.SetSelectedGameObject(btn.gameObject); }
    }
    void RefreshText()
    {
        heading.text=(Chinese?"更新日志  /  ":"UPDATE LOG  /  ")+Application.version;
        subtitle.text=Chinese?"本次更新汇总 · 向下滚动查看完整内容":"Release overview · Scroll to read all changes";
        closeLabel.text=Chinese?"继续游戏":"CONTINUE";
        // The Steam files are used only when a DebugManager exists and is not in demo mode;
        // otherwise the plain files are loaded.
        TextAsset asset=Resources.Load<TextAsset>(DebugManager.instance && !DebugManager.instance.demo ? (Chinese?"UpdateLog_Steam_zh":"UpdateLog_Steam_en") : (Chinese?"UpdateLog_zh":"UpdateLog_en"));
        // Destroy takes effect only at the end of the frame, so old rows are deactivated first to
        // drop them from the layout rebuilt below.
        for (int i=logContent.childCount-1;i>=0;i--) { GameObject old=logContent.GetChild(i).gameObject; old.SetActive(false); Destroy(old); }
        // CRLF and lone CR are both turned into LF before splitting, so each source line becomes
        // exactly one row.
        string[] lines=(asset?asset.text:(Chinese?"暂无更新内容。":"No release notes available.")).Replace("\r\n","\n").Replace('\r','\n').Split('\n');
        foreach (string line in lines)
        {
            // Empty lines still make rows, and the minimum height of 22 × 1.22 ≈ 26.8 keeps them
            // as visible blank spacing.
            Text row=Label("Log line",logContent,logFont,22,Vector2.zero,Vector2.zero); row.lineSpacing=1.22f; row.text=line; row.gameObject.AddComponent<LayoutElement>().minHeight=22f*1.22f;
        }
        // The layout is updated first so the content height is known, then the view jumps to the
        // top, where 1 is the top.
        Canvas.ForceUpdateCanvases(); scroll.verticalNormalizedPosition=1;
    }
    void Update() { if (Input.GetKeyDown(KeyCode.Escape)) Close(); }
    void Close()
    {
        // The closing flag stops a second click or Escape from replaying the sound and fade; the
        // intro sequence is stopped where it is.
        if (closing) return; if (AudioManager.instance) AudioManager.instance.PlayClip("click3"); closing=true; if (motion!=null) motion.Kill(false);
        // Input is disabled during the 0.12-second fade, and the object is destroyed once the fade
        // completes.
        group.interactable=false; group.DOFade(0,.12f).SetUpdate(true).SetLink(gameObject).OnComplete(()=>Destroy(gameObject));
    }
    void OnDestroy()
    {
        if (motion!=null) motion.Kill(false);
        if (LocalizationManager.Instance) LocalizationManager.Instance.OnLanguageChanged -= RefreshText;
        if (active==this) active=null;
        // The earlier selection is restored only if it is still active in the hierarchy.
        if (EventSystem.current && previousSelection && previousSelection.activeInHierarchy) EventSystem.current.SetSelectedGameObject(previousSelection);
    }
    static RectTransform Box(string name, Transform parent, Color color) { GameObject g=new GameObject(name,typeof(RectTransform),typeof(Image)); g.transform.SetParent(parent,false); g.GetComponent<Image>().color=color; return (RectTransform)g.transform; }
    /// <summary>
    /// Labels are anchored top-left, wrap horizontally and overflow vertically, so long log lines
    /// grow taller instead of being cut off.
    /// </summary>
    static Text Label(string name, Transform parent, Font font, int size, Vector2 position, Vector2 dimensions)
    { GameObject g=new GameObject(name,typeof(RectTransform),typeof(Text)); g.transform.SetParent(parent,false); Text t=g.GetComponent<Text>(); t.font=font; t.fontSize=size; t.color=new Color(.80f,.86f,.90f); t.alignment=TextAnchor.UpperLeft; t.raycastTarget=false; t.supportRichText=true; t.horizontalOverflow=HorizontalWrapMode.Wrap; t.verticalOverflow=VerticalWrapMode.Overflow;
        RectTransform tr=t.rectTransform; tr.anchorMin=tr.anchorMax=new Vector2(0,1); tr.pivot=new Vector2(0,1); tr.anchoredPosition=position; tr.sizeDelta=dimensions; return t; }
    static void Stretch(RectTransform rect) { rect.anchorMin=Vector2.zero; rect.anchorMax=Vector2.one; rect.offsetMin=rect.offsetMax=Vector2.zero; }
}

/// <summary>
/// Adds a thin vertical scrollbar to a ScrollRect, drawn as a track with a handle inside it.
/// </summary>
public sealed class ReportLogScrollbar : MonoBehaviour
{
    public static void Attach(ScrollRect scroll)
    {
        GameObject track=new GameObject("Scroll track",typeof(RectTransform),typeof(Image),typeof(ReportLogScrollbar));
        RectTransform trackRect=(RectTransform)track.transform; trackRect.SetParent(scroll.transform,false);
        // The offsets give a 6-unit-wide strip between 12 and 6 units from the right edge, inset
        // 12 units at the top and bottom.
        trackRect.anchorMin=new Vector2(1,0); trackRect.anchorMax=Vector2.one; trackRect.offsetMin=new Vector2(-12,12); trackRect.offsetMax=new Vector2(-6,-12);
        track.GetComponent<Image>().color=new Color(.09f,.14f,.18f);
        GameObject handle=new GameObject("Scroll handle",typeof(RectTransform),typeof(Image));
        // The handle fills the track at first; the Scrollbar then sets its anchors from the scroll
        // position and visible fraction.
        RectTransform handleRect=(RectTransform)handle.transform; handleRect.SetParent(trackRect,false); handleRect.anchorMin=Vector2.zero; handleRect.anchorMax=Vector2.one; handleRect.offsetMin=handleRect.offsetMax=Vector2.zero;
        Image handleImage=handle.GetComponent<Image>(); handleImage.color=new Color(.24f,.60f,.68f);
        // BottomToTop matches the vertical normalized position, where 1 is the top, so the handle
        // sits at the top when the log opens.
        Scrollbar bar=track.AddComponent<Scrollbar>(); bar.handleRect=handleRect; bar.targetGraphic=handleImage; bar.direction=Scrollbar.Direction.BottomToTop;
        scroll.verticalScrollbar=bar;
    }
}
