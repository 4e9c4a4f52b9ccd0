/*
 * Adds a bottom-left button to the lab that opens a modal, built in code, for resetting all
 * research. Opening the modal runs LabResearchReset.Prepare as a dry run to list the purchased
 * levels and per-ore refunds, and confirming calls LabResearchReset.Apply. Every text is chosen
 * between Chinese and English through Zh and is refreshed when the language changes. The modal
 * hangs off the root canvas rather than this object, so OnDestroy removes it explicitly. IsOpen
 * lets other code see whether the modal is showing.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class LabResetPanel : MonoBehaviour
{
    /// <summary>
    /// Built by Build on the first Open and reused afterwards.
    /// </summary>
    private GameObject modal;
    private Text entryLabel,heading,description,refundText,cancelLabel,confirmLabel;
    private Button confirm;
    private Font font;
    /// <summary>
    /// Blocks a second Confirm while Apply is still running.
    /// </summary>
    private bool busy;
    public static bool IsOpen { get; private set; }
    /// <summary>
    /// Chinese is also used when no LocalizationManager exists.
    /// </summary>
    private bool Zh => !LocalizationManager.Instance || LocalizationManager.Instance.CurrentLang==Lang.zh || LocalizationManager.Instance.CurrentLang==Lang.zhTW;
    private string L(string zh,string en)=>Zh?zh:en;

    private void Start(){
        // Borrows the title canvas's version text font so the generated labels match it.
        font=TitleCanvas.instance.versionText.font;
        var entry=(RectTransform)MakeButton(transform,"Reset research",new Vector2(280,76),Open,out entryLabel).transform;
        // Anchors and pivot at the bottom-left corner place the button 38 units in from both
        // edges.
        entry.anchorMin=entry.anchorMax=entry.pivot=Vector2.zero;
        entry.anchoredPosition=new Vector2(38,38);
        RefreshLanguage();
    }

    private void OnEnable(){if(LocalizationManager.Instance)LocalizationManager.Instance.OnLanguageChanged+=RefreshLanguage;}
    /// <summary>
    /// Disabling the panel also closes the modal so IsOpen does not stay true.
    /// </summary>
    private void OnDisable(){if(LocalizationManager.Instance)LocalizationManager.Instance.OnLanguageChanged-=RefreshLanguage;Close();}
    /// <summary>
    /// The modal is parented to the root canvas, so it is not destroyed along with this object.
    /// </summary>
    private void OnDestroy(){if(modal)Destroy(modal);}

    private void RefreshLanguage(){
        if(entryLabel)entryLabel.text=L("重置科技树","RESET RESEARCH");
        // The quote is rebuilt only while the modal is visible, since its texts exist only after
        // Build.
        if(modal&&modal.activeSelf)RefreshQuote();
    }

    private void Open(){
        // Opening is refused while a commander level-up reward panel exists.
        if(CommanderLevelUpRewardPanel.instance)return;
        LabPanel.instance.HideUpgradeBuyPanel();
        if(!modal)Build();
        modal.SetActive(true);
        // Moved last among its siblings so it draws above the rest of the canvas.
        modal.transform.SetAsLastSibling();
        IsOpen=true;
        RefreshQuote();
    }

    private void Close(){
        if(modal)modal.SetActive(false);
        IsOpen=false;
    }

    private void Build(){
        var canvas=GetComponentInParent<Canvas>().rootCanvas;
        var overlay=Surface(canvas.transform,"Lab reset confirmation",Vector2.zero,new Color(0,.01f,.025f,.88f));
        // Full anchors with zero offsets stretch the dim overlay across the whole canvas, so its
        // Image catches clicks meant for the UI behind it.
        overlay.anchorMin=Vector2.zero;overlay.anchorMax=Vector2.one;overlay.offsetMin=overlay.offsetMax=Vector2.zero;
        modal=overlay.gameObject;
        var panel=Surface(overlay,"Reset details",new Vector2(760,680),ReportUITheme.Surface);
        // Fit defensively in any viewport.
        float fit=Mathf.Min(1f,((RectTransform)canvas.transform).rect.width/800f,((RectTransform)canvas.transform).rect.height/720f);
        // The panel shrinks only when the canvas is smaller than 800 by 720: a 640-wide canvas
        // gives 0.8, while larger canvases keep 1.
        panel.localScale=Vector3.one*fit;

        heading=Label(panel,32);Place(heading.rectTransform,new Vector2(0,288),new Vector2(688,64));heading.fontStyle=FontStyle.Bold;
        description=Label(panel,23);Place(description.rectTransform,new Vector2(0,181),new Vector2(680,135));
        var refundRegion=Surface(panel,"Refund viewport",new Vector2(680,282),ReportUITheme.Inset);
        refundRegion.anchoredPosition=new Vector2(0,-42);
        // RectMask2D clips the refund list to the viewport, and the ScrollRect scrolls it
        // vertically only and clamps at the ends.
        refundRegion.gameObject.AddComponent<RectMask2D>();
        var scroll=refundRegion.gameObject.AddComponent<ScrollRect>();
        scroll.viewport=refundRegion;scroll.horizontal=false;scroll.movementType=ScrollRect.MovementType.Clamped;
        refundText=Label(refundRegion,24);refundText.alignment=TextAnchor.UpperLeft;
        var content=refundText.rectTransform;
        content.anchorMin=new Vector2(0,1);content.anchorMax=new Vector2(1,1);content.pivot=new Vector2(.5f,1f);
        // Anchored to the top and stretched across, the text is inset 14 units on each side and
        // starts 280 tall.
        content.anchoredPosition=Vector2.zero;content.sizeDelta=new Vector2(-28,280);
        scroll.content=content;

        var cancel=((RectTransform)MakeButton(panel,"Cancel reset",new Vector2(304,84),Close,out cancelLabel).transform);
        cancel.anchoredPosition=new Vector2(-174,-268);
        confirm=MakeButton(panel,"Confirm reset",new Vector2(304,84),Confirm,out confirmLabel);
        var confirmRect=(RectTransform)confirm.transform;confirmRect.anchoredPosition=new Vector2(174,-268);
        confirm.GetComponent<Image>().color=new Color(.55f,.19f,.1f);
    }

    private void RefreshQuote(){
        heading.text=L("重置全部科技树","RESET ALL RESEARCH");
        description.text=L("科技等级归零，科技解锁的武器、功能和星球重新锁定。\n保留通关记录、遗物升级和指挥官进度。\n返还以下资源：","Reset research levels and relock research weapons, features and planets.\nKeep campaign records, relic upgrades and commander progress.\nResources returned:");
        cancelLabel.text=L("取消","CANCEL");
        confirmLabel.text=L("确认重置并退款","RESET & REFUND");
        // Prepare changes only its own copy of the save, so the quote can be recomputed on every
        // open or language change.
        try{
            var plan=LabResearchReset.Prepare();
            var lines=new StringBuilder();
            lines.AppendLine(L("已购科技等级：","Purchased levels: ")+plan.levels);
            // Ore types are listed in enum order, named through localization when ore data and a
            // LocalizationManager exist and by enum name otherwise.
            foreach(var refund in plan.refund.OrderBy(p=>(int)p.Key)){
                var ore=MoneyManager.instance.GetOreDataSOByType(refund.Key);
                string name=ore&&LocalizationManager.Instance?LocalizationManager.Instance.Get(ore.oreName):refund.Key.ToString();
                lines.AppendLine(name+"   +"+refund.Value.ToString("N0"));
            }
            if(plan.levels==0)lines.AppendLine(L("尚未购买科技，无需重置。","No purchased research to reset."));
            if(plan.legacyPrices)lines.AppendLine(L("\n旧存档退款按已购等级及当前价格计算。","\nOlder purchases use saved levels and current prices."));
            refundText.text=lines.ToString();
            // The content grows to fit the text plus 24 units of padding but never below 280, and
            // is scrolled back to the top.
            refundText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,Mathf.Max(280f,refundText.preferredHeight+24f));
            refundText.rectTransform.anchoredPosition=Vector2.zero;
            // Confirm stays disabled when nothing is purchased or practice is active, the same
            // cases in which Apply does nothing or throws.
            confirm.interactable=plan.levels>0&&!TrainingRange.IsActive;
        }catch(Exception exception){
            // Any pricing failure disables Confirm and is only reported; nothing has been written.
            confirm.interactable=false;
            refundText.text=L("无法核对退款，尚未修改存档。","Refund could not be verified. Save unchanged.");
            Debug.LogException(exception);
        }
    }

    private void Confirm(){
        // Ignores clicks while Apply is running or when the quote left the button disabled.
        if(busy||!confirm.interactable)return;
        busy=true;confirm.interactable=false;
        try{
            LabResearchReset.Apply();
            Close();
            EventTextEffect.NewEventTextEffect().ShowText(L("科技树已重置，资源已退还","Research reset. Resources refunded."));
        }catch(Exception exception){
            refundText.text=L("重置未完成，请重新打开核对。","Reset did not complete. Reopen to check.");
            Debug.LogException(exception);
        }finally{busy=false;}
    }

    private RectTransform Surface(Transform parent,string name,Vector2 size,Color color){
        var go=new GameObject(name,typeof(RectTransform),typeof(Image),typeof(LayoutElement));
        var rect=(RectTransform)go.transform;
        rect.SetParent(parent,false);rect.sizeDelta=size;go.GetComponent<Image>().color=color;
        // ignoreLayout keeps any layout group on the parent from moving or resizing the generated
        // element.
        go.GetComponent<LayoutElement>().ignoreLayout=true;
        return rect;
    }

    private Text Label(Transform parent,int size){
        var go=new GameObject("Reset text",typeof(RectTransform),typeof(Text));
        go.transform.SetParent(parent,false);
        var text=go.GetComponent<Text>();text.font=font;text.fontSize=size;text.color=ReportUITheme.Ink;
        // Labels do not take raycasts, so they never intercept clicks meant for the button beneath
        // them.
        text.alignment=TextAnchor.MiddleCenter;text.raycastTarget=false;
        return text;
    }

    private Button MakeButton(Transform parent,string name,Vector2 size,UnityEngine.Events.UnityAction action,out Text label){
        var rect=Surface(parent,name,size,ReportUITheme.ButtonFill);var button=rect.gameObject.AddComponent<Button>();
        button.targetGraphic=rect.GetComponent<Image>();button.onClick.AddListener(action);
        // The label stretches over the whole button, with 12 units of horizontal and 6 of vertical
        // padding.
        label=Label(rect,25);label.rectTransform.anchorMin=Vector2.zero;label.rectTransform.anchorMax=Vector2.one;
        label.rectTransform.offsetMin=new Vector2(12,6);label.rectTransform.offsetMax=new Vector2(-12,-6);
        return button;
    }

    private static void Place(RectTransform rect,Vector2 position,Vector2 size){rect.anchoredPosition=position;rect.sizeDelta=size;}
}
