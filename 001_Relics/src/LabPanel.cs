/*
 * Drives the laboratory screen. On Start it adds any missing ore-research and endless-unlock nodes
 * to the upgrade tree, then builds the base-choice cards, selects the saved base, shows the
 * current page and builds the generated tech-tree layout. Update sends pointer, wheel and pinch
 * input to that layout, or, when there is none, pans and scales upgradeTreeRoot directly, but
 * first gives way to the reset overlay, the stone-counter scroll and the level-up reward panel.
 * HasAffordableUpgrade reports whether anything on the page can be bought. Spending diamonds and
 * choosing a base both write the save file straight away through GameFileManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class LabPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; each LabPanel that awakens overwrites it.
    /// </summary>
    public static LabPanel instance;

    public enum PageType
    {
        Device,Base
    }

    /// <summary>
    /// Zoom factor, changed in steps of 0.1 by ViewIn and ViewOut. It is clamped to 0.2–2 only when
    /// no generated tech tree exists; otherwise the raw value is passed to SetZoom.
    /// </summary>
    public float panelSize=1;

    /// <summary>
    /// Loaded on the first HasAffordableUpgrade call, and null until then. Slots 0–3 hold the four
    /// extra ore nodes in chain order; slot 4 holds the endless-mode unlock.
    /// </summary>
    LabUpgradaDataSO[] reminderExtraResearch;
    LabUpgradaDataSO reminderOrePrerequisite;
    LabUpgradaDataSO reminderEndlessPrerequisite;
    LabTechTreeLayout techTree;
    /// <summary>
    /// The shake tween that is running, or null. positionBeforeImpact is the rest position it must
    /// return the page to.
    /// </summary>
    Tween upgradeImpact;
    Vector2 positionBeforeImpact;

    /// <summary>
    /// Returns true at the first research found purchasable. It checks retrofit research, then
    /// every active, loaded container with its root container's data as the prerequisite, then the
    /// cached ore chain and the endless unlock, whose containers may be hidden.
    /// </summary>
    public bool HasAffordableUpgrade()
    {
        if(BaseRetrofitResearch.HasAffordableResearch()) return true;

        foreach(var upgradeContainer in GetComponentsInChildren<LabUpgradeContainer>(true))
        {
            // The template prefab is skipped. The include-inactive search also finds inactive
            // containers, so activeSelf narrows the check to shown nodes.
            if(upgradeContainer!=containerPrefab && upgradeContainer.gameObject.activeSelf && upgradeContainer.labUpgradeDataSO)
            {
                if(LabUpgradeAvailability.CanPurchase(upgradeContainer.labUpgradeDataSO,
                    upgradeContainer.rootContainer ? upgradeContainer.rootContainer.labUpgradeDataSO : null)) return true;
            }
        }

        // These ask the same active-tree predicate the LabPanel uses, rather
        // than requiring every hidden container to be realized.  That catches
        // ore research ready beneath a setup node that is currently hidden.
        if(reminderExtraResearch==null)
        {
            reminderExtraResearch=new LabUpgradaDataSO[5];
            // The paths must match the ones in CompleteOreResearchBranch. For index 0 the path is
            // "LabUpgradeDataSOs/mining/part 7/04 star ore count additional count star".
            string[] oreKeys={"star","meat","ear","pyramind"};
            for(int index=0;index<oreKeys.Length;index++)
            {
                reminderExtraResearch[index]=Resources.Load<LabUpgradaDataSO>(string.Format(
                    "LabUpgradeDataSOs/mining/part {0}/04 {1} ore count additional count {2}",index+7,oreKeys[index],oreKeys[index]));
            }
            reminderExtraResearch[4]=Resources.Load<LabUpgradaDataSO>("LabUpgradeDataSOs/mining/Endless mode unlock");
            reminderEndlessPrerequisite=Resources.Load<LabUpgradaDataSO>("LabUpgradeDataSOs/base/05 wooden");
            // This search runs only once, inside the lazy-load block. If no multiplier node is
            // active at that moment, reminderOrePrerequisite stays null for the panel's lifetime.
            foreach(var upgradeContainer in GetComponentsInChildren<LabUpgradeContainer>(true))
            {
                if(upgradeContainer.gameObject.activeSelf && upgradeContainer.labUpgradeDataSO &&
                   upgradeContainer.labUpgradeDataSO.thisUpgradeDataType==LabUpgradaDataSO.UpgradeDataType.pinkOreCountAdditionalMultiplier)
                {
                    // The first active pink-ore multiplier node is the head of the ore chain; if
                    // none exists only the first ore check below is skipped.
                    reminderOrePrerequisite=upgradeContainer.labUpgradeDataSO;
                    break;
                }
            }
        }
        // The chain is: ore slot 0 needs the multiplier head, and slot i needs slot i-1.
        LabUpgradaDataSO previous=reminderOrePrerequisite;
        for(int index=0;index<4;index++)
        {
            // A null predecessor stops only that step's check; the loop still moves on, so a break
            // in the chain skips just the check of the node after it.
            if(previous && LabUpgradeAvailability.CanPurchase(reminderExtraResearch[index],previous)) return true;
            previous=reminderExtraResearch[index];
        }
        // The endless unlock is checked only if the base node asset loaded; otherwise the result
        // is false.
        return reminderEndlessPrerequisite && LabUpgradeAvailability.CanPurchase(reminderExtraResearch[4],reminderEndlessPrerequisite);
    }

    // The laboratory page shakes in its own coordinate space.
    // Repeated purchases simply replace the prior out-and-back tween.
    public void PlayUpgradeImpact(bool completed)
    {
        // An inactive panel neither shakes nor forwards the shake to the camera.
        if(!isActiveAndEnabled) return;
        // Stopping first restores the rest position, so a new shake starts from rest instead of a
        // mid-shake offset.
        StopUpgradeImpact();
        var rect=(RectTransform)transform;
        positionBeforeImpact=rect.anchoredPosition;
        // A completed upgrade shakes for 0.28 s with strength 8 and vibrato 14; other purchases
        // use 0.18 s, 4 and 10. Randomness is 65, with no snapping and with fade-out.
        // SetUpdate(true) runs it on unscaled time, so it still plays while timeScale is 0.
        upgradeImpact=rect.DOShakeAnchorPos(completed?0.28f:0.18f,completed?8f:4f,completed?14:10,65f,false,true)
            .SetUpdate(true).OnComplete(()=>
            {
                // Snaps back to the recorded position and clears the handle, so a later
                // StopUpgradeImpact does nothing.
                rect.anchoredPosition=positionBeforeImpact;
                upgradeImpact=null;
            });
        if(MainCam.instance) MainCam.instance.LaboratoryUpgradeShake(completed);
    }
    void StopUpgradeImpact()
    {
        if(upgradeImpact==null) return;
        // Kill(false) does not complete the tween, so OnComplete never runs; that is why the
        // position is restored by hand below.
        upgradeImpact.Kill(false);
        upgradeImpact=null;
        ((RectTransform)transform).anchoredPosition=positionBeforeImpact;
    }
    /// <summary>
    /// Without this, disabling the panel mid-shake would leave the page at an offset position.
    /// </summary>
    void OnDisable() { StopUpgradeImpact(); }

    void Awake()
    {
        instance=this;
    }
    private void Start()
    {
        CompleteOreResearchBranch();
        BaseRetrofitResearch.Attach(this);
        SpawnBaseChooseContainers();

        // A local copy of the saved count; SpentDiamond writes it back.
        diamondCount=GameFileManager.instance.currentGameFile.diamondCount;
        ShowDiamondCountPanel();
        ShowChooseBaseContainer();

        ShowPanel();
        ShowPanel();
        HideUpgradeBuyPanel();

        diamondPanel.gameObject.SetActive(true);
        closeButton.gameObject.SetActive(true);
        // techTree is still null during the ShowPanel calls above, so their Refresh step is
        // skipped.
        techTree=LabTechTreeLayout.Build(this);
        // Added only when missing, so a second Start never stacks duplicate reset panels.
        if(!GetComponent<LabResetPanel>()) gameObject.AddComponent<LabResetPanel>();
    }

    // Attaches the four extra ore research nodes and the endless-mode unlock
    // to the tree when the prefab does not already contain them.
    void CompleteOreResearchBranch()
    {
        // This snapshot is taken before any cloning, so the existence checks below match only
        // nodes already in the tree.
        var containers=upgradeTreeRoot.GetComponentsInChildren<LabUpgradeContainer>(true);
        LabUpgradeContainer branch=null;
        foreach(var container in containers)
        {
            if(container.labUpgradeDataSO && container.labUpgradeDataSO.thisUpgradeDataType==
               LabUpgradaDataSO.UpgradeDataType.pinkOreCountAdditionalMultiplier && container.gameObject.activeSelf)
            {
                // The first active pink-ore multiplier node serves as the clone template and as
                // the head of the ore chain.
                branch=container;
                break;
            }
        }
        // Without that head, nothing is attached, including the endless unlock.
        if(!branch) return;

        // New children are instantiated beneath an inactive staging parent, so
        // they do not awaken before they are configured and moved into the tree.
        var spawnParent=new GameObject("Ore research staging");
        spawnParent.SetActive(false);
        // Tracks the tail of the chain; each new node's rootContainer is the node before it.
        LabUpgradeContainer parent=branch;
        string[] keys={"star","meat","ear","pyramind"};
        for(int index=0;index<keys.Length;index++)
        {
            string key=keys[index];
            string path=string.Format("LabUpgradeDataSOs/mining/part {0}/04 {1} ore count additional count {2}",
                index+7,key,key);
            var data=Resources.Load<LabUpgradaDataSO>(path);
            if(!data)
            {
                Debug.LogError("Missing ore research: "+key);
                // A missing asset ends the ore chain, so later ore nodes are not added, but the
                // endless unlock is still processed.
                break;
            }

            LabUpgradeContainer existing=null;
            foreach(var container in containers)
            {
                if(container.labUpgradeDataSO==data)
                {
                    existing=container;
                    break;
                }
            }
            // A node already in the tree becomes the new tail, so clones attach after it instead
            // of duplicating it.
            if(existing)
            {
                parent=existing;
                continue;
            }

            // The clone copies all of the branch's fields, so the lines below reset its links,
            // level and flags.
            var child=Instantiate(branch,spawnParent.transform);
            child.gameObject.SetActive(false);
            child.name=data.name;
            child.labUpgradeDataSO=data;
            child.rootContainer=parent;
            child.lastContainer=null;
            child.level=0;
            child.hide=true;
            child.sellOut=false;
            // A line object that lives inside the clone is destroyed; a line elsewhere only has
            // its reference cleared, so the original's line survives.
            if(child.rootLine && child.rootLine.transform.IsChildOf(child.transform)) Destroy(child.rootLine.gameObject);
            child.rootLine=null;
            // Repoints the copied outline at the clone instead of the branch it was cloned from.
            if(child.containerOutline) child.containerOutline.labUpgradeContainer=child;
            // Becomes a sibling of the branch, under the same parent.
            child.transform.SetParent(branch.transform.parent,false);
            // Each node sits 320 units right of its predecessor. For example, with the branch at
            // x=0, the new nodes land at 320, 640, 960 and 1280; an existing node shifts the
            // offsets that follow it.
            child.transform.localPosition=parent.transform.localPosition+Vector3.right*320;
            child.gameObject.SetActive(true);
            parent=child;
        }

        var endlessData=Resources.Load<LabUpgradaDataSO>("LabUpgradeDataSOs/mining/Endless mode unlock");
        if(endlessData)
        {
            bool exists=false;
            // Scans every container without breaking; any match counts.
            foreach(var container in containers) if(container.labUpgradeDataSO==endlessData) exists=true;
            if(!exists)
            {
                var baseHealthData=Resources.Load<LabUpgradaDataSO>("LabUpgradeDataSOs/base/05 wooden");
                LabUpgradeContainer baseHealth=null;
                foreach(var container in containers)
                {
                    // Requires activeInHierarchy, which is stricter than the activeSelf used for
                    // the branch.
                    if(container.labUpgradeDataSO==baseHealthData && container.gameObject.activeInHierarchy)
                    {
                        baseHealth=container;
                        break;
                    }
                }
                if(!baseHealth)
                {
                    Debug.LogError("Cannot attach endless research: final base-health node is missing.");
                    // The early exit also removes the staging object.
                    Destroy(spawnParent);
                    return;
                }
                else
                {
                var child=Instantiate(branch,spawnParent.transform);
                child.gameObject.SetActive(false);
                child.name=endlessData.name;
                child.labUpgradeDataSO=endlessData;
                child.rootContainer=baseHealth;
                child.lastContainer=null;
                child.level=0;
                child.hide=true;
                child.sellOut=false;
                if(child.rootLine && child.rootLine.transform.IsChildOf(child.transform)) Destroy(child.rootLine.gameObject);
                child.rootLine=null;
                if(child.containerOutline) child.containerOutline.labUpgradeContainer=child;
                child.transform.SetParent(branch.transform.parent,false);
                // Keep its own saved offset: it belongs beside final vitality,
                // not overlapping the ore-research chain.
                child.gameObject.SetActive(true);
                }
            }
        }
        // By now every clone has been moved out, so this destroys only the empty holder.
        Destroy(spawnParent);
    }

    private void FixedUpdate()
    {
        // Keeps the selection frame over the chosen card, matching its position and scale each
        // physics step.
        if(currentSelectedBaseContainer)
        {
            baseChooseBox.transform.position=currentSelectedBaseContainer.transform.position;
            baseChooseBox.transform.localScale=currentSelectedBaseContainer.transform.localScale;
        }

        Input.GetAxis("Mouse ScrollWheel");
    }

    Vector2 mousePos;
    Vector2 mousePosOld;
    public GameObject upgradeTreeRoot;
    public GameObject diamondPanel;
    public GameObject closeButton;
    void Update()
    {
        // The destructive reset's full brief is its own overlay, not a tech-
        // tree viewport. Execute no swipe/zoom while it covers that area.
        if(LabResetPanel.IsOpen) return;

        // A pointer over the stone counter belongs to its horizontal scroll,
        // not this zoomable tree. Cancel a drag that began or crossed there.
        var counterScroll=MoneyPanel.instance ? MoneyPanel.instance.GetComponent<SpaceOreScroll>() : null;
        // Both stored positions are reset, so the first drag frame after leaving the counter has a
        // zero delta.
        if(counterScroll && counterScroll.ContainsPointer())
        {
            if(techTree) techTree.CancelDrag();
            mousePos=mousePosOld=Input.mousePosition;
            return;
        }

        // The commander level-up reward panel is modal; leave input to it.
        if(CommanderLevelUpRewardPanel.instance) return;

        // The generated tech tree handles its own input.
        if(techTree && techTree.isActiveAndEnabled) { techTree.HandleInput(); return; }

        // A fresh press sets both positions equal, so the first held frame moves nothing.
        if(Input.GetMouseButtonDown(1)||Input.GetMouseButtonDown(0))
        {
            mousePosOld=Input.mousePosition;
            mousePos=Input.mousePosition;
        }

        if(Input.GetMouseButton(1)||Input.GetMouseButton(0))
        {
            mousePosOld=mousePos;
            mousePos=Input.mousePosition;

            Vector3 distance=mousePos-mousePosOld;

            // The pointer delta is applied 1:1 in world space; moving 12 px right moves the root
            // 12 units right.
            upgradeTreeRoot.transform.position+=distance*1;
        }

        // Any nonzero wheel value, whatever its size, gives exactly one 0.1 zoom step.
        mouseScrollWheelValue=Input.GetAxisRaw("Mouse ScrollWheel");
        if(Mathf.Abs(mouseScrollWheelValue)>0)
        {
            if(mouseScrollWheelValue>0)
            {
                ViewIn();
            }
            else
            {
                ViewOut();
            }
        }

        // The old touch positions are written only after a zoom step, so the distance change
        // builds up across frames until it passes 10 px. For example, an old distance of 200 and a
        // new one of 215 give ViewIn, and 215 becomes the new baseline.
        if(Input.touchCount==2)
        {
            // 手指可触摸了,计算双指距离缩放视野
            Touch finger0=Input.GetTouch(0);
            Touch finger1=Input.GetTouch(1);
            touchAPosNew=finger0.position;
            touchBPosNew=finger1.position;

            float distanceNew=Vector2.Distance(touchAPosNew,touchBPosNew);
            float distanceOld=Vector2.Distance(touchAPosOld,touchBPosOld);

            if(distanceNew!=distanceOld)
            {
                // A tiny distance change is sampling jitter, not a user
                // pinch; accepting it makes an idle viewport pulse. Listen
                // for a distinct zoom gesture. Fractional wheel deltas remain
                // untouched for desktop wheel control.
                if(Mathf.Abs(distanceNew-distanceOld)>10)
                {
                    if(distanceNew>distanceOld)
                    {
                        ViewIn();
                        touchAPosOld=touchAPosNew;
                        touchBPosOld=touchBPosNew;
                    }
                    else
                    {
                        ViewOut();
                        touchAPosOld=touchAPosNew;
                        touchBPosOld=touchBPosNew;
                    }
                }
            }


        }
    }

    public float mouseScrollWheelValue;

    public Vector2 touchAPosOld;
    public Vector2 touchBPosOld;

    public Vector2 touchAPosNew;
    public Vector2 touchBPosNew;

    private void ViewIn()
    {
        panelSize+=0.1f;
        UpdateView();
    }
    private void ViewOut()
    {
        panelSize+=-0.1f;
        UpdateView();
    }
    private void UpdateView()
    {
        // Once the generated tech tree exists, it owns the zoom rather than
        // reverting to the hand-tuned 1:1 zoom.
        if(techTree){techTree.SetZoom(panelSize);return;}
        // For example, at 2.0 a ViewIn gives 2.1, which is clamped back to 2.
        panelSize=Mathf.Clamp(panelSize,0.2f,2f);
        // Each zoom step starts a new 0.1 s scale tween toward the clamped size.
        upgradeTreeRoot.transform.DOScale(panelSize,0.1f);
    }

    //Container
    public LabUpgradeContainer containerPrefab;
    public List<LabUpgradeContainer> containerList;

    /// <summary>
    /// Destroys the previous clones, creates one container for each data asset not marked ban,
    /// links each container to the one before it in load order, then redraws them all.
    /// </summary>
    private void SpawnContainers()
    {
        foreach(var cl in containerList)
        {
            if(cl) Destroy(cl.gameObject);
        }

        containerList=new List<LabUpgradeContainer>();

        // The template stays hidden; only the clones are activated.
        containerPrefab.gameObject.SetActive(false);

        var allUpgradeDataSOs=Resources.LoadAll<LabUpgradaDataSO>("LabUpgradeDataSOs");
        foreach(var upgradeData in allUpgradeDataSOs)
        {
            if(upgradeData.ban)continue;

            LabUpgradeContainer c=Instantiate(containerPrefab,containerPrefab.transform.parent);
            c.gameObject.SetActive(true);
            containerList.Add(c);
            c.SetLabUpgradeDataSO(upgradeData);
        }

        // The first container's lastContainer is left as it is.
        for(int i=1;i<containerList.Count;++i)
        {
            containerList[i].lastContainer=containerList[i-1];
        }

        RefreshAllContainers();
    }

    public BaseChooseContainer baseChooseContainerPrefab;
    public List<BaseChooseContainer> baseChooseContainerList;
    public BaseChooseContainer currentSelectedBaseContainer;
    public Image baseChooseBox;

    public Text diamondCountText;
    public int diamondCount;
    public void ShowDiamondCountPanel()
    {
        // The laboratory no longer displays the diamond count.
    }
    /// <summary>
    /// Subtracts the cost and saves immediately; for example, 50 diamonds minus 20 stores 30.
    /// </summary>
    public void SpentDiamond(int _value)
    {
        diamondCount-=_value;
        GameFileManager.instance.currentGameFile.diamondCount=diamondCount;
        GameFileManager.instance.SaveGameFile();
    }

    public void RefreshAllContainers()
    {
        foreach(var upgradeContainer in containerList)
        {
            upgradeContainer.ShowContainer();
        }
    }

    /// <summary>
    /// Rebuilds the base cards, one per BaseDataSO, after hiding the template and destroying the
    /// old cards.
    /// </summary>
    private void SpawnBaseChooseContainers()
    {
        baseChooseContainerPrefab.gameObject.SetActive(false);
        foreach(var bc in baseChooseContainerList)
        {
            if(bc) Destroy(bc.gameObject);
        }

        baseChooseContainerList=new List<BaseChooseContainer>();
        var bfs=Resources.LoadAll<BaseDataSO>("BaseDataSOs");

        foreach(var bf in bfs)
        {
            BaseChooseContainer bc=Instantiate(baseChooseContainerPrefab,baseChooseContainerPrefab.transform.parent);
            bc.SetBaseDataSO(bf);
            bc.gameObject.SetActive(true);
            baseChooseContainerList.Add(bc);
        }
    }
    public void ShowChooseBaseContainer()
    {
        int currentIndex=GameFileManager.instance.currentGameFile.currentChooseBaseIndex;
        // The saved index is a baseIndex, so the card whose base carries that index is selected.
        currentSelectedBaseContainer=null;
        foreach(var bcc in baseChooseContainerList)
        {
            // If several cards share the index, the last one wins. With no match the selection
            // stays null and FixedUpdate leaves the frame where it is.
            if(bcc.baseDataSO.baseIndex==currentIndex) currentSelectedBaseContainer=bcc;
        }

        foreach(var bcc in baseChooseContainerList)
        {
            // Cards redraw only after the selection is set, so each can compare itself against it.
            bcc.ShowContainer();
        }
    }
    public void ChooseBaseContainer(BaseChooseContainer container)
    {

        // The saved value is the base's baseIndex, which ShowChooseBaseContainer then matches
        // against each card's base.
        GameFileManager.instance.currentGameFile.currentChooseBaseIndex=container.baseDataSO.baseIndex;
        GameFileManager.instance.SaveGameFile();

        ShowChooseBaseContainer();

    }

    public PageType thisPageType;
    public Button devicePageMark;
    public Button basePageMark;
    public GameObject deviceUpgradeRoot;
    public GameObject baseUpgradeRoot;

    /// <summary>
    /// Switches the active root and the tab tints. On the Device page it also redraws the
    /// containers, but only those active in the hierarchy, because the search excludes inactive
    /// ones.
    /// </summary>
    public void ShowPanel()
    {
        switch(thisPageType)
        {
            case PageType.Device:
                deviceUpgradeRoot.gameObject.SetActive(true);
                baseUpgradeRoot.gameObject.SetActive(false);
                devicePageMark.GetComponent<Image>().color=Color.white;
                basePageMark.GetComponent<Image>().color=Color.gray;

                foreach(var upgradeContainer in GetComponentsInChildren<LabUpgradeContainer>())
                {
                    upgradeContainer.ShowContainer();
                }

                break;

            case PageType.Base:
                deviceUpgradeRoot.gameObject.SetActive(false);
                baseUpgradeRoot.gameObject.SetActive(true);
                devicePageMark.GetComponent<Image>().color=Color.gray;
                basePageMark.GetComponent<Image>().color=Color.white;
                break;
        }

        // Entering the Device page redraws the tech tree layout for the
        // newly activated branch.
        if(techTree && thisPageType==PageType.Device) techTree.Refresh(true);
    }

    /// <summary>
    /// Index 0 selects Device and 1 selects Base; any other index keeps the current page but still
    /// redraws it. The buy panel closes first in every case.
    /// </summary>
    public void PageMarkButtonClick(int index)
    {
        HideUpgradeBuyPanel();
        switch(index)
        {
            case 0:
                thisPageType=PageType.Device;break;
            case 1:
                thisPageType=PageType.Base;break;
        }
        ShowPanel();
    }

    public LabUpgradeBuyPanel buyPanel;
    /// <summary>
    /// The panel is activated before it receives its container.
    /// </summary>
    public void ShowUpgradeBuyPanel(LabUpgradeContainer container)
    {
        buyPanel.gameObject.SetActive(true);
        buyPanel.SetUpgradeContainer(container);
    }
    public void HideUpgradeBuyPanel()
    {
        buyPanel.gameObject.SetActive(false);
    }






    [ContextMenu("debug all container content")]
    public void DebugAllContainerContentWithPrice()
    {
        string output="";
        foreach(var lc in GetComponentsInChildren<LabUpgradeContainer>())
        {
            string content="";
            content+=lc.GetContentString();

            foreach(var ownc in lc.oreWithCountPriceList)
            {
                content+=ownc.oreDataSO.oreNameCH+ownc.oreCount.ToString();
            }
            output+=content;
            output+="\n";
            output+="------------";
            output+="\n";
        }

        Debug.Log(output);
    }
}
