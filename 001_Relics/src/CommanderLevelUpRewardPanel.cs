/*
 * Runs the commander level-up screen. It first shows a localized title with the level and three
 * attribute rows derived from the level. It then shows the unlocked relics as cards, four per
 * page, and finally a confirm button. ShowPanel collects the rewards, BuildLayout rearranges the
 * prefab's children onto a fixed-size surface, and the PresentLevelUp coroutine pops each element
 * in turn. ConfirmButtonClick works only when ready is true. ConfirmRewards flies the cards toward
 * a relic room label, then either presents the next page or destroys the panel. The running
 * sequence is kept in presentation so it can be stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CommanderLevelUpRewardPanel : PanelBase
{
    public static CommanderLevelUpRewardPanel instance;
    
    public Text titleText;
    public Text upgradeDataText;

    /// <summary>
    /// Holds the cards spawned for the current page; ClearCards destroys them and empties the list.
    /// </summary>
    public List<RelicDisplayContainer> unlockRelicContainerList=new List<RelicDisplayContainer>();
    public RelicDisplayContainer unlockRelicContainerPrefab;

    Text suppliesTitle;
    Text vaultDestination;
    Button confirmButton;
    Text confirmLabel;
    RectTransform surface;
    RectTransform cardsRoot;
    readonly List<Text> attributeRows=new List<Text>();
    readonly List<RelicDataSO> rewards=new List<RelicDataSO>();
    Coroutine presentation;
    /// <summary>
    /// Only PresentLevelUp and NextPage set ready to true, once the confirm button has fully popped
    /// in.
    /// </summary>
    bool ready;
    int page;
    const int CardsPerPage=4;

    void Awake()
    {
        instance=this;
    }
    void Start()
    {
        ShowPanel();
    }

    public void ShowPanel()
    {
        // Stops any running sequence so two sequences do not animate the same objects at once.
        if(presentation!=null) StopCoroutine(presentation);
        ready=false;page=0;
        rewards.Clear();
        foreach(var relicDataSO in CommanderLevelManager.instance.unlockRelicDataSOList)
        {
            // Null entries are skipped, so paging counts only real relics.
            if(relicDataSO) rewards.Add(relicDataSO);
        }
        BuildLayout();
        int level=CommanderLevelManager.instance.commanderLevel;
        titleText.text=LocalizationManager.Instance.Get("commanderReachLevelTitle")+" LV "+level;
        // At level 3 the rows read 15%, 6 and 6%. The array has three entries, which matches the
        // three rows BuildLayout creates.
        var changes=new[]{
            LocalizationManager.Instance.Get("allWeaponDamageIncreased")+" "+(level*5f)+"%",
            LocalizationManager.Instance.Get("baseHealthIncreased")+" "+(level*2),
            LocalizationManager.Instance.Get("allWeaponCoolDownsIncreased")+" "+(level*2)+"%"};
        for(int i=0;i<attributeRows.Count;i++) attributeRows[i].text=changes[i];
        presentation=StartCoroutine(PresentLevelUp());
    }

    void BuildLayout()
    {
        unlockRelicContainerPrefab.gameObject.SetActive(false);
        upgradeDataText.gameObject.SetActive(false);
        // The title's parent is used as the layout surface. Its scale fits a 1380x960 reference,
        // capped at 1 and floored at 0.1; for example, a 1104x960 panel gives min(0.8,1)=0.8.
        surface=(RectTransform)titleText.transform.parent;
        surface.anchoredPosition=Vector2.zero;
        surface.sizeDelta=new Vector2(1308,914);
        var panelSize=((RectTransform)transform).rect;
        float fit=Mathf.Min(1f,Mathf.Min(panelSize.width/1380f,panelSize.height/960f));
        surface.localScale=Vector3.one*Mathf.Max(.1f,fit);
        cardsRoot=(RectTransform)unlockRelicContainerPrefab.transform.parent;
        // Layout groups and size fitters are disabled so they do not override the positions that
        // Place assigns.
        foreach(var group in cardsRoot.GetComponents<LayoutGroup>()) group.enabled=false;
        foreach(var fitter in cardsRoot.GetComponents<ContentSizeFitter>()) fitter.enabled=false;
        Place(cardsRoot,surface,Vector2.zero,new Vector2(1180,430));
        cardsRoot.gameObject.SetActive(false);
        if(!suppliesTitle)
        {
            // Searches inactive children too, by the GameObject name "unlockRelic"; the result is
            // cached in the field after the first match.
            foreach(var text in surface.GetComponentsInChildren<Text>(true))
            {
                if(text.gameObject.name=="unlockRelic") {suppliesTitle=text;break;}
            }
        }
        Place(titleText.rectTransform,surface,new Vector2(0,260),new Vector2(1180,140));
        titleText.alignment=TextAnchor.MiddleCenter;
        titleText.resizeTextForBestFit=true;titleText.resizeTextMinSize=24;titleText.resizeTextMaxSize=52;
        titleText.gameObject.SetActive(false);
        if(suppliesTitle)
        {
            Place(suppliesTitle.rectTransform,surface,new Vector2(0,290),new Vector2(1180,100));
            suppliesTitle.alignment=TextAnchor.MiddleCenter;
            suppliesTitle.gameObject.SetActive(false);
        }
        // The rows are created only once and reused on later ShowPanel calls, spaced 105 apart at
        // y=110, 5 and -100.
        if(attributeRows.Count==0)
        {
            for(int i=0;i<3;i++)
            {
                var row=Instantiate(upgradeDataText,surface);
                row.name="Commander attribute "+i;
                Place(row.rectTransform,surface,new Vector2(0,110-i*105),new Vector2(1120,88));
                row.alignment=TextAnchor.MiddleCenter;
                row.resizeTextForBestFit=true;row.resizeTextMinSize=22;row.resizeTextMaxSize=40;
                attributeRows.Add(row);
            }
        }
        foreach(var row in attributeRows) row.gameObject.SetActive(false);
        if(!confirmButton) confirmButton=GetComponentInChildren<Button>(true);
        var buttonRect=(RectTransform)confirmButton.transform;
        confirmButton.name="Commander confirm button";
        Place(buttonRect,surface,new Vector2(0,-350),new Vector2(320,90));
        var buttonImage=confirmButton.GetComponent<Image>();
        if(buttonImage)
        {
            buttonImage.enabled=true;
            buttonImage.sprite=null;buttonImage.overrideSprite=null;
            buttonImage.type=Image.Type.Simple;
            buttonImage.color=new Color(.035f,.23f,.27f,1f);
            buttonImage.raycastTarget=true;
            confirmButton.targetGraphic=buttonImage;
        }
        // Disables every child graphic of the button except those whose names start with "Report
        // theme ".
        foreach(var graphic in confirmButton.GetComponentsInChildren<Graphic>(true))
        {
            if(graphic.transform!=buttonRect&&!graphic.name.StartsWith("Report theme "))
                graphic.enabled=false;
        }
        var closeGlyph=buttonRect.Find("Report theme close glyph");
        if(closeGlyph) closeGlyph.gameObject.SetActive(false);
        confirmButton.transition=Selectable.Transition.ColorTint;
        MenuButtonTrim.Attach(confirmButton,true);
        if(!confirmButton.GetComponent<ReportButtonFeedback>())confirmButton.gameObject.AddComponent<ReportButtonFeedback>();
        if(!confirmLabel)
        {
            // The label is created once and then re-placed under the button each time.
            var go=new GameObject("Commander confirm label",typeof(RectTransform),typeof(Text));
            confirmLabel=go.GetComponent<Text>();
        }
        Place(confirmLabel.rectTransform,buttonRect,new Vector2(0,3),new Vector2(260,58));
        confirmLabel.font=titleText.font;confirmLabel.fontStyle=FontStyle.Bold;confirmLabel.fontSize=34;
        confirmLabel.resizeTextForBestFit=true;confirmLabel.resizeTextMinSize=22;confirmLabel.resizeTextMaxSize=34;
        confirmLabel.alignment=TextAnchor.MiddleCenter;confirmLabel.color=new Color(.85f,1,.97f,1);
        confirmLabel.raycastTarget=false;confirmLabel.text=LocalizationManager.Instance.Get("confirm");
        confirmLabel.enabled=true;
        confirmLabel.transform.SetAsLastSibling();
        // Moving the label and then the button to last sibling draws them above the other
        // children.
        buttonRect.SetAsLastSibling();
        confirmButton.gameObject.SetActive(false);
        if(vaultDestination) vaultDestination.gameObject.SetActive(false);
        ClearCards();
    }

    /// <summary>
    /// Centred anchors and pivot make position an offset from the parent's centre, and
    /// SetParent(parent,false) keeps local values instead of world position.
    /// </summary>
    static void Place(RectTransform rect,Transform parent,Vector2 position,Vector2 size)
    {
        rect.SetParent(parent,false);
        rect.anchorMin=rect.anchorMax=rect.pivot=new Vector2(.5f,.5f);
        rect.anchoredPosition=position;
        rect.sizeDelta=size;
        rect.localScale=Vector3.one;
    }

    IEnumerator PresentLevelUp()
    {
        yield return Pop(titleText.gameObject,.32f);
        yield return new WaitForSecondsRealtime(.20f);
        foreach(var row in attributeRows)
        {
            if(AudioManager.instance)AudioManager.instance.PlayClip("click3");
            yield return Pop(row.gameObject,.23f);
            yield return new WaitForSecondsRealtime(.16f);
        }
        yield return new WaitForSecondsRealtime(.85f);
        // With no rewards, the sequence goes straight from the attribute rows to the confirm
        // button.
        if(rewards.Count>0)
        {
            titleText.gameObject.SetActive(false);
            foreach(var row in attributeRows) row.gameObject.SetActive(false);
            if(AudioManager.instance)AudioManager.instance.PlayClip("unlock");
            if(suppliesTitle) yield return Pop(suppliesTitle.gameObject,.28f);
            yield return PresentCards();
        }
        yield return Pop(confirmButton.gameObject,.18f);
        ready=true;presentation=null;
    }

    IEnumerator PresentCards()
    {
        ClearCards();
        cardsRoot.gameObject.SetActive(true);
        // For example, with 6 rewards, page 1 gives start 4 and count min(4,2)=2.
        int start=page*CardsPerPage;
        int count=Mathf.Min(CardsPerPage,rewards.Count-start);
        for(int i=0;i<count;i++)
        {
            var card=Instantiate(unlockRelicContainerPrefab,cardsRoot);
            card.thisContainerType=RelicDisplayContainer.ContainerType.CommanderLevelUpRewardPanel;
            card.SetRelicDataAndCount(rewards[start+i],1);
            // Cards are centred horizontally 288 apart; a count of 3 gives x = -288, 0 and 288.
            Place((RectTransform)card.transform,cardsRoot,new Vector2((i-(count-1)*.5f)*288,0),new Vector2(271,355));
            unlockRelicContainerList.Add(card);
            card.gameObject.SetActive(true);
            ChoiceCardEntrance.Play(card,i);
        }
        Canvas.ForceUpdateCanvases();
        // The wait grows with the card count; 3 cards wait 0.56+2*0.08=0.72 s.
        yield return new WaitForSecondsRealtime(.56f+Mathf.Max(0,count-1)*.08f);
    }

    /// <summary>
    /// Scales the target from 0.78 to 1 with a back ease-out, which is 0 at t=0, overshoots past 1,
    /// and then settles. Alpha reaches 1 at half the duration. Input stays blocked until the pop
    /// finishes.
    /// </summary>
    static IEnumerator Pop(GameObject target,float duration)
    {
        // DOKill stops any DOTween tweens still running on the transform before scaling it.
        target.SetActive(true);target.transform.DOKill();
        var group=target.GetComponent<CanvasGroup>();if(!group)group=target.AddComponent<CanvasGroup>();
        group.alpha=0;group.interactable=group.blocksRaycasts=false;
        float elapsed=0;
        while(elapsed<duration)
        {
            elapsed+=Time.unscaledDeltaTime;
            float t=Mathf.Clamp01(elapsed/duration);
            float eased=1+2.70158f*Mathf.Pow(t-1,3)+1.70158f*Mathf.Pow(t-1,2);
            target.transform.localScale=Vector3.one*Mathf.LerpUnclamped(.78f,1,eased);
            group.alpha=Mathf.Clamp01(t*2);
            yield return null;
        }
        target.transform.localScale=Vector3.one;group.alpha=1;
        group.interactable=group.blocksRaycasts=true;
    }

    void ClearCards()
    {
        foreach(var card in unlockRelicContainerList)
        {
            // Each card is deactivated first because Destroy only takes effect at the end of the
            // frame.
            if(card){card.gameObject.SetActive(false);Destroy(card.gameObject);}
        }
        unlockRelicContainerList.Clear();
    }

    public void ConfirmButtonClick()
    {
        // Ignores clicks while a presentation is running or after a click has already been
        // accepted.
        if(!ready) return;
        ready=false;confirmButton.gameObject.SetActive(false);
        presentation=StartCoroutine(ConfirmRewards());
    }

    IEnumerator ConfirmRewards()
    {
        if(unlockRelicContainerList.Count>0)
        {
            if(!vaultDestination)
            {
                vaultDestination=Instantiate(upgradeDataText,surface);
                vaultDestination.name="Relic vault arrival target";
                Place(vaultDestination.rectTransform,surface,new Vector2(0,-330),new Vector2(260,80));
                vaultDestination.text=LocalizationManager.Instance.Get("relicRoom");
                vaultDestination.alignment=TextAnchor.MiddleCenter;
                vaultDestination.resizeTextForBestFit=true;vaultDestination.resizeTextMinSize=20;vaultDestination.resizeTextMaxSize=34;
                vaultDestination.color=new Color(.60f,1,.92f);vaultDestination.raycastTarget=false;
            }
            yield return Pop(vaultDestination.gameObject,.16f);
            foreach(var card in unlockRelicContainerList)
            {
                if(!card) continue;
                ChoiceCardHover.Clear(card);
                card.transform.DOKill(false);
                // worldPositionStays true keeps each card at its on-screen position while it is
                // moved under the surface.
                card.transform.SetParent(surface,true);
                card.transform.SetAsLastSibling();
                card.gameObject.AddComponent<RelicSelectionFeedback>()
                    .Play(card.iconImage,card.currentRelicDataSO,vaultDestination.rectTransform);
                if(AudioManager.instance) AudioManager.instance.PlayClip("upgrade");
                yield return new WaitForSecondsRealtime(.10f);
            }
            while(unlockRelicContainerList.Exists(card=>card)) yield return null;
            unlockRelicContainerList.Clear();
            yield return new WaitForSecondsRealtime(.18f);
            vaultDestination.gameObject.SetActive(false);
        }
        // With 6 rewards, page 0 leads on because 4<6, while page 1 ends with Destroy because 8<6
        // is false.
        if((page+1)*CardsPerPage<rewards.Count)
        {
            page++;
            yield return NextPage();
        }
        else Destroy(gameObject);
    }

    IEnumerator NextPage()
    {
        yield return PresentCards();
        yield return Pop(confirmButton.gameObject,.18f);
        ready=true;presentation=null;
    }

    void OnDestroy()
    {
        // Stops the sequence coroutines and clears the static instance only if it still points
        // here.
        StopAllCoroutines();
        if(instance==this) instance=null;
    }
    public static CommanderLevelUpRewardPanel NewCommanderLevelUpRewardPanel()
    {
        // Loads the prefab from Resources and instantiates it under EffectCanvas.
        var prefab=Resources.Load<CommanderLevelUpRewardPanel>("Prefab/ui/commanderLevelUpRewardPanel");
        return Instantiate(prefab,EffectCanvas.instance.transform);
    }

}
