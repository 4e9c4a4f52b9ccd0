/*
 * Plays an animated flame as a stack of child SpriteRenderer layers, each scaled so one frame
 * spans Length, spread across Width. LateUpdate passes RenderAt the time since the last enable.
 * RenderAt creates layers on demand, disables surplus ones, and hides all of them outside
 * 0..Duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>Layered pixel-art flame ribbon in front of the flamethrower's emitter. Each layer plays
/// the frames offset from its neighbour, and the whole ribbon fades in and out over its duration.</summary>
[DefaultExecutionOrder(125)]
public sealed class FlamethrowerVfx : MonoBehaviour
{
    [MinAttribute(1f)] public float FramesPerSecond = 15f;
    public Sprite[] Frames;
    public float Length = 3f;
    public float Width = 2f;
    public float Duration = 3f;
    private readonly List<SpriteRenderer> layers = new List<SpriteRenderer>();
    private float born;

    private void OnEnable()
    {
        born = Time.time;
    }

    private void LateUpdate()
    {
        RenderAt(Time.time - born);
    }

    /// <summary>Renders the flame as it looks at the given age.</summary>
    public void RenderAt(float age)
    {
        // A usable first frame is required because its aspect sets the layer thickness.
        if (Frames == null || Frames.Length == 0 || !Frames[0] || age < 0f || age >= Duration)
        {
            HideLayers();
            return;
        }

        float length = Mathf.Max(0.01f, Length);
        float width = Mathf.Max(0.01f, Width);
        // Layers keep the first frame's aspect at full length, capped at Width, and overlapping
        // layers fill the leftover width. For example, Length 3, Width 2 and a 64×16 frame give
        // thickness 0.75, leftover 1.25 and 5 layers.
        float thickness = Mathf.Min(width, length * Frames[0].rect.height / Frames[0].rect.width);
        float perpendicular = Mathf.Max(0f, width - thickness);
        int wanted = Mathf.Clamp(1 + Mathf.CeilToInt(perpendicular / (thickness * 0.45f)), 1, 32);
        while (layers.Count < wanted)
        {
            GameObject child = new GameObject("Flame layer " + layers.Count);
            child.transform.SetParent(transform, false);
            child.layer = gameObject.layer;
            SpriteRenderer renderer = child.AddComponent<SpriteRenderer>();
            VisualPreferences.TrackWeapon(renderer);
            renderer.sortingOrder = 9;
            layers.Add(renderer);
        }

        // The flame fades in over 0.04 s and out over the last 0.12 s.
        float overallFade = Mathf.Clamp01(age / 0.04f) * Mathf.Clamp01((Duration - age) / 0.12f);
        for (int i = 0; i < layers.Count; i++)
        {
            SpriteRenderer renderer = layers[i];
            if (i >= wanted) { renderer.enabled = false; continue; }

            // Each layer runs two frames ahead of the previous one, wrapping around the frame
            // list.
            int frame = (Mathf.FloorToInt(age * Mathf.Max(1f, FramesPerSecond)) + i * 2) % Frames.Length;
            Sprite sprite = Frames[frame];
            renderer.enabled = sprite != null;
            if (!sprite) continue;

            renderer.sprite = sprite;
            float scaleX = length * sprite.pixelsPerUnit / sprite.rect.width;
            float scaleY = thickness * sprite.pixelsPerUnit / sprite.rect.height;
            // Layers are spread evenly across the leftover width, centered on the axis.
            float normal = wanted == 1 ? 0f : (i / (float) (wanted - 1) - 0.5f) * perpendicular;
            renderer.transform.localScale = new Vector3(scaleX, scaleY, 1f);
            // The pivot offset puts the sprite's left edge at the emitter and its vertical middle
            // on the layer's offset.
            renderer.transform.localPosition = new Vector3(sprite.pivot.x / sprite.pixelsPerUnit * scaleX,
                normal + (sprite.pivot.y - sprite.rect.height * 0.5f) / sprite.pixelsPerUnit * scaleY, 0f);
            renderer.color = new Color(1f, 1f, 1f, overallFade);
        }
    }


    private void HideLayers()
    {
        foreach (SpriteRenderer renderer in layers)
            if (renderer) renderer.enabled = false;
    }

    private void OnDisable()
    {
        HideLayers();
    }
}
