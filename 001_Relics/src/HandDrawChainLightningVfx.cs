/*
 * Draws hand-drawn lightning with sprite renderers kept on one lazily created object. Discharge
 * places a bolt between two points and Hit places an impact column at a point. Each kind has its
 * own ring of reusable slots, so the 33rd call reuses the oldest slot of that kind. A slot stores
 * its frames, start time and placement. Draw picks a frame from elapsed time times fps and hides
 * the slot after the last frame. LateUpdate redraws every slot each frame, and Clear hides them
 * all.
 */
using UnityEngine;

public sealed class HandDrawChainLightningVfx : MonoBehaviour
{
    /// <summary>
    /// Size of each ring: the bolt ring and the impact ring.
    /// </summary>
    const int Capacity = 32;
    static HandDrawChainLightningVfx instance;
    sealed class Link
    {
        public SpriteRenderer renderer;
        public Sprite[] frames;
        public Vector3 center;
        public Quaternion rotation;
        /// <summary>
        /// born is Time.time at emission. length is the bolt span or the impact height, in world
        /// units.
        /// </summary>
        public float born, length, fps;
        /// <summary>
        /// Impacts keep the width that follows from the sprite's aspect. Bolts are clamped in Draw.
        /// </summary>
        public bool isImpact;
    }

    readonly Link[] links = new Link[Capacity];
    readonly Link[] impacts = new Link[Capacity];
    int cursor;
    int impactCursor;

    public static void Hit(Vector3 position, float height, Sprite[] frames, float fps)
    {
        if (frames == null || frames.Length == 0) return;
        if (!instance) instance = new GameObject("Hand-drawn chain lightning").AddComponent<HandDrawChainLightningVfx>();
        // Takes the current slot and advances the cursor with wraparound: 31 goes to 0.
        int index = instance.impactCursor; instance.impactCursor = (index + 1) % Capacity;
        if (instance.impacts[index] == null)
        {
            var raw = new GameObject("Lightning impact " + index);
            raw.transform.SetParent(instance.transform, false);
            // Impacts sort at 11, above bolts at 8.
            var renderer = raw.AddComponent<SpriteRenderer>(); VisualPreferences.TrackWeapon(renderer); renderer.sortingOrder = 11;
            instance.impacts[index] = new Link { renderer = renderer, isImpact = true };
        }
        var link = instance.impacts[index];
        link.frames = frames; link.fps = Mathf.Max(1f, fps); link.born = Time.time;
        link.center = position; link.length = Mathf.Max(0.05f, height); link.rotation = Quaternion.identity;
        Draw(link, Time.time);
    }

    public static void Discharge(Vector3 from, Vector3 to, Sprite[] frames, float fps)
    {
        if (frames == null || frames.Length == 0) return;
        Vector3 delta = to - from; delta.z = 0f;
        // Bolts shorter than 0.01 units in the XY plane are dropped.
        if (delta.sqrMagnitude < 0.0001f) return;
        if (!instance) instance = new GameObject("Hand-drawn chain lightning").AddComponent<HandDrawChainLightningVfx>();
        instance.Emit(from, to, delta, frames, Mathf.Max(1f, fps));
    }

    void Emit(Vector3 from, Vector3 to, Vector3 delta, Sprite[] frames, float fps)
    {
        int index = cursor; cursor = (cursor + 1) % Capacity;
        if (links[index] == null)
        {
            var raw = new GameObject("Lightning link " + index);
            raw.transform.SetParent(transform, false);
            var renderer = raw.AddComponent<SpriteRenderer>(); VisualPreferences.TrackWeapon(renderer); renderer.sortingOrder = 8;
            links[index] = new Link { renderer = renderer };
        }
        var link = links[index];
        link.frames = frames; link.fps = fps; link.born = Time.time;
        link.center = (from + to) * .5f; link.length = delta.magnitude;
        // The +90 turns the sprite's local vertical axis onto the from–to line, because Draw
        // stretches length along local y.
        link.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg + 90f);
        Draw(link, Time.time);
    }

    void LateUpdate()
    {
        foreach (var link in links)
            if (link != null) Draw(link, Time.time);
        foreach (var impact in impacts)
            if (impact != null) Draw(impact, Time.time);
    }

    static void Draw(Link link, float now)
    {
        // Frame from elapsed time: at 12 fps, 0.25 s after emission gives frame 3.
        int frame = Mathf.FloorToInt((now - link.born) * link.fps);
        // Past the last frame, the slot is hidden but kept for reuse.
        if (link.frames == null || frame < 0 || frame >= link.frames.Length || !link.frames[frame])
        { link.renderer.enabled = false; return; }
        var sprite = link.frames[frame];
        float fullWidth = link.length * sprite.rect.width / sprite.rect.height;
        // Width follows the sprite's aspect: length 2 with a 64×256 sprite gives 0.5. Bolts are
        // clamped to 0.12–0.6. Dividing by the sprite's native width in units turns this into a
        // scale.
        float width = (link.isImpact ? fullWidth : Mathf.Clamp(fullWidth, .12f, .6f)) * sprite.pixelsPerUnit / sprite.rect.width;
        float height = (link.length) * sprite.pixelsPerUnit / sprite.rect.height;
        // Offsets by the pivot so the sprite's visual center lands on link.center whatever its
        // pivot.
        Vector3 localCenter = new Vector3((sprite.pivot.x - sprite.rect.width * .5f) / sprite.pixelsPerUnit * width,
            (sprite.pivot.y - sprite.rect.height * .5f) / sprite.pixelsPerUnit * height, 0f);
        link.renderer.sprite = sprite; link.renderer.enabled = true;
        link.renderer.transform.SetPositionAndRotation(link.center + link.rotation * localCenter, link.rotation);
        link.renderer.transform.localScale = new Vector3(width, height, 1f);
    }

    public static void Clear()
    {
        if (!instance) return;
        foreach (var link in instance.links)
            if (link != null) { link.frames = null; link.renderer.enabled = false; }
        foreach (var impact in instance.impacts)
            if (impact != null) { impact.frames = null; impact.renderer.enabled = false; }
    }
    void OnDisable() { foreach (var link in links) if (link != null) link.renderer.enabled = false; foreach (var impact in impacts) if (impact != null) impact.renderer.enabled = false; }
    /// <summary>
    /// Clearing the static lets the next call build a new host.
    /// </summary>
    void OnDestroy() { if (instance == this) instance = null; }
}
