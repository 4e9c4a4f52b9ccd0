/*
 * Builds and runs a full-screen pause overlay where the player picks one base retrofit from the
 * offers stored in TempDataManager. Open creates the panel, Build lays out one card per offer and
 * animates the cards in, and Choose locks the choice and starts the Finish coroutine. Finish plays
 * three phases on unscaled time: the chosen card flies to the base, an energy effect plays over
 * the construction, and the backdrop fades out. At the end it destroys the panel and ends the
 * pending baseRetrofit event. The camera and base view are optional, and OnDestroy releases them
 * if the panel goes away early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public sealed class BaseRetrofitPanel : MonoBehaviour {
    public static BaseRetrofitPanel Instance { get; private set; }
    /// <summary>
    /// Uses Unity's object-to-bool conversion, so a destroyed panel reads as closed even before
    /// Instance is cleared.
    /// </summary>
    public static bool IsOpen => Instance;
    public bool SelectionMade => chosen;
    public readonly List<Button> Choices = new List<Button>();
    private readonly Dictionary<int, RectTransform> cards = new Dictionary<int, RectTransform>();
    private RectTransform surface;
    private bool chosen;
    private BaseRetrofitView animatingView;
    private MainCam cinematicCamera;

    /// <summary>
    /// Reuses the title canvas version text's font when that chain exists, otherwise falls back to
    /// Unity's built-in legacy runtime font.
    /// </summary>
    public static Font Font => GameManager.instance && GameManager.instance.titleCanvas && GameManager.instance.titleCanvas.versionText ? GameManager.instance.titleCanvas.versionText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
    public static void Open() {
        // Opens at most one panel, and only while the run is eligible and no retrofit has been
        // recorded yet (retrofitId is 0).
        if (Instance || !BaseRetrofit.Eligible || !GameManager.instance || !TempDataManager.instance || TempDataManager.instance.retrofitId != 0) return;
        var go = new GameObject("Base retrofit choice", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(Image), typeof(BaseRetrofitPanel));
        // Stretches the root over the whole game canvas with zero offsets, so Fit can read the
        // full screen rect.
        var rt = (RectTransform)go.transform; rt.SetParent(GameManager.instance.gameCanvas.transform, false); rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero;
        go.GetComponent<Canvas>().overrideSorting = true; go.GetComponent<Canvas>().sortingOrder = 310; go.GetComponent<Image>().color = new Color(.015f,.025f,.05f,.96f);
        // Instance is set before Build so IsOpen is already true while the cards are built.
        Instance = go.GetComponent<BaseRetrofitPanel>(); GameManager.instance.GamePause(); Instance.Build();
        int delay = 0;
        // Cards pop in from 82% scale, each 0.06 s after the previous one. SetUpdate(true) keeps
        // the tween on unscaled time during the pause, and SetLink kills it if the card is
        // destroyed.
        foreach (var card in Instance.cards.Values) { card.localScale = Vector3.one * .82f; card.DOScale(1, .24f).SetDelay(delay++ * .06f).SetEase(Ease.OutBack).SetUpdate(true).SetLink(card.gameObject); }
    }
    private void Build() {
        surface = Box(transform, "Retrofit surface", Vector2.zero, new Vector2(1400,840), new Color(.025f,.045f,.075f));
        Label(surface, BaseRetrofitCatalog.Text("retrofit_title","基地改造","BASE RETROFIT"), new Vector2(0,355), new Vector2(1240,66), 42, Color.white);
        Label(surface, BaseRetrofitCatalog.Text("retrofit_subtitle","选择本次星球探索的发展方向","CHOOSE YOUR SPECIALIZATION FOR THIS PLANET"), new Vector2(0,293), new Vector2(1240,44), 23, new Color(.64f,.73f,.85f));
        var offers = TempDataManager.instance.retrofitOffers;
        for (int i=0;i<offers.Count;i++) {
            // Unknown offer ids are skipped, but positions still use i, so a skipped offer leaves
            // an empty slot.
            var d = BaseRetrofitCatalog.Get(offers[i]); if (d==null) continue;
            // Cards are centred around x=0 with a 446 px pitch: with 3 offers, i=0,1,2 gives
            // x=-446, 0, 446.
            var card = Box(surface, "Retrofit card " + d.Id, new Vector2((i-(offers.Count-1)*.5f)*446,-27), new Vector2(416,568), new Color(.065f,.09f,.14f));
            // Dictionary.Add throws if two offers share an id.
            cards.Add(d.Id, card);
            var hover = card.gameObject.AddComponent<BaseRetrofitCard>(); hover.Panel = this; hover.Id = d.Id; hover.Accent = d.Accent;
            var accent = Box(card,"Accent",new Vector2(0,279),new Vector2(416,5),d.Accent); accent.GetComponent<Image>().raycastTarget=false;
            var illustration = Box(card,"Base illustration",new Vector2(0,128),new Vector2(340,236), Color.white).GetComponent<Image>(); illustration.sprite=d.Sprite; illustration.preserveAspect=true; illustration.raycastTarget=false;
            Label(card, d.Name, new Vector2(0,-20), new Vector2(386,56), 29, d.Accent);
            var desc = Label(card, d.Description, new Vector2(0,-118), new Vector2(364,136), 23, new Color(.85f,.9f,.96f)); desc.lineSpacing=1.22f;
            var btnRt = Box(card,"Choose retrofit " + d.Id,new Vector2(0,-231),new Vector2(358,60),d.Accent); var b = btnRt.gameObject.AddComponent<Button>(); b.targetGraphic = btnRt.GetComponent<Image>();
            Label(btnRt, BaseRetrofitCatalog.Text("retrofit_choose","选择改造","INSTALL RETROFIT"), Vector2.zero, new Vector2(334,52), 25, new Color(.025f,.045f,.08f));
            // Choices keeps every button in offer order, so Choose can disable them all and Build
            // can focus the first.
            int id = d.Id; b.onClick.AddListener(() => Choose(id)); Choices.Add(b);
        }
        Label(surface, BaseRetrofitCatalog.Text("retrofit_once","本次星球探索仅能改造一次，选择后不可更换。","ONE RETROFIT PER PLANET RUN. YOUR CHOICE IS FINAL."), new Vector2(0,-367), new Vector2(1250,48), 23, new Color(.72f,.68f,.9f));
        // Focusing the first button lets keyboard or gamepad navigation start without a mouse
        // click.
        Fit(); if (EventSystem.current && Choices.Count>0) EventSystem.current.SetSelectedGameObject(Choices[0].gameObject);
    }
    private void LateUpdate() { Fit(); }
    /// <summary>
    /// Shrinks the 1400×840 surface to fit the screen with some margin and never enlarges it. For
    /// example, a 1200×880 rect gives min(1, 0.833, 1) = 0.833.
    /// </summary>
    private void Fit() { if (!surface) return; var r = ((RectTransform)transform).rect.size; surface.localScale = Vector3.one * Mathf.Min(1,r.x/1440,r.y/880); }
    public void Choose(int id) {
        // If TryChoose refuses the id, nothing changes and the panel stays open for another pick.
        if (chosen || !BaseRetrofit.TryChoose(id)) return; chosen = true; foreach (var b in Choices) if (b) b.interactable=false;
        // Logs the decision with the chosen id and all offered ids as strings.
        EndlessRunExport.CompleteDecision(EndlessRunExport.BeginDecision("base_retrofit", id.ToString(), TempDataManager.instance.retrofitOffers.ConvertAll(v=>v.ToString()), 0));
        // The camera only frames the base when both the camera and the base view exist; the
        // animation still runs without them.
        if (AudioManager.instance) AudioManager.instance.PlayClip("upgrade"); if (TheBase.instance) animatingView = TheBase.instance.GetComponent<BaseRetrofitView>(); cinematicCamera = MainCam.instance; if (cinematicCamera && animatingView) cinematicCamera.BeginRetrofitView(animatingView.VisualBounds.center, animatingView.VisualBounds.size.y); if (animatingView) animatingView.BeginConstruction(); StartCoroutine(Finish(id));
    }
    private Vector2 BasePosition() {
        if (!TheBase.instance || !Camera.main) return Vector2.zero;
        var s=TheBase.instance.baseSpriteRenderer;
        // Targets the animated view's bounds first, then the sprite bounds, then the base
        // transform.
        var world = animatingView ? animatingView.VisualBounds.center : s ? s.bounds.center : TheBase.instance.transform.position;
        var canvas=GetComponentInParent<Canvas>().rootCanvas;
        // Overlay canvases need a null camera here; other render modes use the canvas's world
        // camera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform,Camera.main.WorldToScreenPoint(world),canvas.renderMode==RenderMode.ScreenSpaceOverlay?null:canvas.worldCamera,out var p);
        return p;
    }
    private IEnumerator Finish(int id) {
        // The accent colour is also used for the flight trails and the construction effect.
        var card=cards[id]; var accent=BaseRetrofitCatalog.Get(id).Accent;
        foreach (var hover in GetComponentsInChildren<BaseRetrofitCard>()) ChoiceCardHover.Clear(hover);
        // Reparents the card to the panel, keeping its world position, so it stays visible while
        // the surface fades. It goes last so it draws on top, and it stops blocking clicks.
        card.DOKill(false); card.SetParent(transform,true); card.SetAsLastSibling(); var cardGroup=card.gameObject.AddComponent<CanvasGroup>(); cardGroup.blocksRaycasts=false;
        var surfaceGroup=surface.gameObject.AddComponent<CanvasGroup>(); surfaceGroup.blocksRaycasts=false;
        var backdrop=GetComponent<Image>(); var backdropColor=backdrop.color;
        var start=card.localPosition; var scale=card.localScale; var departure=start+Vector3.left*180;
        float trailTimer=0;
        // Timeline: 0–0.12 s the card grows to 112%; 0.12–0.4 s it eases left 180 px, shrinks to
        // 58% and tilts up to 13°; 0.4–0.54 s it holds; 0.54–1.02 s it flies to the base.
        for (float t=0;t<1.02f;t+=Time.unscaledDeltaTime) {
            if (cinematicCamera) cinematicCamera.SetRetrofitViewProgress(t/.95f);
            // In the first 0.28 s the surface fades out and the backdrop alpha moves from its
            // start value down to 0.08.
            float fade=Mathf.Clamp01(t/.28f); surfaceGroup.alpha=1-fade; backdrop.color=new Color(backdropColor.r,backdropColor.g,backdropColor.b,Mathf.Lerp(backdropColor.a,.08f,fade));
            if(t<.12f) card.localScale=scale*Mathf.Lerp(1,1.12f,t/.12f);
            else if(t<.4f){ float p=1-Mathf.Pow(1-(t-.12f)/.28f,3); card.localPosition=Vector3.Lerp(start,departure,p); card.localScale=scale*Mathf.Lerp(1.12f,.58f,p); card.localRotation=Quaternion.Euler(0,0,Mathf.Sin(p*Mathf.PI)*13);}
            else if(t>=.54f){ float g=Mathf.Clamp01((t-.54f)/.48f); float p=g*g*g; card.localPosition=Vector3.Lerp(departure,(Vector3)BasePosition(),p)+Vector3.up*(Mathf.Sin(g*Mathf.PI)*80); card.localScale=scale*Mathf.Lerp(.58f,.035f,p); cardGroup.alpha=1-Mathf.Pow(g,6); trailTimer+=Time.unscaledDeltaTime; if(trailTimer>.045f){trailTimer=0;var trail=Box(transform,"Retrofit flight trail",card.localPosition,new Vector2(60,8),accent);trail.SetAsFirstSibling();trail.GetComponent<Image>().raycastTarget=false;trail.GetComponent<Image>().DOFade(0,.24f).SetUpdate(true).SetLink(gameObject).OnComplete(()=>{if(trail)Destroy(trail.gameObject);});}
            }
            yield return null;
        }
        // Hides the card and surface and forces the camera to full progress, since the loop may
        // stop short of it.
        card.gameObject.SetActive(false); surface.gameObject.SetActive(false); if (cinematicCamera) cinematicCamera.SetRetrofitViewProgress(1);
        var fxObject=new GameObject("Retrofit energy assembly",typeof(RectTransform),typeof(CanvasRenderer),typeof(BaseRetrofitConstructionFx)); var fx=(RectTransform)fxObject.transform; fx.SetParent(transform,false);
        var fxComp=fxObject.GetComponent<BaseRetrofitConstructionFx>(); fxComp.color=accent; fxComp.raycastTarget=false;
        // Runs construction for 2.3 s with p going from 0 to 1 and re-aims the effect at the base
        // every frame, so it follows camera motion.
        for (float t=0;t<2.3f;t+=Time.unscaledDeltaTime) { float p=Mathf.Clamp01(t/2.3f); fx.anchoredPosition=BasePosition(); if(animatingView) animatingView.ConstructionProgress(p);
            // Sizes the effect to the base's projected bounds, at least 100×100 units.
            if(animatingView&&Camera.main){var bounds=animatingView.VisualBounds;var baseCanvas=GetComponentInParent<Canvas>().rootCanvas;var baseCamera=baseCanvas.renderMode==RenderMode.ScreenSpaceOverlay?null:baseCanvas.worldCamera;RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform,Camera.main.WorldToScreenPoint(bounds.min),baseCamera,out var min);RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform,Camera.main.WorldToScreenPoint(bounds.max),baseCamera,out var max);fx.sizeDelta=new Vector2(Mathf.Max(100,Mathf.Abs(max.x-min.x)),Mathf.Max(100,Mathf.Abs(max.y-min.y)));}
            fxComp.Progress=p; fxComp.SetVerticesDirty(); yield return null;}
        if(animatingView)animatingView.EndConstruction();
        fxObject.SetActive(false);
        // Over 0.75 s the backdrop fades from 0.08 to 0. Camera progress holds at 1 for 0.15 s,
        // then falls to 0.
        for (float t=0;t<.75f;t+=Time.unscaledDeltaTime){ if(cinematicCamera)cinematicCamera.SetRetrofitViewProgress(1-Mathf.Clamp01((t-.15f)/.6f)); backdrop.color=new Color(backdropColor.r,backdropColor.g,backdropColor.b,.08f*(1-t/.75f)); yield return null;}
        if (cinematicCamera) cinematicCamera.EndRetrofitView();
        // Ends the event only if baseRetrofit is at the head of the to-do list.
        Instance=null; gameObject.SetActive(false); Destroy(gameObject); var game=GameManager.instance; if(game&&game.toDoEventList.Count>0&&game.toDoEventList[0]==ToDoEventType.baseRetrofit)game.EventOver();
    }
    /// <summary>
    /// Covers destruction mid-sequence so the camera and base view are not left in retrofit mode.
    /// </summary>
    private void OnDestroy() { if (cinematicCamera) cinematicCamera.EndRetrofitView(); if (animatingView) animatingView.EndConstruction(); if(Instance==this)Instance=null; }
    /// <summary>
    /// Creates a tinted Image at pos with size, relative to the parent's anchors.
    /// </summary>
    public static RectTransform Box(Transform parent,string name,Vector2 pos,Vector2 size,Color color){var go=new GameObject(name,typeof(RectTransform),typeof(Image));var rt=(RectTransform)go.transform;rt.SetParent(parent,false);rt.anchoredPosition=pos;rt.sizeDelta=size;go.GetComponent<Image>().color=color;return rt;}
    /// <summary>
    /// Best fit lets long localized text shrink from fontSize down to 16 instead of overflowing.
    /// </summary>
    public static Text Label(Transform parent,string text,Vector2 pos,Vector2 size,int fontSize,Color color){var go=new GameObject("Label",typeof(RectTransform),typeof(Text));var t=go.GetComponent<Text>();var rt=t.rectTransform;rt.SetParent(parent,false);rt.anchoredPosition=pos;rt.sizeDelta=size;t.font=Font;t.text=text;t.fontSize=fontSize;t.alignment=TextAnchor.MiddleCenter;t.color=color;t.resizeTextForBestFit=true;t.resizeTextMinSize=16;t.resizeTextMaxSize=fontSize;t.raycastTarget=false;return t;}
}
