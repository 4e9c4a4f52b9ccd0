/*
 * A short crack burst: eight zigzag lines spread out from a point and fade over 0.65 s, then the
 * object destroys itself. Play keeps a static list of live bursts capped at 32, destroying the
 * oldest when full. The burst spawns 0.25 units above the given position. All lines share one
 * material, which is destroyed along with the burst.
 */
using UnityEngine;

public sealed class FractureVisual : MonoBehaviour
{
    static readonly System.Collections.Generic.List<FractureVisual> live = new();
    readonly LineRenderer[] cracks = new LineRenderer[8];
    Material material;
    float age;

    public static void Play(Vector3 position)
    {
        // Destroyed bursts compare equal to null in Unity and are pruned first, so the cap counts
        // only live ones.
        live.RemoveAll(v => !v);
        if (live.Count >= 32) { var v = live[0]; live.RemoveAt(0); if (v) Destroy(v.gameObject); }
        var shard = new GameObject("Fracture cracks and shards")
        { transform = { position = position + Vector3.up * 0.25f } };
        var visual = shard.AddComponent<FractureVisual>();
        live.Add(visual);
    }

    void Awake()
    {
        material = new Material(Shader.Find("Sprites/Default"));
        for (var index = 0; index < cracks.Length; index++)
        {
            var stroke = new GameObject("Fracture shard");
            stroke.transform.SetParent(transform, false);
            var line = stroke.AddComponent<LineRenderer>();
            VisualPreferences.TrackWeapon(line);
            cracks[index] = line;
            line.sharedMaterial = material;
            line.useWorldSpace = false;
            line.positionCount = 4;
            line.sortingOrder = 55;
            line.numCapVertices = 2;
        }
    }

    void Update()
    {
        age += Time.deltaTime;
        // life goes from 0 to 1 over 0.65 s and drives both the growth and the fade.
        var life = Mathf.Clamp01(age / 0.65f);
        for (var index = 0; index < cracks.Length; index++)
        {
            // The cracks are spaced evenly 45° apart: index 2 gives π/2, pointing straight up.
            var angle = index * Mathf.PI * 2f / cracks.Length;
            var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
            var normal = new Vector3(-direction.y, direction.x);
            // The inner end of each crack moves from 0.08 out to 0.78, and each crack spans a
            // further 0.43.
            var extension = 0.08f + life * 0.7f;
            var line = cracks[index];
            line.SetPosition(0, direction * extension);
            line.SetPosition(1, direction * (extension + 0.18f) + normal * 0.09f);
            line.SetPosition(2, direction * (extension + 0.30f) - normal * 0.05f);
            line.SetPosition(3, direction * (extension + 0.43f));
            // Width and alpha shrink linearly to zero as life reaches 1.
            line.startWidth = 0.055f * (1f - life);
            line.endWidth = 0.012f * (1f - life);
            line.startColor = new Color(1f, 0.95f, 0.8f, 1f - life);
            line.endColor = new Color(1f, 0.3f, 0.12f, 1f - life);
        }
        if (age >= 0.65f) Destroy(gameObject);
    }

    void OnDestroy()
    {
        live.Remove(this);
        if (material) Destroy(material);
    }
}
