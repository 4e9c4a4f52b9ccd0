/*
 * Base for UI containers that react to the pointer. A press goes to an optional
 * SpaceButtonFeedback and plays a click sound. Hover scales the object by enterSize only when no
 * such feedback exists, and enabling pops the object in from zero scale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class ContainerBase : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    public float enterSize = 1.05f;

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        SpaceButtonFeedback feedback = GetComponent<SpaceButtonFeedback>();
        if (feedback)
        {
            feedback.Press(pointerEventData);
        }

        OnClickDown();
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        OnClickEnter();
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        OnClickExit();
    }

    public virtual void OnClickEnter()
    {
        if (!GetComponent<SpaceButtonFeedback>()) transform.localScale = Vector3.one * enterSize;
    }

    public virtual void OnClickExit()
    {
        if (!GetComponent<SpaceButtonFeedback>()) transform.localScale = Vector3.one;
    }

    public virtual void OnClickDown()
    {
        AudioManager.instance.PlayClip("click2");
    }

    public virtual void OnEnable()
    {
        FadeIn();
    }

    public void FadeIn()
    {
        transform.localScale = Vector3.zero;
        transform.DOKill();
        // DOKill stops any running scale tween first. SetUpdate(true) runs the 0.15 s grow on
        // unscaled time, and SetLink ties the tween to this object's lifetime.
        transform.DOScale(1, 0.15f).SetUpdate(true).SetLink(gameObject);
    }
}
