using UnityEngine;
using UnityEngine.UI;

// Replaces the upgrade buttons' square pressed/colour edges with a drawn
// depressed button face.
public class LabPurchaseButtonStyle : MonoBehaviour
{
    Button button;
    Text label;
    LabPurchaseFace face;

    /// <summary>
    /// Safe to call again on the same button: it reuses the existing style and face and only
    /// re-applies settings.
    /// </summary>
    public static LabPurchaseButtonStyle Attach(Button button,Text label)
    {
        var style=button.GetComponent<LabPurchaseButtonStyle>();
        if(!style) style=button.gameObject.AddComponent<LabPurchaseButtonStyle>();
        style.button=button; style.label=label;

        // Disable the prefab's own layout so the face and label are placed
        // directly inside the button.
        foreach(var group in button.GetComponents<LayoutGroup>()) group.enabled=false;
        foreach(var fit in button.GetComponents<ContentSizeFitter>()) fit.enabled=false;
        var old=button.GetComponent<Image>();
        if(old)
        {
            old.sprite=null; old.overrideSprite=null;
            // Preserve the prefab's button hit area and transitions, but make
            // its obsolete whole-rect image invisible instead of yet another
            // square face sitting above the upgrade frame.
            old.color=Color.clear;
            // A clear image still has to receive raycasts, or the button would stop responding to
            // clicks.
            old.raycastTarget=true;
        }

        if(!style.face)
        {
            var face=new GameObject("Report theme purchase face",typeof(RectTransform),typeof(CanvasRenderer),
                typeof(LayoutElement),typeof(LabPurchaseFace));
            var rect=(RectTransform)face.transform;
            rect.SetParent(button.transform,false);
            rect.anchorMin=Vector2.zero; rect.anchorMax=Vector2.one;
            // Placed as the first child so it draws beneath the label and every other child.
            rect.offsetMin=rect.offsetMax=Vector2.zero; rect.SetAsFirstSibling();
            // Excluded from layout so a parent layout group cannot resize the stretched face.
            face.GetComponent<LayoutElement>().ignoreLayout=true;
            style.face=face.GetComponent<LabPurchaseFace>();
            // Clicks pass through the face to the button's own clear image.
            style.face.raycastTarget=false;
        }
        if(label)
        {
            // The status word is centred over the whole button, bold, size
            // 30, with fixed insets.
            var localized=label.GetComponent<LocalizeText>();
            // Turned off so the localizer does not overwrite the status text set by SetState.
            if(localized) localized.enabled=false;
            foreach(var fit in label.GetComponents<ContentSizeFitter>()) fit.enabled=false;
            var layout=label.GetComponent<LayoutElement>();
            if(!layout) layout=label.gameObject.AddComponent<LayoutElement>();
            layout.ignoreLayout=true;
            label.rectTransform.anchorMin=Vector2.zero; label.rectTransform.anchorMax=Vector2.one;
            label.rectTransform.pivot=new Vector2(.5f,.5f);
            label.rectTransform.localScale=Vector3.one;
            label.alignment=TextAnchor.MiddleCenter;
            label.fontStyle=FontStyle.Bold; label.fontSize=30; label.resizeTextForBestFit=false;
            label.raycastTarget=false;
            // Insets of 36 on each side and 8 above and below keep the text clear of the drawn
            // border.
            label.rectTransform.offsetMin=new Vector2(36,8); label.rectTransform.offsetMax=new Vector2(-36,-8);
            // Placed last so the label draws above the face.
            label.transform.SetAsLastSibling();
        }
        return style;
    }

    public void SetState(bool available,bool completed,string lockedText=null)
    {
        // A prerequisite or resource lock is not an actionable upgrade. Force
        // its visible state into the depressed unavailable mode even if an
        // older cost calculation still believes the upgrade could be purchased.
        if(lockedText!=null) available=false;
        // Requires Attach to have run first; face is used without a null check.
        button.interactable=available;
        face.SetAvailable(available);

        if(label)
        {
            // Dark brown text on the orange face when available, pale grey-blue on the dark face
            // otherwise.
            label.color=available?new Color(.12f,.065f,.015f):new Color(.66f,.73f,.77f);
            if(lockedText!=null)
            {
                label.text=lockedText;
                return;
            }
            if(LocalizationManager.Instance)
                label.text=LocalizationManager.Instance.Get(completed?"max":available?"buy":"notEnoughMoney");
        }
    }
}

public class LabPurchaseFace : MaskableGraphic
{
    bool available;
    /// <summary>
    /// The mesh is rebuilt only when the state actually changes.
    /// </summary>
    public void SetAvailable(bool value) { if(available!=value) { available=value; SetVerticesDirty(); } }
    /// <summary>
    /// While available, the mesh is rebuilt every frame so the border pulse below animates.
    /// </summary>
    void Update() { if(available) SetVerticesDirty(); }
    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear(); var r=rectTransform.rect;
        // Drop shadow: the same rect moved 5 units down, drawn first so it sits behind.
        Box(mesh,new Rect(r.xMin,r.yMin-5,r.width,r.height),
            new Color(0,.01f,.025f,.7f),new Color(0,.01f,.025f,.7f));
        Box(mesh,r,available?new Color(.92f,.42f,.055f):new Color(.08f,.15f,.19f),
            available?new Color(1,.83f,.3f):new Color(.15f,.24f,.29f));
        // Alpha swings between 0.55 and 0.95 at 2.4 radians per unscaled second, so it still
        // pulses while the game is paused.
        var line=available?new Color(1,.9f,.55f,.75f+.2f*Mathf.Sin(Time.unscaledTime*2.4f)):ReportUITheme.Border;
        // Four 2-unit bars inset by 3 form the border: bottom, top, left, right.
        Box(mesh,new Rect(r.xMin+3,r.yMin+3,r.width-6,2),line,line);
        Box(mesh,new Rect(r.xMin+3,r.yMax-5,r.width-6,2),line,line);
        Box(mesh,new Rect(r.xMin+3,r.yMin+3,2,r.height-6),line,line);
        Box(mesh,new Rect(r.xMax-5,r.yMin+3,2,r.height-6),line,line);
        if(available)
        {
            // A cheap saturated scan-line keeps the highlighted state readable
            // on small screens without adding per-frame GameObjects.
            var scan=new Color(1,1,.85f,.17f);
            // Covers the upper half, inset by 7, fading from faint cream at the centre to clear at
            // the top.
            Box(mesh,new Rect(r.xMin+7,r.center.y,r.width-14,r.height*.5f-7),scan,Color.clear);
        }
    }
    /// <summary>
    /// Adds one quad as two triangles; vertex indices are offset by the count already in the mesh,
    /// so any number of boxes can be added.
    /// </summary>
    static void Box(VertexHelper mesh,Rect r,Color bottom,Color top)
    {
        int o=mesh.currentVertCount;
        mesh.AddVert(new Vector2(r.xMin,r.yMin),bottom,Vector2.zero); mesh.AddVert(new Vector2(r.xMin,r.yMax),top,Vector2.zero);
        mesh.AddVert(new Vector2(r.xMax,r.yMax),top,Vector2.zero); mesh.AddVert(new Vector2(r.xMax,r.yMin),bottom,Vector2.zero);
        mesh.AddTriangle(o,o+1,o+2); mesh.AddTriangle(o,o+2,o+3);
    }
}
