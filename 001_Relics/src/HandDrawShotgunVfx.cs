/*
 * Plays a one-shot sprite animation on this object, stretched to a given length and width. The
 * object destroys itself after the last frame. Initialize adds the renderer and is called once.
 */
using UnityEngine;

public sealed class HandDrawShotgunVfx : MonoBehaviour
{
    Sprite[] frames;
    SpriteRenderer spriteRenderer;
    float born, fps, length, width;

    public void Initialize(Sprite[] animationFrames, float frameRate, Vector2 size)
    {
        frames = animationFrames;
        fps = Mathf.Max(1f, frameRate);
        length = Mathf.Max(.01f, size.x);
        width = Mathf.Max(.01f, size.y);
        born = Time.time;
        spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        VisualPreferences.TrackWeapon(spriteRenderer);
        spriteRenderer.sortingOrder = 10;
        RenderAt(0f);
    }

    void LateUpdate() { RenderAt(Time.time - born); }

    public void RenderAt(float age)
    {
        int frame = Mathf.FloorToInt(Mathf.Max(0f, age) * fps);
        // Past the last frame, or with no frames, the whole object is destroyed.
        if (frames == null || frame >= frames.Length)
        {
            if (spriteRenderer) spriteRenderer.enabled = false;
            Destroy(gameObject);
            return;
        }
        var sprite = frames[frame];
        // A null frame hides the sprite for that frame only.
        spriteRenderer.enabled = sprite != null;
        if (!sprite) return;
        spriteRenderer.sprite = sprite;
        float scaleX = length * sprite.pixelsPerUnit / sprite.rect.width;
        float scaleY = width * sprite.pixelsPerUnit / sprite.rect.height;
        transform.localScale = new Vector3(scaleX, scaleY, 1f);
        // The x offset uses pivot.x alone so the sprite's left edge sits at the parent origin and
        // extends along +x. The y offset centers it vertically.
        transform.localPosition = new Vector3(sprite.pivot.x / sprite.pixelsPerUnit * scaleX, (sprite.pivot.y - sprite.rect.height * .5f) / sprite.pixelsPerUnit * scaleY, 0f);
    }
}
