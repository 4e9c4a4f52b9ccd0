/*
 * Holds two coroutines that give visual feedback for commander experience. LevelUpNotice builds a
 * temporary banner with a localized title and the level number, then animates it in and out over
 * 0.95 s. Fly sends a spark with four trailing dots along a curved path from a screen point to the
 * panel's experience slider. Both use unscaled time, both stop at once if
 * CommanderLevelPanel.instance is missing, and both destroy what they created in a finally block.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class LabExperienceFlight
{
    public static IEnumerator LevelUpNotice(int level)
    {
        CommanderLevelPanel panel=CommanderLevelPanel.instance;
        if(!panel)yield break;
        Canvas root=panel.GetComponentInParent<Canvas>().rootCanvas;
        // Falls back to the panel's root canvas when no EffectCanvas instance exists.
        Transform parent=EffectCanvas.instance?EffectCanvas.instance.transform:root.transform;
        GameObject notice=new GameObject("Commander level announcement",typeof(RectTransform),typeof(CanvasGroup));
        RectTransform rect=(RectTransform)notice.transform;rect.SetParent(parent,false);
        rect.anchorMin=rect.anchorMax=new Vector2(.5f,.56f);rect.sizeDelta=new Vector2(540,130);
        // Turning off raycast blocking keeps the banner from intercepting clicks on the UI
        // underneath it.
        CanvasGroup group=notice.GetComponent<CanvasGroup>();group.blocksRaycasts=group.interactable=false;
        Text text=new GameObject("Level reached",typeof(RectTransform),typeof(CanvasRenderer),typeof(Text)).GetComponent<Text>();
        text.transform.SetParent(rect,false);text.rectTransform.sizeDelta=new Vector2(520,95);
        text.font=panel.levelText.font;text.fontSize=34;text.fontStyle=FontStyle.Bold;text.alignment=TextAnchor.MiddleCenter;
        // Best fit shrinks long localized titles to as little as 22 instead of letting them
        // overflow the 520×95 box.
        text.resizeTextForBestFit=true;text.resizeTextMinSize=22;text.resizeTextMaxSize=34;text.color=new Color(.7f,1,.95f);text.raycastTarget=false;
        text.text=LocalizationManager.Instance.Get("commanderReachLevelTitle")+"\nLV "+level;
        Shadow shadow=text.gameObject.AddComponent<Shadow>();shadow.effectColor=new Color(0,0,0,.9f);shadow.effectDistance=new Vector2(0,-3);
        RectTransform[] lines=new RectTransform[2];
        for(int i=0;i<lines.Length;i++){
            Image line=new GameObject("Level flare",typeof(RectTransform),typeof(CanvasRenderer),typeof(Image)).GetComponent<Image>();
            line.transform.SetParent(rect,false);line.color=new Color(.25f,1,.9f,.8f);line.raycastTarget=false;lines[i]=line.rectTransform;
            // The flares sit at ±57, above and below the 95-high text and inside the 130-high
            // banner.
            lines[i].anchoredPosition=new Vector2(0,i==0?57:-57);lines[i].sizeDelta=new Vector2(380,2);
        }
        if(AudioManager.instance)AudioManager.instance.PlayClip("upgrade full");
        // The finally block removes the banner when the loop ends or when the enumerator is
        // disposed early.
        try {
            const float t=.95f;float elapsed=0;
            while(elapsed<t){
                elapsed+=Time.unscaledDeltaTime;
                // The banner fades in over 0.18 s and fades out between 0.72 and 0.95 s. At 0.09
                // s, fade is 0.5, the scale is 0.9825 and y is -7. At 0.835 s, alpha is 0.5 and y
                // is +9.
                float fade=Mathf.Clamp01(elapsed/.18f),exit=Mathf.Clamp01((elapsed-.72f)/.23f);
                group.alpha=fade*(1-exit);
                rect.localScale=Vector3.one*(1-.14f*Mathf.Pow(1-fade,3)+exit*.03f);
                rect.anchoredPosition=new Vector2(0,-14*(1-fade)+exit*18);
                foreach(RectTransform line in lines)line.localScale=new Vector3(1-Mathf.Pow(1-fade,3),1,1);
                yield return null;
            }
        } finally { if(notice)Object.Destroy(notice); }
    }

    public static IEnumerator Fly(Vector2 startScreen)
    {
        CommanderLevelPanel panel=CommanderLevelPanel.instance;
        if(!panel||!panel.isActiveAndEnabled)yield break;
        Canvas root=panel.GetComponentInParent<Canvas>().rootCanvas;
        RectTransform parent=(RectTransform)root.transform;
        // Overlay canvases need a null camera for screen-to-local conversion.
        Camera camera=root.renderMode==RenderMode.ScreenSpaceOverlay?null:root.worldCamera;
        Vector2 start;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent,startScreen,camera,out start);
        GameObject spark=new GameObject("Research experience point",typeof(RectTransform),typeof(CanvasRenderer),typeof(ExperienceSparkGraphic));
        RectTransform rect=(RectTransform)spark.transform;rect.SetParent(parent,false);
        // Anchoring at the parent's pivot makes anchoredPosition match the pivot-relative point
        // that ScreenPointToLocalPointInRectangle returns.
        rect.anchorMin=rect.anchorMax=parent.pivot;rect.sizeDelta=new Vector2(38,38);
        spark.GetComponent<ExperienceSparkGraphic>().raycastTarget=false;
        RectTransform[] trail=new RectTransform[4];
        for(int i=0;i<trail.Length;i++){
            GameObject puff=new GameObject("XP trail",typeof(RectTransform),typeof(CanvasRenderer),typeof(Image));
            trail[i]=(RectTransform)puff.transform;trail[i].SetParent(parent,false);trail[i].anchorMin=trail[i].anchorMax=parent.pivot;
            // Trail dots shrink and fade with distance behind the spark. Their sizes are 7, 5.7,
            // 4.4 and 3.1, and their alphas are 0.45, 0.36, 0.27 and 0.18.
            trail[i].sizeDelta=Vector2.one*(7-i*1.3f);Image img=puff.GetComponent<Image>();
            if(SpriteManager.instance)img.sprite=SpriteManager.instance.circleBgSprite;img.raycastTarget=false;
            img.color=new Color(.3f,.9f,1,.45f-i*.09f);
        }
        try {
            const float t=.58f;float elapsed=0;
            // The flight ends early if the panel is destroyed or disabled mid-flight.
            while(elapsed<t&&panel&&panel.isActiveAndEnabled){
                elapsed+=Time.unscaledDeltaTime;
                float progress=Mathf.Clamp01(elapsed/t);
                // The target is recomputed every frame, so the spark follows the slider if it
                // moves.
                Vector2 target=parent.InverseTransformPoint(panel.experienceSlider.transform.position);
                // The control point is 40% of the way to the target and raised 140 units, which
                // makes the path arc upward.
                Vector2 control=Vector2.Lerp(start,target,.4f)+Vector2.up*140;
                // Index -1 is the spark itself, and each trail dot lags 0.035 progress behind the
                // one before. Squaring the age eases the start. At progress 0.5, the spark's age
                // is 0.25 and trail[3]'s age is about 0.13.
                for(int i=-1;i<trail.Length;i++){
                    float age=Mathf.Clamp01(progress-(i+1)*.035f);age*=age;
                    // This is the quadratic Bézier through start, control and target.
                    Vector2 point=(1-age)*(1-age)*start+2*(1-age)*age*control+age*age*target;
                    if(i<0)rect.anchoredPosition=point;else trail[i].anchoredPosition=point;
                }
                // Over the last 14% of progress, the spark shrinks to 35% of its size. At progress
                // 1, the sine term is 0, so the scale is 0.35.
                float land=Mathf.InverseLerp(.86f,1,progress);
                rect.localScale=Vector3.one*(1+.15f*Mathf.Sin(progress*Mathf.PI))*(1-land*.65f);
                // The spark wobbles up to ±12 degrees, making one full swing over the flight.
                rect.localRotation=Quaternion.Euler(0,0,Mathf.Sin(progress*Mathf.PI*2)*12);
                yield return null;
            }
        } finally {
            // The trail dots are separate children of the canvas rather than of the spark, so each
            // one is destroyed on its own.
            if(spark)Object.Destroy(spark);
            foreach(RectTransform puff in trail)if(puff)Object.Destroy(puff.gameObject);
        }
    }
}
