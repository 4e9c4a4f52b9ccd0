/*
 * Presents the game's story on a full-screen overlay, either as a built-at-runtime paper notebook
 * or as a legacy click-through sequence of prefab panels. StartGameBeginStory and
 * StartBaseDestroyedStory both set the page window and finish callback, then call BuildNotebook.
 * After that, Update reads clicks and either turns a page or finishes. Page turns and fades share
 * the turningPage, ending and acceptAfter fields so input is ignored while an animation runs. When
 * the notebook is not active, Update instead advances thisStoryStep, showing or hiding entries of
 * storyContentList by index.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StoryCanvas : MonoBehaviour
{


    public enum StoryStep
    {

        A, B, C, D, End,     // 游戏开始剧情
        E, F, G,             // 基地控制器损坏剧情
        BaseDestroyStoryEnd, // 基地控制器损坏剧情结束 StoryEnd
    }


    public StoryStep thisStoryStep;
    public List<StoryContainer> storyContentList;
    public Text storyContentText;
    public Image bgImage;

    /// <summary>
    /// notebookPageCount defaults to 4 pages for the intro, and firstStoryPage offsets page numbers
    /// into storyContentList and the title arrays.
    /// </summary>
    bool notebookMode, ending, turningPage, aftermath;
    int firstStoryPage, notebookPage, notebookPageCount = 4;
    RectTransform paper, turningSheet, illustration;
    Text noteTitle, noteBody, noteNumber, noteFooter;
    Image pageShadow;
    CanvasGroup paperGroup;
    Sequence pageTurn;
    Font notebookFont;
    /// <summary>
    /// An unscaled-time threshold before which clicks are ignored, so one click can't skip a page
    /// that is still appearing.
    /// </summary>
    float acceptAfter;
    System.Action onIntroductionFinished;

    /// <summary>
    /// Both simplified and traditional Chinese use the Chinese strings; every other language falls
    /// back to English.
    /// </summary>
    bool Chinese => LocalizationManager.Instance.CurrentLang == Lang.zh ||
                    LocalizationManager.Instance.CurrentLang == Lang.zhTW;

    /// <summary>
    /// Turns this canvas into a black, full-screen overlay drawn above other canvases with sorting
    /// order 6000. Because the image is a raycast target, it swallows clicks meant for UI
    /// underneath. Setting it as the first sibling keeps it behind the notebook and text.
    /// </summary>
    void OpaqueBackground()
    {
        var canvas = GetComponent<Canvas>();
        if (canvas) { canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 6000; }
        if (!bgImage) return;
        bgImage.DOKill(false);
        bgImage.sprite = null;
        bgImage.color = Color.black;
        bgImage.raycastTarget = true;
        var r = bgImage.rectTransform;
        r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
        r.offsetMin = r.offsetMax = Vector2.zero;
        r.localScale = Vector3.one;
        r.SetAsFirstSibling();
    }

    /// <summary>
    /// Builds a non-clickable colored rectangle under any parent; it serves for the paper, rules,
    /// shading and icons.
    /// </summary>
    Image NotebookBlock(Transform parent, string name, Vector2 pos, Vector2 size, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        var r = (RectTransform)go.transform;
        r.anchoredPosition = pos; r.sizeDelta = size;
        var image = go.GetComponent<Image>();
        image.color = color; image.raycastTarget = false;
        return image;
    }

    /// <summary>
    /// Unlike NotebookBlock, the text is always parented to paper and uses notebookFont, so both
    /// must be set first.
    /// </summary>
    Text NotebookText(string name, Vector2 pos, Vector2 size, int fontSize, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(paper, false);
        var r = (RectTransform)go.transform;
        r.anchoredPosition = pos; r.sizeDelta = size;
        var text = go.GetComponent<Text>();
        text.font = notebookFont; text.fontSize = fontSize;
        text.color = color; text.raycastTarget = false;
        text.alignment = TextAnchor.MiddleLeft;
        return text;
    }

    /// <summary>
    /// Order matters here. The font is read before any NotebookText call, and the title, body and
    /// illustration objects must exist before ShowNotebookPage(0) fills them.
    /// </summary>
    void BuildNotebook()
    {
        notebookMode = true;
        OpaqueBackground();
        notebookFont = storyContentText.font;
        storyContentText.DOKill(false);
        storyContentText.gameObject.SetActive(false);
        foreach (var item in storyContentList)
            if (item && item.storyContainer) item.storyContainer.SetActive(false);

        paper = NotebookBlock(transform, "Field notebook", Vector2.zero, new Vector2(1080, 660), new Color(.94f, .92f, .86f)).rectTransform;
        paperGroup = paper.gameObject.AddComponent<CanvasGroup>();
        var ink = new Color(.16f, .19f, .19f);
        var quiet = new Color(.42f, .44f, .4f);
        NotebookBlock(paper, "Binding", new Vector2(-472, 0), new Vector2(2, 590), new Color(.65f, .32f, .27f, .45f));
        // Y runs -200, -154 … 168, giving nine faint ruled lines.
        for (int y = -200; y <= 170; y += 46) NotebookBlock(paper, "Ruling", new Vector2(0, y), new Vector2(970, 1), new Color(.25f, .31f, .28f, .08f));
        NotebookText("Notebook label", new Vector2(40, 280), new Vector2(930, 35), 19, quiet).text = Chinese ? "前哨站 4 / 探索笔记" : "OUTPOST 4 / FIELD NOTES";
        NotebookBlock(paper, "Header rule", new Vector2(15, 248), new Vector2(930, 2), new Color(.25f, .31f, .28f, .3f));
        noteNumber = NotebookText("Page number", new Vector2(345, 278), new Vector2(250, 35), 19, quiet);
        noteNumber.alignment = TextAnchor.MiddleRight;
        noteTitle = NotebookText("Title", new Vector2(130, 193), new Vector2(680, 66), 36, ink);
        noteBody = NotebookText("Story", new Vector2(200, 8), new Vector2(540, 270), 32, ink);
        noteBody.resizeTextForBestFit = true; noteBody.resizeTextMinSize = 22; noteBody.resizeTextMaxSize = 32;
        noteBody.lineSpacing = 1.25f;
        illustration = NotebookBlock(paper, "Game specimen", new Vector2(-280, 8), new Vector2(230, 260), new Color(.88f, .87f, .81f)).rectTransform;
        noteFooter = NotebookText("Continue", new Vector2(45, -278), new Vector2(900, 40), 19, quiet);
        // The paper is scaled before its first fade-in so it never appears at the wrong size.
        ResizeNotebook();
        ShowNotebookPage(0);
        paperGroup.alpha = 0;
        // SetUpdate(true) runs the fade on unscaled time, so it still plays if the game's
        // timeScale is 0.
        paperGroup.DOFade(1, .55f).SetEase(Ease.OutCubic).SetUpdate(true).SetLink(gameObject);
        // This overrides the 0.3 s delay set by ShowNotebookPage, so input waits for the whole
        // fade.
        acceptAfter = Time.unscaledTime + .55f;
    }

    void ResizeNotebook()
    {
        if (!paper) return;
        var sheet = (RectTransform)transform;
        float w = sheet.rect.width, h = sheet.rect.height;
        if (w <= 0 || h <= 0) { Canvas.ForceUpdateCanvases(); w = sheet.rect.width; h = sheet.rect.height; }
        // Fits the 1080×660 paper plus margin (1160×740) into the canvas without ever enlarging
        // it. For example, 960×540 gives min(0.83, 0.73) = 0.73, while 1920×1080 stays at 1.
        paper.localScale = Vector3.one * Mathf.Min(1, Mathf.Min(w / 1160, h / 740));
        if (turningSheet)
        {
            turningSheet.localScale = paper.localScale;
            // The turning sheet's pivot is its left edge, so it is shifted left by half the scaled
            // paper width to sit exactly over the paper.
            turningSheet.anchoredPosition = new Vector2(-540 * paper.localScale.x, 0);
        }
    }

    /// <summary>
    /// Chooses an icon by the absolute story index: 0 is a level icon, 1, 5 and 6 use the base
    /// branch icon, and 2 uses the first mining sub-branch. Every other index falls through to the
    /// walker monster's first level sprite, and so does 2 when the mining branch has no
    /// sub-branches.
    /// </summary>
    Sprite NotebookSprite(int page)
    {
        if (page == 5 || page == 6)
        {
            var iceBase = Resources.Load<UpgradeBranchDataSO>("UpgradeBranchs/00 base");
            return iceBase ? iceBase.iconSprite : null;
        }
        if (page == 0)
        {
            var level = Resources.Load<LevelDataSO>("levelDataSOs/formalLevels/endless level 01");
            return level ? level.levelIcon : null;
        }
        if (page == 1)
        {
            var tree = Resources.Load<UpgradeBranchDataSO>("UpgradeBranchs/00 base");
            return tree ? tree.iconSprite : null;
        }
        if (page == 2)
        {
            var branch = Resources.Load<UpgradeBranchDataSO>("UpgradeBranchs/00 mining");
            if (branch && branch.upgradeBranches.Length > 0) return branch.upgradeBranches[0].upgradeBranchIcon;
        }
        var monster = Resources.Load<Monster>("Prefab/monster/monsterWalker");
        return monster ? monster.levelDatas[0].sprite : null;
    }

    void ShowNotebookPage(int page)
    {
        notebookPage = page;
        acceptAfter = Time.unscaledTime + .3f;
        string[] zh = { "更远的星球", "建立前哨", "自动化作业", "未知的信号", "危机降临", "撤离记录", "再次出发" };
        string[] en = { "DISTANT WORLDS", "THE OUTPOST", "AUTOMATION", "THE UNKNOWN", "FIRST CONTACT", "EVACUATION", "A NEW BEGINNING" };
        // Converts a page number to a story index. For example, the base-destroyed story, with
        // offset 4, shows page 0 as entry 4, titled "FIRST CONTACT".
        int actual = firstStoryPage + page;
        // For example, page 0 gives "01  DISTANT WORLDS" and a counter of "01 / 04".
        noteTitle.text = (page + 1).ToString("00") + "  " + (Chinese ? zh : en)[actual];
        noteTitle.resizeTextForBestFit = true; noteTitle.resizeTextMinSize = 26; noteTitle.resizeTextMaxSize = 36;
        noteNumber.text = (page + 1).ToString("00") + " / " + notebookPageCount.ToString("00");
        noteBody.text = LocalizationManager.Instance.Get(storyContentList[actual].storyContentStringKey);
        // The final page's footer tells the player that a click ends the notes, with different
        // wording for the aftermath story.
        bool last = page == notebookPageCount - 1;
        noteFooter.text = Chinese ? (last ? (aftermath ? "记录结束  /  点击返回太空" : "记录结束  /  点击开始") : "点击翻到下一页  →")
            : (last ? (aftermath ? "END OF NOTES / RETURN TO SPACE" : "END OF NOTES / CLICK TO BEGIN") : "CLICK TO TURN THE PAGE  →");
        foreach (Transform child in illustration)
        {
            child.gameObject.SetActive(false);
            // Destroy only takes effect at the end of the frame, so the old icon is hidden first
            // to avoid showing two icons for a frame.
            Destroy(child.gameObject);
        }
        var sprite = NotebookSprite(actual);
        if (sprite)
        {
            var icon = NotebookBlock(illustration, "Existing game icon", new Vector2(0, 12), new Vector2(156, 156), Color.white);
            icon.sprite = sprite;
            icon.preserveAspect = true;
        }
        NotebookBlock(illustration, "Specimen underline", new Vector2(0, -93), new Vector2(130, 2), new Color(.33f, .38f, .33f, .35f));
        if (AudioManager.instance) AudioManager.instance.PlayClip("switch4");
    }

    /// <summary>
    /// The page is cloned before ShowNotebookPage rewrites it. The clone holds the old page and,
    /// added as the last sibling, lies on top, swinging around its left edge to -90° on Y until it
    /// stands edge-on. Meanwhile its fold darkens, and a shadow over the new page fades from 0.22
    /// to nothing.
    /// </summary>
    void TurnNotebookPage()
    {
        if (turningPage || ending) return;
        turningPage = true;
        // Stops any running fade and forces full opacity so the clone is not copied
        // half-transparent.
        paperGroup.DOKill(false);
        paperGroup.alpha = 1;
        turningSheet = Instantiate(paper, transform, false);
        turningSheet.name = "Turning notebook page";
        turningSheet.pivot = new Vector2(0, .5f);
        turningSheet.anchoredPosition = new Vector2(-540 * paper.localScale.x, 0);
        var foldShading = NotebookBlock(turningSheet, "Page fold shading", Vector2.zero, new Vector2(1080, 660), new Color(.16f, .13f, .09f, 0));
        ShowNotebookPage(notebookPage + 1);
        pageShadow = NotebookBlock(paper, "Turning page shadow", Vector2.zero, new Vector2(1080, 660), new Color(.12f, .1f, .07f, .22f));
        pageTurn = DOTween.Sequence().SetUpdate(true);
        pageTurn.Append(turningSheet.DOLocalRotate(new Vector3(0, -90, 0), .72f).SetEase(Ease.InOutCubic));
        pageTurn.Join(foldShading.DOFade(.16f, .72f).SetEase(Ease.InOutCubic));
        pageTurn.Join(pageShadow.DOFade(0, .72f).SetEase(Ease.InOutCubic));
        // When the turn ends, the temporary objects are removed and input is reopened after a
        // short 0.12 s pause.
        pageTurn.OnComplete(() => { Destroy(turningSheet.gameObject); turningSheet = null; Destroy(pageShadow.gameObject); pageShadow = null; turningPage = false; acceptAfter = Time.unscaledTime + .12f; });
    }

    void FinishNotebook()
    {
        if (ending) return;
        ending = true;
        paperGroup.DOKill(false);
        // The ending flag blocks a second finish, and the coroutine only starts once the paper has
        // fully faded out.
        paperGroup.DOFade(0, .5f).SetEase(Ease.InOutCubic).SetUpdate(true).SetLink(gameObject).OnComplete(() => StartCoroutine(EnterPlanetAfterNotebook()));
    }

    /// <summary>
    /// The callback is cleared before it is invoked so it runs at most once. In the aftermath story
    /// the callback restarts the game and the coroutine stops there. Otherwise the black background
    /// fades out before this canvas destroys itself.
    /// </summary>
    IEnumerator EnterPlanetAfterNotebook()
    {
        yield return null;
        var callback = onIntroductionFinished;
        onIntroductionFinished = null;
        callback?.Invoke();
        if (aftermath) yield break;
        yield return null;
        if (bgImage) yield return bgImage.DOFade(0f, 0.65f).SetEase(Ease.InOutCubic).SetUpdate(true).SetLink(gameObject).WaitForCompletion();
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Kills tweens without completing them, so no completion callbacks run on destroyed
        // objects.
        pageTurn?.Kill(false);
        if (bgImage) bgImage.DOKill(false);
        if (paperGroup) paperGroup.DOKill(false);
        if (storyContentText) storyContentText.DOKill(false);
    }

    private void OnEnable()
    {
        OpaqueBackground();
    }




    /// <summary>
    /// Activates the panel and types its localized text over 0.5 s on unscaled time, starting from
    /// an empty string.
    /// </summary>
    public void ShowContent(StoryContainer container)
    {
        container.storyContainer.gameObject.SetActive(true);
        storyContentText.gameObject.SetActive(true); storyContentText.text = "";
        storyContentText.DOText(LocalizationManager.Instance.Get(container.storyContentStringKey), .5f, true, ScrambleMode.None).SetUpdate(true);
        AudioManager.instance.PlayClip("switch4");
    }
    public void HideContent(StoryContainer container) { container.storyContainer.gameObject.SetActive(false); }

    void Start() { OpaqueBackground(); }
    void FirstStep()
    {
        ShowContent(storyContentList[0]);
        thisStoryStep = StoryStep.B;
    }

    void Update()
    {
        // In notebook mode, the canvas is rescaled every frame to follow screen-size changes, and
        // the legacy step machine below never runs.
        if (notebookMode)
        {
            ResizeNotebook();
            if (!ending && !turningPage && Time.unscaledTime >= acceptAfter &&
                (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)))
            {
                // Clicks on every page but the last turn the page, and a click on the last page
                // finishes the notebook.
                if (notebookPage < notebookPageCount - 1) TurnNotebookPage(); else FinishNotebook();
            }
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            switch (thisStoryStep)
            {
                case StoryStep.A:
                    ShowContent(storyContentList[0]);
                    thisStoryStep = StoryStep.B;
                    break;
                case StoryStep.B:
                    ShowContent(storyContentList[1]);
                    thisStoryStep = StoryStep.C;
                    break;
                case StoryStep.C:
                    HideContent(storyContentList[0]);
                    HideContent(storyContentList[1]);
                    ShowContent(storyContentList[2]);
                    thisStoryStep = StoryStep.D;
                    break;
                case StoryStep.D:
                    ShowContent(storyContentList[3]);
                    thisStoryStep = StoryStep.End;
                    break;
                case StoryStep.End:
                    // The canvas is destroyed 0.5 s later, while the background shrinks to nothing
                    // over 0.15 s.
                    Destroy(gameObject, 0.5f);
                    bgImage.transform.DOScale(0f, .15f).SetUpdate(true);
                    break;
                case StoryStep.E:
                    ShowContent(storyContentList[5]);
                    thisStoryStep = StoryStep.F;
                    break;
                case StoryStep.F:
                    ShowContent(storyContentList[6]);
                    thisStoryStep = StoryStep.G;
                    HideContent(storyContentList[4]);
                    HideContent(storyContentList[5]);
                    break;
                case StoryStep.G:
                    // The final step of the base-destroyed sequence restarts the game instead of
                    // closing the canvas.
                    GameManager.instance.RestartGame();
                    break;
            }
        }

    }
    public static StoryCanvas NewStoryCanvas()
    {
        // Loads the story canvas prefab from Resources and returns a fresh instance.
        return Instantiate(Resources.Load<StoryCanvas>("Prefab/ui/storyCanvas"));
    }

    public void StartGameBeginStory(System.Action onFinished = null)
    {
        onIntroductionFinished = onFinished;
        BuildNotebook();
    }
    /// <summary>
    /// The fields must be set before BuildNotebook, because it immediately shows page 0 with them:
    /// three pages, story entries 4–6, ending in a game restart.
    /// </summary>
    public void StartBaseDestroyedStory()
    {
        aftermath = true;
        firstStoryPage = 4;
        notebookPageCount = 3;
        onIntroductionFinished = () => GameManager.instance.RestartGame();
        BuildNotebook();
    }

    IEnumerator ShowStoryStepDelayIE(int storyContentIndex, StoryStep _targetStoryStep)
    {
        // Waits one real-time second, unaffected by timeScale, before showing the entry and moving
        // to the target step.
        yield return new WaitForSecondsRealtime(1f);
        ShowContent(storyContentList[storyContentIndex]);
        thisStoryStep = _targetStoryStep;
    }
}
