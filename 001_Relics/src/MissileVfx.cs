/*
 * Exhaust, Smoke and Impact record timed events into fixed ring buffers on a singleton that is
 * created on first use. Each LateUpdate, RenderAt rebuilds one vertex-colored mesh from scratch by
 * aging every slot against the current time and turning the live ones into discs and rings.
 * Geometry is emitted in a fixed order: smoke puffs, burst base smoke, exhaust flames, then the
 * bright burst stages. Grounded bursts have their vertices passed through BaseGroundVfx.Clip. A
 * wrapping cursor overwrites the oldest slot, so there is no per-event allocation or cleanup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Merges short-lived exhaust particles and base explosions into one dynamic vertex-colored mesh,
// instead of paying a GameObject, ParticleSystem, MeshFilter, MeshRenderer and Destroy for each event.
[DefaultExecutionOrder(100)]
public sealed class MissileVfx : MonoBehaviour {
    /// <summary>
    /// Ring capacity shared by flames and smoke; the 769th puff overwrites slot 0 even if it is
    /// still visible.
    /// </summary>
    private const int MaxPuffs = 768;
    private const int MaxBursts = 32;
    /// <summary>
    /// Lifetime of a burst's base smoke; also sets its fade curve and the spark travel rate.
    /// </summary>
    private const float BlastSmokeDuration = 2.2f;

    private static readonly Color Orange = new Color(1f, 0.29f, 0.045f);
    private static readonly Color Gold = new Color(1f, 0.68f, 0.14f);
    private static readonly Color Hot = new Color(1f, 0.96f, 0.7f);

    /// <summary>
    /// Flame puffs use direction for orientation; smoke puffs leave it zero.
    /// </summary>
    private struct Puff { public Vector3 position, direction; public float born, size; public bool flame; }
    private struct Burst { public Vector3 position; public float born, radius, seed; public bool groundedBase; }

    private readonly Puff[] puffs = new Puff[MaxPuffs];
    private readonly Burst[] bursts = new Burst[MaxBursts];
    /// <summary>
    /// Sized up front so the lists rarely regrow while the mesh is rebuilt each frame.
    /// </summary>
    private readonly List<Vector3> vertices = new List<Vector3>(32000);
    private readonly List<Color> colors = new List<Color>(32000);
    private readonly List<int> triangles = new List<int>(96000);
    /// <summary>
    /// Cursors only increase, and the modulo picks the slot, so the newest event always replaces
    /// the oldest.
    /// </summary>
    private int puffCursor, burstCursor;

    private static MissileVfx instance;
    private Mesh mesh;
    private Material material;

    /// <summary>
    /// Unity's bool check treats a destroyed instance as null, so a destroyed host is rebuilt on
    /// the next call.
    /// </summary>
    private static MissileVfx Get() {
        if (!instance) {
            var host = new GameObject("Missile effects (batched)");
            instance = host.AddComponent<MissileVfx>();
        }
        return instance;
    }

    private void Awake() {
        // 32-bit indices let the combined mesh go past the 65,535-vertex limit of 16-bit indices.
        mesh = new Mesh { name = "Missile effect geometry", indexFormat = IndexFormat.UInt32 };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        material = new Material(Shader.Find("Sprites/Default")) { name = "Missile effects vertex color" };
        var renderer = gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(renderer);
        renderer.sharedMaterial = material;
        renderer.sortingOrder = 6;
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        // Empty slots start 100 s in the past, so they fall outside every age window before the
        // first event.
        for (int i = 0; i < MaxPuffs; i++) puffs[i].born = -100f;
        for (int i = 0; i < MaxBursts; i++) bursts[i].born = -100f;
    }

    public static void Exhaust(Vector3 position, Vector3 direction, float size) {
        var fx = Get();
        // Flame puffs are drawn for only 0.05 s after birth.
        fx.puffs[fx.puffCursor++ % MaxPuffs] = new Puff {
            position = position,
            direction = direction,
            size = size,
            born = Time.time,
            flame = true
        };
    }

    public static void Smoke(Vector3 position, float size) {
        var fx = Get();
        // Smoke puffs last 0.55 s.
        fx.puffs[fx.puffCursor++ % MaxPuffs] = new Puff {
            position = position,
            size = size,
            born = Time.time
        };
    }

    public static void Impact(Vector3 position, float radius, bool groundedBase = false) {
        var fx = Get();
        int index = fx.burstCursor++;
        // The seed is derived from the running count, so consecutive bursts start their lobe and
        // spark patterns at different angles.
        fx.bursts[index % MaxBursts] = new Burst {
            position = position,
            born = Time.time,
            radius = Mathf.Clamp(radius, 0.35f, 4f),
            seed = index * 2.39996f,
            groundedBase = groundedBase
        };
    }

    /// <summary>
    /// With execution order 100, this runs after default-order scripts, so their events from this
    /// frame are drawn.
    /// </summary>
    private void LateUpdate() => RenderAt(Time.time);

    public void RenderAt(float now) {
        vertices.Clear(); colors.Clear(); triangles.Clear();
        for (int index = 0; index < MaxPuffs; index++) {
            var puff = puffs[index];
            float age = now - puff.born;
            // age < 0 skips events stamped later than now, which can happen when RenderAt is given
            // an earlier time.
            if (puff.flame || age < 0f || age > 0.55f) continue;
            float t = age / 0.55f;
            // Each puff drifts up 0.26 units per second, and sideways at a rate fixed by its slot
            // index.
            var position = puff.position + new Vector3(Mathf.Sin(index * 2.4f) * age * 0.12f, age * 0.26f, 0f);
            // At age 0.275 s, t is 0.5, so radius = size × 0.145 and alpha = 0.18.
            Disc(position, Vector2.one * puff.size * (0.065f + 0.16f * t), 0f, new Color(0.34f, 0.38f, 0.43f, 0.36f * (1f - t)), 10);
        }
        for (int index = 0; index < MaxBursts; index++) {
            var burst = bursts[index];
            float age = now - burst.born;
            // Base smoke starts at 0.08 s, after the initial flash, and lingers until 2.2 s.
            if (age < 0.08f || age > BlastSmokeDuration) continue;
            // core grows from 0 to 1 over the 0.85 s bright phase; rise counts the seconds after
            // that.
            float core = Mathf.Clamp01(age / 0.85f), rise = Mathf.Max(0f, age - 0.85f);
            // A 0.18 s fade-in followed by a power-curve fade-out that reaches zero at 2.2 s; at
            // age 0.17 s this gives 0.5 × 0.938 ≈ 0.47.
            float alpha = Mathf.Clamp01((age - 0.08f) / 0.18f) * Mathf.Pow(1f - age / BlastSmokeDuration, 0.8f);
            int start = vertices.Count;
            // Dark persistent base smoke, drawn beneath the bright explosion.
            for (int i = 0; i < 7; i++) {
                float angle = i * 2.39996f + burst.seed;
                // Scaling y by 0.72 spreads the seven lobes in a flattened ellipse.
                var offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) * 0.72f, 0f) * burst.radius * (0.12f + core * 0.4f);
                offset.y += (core * 0.2f + rise * 0.1f) * burst.radius;
                Disc(burst.position + offset, Vector2.one * burst.radius * (0.12f + core * 0.26f + rise * 0.045f), angle, new Color(0.19f, 0.22f, 0.27f, 0.44f * alpha), 12);
            }
            // Only vertices added since start, which belong to this burst's smoke, are clipped.
            if (burst.groundedBase) ClipBaseVertices(start);
        }
        for (int index = 0; index < MaxPuffs; index++) {
            var puff = puffs[index];
            float age = now - puff.born;
            if (!puff.flame || age < 0f || age > 0.05f) continue;
            // wobble is fixed by birth time, so each flame's length varies between 0.85 and 1.15.
            float t = 1f - age / 0.05f, wobble = 1f + 0.15f * Mathf.Sin(puff.born * 73f);
            float angle = Mathf.Atan2(puff.direction.y, puff.direction.x);
            // Both discs are stretched along the travel angle and shifted back along direction: an
            // orange outer plume and a smaller hot core.
            Disc(puff.position - puff.direction * 0.16f * puff.size, new Vector2(0.32f * wobble, 0.1f) * puff.size, angle, Tint(Orange, 0.7f * t), 10);
            Disc(puff.position - puff.direction * 0.08f * puff.size, new Vector2(0.18f * wobble, 0.048f) * puff.size, angle, Tint(Hot, t), 10);
        }
        for (int index = 0; index < MaxBursts; index++) {
            var b = bursts[index];
            float age = now - b.born;
            // The bright stages all end by 0.85 s, which is when core reaches 1 in the smoke pass.
            if (age < 0f || age > 0.85f) continue;
            int firstVertex = vertices.Count;
            DrawBurst(b, age);
            if (b.groundedBase) ClipBaseVertices(firstVertex);
        }
        mesh.Clear();
        // An empty frame leaves the mesh cleared, so nothing is drawn.
        if (vertices.Count == 0) return;
        mesh.SetVertices(vertices);
        mesh.SetColors(colors);
        mesh.SetTriangles(triangles, 0);
        // Bounds are recomputed because the geometry moves every frame and culling depends on
        // them.
        mesh.RecalculateBounds();
    }

    private void ClipBaseVertices(int start) {
        // Vertices from start to the end of the list are replaced by BaseGroundVfx.Clip's result.
        for (int index = start; index < vertices.Count; index++) vertices[index] = BaseGroundVfx.Clip(vertices[index]);
    }

    /// <summary>
    /// Stages overlap by age: ring until 0.38 s, fireball until 0.32 s, flash until 0.085 s, and 13
    /// sparks with lifetimes of 0.3–0.56 s.
    /// </summary>
    private void DrawBurst(Burst b, float age) {
        float r = b.radius;
        if (age < 0.38f) {
            float t = age / 0.38f;
            // Cubic ease-out: at t = 0.5 the radius is 0.12r + 0.88r × 0.875 ≈ 0.89r, while the
            // width shrinks linearly to zero.
            Ring(b.position, r * Mathf.Lerp(0.12f, 1f, 1f - Mathf.Pow(1f - t, 3f)), r * 0.045f * (1f - t), Tint(Gold, 0.8f * (1f - t)));
        }
        if (age < 0.32f) {
            float t = age / 0.32f;
            // Size peaks at 0.9 when t is about 0.71, then shrinks to about 0.77 by the end of the
            // 0.32 s fireball.
            float size = 0.2f + 0.7f * Mathf.Sin(t * Mathf.PI * 0.7f);
            Disc(b.position, Vector2.one * r * size * 0.48f, 0f, Tint(Orange, (1f - t) * 0.9f), 14);
            // Compact multi-lobe fireball around the core.
            for (int i = 0; i < 8; i++) {
                // Eight lobes 45° apart, each turned by up to 0.23 rad.
                float angle = i * Mathf.PI * 0.25f + b.seed + 0.23f * Mathf.Sin(i * 7.31f + b.seed);
                var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                // lobe ranges from 0.46 to 1.1 and scales both the offset and the size.
                float lobe = 0.78f + 0.32f * Mathf.Sin(i * 5.1f + b.seed);
                var centre = b.position + direction * r * size * (0.25f + lobe * 0.15f);
                Disc(centre, new Vector2(0.42f, 0.29f) * r * size * lobe, angle, Tint(Orange, (1f - t) * 0.95f), 12);
                // The gold highlight sits slightly closer to the centre than its orange lobe.
                Disc(centre - direction * r * 0.06f, Vector2.one * 0.23f * r * size, angle, Tint(Gold, 1f - t), 10);
            }
            Disc(b.position, Vector2.one * r * size * 0.27f, 0f, Tint(Gold, (1f - t) * 0.85f), 12);
            Disc(b.position, Vector2.one * r * (0.15f + size * 0.35f), 0f, Tint(Hot, Mathf.Pow(1f - t, 2f)), 16);
        }
        if (age < 0.085f) {
            float t = age / 0.085f;
            // A thin horizontal streak, 0.65r by 0.055r, that doubles in length as it fades.
            Disc(b.position, new Vector2(0.65f, 0.055f) * r * (1f + t), 0f, Tint(Hot, 0.85f * (1f - t)), 12);
        }
        for (int index = 0; index < 13; index++) {
            float life = 0.3f + 0.26f * (0.5f + 0.5f * Mathf.Sin(index * 4.17f));
            if (age > life) continue;
            float t = age / life;
            float angle = b.seed + index * 2.39996f;
            var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            // Ranges from about 1.0 to 3.4, so sparks travel different distances.
            float persistence = BlastSmokeDuration + 1.2f * Mathf.Sin(index * 6.71f + b.seed);
            // Outward travel slows with age because of the 1 + 2·age divisor, and the y drop right
            // after adds a falling arc.
            var position = b.position + direction * r * (age * persistence / (1f + age * 2f));
            position.y -= r * age * age * 0.7f;
            // Every third spark is hot white and the rest are gold.
            Disc(position, new Vector2(0.085f * (1f - t) + 0.015f, 0.018f) * r, angle, Tint(index % 3 == 0 ? Hot : Gold, 1f - t), 6);
        }
    }

    /// <summary>
    /// Color is a struct, so the caller's value is not changed.
    /// </summary>
    private static Color Tint(Color color, float alpha) { color.a = alpha; return color; }

    /// <summary>
    /// Adds a centre vertex plus two rings: an inner ring at 0.6 radius at full alpha and an outer
    /// ring at full radius at zero alpha, giving a soft edge. With 10 segments this is 21 vertices
    /// and 30 triangles.
    /// </summary>
    private void Disc(Vector3 center, Vector2 radius, float angle, Color color, int segments) {
        int start = vertices.Count;
        Add(center, color);
        float ca = Mathf.Cos(angle), sa = Mathf.Sin(angle);
        for (int band = 0; band < 2; band++) {
            float scale = band == 0 ? 0.6f : 1f;
            for (int s = 0; s < segments; s++) {
                float theta = s * Mathf.PI * 2f / segments;
                float localX = Mathf.Cos(theta) * radius.x * scale, localY = Mathf.Sin(theta) * radius.y * scale;
                // Rotates the local ellipse point by angle around the centre.
                Add(center + new Vector3(localX * ca - localY * sa, localX * sa + localY * ca, 0f),
                    Tint(color, band == 0 ? color.a : 0f));
            }
        }
        for (int s = 0; s < segments; s++) {
            // The modulo closes the fan by joining the last segment to the first.
            int inner = start + 1 + s, outer = start + 1 + (s + 1) % segments;
            Triangle(start, inner, outer);
            // Together with the next triangle, this fills the quad between the inner and outer
            // rings.
            Triangle(inner, inner + segments, outer + segments);
            Triangle(inner, outer + segments, outer);
        }
    }

    /// <summary>
    /// 48 steps of three vertices (transparent inside, full color at radius, transparent outside)
    /// make 144 vertices and 192 triangles. Max(0) keeps the inner edge from crossing the centre.
    /// </summary>
    private void Ring(Vector3 center, float radius, float width, Color color) {
        int start = vertices.Count;
        for (int s = 0; s < 48; s++) {
            float theta = s * Mathf.PI * 2f / 48f;
            var direction = new Vector3(Mathf.Cos(theta), Mathf.Sin(theta), 0f);
            Add(center + direction * Mathf.Max(0f, radius - width), Tint(color, 0f));
            Add(center + direction * radius, color);
            Add(center + direction * (radius + width), Tint(color, 0f));
        }
        for (int s = 0; s < 48; s++) {
            // Stride 3 because each step added three vertices.
            int inner = start + s * 3, next = start + ((s + 1) % 48) * 3;
            Triangle(inner, next, inner + 1);
            Triangle(inner + 1, next, next + 1);
            Triangle(inner + 1, next + 1, inner + 2);
            Triangle(inner + 2, next + 1, next + 2);
        }
    }

    private void Add(Vector3 position, Color color) { vertices.Add(position); colors.Add(color); }
    private void Triangle(int a, int b, int c) { triangles.Add(a); triangles.Add(b); triangles.Add(c); }

    /// <summary>
    /// Clearing the static lets Get create a new host. The mesh and material were made in Awake, so
    /// they are destroyed here.
    /// </summary>
    private void OnDestroy() {
        if (instance == this) instance = null;
        if (mesh) Destroy(mesh);
        if (material) Destroy(material);
    }
}
