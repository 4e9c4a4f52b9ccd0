using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UpgradePanel : MonoBehaviour
{
    public static UpgradePanel instance;

    [Range(0.7f, 1f)]
    public float compactScale = 1f;
    Tween detailMotion;
    int pageDirection = 1;

    //标记
    public UpgradePageMark pageMarkPrefab;
    public List<UpgradePageMark> markList;
    public float markDistance = 200;

    //分支容器
    public UpgradeDataContainer containerPrefab;
    public List<UpgradeDataContainer> containerList;
    public float containerDistance = 150;

    public UpgradeBranchDataSO currentUpgradeBranchDataSO;

    public Image containersBgImage;

    //显示和隐藏详细按钮
    //是否隐藏
    public bool hideUpgradeDetail;
    public Button showOrHideDetailButton;

    private void Awake()
    {
        // Only the last panel to wake is reachable through instance.
        instance = this;
        RefreshShowOrHideUpgradeDetailButton();
    }

    public void Start()
    {
        UpgradePanelMotion motion = GetComponent<UpgradePanelMotion>();
        if (!motion) motion = gameObject.AddComponent<UpgradePanelMotion>();
        motion.Configure(compactScale);
        RefreshPanel();
    }

    void OnEnable()
    {
        // Subscribing in OnEnable and removing in OnDisable keeps one handler per enabled panel,
        // and a destroyed panel gets no language events.
        LocalizationManager.Instance.OnLanguageChanged += RefreshPanel;
    }

    public void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= RefreshPanel;
    }


    //的的刷新，包括生产容器，显示标记
    public void RefreshPanel()
    {

        //不显示标记
        pageMarkPrefab.gameObject.SetActive(false);

        //不显示容器
        containerPrefab.gameObject.SetActive(false);

        //生成标记
        SpawnPageMarks();


        //显示大页面(第一个)(显示容器)
        if (TempDataManager.instance.currentUpgradeBranchDataSO)
        {
            //切换回上次的
            currentUpgradeBranchDataSO = TempDataManager.instance.currentUpgradeBranchDataSO;
        }
        else if (UpgradeManager.instance.currentGotBranchDataSOsList.Count > 0)
        {
            currentUpgradeBranchDataSO = UpgradeManager.instance.currentGotBranchDataSOsList[0];
        }

        // ShowBranch runs before ShowPageMarks so the selected mark matches the branch now shown.
        ShowBranch();

        ShowPageMarks();

        // The detail button is reset again 0.25 s later so the layout has settled first; Invoke
        // still fires while the game is paused because it is not tied to timeScale, so a timeScale
        // of zero does not stop it.
        Invoke(nameof(FixShowOrHideDetailButtonPos), 0.25f);
    }

    void FixShowOrHideDetailButtonPos()
    {
        RefreshShowOrHideUpgradeDetailButton();
    }

    //生产标记
    void SpawnPageMarks()
    {
        //先显示,再设置大小
        //获取HorizontalLayoutGroup给下面的组件设置大小

        //首先砍掉之前的走人
        foreach(var mark in markList)
        {
            if (mark)
            {
                mark.gameObject.SetActive(false);
                // The mark is deactivated before Destroy because Destroy only takes effect at the
                // end of the frame, and the layout would still count it until then.
                Destroy(mark.gameObject);
            }
        }
        //申请新空间
        markList = new List<UpgradePageMark>();
        //生产标记
        foreach (var upgradeBranch in UpgradeManager.instance.currentGotBranchDataSOsList)
        {
            // Clones go under the prefab's parent so the same layout group arranges them; the
            // prefab itself stays hidden and is only a template.
            UpgradePageMark mark = Instantiate(pageMarkPrefab, pageMarkPrefab.transform.parent);
            mark.SetUpgradeBrancgDataSO(upgradeBranch);
            mark.gameObject.SetActive(true);
            markList.Add(mark);
        }
        // Marks are sized only after they are spawned and active, so the layout group picks up the
        // final sizes.
        var parentLayout = pageMarkPrefab.transform.parent.GetComponent<HorizontalLayoutGroup>();
        if (parentLayout)
        {
            // The spacing set here must stay equal to the 14 used in the width formula below, or
            // the row overflows 1500.
            parentLayout.spacing = 14;
        }

        // Each mark is at most 200 wide and the row fits 1500 with 14 spacing; e.g. 10 marks give
        // (1500 - 126) / 10 = 137.4. Max(1, ...) avoids dividing by zero when no branch is
        // unlocked.
        float markWidth = Mathf.Min(200, (1500 - 14 * Mathf.Max(0, markList.Count - 1)) / Mathf.Max(1, markList.Count));
        Vector2 markSize = new Vector2(markWidth, 100);
        foreach (var mark in markList)
        {
            mark.GetComponent<RectTransform>().sizeDelta = markSize;
        }


    }

    //调整位置
    void SortPageMarks()
    {
        float beginPosOff = -(markList.Count - 1) * 0.5f * markDistance;
        for (int i = 0; i < markList.Count; i++)
        {
            markList[i].transform.localPosition += new Vector3(beginPosOff + i * markDistance, 0, 0);
        }
    }

    //显示分支
    public void ShowBranch()
    {
        //把老家伙砍了
        foreach(var upgradeContainer in containerList)
        {
            if (upgradeContainer)
            {
                upgradeContainer.gameObject.SetActive(false);
                Destroy(upgradeContainer.gameObject);
            }
        }

        //申请新空间
        containerList = new List<UpgradeDataContainer>();

        // Old cards are always cleared first, so a null branch leaves the panel empty.
        if(currentUpgradeBranchDataSO == null)
        {
            return;
        }

        //生产容器
        foreach (UpgradeBranch upgradeBranch in currentUpgradeBranchDataSO.upgradeBranches)
        {
            // Hidden branches get no card, so they also add nothing to the background width.
            if (!upgradeBranch.hide)
            {
                UpgradeDataContainer container = Instantiate(containerPrefab, containerPrefab.transform.parent);
                container.gameObject.SetActive(true);
                container.SetBranch(upgradeBranch);
                containerList.Add(container);
            }
        }

        //排列容器(排列是父容器干的事)
        SortContainers();

        // 强制布局刷新
        Canvas.ForceUpdateCanvases();

        FitContainersBg();

        for (int index = 0; index < containerList.Count; index++)
        {
            UpgradeCardFeedback.For(containerList[index]).Enter(index, pageDirection);
        }
    }

    void FitContainersBg()
    {
        if (!containersBgImage) return;

        RectTransform bgRect = containersBgImage.rectTransform;
        int cardCount = containerList.Count;
        // With no cards the background is hidden and its size is left as it was.
        containersBgImage.enabled = cardCount > 0;
        if (cardCount == 0) return;

        float cardWidth = 0f;
        foreach (var container in containerList) if (container) cardWidth = Mathf.Max(cardWidth, ((RectTransform)container.transform).rect.width);
        // If no card has a width yet, the prefab's width is used instead.
        if (cardWidth <= 0f) cardWidth = ((RectTransform)containerPrefab.transform).rect.width;

        var parentLayout = containerPrefab.transform.parent.GetComponent<HorizontalLayoutGroup>();
        float spacing = parentLayout ? parentLayout.spacing : 0f;

        const float padding = 32f;
        const float maxHeight = 350f;
        // Width is cards plus gaps plus padding; e.g. 3 cards of 300 with 20 spacing give 900 + 40
        // + 32 = 972. Height is fixed at 350.
        bgRect.sizeDelta = new Vector2(cardCount * cardWidth + (cardCount - 1) * spacing + padding, maxHeight);
    }

    //调整分支位置
    void SortContainers()
    {
        //竖着摆:
        for (int i = 0; i < containerList.Count; i++)
        {
            // Each card moves containerDistance lower than the one before, in world space, on top
            // of where the layout put it.
            containerList[i].transform.position += new Vector3(0, i, 0) * -containerDistance;
        }
    }

    public void SetUpgradeBranch(UpgradeBranchDataSO upgradeBranchDataSO)
    {
        // Choosing the branch already shown does nothing, so the cards are not rebuilt and the
        // enter motion does not replay.
        if (currentUpgradeBranchDataSO == upgradeBranchDataSO)
        {
            return;
        }

        int currentMarkIndex = markList.FindIndex(mark => mark.currentUpgradeBranchDataSO == currentUpgradeBranchDataSO);
        int targetMarkIndex = markList.FindIndex(mark => mark.currentUpgradeBranchDataSO == upgradeBranchDataSO);
        // The direction is +1 when moving right or to the same index and -1 when moving left; the
        // card enter motion reads it. A branch with no mark gives index -1, so it counts as a move
        // to the left.
        pageDirection = targetMarkIndex >= currentMarkIndex ? 1 : -1;

        currentUpgradeBranchDataSO = upgradeBranchDataSO;
        ShowBranch();
        // The choice is stored so the next RefreshPanel reopens this branch.
        TempDataManager.instance.currentUpgradeBranchDataSO = upgradeBranchDataSO;

        ShowPageMarks();
    }

    public void CloseButtonClick()
    {
        // The panel is destroyed, not hidden, so reopening it builds a new one and reads the last
        // branch from TempDataManager.
        Destroy(gameObject);
        GameManager.instance.GameUnPause();
    }

    //购买升级
    public void BuyUpgrade()
    {
        //为了刷新1.
        //直接让每个容器刷新即可
        foreach(var container in containerList)
        {
            container.ShowContainer();
        }
    }

    public void RefreshContainers()
    {
        foreach (var container in containerList)
        {
            container.ShowContainer();
        }
    }

    //显示标记：just文字放大
    public void ShowPageMarks()
    {
        foreach (var mark in markList)
        {
            var markImage = mark.GetComponent<Image>();
            // Running tweens on the mark image are stopped so they do not override the new
            // selected state.
            if (markImage) markImage.DOKill();
            mark.SetSelected(mark.currentUpgradeBranchDataSO == currentUpgradeBranchDataSO);
        }

    }

    public void ShowOrHideUpgradeDetailButtonClick()
    {
        RefreshShowOrHideUpgradeDetailButton();
    }

    void RefreshShowOrHideUpgradeDetailButton()
    {
        // This always shows the detail and puts the panel at y = 0, whatever hideUpgradeDetail
        // held before.
        hideUpgradeDetail = false;
        detailMotion?.Kill();
        var position = transform.localPosition;
        position.y = 0;
        transform.localPosition = position;
        if (showOrHideDetailButton) showOrHideDetailButton.gameObject.SetActive(false);
    }

}
