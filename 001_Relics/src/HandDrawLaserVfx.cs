/*
 * Draws one laser shot as child sprites: a body, a muzzle and one impact per hit. All are animated
 * in step for Lifetime seconds, then the object is destroyed. Initialize is called once, after the
 * component is added. It stores the frames, creates the parts and turns hit world positions into
 * local space. The body stretches along local +x from the origin to length, and the muzzle sits at
 * the origin. RenderAt loops the frames and fades alpha over the last 0.12 s.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class HandDrawLaserVfx : MonoBehaviour
{
    SpriteRenderer beam, muzzle;
    readonly List<SpriteRenderer> hits = new List<SpriteRenderer>();
    readonly List<Vector3> hitPositions = new List<Vector3>();
    readonly List<float> hitHeights = new List<float>();

    public struct Impact
    {
        public Vector3 position;
        public float height;
        public Impact(Vector3 position, float height) { this.position = position; this.height = height; }
    }

    Sprite[] beamFrames, muzzleFrames, hitFrames;
    public float FramesPerSecond = 15f;
    float born, length, width;
    public const float Lifetime = .65f;

    public void Initialize(Sprite[] body, Sprite[] from, Sprite[] hit, float span, float thickness, List<Impact> worldHits)
    {
        beamFrames = body; muzzleFrames = from; hitFrames = hit;
        // Minimum sizes keep the scales from reaching zero.
        length = Mathf.Max(.01f, span); width = Mathf.Max(.03f, thickness); born = Time.time;
        beam = CreatePart("Laser body", 8); muzzle = CreatePart("Laser emission", 10);
        // World length of local up, used to turn impact heights from world units into local ones.
        // On an object scaled 2, a height of 1 becomes 0.5.
        float parentScaleY = Mathf.Max(.001f, transform.TransformVector(Vector3.up).magnitude);
        foreach (var worldHit in worldHits) { hitPositions.Add(transform.InverseTransformPoint(worldHit.position)); hitHeights.Add(Mathf.Max(.05f, worldHit.height) / parentScaleY); hits.Add(CreatePart("Laser impact", 11)); }
        RenderAt(0f);
    }

    SpriteRenderer CreatePart(string partName, int order)
    {
        var raw = new GameObject(partName) { layer = gameObject.layer }; raw.transform.SetParent(transform, false);
        var renderer = raw.AddComponent<SpriteRenderer>(); VisualPreferences.TrackWeapon(renderer); renderer.sortingOrder = order; return renderer;
    }

    void LateUpdate()
    {
        float age = Time.time - born;
        if (age >= Lifetime) { Destroy(gameObject); return; }
        RenderAt(age);
    }

    public void RenderAt(float age)
    {
        int frame = Mathf.FloorToInt(Mathf.Max(0f, age) * Mathf.Max(1f, FramesPerSecond));
        // Fade example: at age 0.59, alpha is (0.65 − 0.59) / 0.12 = 0.5. Before 0.53 it stays
        // clamped at 1.
        float alpha = age < 0f || age >= Lifetime ? 0f : Mathf.Clamp01((Lifetime - age) / .12f);
        // Centered at half the length so the body spans 0..length.
        Draw(beam, beamFrames, frame, new Vector3(length * .5f, 0f), length, width, alpha);
        // Span 0 makes the muzzle scale uniformly, at least 0.45 or 2.1 times the width.
        Draw(muzzle, muzzleFrames, frame, Vector3.zero, 0f, Mathf.Max(.45f, width * 2.1f), alpha);
        for (int i = 0; i < hits.Count; i++)
            Draw(hits[i], hitFrames, frame, hitPositions[i], 0f, hitHeights[i], alpha);
    }

    static void Draw(SpriteRenderer renderer, Sprite[] frames, int frame, Vector3 center, float span, float height, float alpha)
    {
        if (!renderer) return;
        // The modulo makes each animation loop for as long as the laser lives.
        if (frames == null || frames.Length == 0 || !frames[frame % frames.Length] || alpha <= 0f)
        { renderer.enabled = false; return; }
        var sprite = frames[frame % frames.Length];
        renderer.enabled = true; renderer.sprite = sprite;
        float scaleY = height * sprite.pixelsPerUnit / sprite.rect.height;
        // With no span, x reuses the y scale so the sprite keeps its own aspect.
        float scaleX = span > 0f ? span * sprite.pixelsPerUnit / sprite.rect.width : scaleY;
        renderer.transform.localScale = new Vector3(scaleX, scaleY, 1f);
        // Pivot compensation places the sprite's visual center on center.
        renderer.transform.localPosition = center + new Vector3((sprite.pivot.x - sprite.rect.width * .5f) / sprite.pixelsPerUnit * scaleX, (sprite.pivot.y - sprite.rect.height * .5f) / sprite.pixelsPerUnit * scaleY, 0f);
        renderer.color = new Color(1f, 1f, 1f, alpha);
    }
}
