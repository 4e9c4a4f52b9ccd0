/*
 * Shows a tutorial hint under the effect canvas, created through NewTutorialTipTextContainer. The
 * hint's background width follows its text, and its arrow bobs on every physics step.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTipTextContainer : ContainerBase
{
    public Image tipTextImage;
    public Text tipText;
    public Image arrowImage;

    public void SetText(string _string)
    {
        tipText.text=_string;
        // Width is 35 units per character at a fixed height of 85; for example, a 10-character tip
        // gets 350 x 85.
        tipTextImage.GetComponent<RectTransform>().sizeDelta=new Vector2(_string.Length*35,85);
    }

    public static TutorialTipTextContainer NewTutorialTipTextContainer()
    {
        return Instantiate(
            Resources.Load<TutorialTipTextContainer>("Prefab/ui/tutorialTipTextContainer"),
            EffectCanvas.instance.transform
        );
    }

    void FixedUpdate()
    {
        // The arrow moves between y -5 and 5, completing one cycle about every 1.26 seconds
        // (2π/5).
        arrowImage.transform.localPosition = new Vector3(0, Mathf.Cos(Time.time *5 )*5, 0);
    }
}
