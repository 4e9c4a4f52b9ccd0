/*
 * Floating text that rises at 50 units per second, scales its size by `sizeCurve`, and destroys
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventTextEffect : MonoBehaviour
{
    public Text contentText;

    public AnimationCurve sizeCurve;

    public float timer;

    public float animatorSpeed = 1.5f;

    private void Start()
    {
        // The lifetime is 1 / animatorSpeed, so the timer reaches exactly 1 at destruction. With
        // 1.5, that is about 0.67 seconds over a curve sampled from 0 to 1.
        Destroy(gameObject, 1f / animatorSpeed);
    }

    public void ShowText(string _string)
    {
        contentText.text = _string;
    }

    public static EventTextEffect NewEventTextEffect()
    {
        var eventTextEffect = Instantiate(Resources.Load<EventTextEffect>("Prefab/ui/effect/eventTextEffect"), EffectCanvas.instance.effectPanel);
        eventTextEffect.transform.localPosition = new Vector3(0f, -200f, 0f);
        return eventTextEffect;
    }

    private void FixedUpdate()
    {
        transform.position += new Vector3(0f, 1f, 0f) * Time.deltaTime * 50f;
        timer += Time.deltaTime * 1f * animatorSpeed;
        transform.localScale = Vector3.one * sizeCurve.Evaluate(timer);
    }
}
