/*
 * Tints every child sprite of the base towards a pulsing dark red while the effect is enabled,
 * then fades back and writes the saved colours back. SetActive is the only entry point: it adds
 * the component on demand, saves colours on the first enable of each cycle, and sets the target.
 * LateUpdate fades the tint in or out and ends the cycle through Restore once it reaches zero.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>Tints the base while Iron Curtain is active and restores its
/// original colours afterwards, without repeatedly compounding the tint.</summary>
[DefaultExecutionOrder(250)]
public sealed class IronCurtainBaseVisual : MonoBehaviour
{
    SpriteRenderer[] sprites;
    Color[] original;
    bool active;
    bool captured;
    float strength;
    public static void SetActive(bool enabled)
    {
        if (!TheBase.instance) return;
        var visual = TheBase.instance.GetComponent<IronCurtainBaseVisual>();
        if (!visual && enabled)
            visual = TheBase.instance.gameObject.AddComponent<IronCurtainBaseVisual>();
        if (!visual) return;
        // Colours are saved once per cycle, so repeated enables keep blending from the untinted
        // colours; Restore clears captured so the next cycle saves them again.
        if (enabled && !visual.captured)
        {
            visual.sprites = visual.GetComponentsInChildren<SpriteRenderer>(true);
            visual.original = new Color[visual.sprites.Length];
            for (int i = 0; i < visual.sprites.Length; ++i)
                visual.original[i] = visual.sprites[i].color;
            visual.captured = true;
        }
        visual.active = enabled;
    }
    void LateUpdate()
    {
        if (!captured) return;
        // At 5 per unscaled second a full fade takes 0.2 s, even while game time is paused.
        strength = Mathf.MoveTowards(strength, active ? 1f : 0f, Time.unscaledDeltaTime * 5f);
        if (!active && strength <= 0f) { Restore(); return; }
        // The red channel pulses between 0.03 and 0.08 while green, blue and alpha stay fixed.
        float flash = 0.055f + 0.025f * Mathf.Sin(Time.unscaledTime * 5f);
        for (int i = 0; i < sprites.Length; ++i)
            if (sprites[i]) sprites[i].color = Color.Lerp(original[i],
                new Color(flash, 0.018f, 0.025f, original[i].a), strength);
    }
    void Restore()
    {
        if (captured) for (int i = 0; i < sprites.Length; ++i)
            if (sprites[i]) sprites[i].color = original[i];
        captured = active = false;
        strength = 0f;
    }
    void OnDisable() { Restore(); }
    void OnDestroy() { Restore(); }
}
