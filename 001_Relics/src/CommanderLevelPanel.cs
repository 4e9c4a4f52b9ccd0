/*
 * Shows the commander level and an experience slider fed from CommanderLevelManager. ShowPanel
 * sets the target, and FixedUpdate steps the slider up toward it. AbsorbExperience animates the
 * slider directly with a pulsing glow, and its absorbing flag pauses FixedUpdate's stepping while
 * it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CommanderLevelPanel : MonoBehaviour
{
    public static CommanderLevelPanel instance;

    public Slider experienceSlider;
    public Text levelText;
    //正在吸收经验的对象是targetExperiencePointValue
    public int targetExperiencePointValue;

    bool absorbing;
    RelicRarityOutline absorptionGlow;

    /// <summary>
    /// Eases the slider from its current value to min(value, maximum) over 0.22 s, or 0.34 s when
    /// value reaches maximum, using unscaled time. For example, with start 20, value 50 and maximum
    /// 100, t=0.5 gives the cubic ease-out 1-0.125=0.875, so the slider is at 20+0.875*30=46.25.
    /// </summary>
    public IEnumerator AbsorbExperience(int value,int maximum)
    {
        if(!isActiveAndEnabled) yield break;
        absorbing=true;
        // The glow is created once and reused by later calls.
        if(!absorptionGlow)
        {
            absorptionGlow=RelicRarityOutline.Create(experienceSlider.transform,new Color(0.30f,1f,0.90f,0f));
            absorptionGlow.name="Experience absorption";
        }
        experienceSlider.maxValue=maximum;
        float start=experienceSlider.value;
        float elapsed=0f;
        float duration=value>=maximum?.34f:.22f;
        try
        {
            // The this check ends the loop if the panel is destroyed mid-animation.
            while(elapsed<duration&&this&&isActiveAndEnabled)
            {
                elapsed+=Time.unscaledDeltaTime;
                float t=Mathf.Clamp01(elapsed/duration);
                experienceSlider.value=Mathf.Lerp(start,Mathf.Min(value,maximum),1f-Mathf.Pow(1f-t,3f));
                absorptionGlow.color=new Color(.35f,1f,.9f,Mathf.Sin(t*Mathf.PI));
                absorptionGlow.transform.localScale=Vector3.one*(1f+.035f*Mathf.Sin(t*Mathf.PI));
                yield return null;
            }
            if(this&&isActiveAndEnabled&&value>=maximum)
            {
                absorptionGlow.color=new Color(.35f,1f,.9f,.75f);
                yield return new WaitForSecondsRealtime(.1f);
            }
        }
        finally
        {
            // Clearing absorbing lets FixedUpdate resume stepping, and the glow is hidden and its
            // scale reset.
            absorbing=false;
            if(absorptionGlow)
            {
                absorptionGlow.color=new Color(.35f,1f,.9f,0f);
                absorptionGlow.transform.localScale=Vector3.one;
            }
        }
    }
    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        ShowPanel();
    }

    public void ShowPanel()
    {
        experienceSlider.maxValue=CommanderLevelManager.instance.levelUpNeedExperiencePointTotal;

        targetExperiencePointValue= CommanderLevelManager.instance.commanderExperiencePoint;
        levelText.text = "LV:"+CommanderLevelManager.instance.commanderLevel.ToString();

        // The slider is snapped down when it sits above the target; otherwise FixedUpdate
        // climbs toward the target and never lowers the value.
        if(experienceSlider.value>targetExperiencePointValue)
        {
            experienceSlider.value=targetExperiencePointValue;
        }
    }

    void FixedUpdate()
    {
        if(absorbing) return;
        if(experienceSlider.value<targetExperiencePointValue)
        {
            // Each fixed step adds 10% of maxValue, so the slider can pass the target by up to one
            // step.
            experienceSlider.value+=0.1f*experienceSlider.maxValue;
        }
    }
}
