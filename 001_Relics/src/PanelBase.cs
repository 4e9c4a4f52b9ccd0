/*
 * Base for pop-up panels. Every enable pops the panel from zero scale to full over 0.15 s on
 * unscaled time, so it also animates while paused. Close destroys the panel and can be overridden,
 * and a button opens an external bug report page.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class PanelBase : MonoBehaviour
{
    private void OnEnable()
    {
        FadeIn();
    }

    public void FadeIn()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.15f).SetUpdate(true);
    }

    public virtual void CloseButtonClick()
    {
        Destroy(gameObject);
    }

    public void ReportBugButton()
    {
        Application.OpenURL("https://steamcommunity.com/app/4271680/discussions/0/806848596440876229/");
    }
}
