/*
 * Builds a two-page diary at runtime entirely from code, hiding whatever children the panel
 * already had, and shows the saved round logs two per spread. Start builds the hierarchy, marks it
 * built, loads the logs and subscribes to language changes. Loading a spread and switching
 * language both funnel into RefreshLanguage, which rewrites every text and renders both leaves. A
 * page turn is a coroutine that squashes the outgoing leaf toward the spine, swaps the content,
 * then grows the incoming leaf. While `turn` is non-null the navigation buttons stay disabled and
 * new turns are refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Two-page spread whose pages are real paper-leaf rects in one hierarchy.
/// Page turns scale only the visible leaves; no duplicated images or text meshes travel.
/// </summary>
public class RoundLogsPanel : MonoBehaviour
{
    /// <summary>
    /// Only read for its content text font in BuildDiary; no containers are spawned from it.
    /// </summary>
    public RoundLogContainer containerPrefab;
    public List<RoundLogContainer> containerList;
    public int pageIndex;
    public int pageMax;
    public Text pageIndexText;
    public int pageLogCount = 2;

    private readonly Color paper = new Color(.94f, .90f, .79f);
    private readonly Color ink = new Color(.23f, .19f, .15f);
    private readonly Color fadedInk = new Color(.48f, .39f, .28f);
    private List<GameRoundLogData> logDataList;
    private RectTransform book;
    private Text title;
    private Button previous, next;
    /// <summary>
    /// Index 0 is the left leaf and index 1 the right leaf; the same side index is used by
    /// headings, bodies, numbers, scrolls and shadows.
    /// </summary>
    private RectTransform[] leaves = new RectTransform[2];
    private Text[] headings = new Text[2], bodies = new Text[2], numbers = new Text[2];
    private ScrollRect[] scrolls = new ScrollRect[2];
    private Image[] shadows = new Image[2];
    private Font font;
    /// <summary>
    /// Holds the running TurnPage coroutine; it is null when no turn is animating.
    /// </summary>
    private Coroutine turn;
    /// <summary>
    /// Set once the generated hierarchy exists, since every refresh path touches its fields.
    /// </summary>
    private bool built;
    private LocalizationManager localization;
    private LevelDataSO[] planets;

    /// <summary>
    /// BuildDiary has to run before built is set, because SpawnContainers returns early until built
    /// is true and RefreshLogs would render nothing.
    /// </summary>
    private void Start() { BuildDiary(); built = true; RefreshLogs(true); SubscribeLanguage(); }
    /// <summary>
    /// Skips the first enable, which comes before Start. Later re-enables reload the save and jump
    /// to the most recent spread.
    /// </summary>
    private void OnEnable() { if (!built) return; RefreshLogs(true); SubscribeLanguage(); }
    private void SubscribeLanguage()
    {
        // Removes the handler from the previously stored manager first, so repeated enables never
        // leave it attached twice.
        if (localization != null) localization.OnLanguageChanged -= RefreshLanguage;
        localization = LocalizationManager.Instance;
        if (localization != null) localization.OnLanguageChanged += RefreshLanguage;
    }
    /// <summary>
    /// Stops an unfinished turn and restores the leaves, otherwise a leaf could stay half-squashed
    /// or shadowed when the panel is shown again.
    /// </summary>
    private void OnDisable() { if (localization != null) localization.OnLanguageChanged -= RefreshLanguage; if (turn != null) StopCoroutine(turn); turn = null; ResetLeaves(); }
    /// <summary>
    /// Falls back to the raw key when no localization manager exists.
    /// </summary>
    private string L(string key) => LocalizationManager.Instance ? LocalizationManager.Instance.Get(key) : key;

    /// <summary>Loads the game's saved reports; latest=true opens the most recent two-report spread.</summary>
    private void RefreshLogs(bool latest)
    {
        logDataList = GameFileManager.instance.currentGameFile.logDataList ?? new List<GameRoundLogData>();
        // Two logs per spread, so the last spread index is (count - 1) / 2. For 5 logs that is 4 /
        // 2 = 2, and spread 2 holds log 5 plus an end page. For 0 logs, C# integer division gives
        // -1 / 2 = 0, and Max keeps it at 0.
        pageLogCount = 2; pageMax = Mathf.Max(0, (logDataList.Count - 1) / 2);
        // Opens the last spread when asked; otherwise keeps the current spread, clamped in case
        // the log count shrank.
        pageIndex = latest ? pageMax : Mathf.Clamp(pageIndex, 0, pageMax);
        SpawnContainers();
    }

    private void BuildDiary()
    {
        font = containerPrefab && containerPrefab.contentText ? containerPrefab.contentText.font : pageIndexText ? pageIndexText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        planets = Resources.LoadAll<LevelDataSO>("levelDataSOs");
        // Hides the existing children so only the generated diary is visible.
        foreach (Transform child in transform) child.gameObject.SetActive(false);
        // Root laid out at a 1300 by 860 design size, which Fit scales to the panel.
        book = Box(transform, "Report theme voyage diary", Vector2.zero, new Vector2(1300, 860), Color.clear);
        Box(book, "Book shadow", new Vector2(8, -1), new Vector2(1250, 718), new Color(0, 0, 0, .35f));
        Box(book, "Leather cover", new Vector2(0, 10), new Vector2(1240, 712), new Color(.2f, .14f, .105f));
        for (int side = 0; side < 2; side++)
        {
            float sign = side == 0 ? -1 : 1;
            // Three paper-edge strips per side, drawn from edge 3 to edge 1. Each later strip is 2
            // px narrower, 3 px higher and slightly darker: edge 3 is 607 wide at y 1, edge 1 is
            // 603 wide at y 7. Their bottoms peek out below the leaf at y 10.
            for (int edge = 3; edge >= 1; edge--) Box(book, "Paper edge", new Vector2(sign * 305, 10 - edge * 3), new Vector2(601 + edge * 2, 682), new Color(.71f + edge * .025f, .66f + edge * .025f, .55f + edge * .025f));
            RectTransform leaf = Box(book, "Diary page", new Vector2(0, 10), new Vector2(600, 680), paper);
            // The pivot sits on the spine side, so with x at 0 the left leaf spans -600..0 and the
            // right leaf 0..600. Scaling x then folds each leaf toward the binding.
            leaf.pivot = new Vector2(side == 0 ? 1 : 0, .5f); leaves[side] = leaf;
            for (int line = 0; line < 14; line++) Box(leaf, "Ruled line", new Vector2(0, 204 - line * 32), new Vector2(510, 1), new Color(.45f, .36f, .24f, .12f));
            Box(leaf, "Margin line", new Vector2(-260, 0), new Vector2(1, 580), new Color(.65f, .28f, .2f, .20f));
            headings[side] = Label(leaf, "Entry heading", new Vector2(0, 268), new Vector2(498, 76), 29, ink); headings[side].fontStyle = FontStyle.Bold; headings[side].resizeTextForBestFit = true; headings[side].resizeTextMinSize = 20; headings[side].resizeTextMaxSize = 29;
            Box(leaf, "Heading rule", new Vector2(0, 224), new Vector2(498, 2), new Color(.48f, .36f, .22f, .45f));
            // The nearly invisible image with raycastTarget on lets the viewport receive drag and
            // scroll-wheel input. RectMask2D clips the body to it.
            RectTransform viewport = Box(leaf, "Entry viewport", new Vector2(0, -25), new Vector2(498, 470), new Color(1, 1, 1, .001f));
            viewport.gameObject.AddComponent<RectMask2D>(); viewport.GetComponent<Image>().raycastTarget = true;
            Text body = Label(viewport, "Entry body", Vector2.zero, new Vector2(498, 470), 23, ink); body.alignment = TextAnchor.UpperLeft; body.lineSpacing = 1.4f; body.supportRichText = true;
            // Anchored and pivoted at the top centre, so extra body height grows downward and
            // position zero shows the first line.
            body.rectTransform.anchorMin = body.rectTransform.anchorMax = new Vector2(.5f, 1); body.rectTransform.pivot = new Vector2(.5f, 1); body.rectTransform.anchoredPosition = Vector2.zero; bodies[side] = body;
            ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>(); scroll.viewport = viewport; scroll.content = body.rectTransform; scroll.horizontal = false; scroll.vertical = true; scroll.movementType = ScrollRect.MovementType.Clamped; scroll.scrollSensitivity = 28; scrolls[side] = scroll;
            numbers[side] = Label(leaf, "Page number", new Vector2(0, -303), new Vector2(490, 30), 18, fadedInk);
            // Full-leaf overlay created last, so it draws over the leaf's text. It stays clear
            // until TurnPage tints it.
            RectTransform fold = Box(leaf, "Turning shadow", Vector2.zero, new Vector2(600, 680), Color.clear);
            shadows[side] = fold.GetComponent<Image>();
        }
        // Binding and spine shades are created after both leaves, so they draw over the inner
        // edges.
        Box(book, "Binding", new Vector2(0, 10), new Vector2(10, 682), new Color(.3f, .23f, .16f, .55f));
        // Eight overlapping strips, each 5 px wider and nearly transparent, stack into a shade
        // that is darkest at the centre.
        for (int i = 1; i <= 8; i++) Box(book, "Spine shade", new Vector2(0, 10), new Vector2(10 + i * 5, 678), new Color(.27f, .19f, .1f, .018f));
        title = Label(book, "Journal title", new Vector2(0, 404), new Vector2(1050, 42), 30, new Color(.91f, .87f, .77f));
        previous = Control(book, "Previous pages", new Vector2(-420, -386), new Vector2(280, 56), LastPageButtonClick);
        next = Control(book, "Next pages", new Vector2(420, -386), new Vector2(280, 56), NextPageButtonClick);
        // Replaces any inspector-assigned page label with a new label inside the book; the old one
        // was hidden with the other children.
        pageIndexText = Label(book, "Spread number", new Vector2(0, -386), new Vector2(260, 40), 21, new Color(.84f, .81f, .72f));
        Control(book, "Close diary", new Vector2(609, 402), new Vector2(50, 50), () => { TitleCanvas.instance.BackButtonClick(); }).GetComponentInChildren<Text>().text = "×";
        Fit();
    }
    private void LateUpdate() { if (built) Fit(); }
    /// <summary>
    /// Scale is min(1, (width - 64) / 1300, (height - 40) / 860), floored at 0.1. For a 1000 by 700
    /// panel: 936/1300 = 0.72 and 660/860 ≈ 0.767, so the book is scaled to 0.72.
    /// </summary>
    private void Fit() { RectTransform rt = (RectTransform)transform; float scale = Mathf.Min(1f, Mathf.Min((rt.rect.width - 64) / 1300f, (rt.rect.height - 40) / 860f)); book.localScale = Vector3.one * Mathf.Max(.1f, scale); }
    /// <summary>
    /// Decorations are centred on their parent and have raycasts off, so they never block clicks or
    /// scrolling.
    /// </summary>
    private RectTransform Box(Transform parent, string name, Vector2 position, Vector2 size, Color color)
    { GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image)); RectTransform rt = (RectTransform)go.transform; rt.SetParent(parent, false); rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(.5f,.5f); rt.anchoredPosition = position; rt.sizeDelta = size; Image image = go.GetComponent<Image>(); image.color = color; image.raycastTarget = false; return rt; }
    private Text Label(Transform parent, string name, Vector2 position, Vector2 size, int fontSize, Color color)
    { GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text)); RectTransform rt = (RectTransform)go.transform; rt.SetParent(parent, false); rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(.5f,.5f); rt.anchoredPosition = position; rt.sizeDelta = size; Text text = go.GetComponent<Text>(); text.font = font; text.fontSize = fontSize; text.color = color; text.alignment = TextAnchor.MiddleCenter; text.horizontalOverflow = HorizontalWrapMode.Wrap; text.verticalOverflow = VerticalWrapMode.Truncate; text.raycastTarget = false; return text; }
    /// <summary>
    /// Button label is inset 20 by 8 px and best-fits between 16 and 22 pt.
    /// </summary>
    private Button Control(Transform parent, string name, Vector2 position, Vector2 size, UnityEngine.Events.UnityAction action)
    { RectTransform rt = Box(parent, name, position, size, ReportUITheme.ButtonFill); Button b = rt.gameObject.AddComponent<Button>(); b.targetGraphic = rt.GetComponent<Image>(); b.targetGraphic.raycastTarget = true; ColorBlock c = b.colors; c.highlightedColor = new Color(1.2f,1.2f,1.2f); c.pressedColor = new Color(.7f,.8f,.9f); c.disabledColor = new Color(.5f,.5f,.5f,.45f); b.colors = c; b.onClick.AddListener(action); Text label = Label(rt, "Label", Vector2.zero, size - new Vector2(20,8), 22, ReportUITheme.Ink); label.resizeTextForBestFit = true; label.resizeTextMinSize = 16; label.resizeTextMaxSize = 22; return b; }

    /// <summary>
    /// Does nothing until the hierarchy is built and logs are loaded.
    /// </summary>
    public void SpawnContainers() { if (!built || logDataList == null) return; RefreshLanguage(); }
    private void RefreshLanguage()
    {
        title.text = L("diaryTitle"); previous.GetComponentInChildren<Text>().text = "‹  " + L("diaryPrevious"); next.GetComponentInChildren<Text>().text = L("diaryNext") + "  ›";
        // The left leaf gets log pageIndex * 2 and the right leaf the next one; spread 2 shows
        // logs 4 and 5 (zero-based).
        for (int side = 0; side < 2; side++) RenderPage(side, pageIndex * 2 + side);
        ShowPageIndexText();
    }

    /// <summary>Displays a stored log directly without creating prefabs or moving detail components between hierarchies.</summary>
    private void RenderPage(int side, int index)
    {
        // Page numbers are shown one-based. Slots past the last log get a bare dash.
        numbers[side].text = index >= logDataList.Count ? "—" : "—  " + (index + 1) + "  —";
        // A slot past the end shows "diaryEmpty" when there are no logs at all. Otherwise, such as
        // the right leaf after an odd number of logs, it shows "diaryEnd".
        if (index >= logDataList.Count) { headings[side].text = L("diaryTitle"); bodies[side].text = L(logDataList.Count == 0 ? "diaryEmpty" : "diaryEnd"); }
        else
        {
            GameRoundLogData log = logDataList[index]; LevelDataSO planet = null;
            // Matches the log's planet by levelIndex. If no asset matches, the heading falls back
            // to the "planet" text plus the raw index.
            foreach (LevelDataSO candidate in planets) if (candidate.levelIndex == log.planetIndex) { planet = candidate; break; }
            headings[side].text = L("round") + "  " + log.logIndex + "\n" + (planet ? L(planet.levelNameKey) : L("planet") + " " + log.planetIndex);
            StringBuilder sb = new StringBuilder(); sb.Append(L("waves")).Append("   ").Append(log.waveIndex).Append("\n").Append(L("duration")).Append("   ").Append(log.time).Append("\n").Append(L("difficulty")).Append("   ").Append(log.levelDifficultyLevel).Append("\n\n<b>").Append(L("oreHarvesting")).Append("</b>\n");
            // Lists each harvested ore with its count, or a single dash when the list is null or
            // empty.
            if (log.oreWithCountList != null && log.oreWithCountList.Count > 0) foreach (OreStringWithCount ore in log.oreWithCountList) sb.Append(L(ore.oreNameString)).Append("   × ").Append(ore.oreCount).Append("\n"); else sb.Append("—");
            bodies[side].text = sb.ToString();
        }
        // Must run after the text is set. The body is at least the 470 px viewport height, and
        // taller when its text needs more, so the ScrollRect has room to scroll.
        bodies[side].rectTransform.sizeDelta = new Vector2(498, Mathf.Max(470, bodies[side].preferredHeight + 12));
        // Every render starts scrolled to the top with no leftover momentum.
        scrolls[side].StopMovement(); scrolls[side].verticalNormalizedPosition = 1; bodies[side].rectTransform.anchoredPosition = Vector2.zero;
    }
    /// <summary>
    /// Navigation stays off while a turn is running and at either end of the range.
    /// </summary>
    public void ShowPageIndexText() { pageIndexText.text = (pageIndex + 1) + " / " + (pageMax + 1); previous.interactable = turn == null && pageIndex > 0; next.interactable = turn == null && pageIndex < pageMax; }
    public void LastPageButtonClick() => ChangePage(-1);
    public void NextPageButtonClick() => ChangePage(1);
    /// <summary>
    /// ShowPageIndexText runs after turn is assigned, so both buttons stay disabled for the whole
    /// turn.
    /// </summary>
    private void ChangePage(int direction) { if (!built || turn != null || pageIndex + direction < 0 || pageIndex + direction > pageMax) return; turn = StartCoroutine(TurnPage(direction)); ShowPageIndexText(); }

    private IEnumerator TurnPage(int direction)
    {
        previous.interactable = next.interactable = false;
        // Scrolling is frozen during the turn so a leaf cannot move while it is scaled.
        foreach (ScrollRect scroll in scrolls) { scroll.StopMovement(); scroll.enabled = false; }
        // Going forward folds the right leaf and unfolds the left one; going back does the
        // reverse.
        int outgoing = direction > 0 ? 1 : 0, incoming = 1 - outgoing; float t = 0;
        // Over 0.2 s of unscaled time, so it still runs when timeScale is 0, the x scale follows
        // cos from 1 to 0 while the shadow darkens to alpha 0.30. Time is added after the yield,
        // so the first frame draws a = 0.
        while (t < .20f) { float a = Mathf.Clamp01(t / .20f); leaves[outgoing].localScale = new Vector3(Mathf.Cos(a * Mathf.PI * .5f), 1, 1); shadows[outgoing].color = new Color(.19f, .12f, .06f, .30f * a); yield return null; t += Time.unscaledDeltaTime; }
        // At the midpoint both leaves are re-rendered for the new spread, and the folded leaf is
        // restored behind the one about to unfold.
        pageIndex += direction; RefreshLanguage(); leaves[outgoing].localScale = Vector3.one; shadows[outgoing].color = Color.clear; t = 0;
        // Mirror phase: x scale follows sin from 0 to 1 while the shadow fades out.
        while (t < .20f) { float a = Mathf.Clamp01(t / .20f); leaves[incoming].localScale = new Vector3(Mathf.Sin(a * Mathf.PI * .5f), 1, 1); shadows[incoming].color = new Color(.19f, .12f, .06f, .30f * (1 - a)); yield return null; t += Time.unscaledDeltaTime; }
        ResetLeaves(); turn = null; ShowPageIndexText();
    }
    /// <summary>
    /// Null checks let this run from OnDisable even before BuildDiary has created the leaves.
    /// </summary>
    private void ResetLeaves() { for (int i = 0; i < 2; i++) { if (leaves[i]) leaves[i].localScale = Vector3.one; if (shadows[i]) shadows[i].color = Color.clear; if (scrolls[i]) scrolls[i].enabled = true; } }
}
