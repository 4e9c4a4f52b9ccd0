/*
 * Draws six kinds of electric weapon effect by rebuilding one vertex-coloured mesh every frame in
 * its own local XY plane. Flash spawns a short-lived instance and keeps it in a static queue
 * capped at 32; LateUpdate fades it from creation and destroys it once its duration has passed.
 * Attach parents a persistent instance under a bullet, which never expires and follows its
 * weapon's radius. Each LateUpdate calls RenderAt, which writes points into the shared path
 * buffer, turns them into soft-edged ribbons (Stroke) or radial fans (Disc), then uploads the
 * lists to the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendering = UnityEngine.Rendering;

/// <summary>
/// Electric-weapon effects: a beam, a cut, a ring shockwave, a crackling
/// field, a javelin and a lightning strike. Temporary impacts are pooled;
/// persistent bullet bodies own one and move with the bullet.
/// Everything renders as one procedural, dynamically batchable line mesh.
/// </summary>
[DefaultExecutionOrder(116)]
public sealed class EnergyWeaponVfx : MonoBehaviour
{
    public enum Shape { Beam, Cut, Ring, Field, Javelin, Strike }

    static readonly Color Blue = new Color(0.055f, 0.25f, 1f);
    static readonly Color Cyan = new Color(0.10f, 0.75f, 1f);
    static readonly Color White = new Color(0.85f, 0.97f, 1f);
    static readonly Color Violet = new Color(0.38f, 0.16f, 1f);
    /// <summary>
    /// Live Flash instances in creation order; destroyed entries remain until they reach the front
    /// and Flash drops them, or until ClearFlashes empties the queue.
    /// </summary>
    static readonly Queue<EnergyWeaponVfx> flashes = new Queue<EnergyWeaponVfx>();

    public Shape shape;
    /// <summary>
    /// Local-unit sizes read by RenderAt: radius sizes Ring and Field, length is the span of Beam,
    /// Cut and Strike, width is their thickness; Javelin uses none of them.
    /// </summary>
    public float radius = 1f, length = 5f, width = 0.25f;
    public bool persistent;
    public float duration = 0.6f;

    Mesh mesh;
    Material material;
    float born;
    Bullet owner;
    /// <summary>
    /// Per-frame geometry buffers, cleared and refilled by RenderAt and reused so they are not
    /// reallocated every frame.
    /// </summary>
    readonly List<Vector3> vertices = new List<Vector3>(3000);
    readonly List<Color> colors = new List<Color>(3000);
    readonly List<int> indices = new List<int>(10000);
    /// <summary>
    /// Scratch polyline shared by every drawing helper: each helper overwrites the first count
    /// points and strokes them before the next helper refills the buffer. Its 65 slots fit the
    /// largest stroke, Circle's closed loop.
    /// </summary>
    readonly Vector3[] path = new Vector3[65];

    public static EnergyWeaponVfx Flash(Shape kind, Vector3 position, Quaternion rotation,
        float size, float span = 1f, float thickness = 0.25f)
    {
        while (flashes.Count > 0 && !flashes.Peek()) flashes.Dequeue();
        // Enforces the 32-flash cap by destroying the oldest first; deactivating first hides it
        // right away, because Destroy only takes effect at the end of the frame.
        while (flashes.Count >= 32)
        {
            var stale = flashes.Dequeue();
            if (stale) { stale.gameObject.SetActive(false); Destroy(stale.gameObject); }
        }

        var instance = new GameObject("Energy flash " + kind).AddComponent<EnergyWeaponVfx>();
        instance.shape = kind;
        instance.transform.SetPositionAndRotation(position, rotation);
        instance.radius = size;
        instance.length = span;
        instance.width = thickness;
        // Lifetime depends on kind: Strike 0.48 s, Cut 0.32 s, every other shape 0.65 s; RenderAt
        // fades over exactly this time.
        instance.duration = kind == Shape.Strike ? 0.48f : kind == Shape.Cut ? 0.32f : 0.65f;
        flashes.Enqueue(instance);
        return instance;
    }

    public static EnergyWeaponVfx Attach(Bullet bullet, Shape kind)
    {
        var instance = new GameObject("Energy " + kind).AddComponent<EnergyWeaponVfx>();
        // Passing false keeps the new object's identity local transform, so it sits at the
        // bullet's origin and takes on its rotation and scale.
        instance.transform.SetParent(bullet.transform, false);
        instance.shape = kind;
        // Persistent instances skip the age fade and self-destruction, so they live as long as
        // their GameObject, a child of the bullet.
        instance.persistent = true;
        instance.owner = bullet;
        return instance;
    }

    /// <summary>Retire any animations authored on a persistent bullet prefab.</summary>
    public static void HideLegacy(Bullet bullet)
    {
        // Disables every Renderer below the bullet, inactive children included; the renderer of an
        // attached effect is created only on its first render, so it is not caught if this runs
        // before then.
        foreach (var system in bullet.GetComponentsInChildren<ParticleSystem>(true))
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        foreach (var renderer in bullet.GetComponentsInChildren<Renderer>(true)) renderer.enabled = false;
    }

    public static void ClearFlashes()
    {
        // Destroys every queued flash regardless of age; attached persistent effects are not in
        // the queue and are left alone.
        while (flashes.Count > 0)
        {
            var flash = flashes.Dequeue();
            if (flash) { flash.gameObject.SetActive(false); Destroy(flash.gameObject); }
        }
    }

    /// <summary>
    /// Age counts from enabling, so a re-enabled instance restarts its fade; Time.time is scaled
    /// time, so effects hold still while time is paused.
    /// </summary>
    void OnEnable() { born = Time.time; }

    void LateUpdate()
    {
        // Persistent bodies copy their weapon's current radius each frame; while a distortion
        // field is flying the radius is capped at 0.48, so a weapon radius of 2 draws at 0.48
        // until it stops flying.
        if (owner && owner.fromWeapon)
        {
            radius = owner.fromWeapon.radius;
            if (owner is BulletDistortionField distortion && distortion.flying)
                radius = Mathf.Min(radius, 0.48f);
        }
        var age = Time.time - born;
        // The return means an expired flash is not rendered for one last frame.
        if (!persistent && age >= duration) { Destroy(gameObject); return; }
        RenderAt(age);
    }

    void EnsureMesh()
    {
        // Mesh, filter, material and renderer are built once, on the first render, and reused
        // afterwards.
        if (mesh) return;
        mesh = new Mesh { name = "Energy " + shape };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        // Each instance gets its own material from the TeslaArc shader in Resources; OnDestroy
        // releases it.
        material = new Material(Resources.Load<Shader>("TeslaArc"));
        var mr = gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(mr);
        mr.sharedMaterial = material;
        mr.sortingOrder = 8;
        mr.shadowCastingMode = Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        mr.lightProbeUsage = Rendering.LightProbeUsage.Off;
        mr.reflectionProbeUsage = Rendering.ReflectionProbeUsage.Off;
    }

    public void RenderAt(float age)
    {
        EnsureMesh();
        vertices.Clear(); colors.Clear(); indices.Clear();
        // Fade factor is 1 at birth and falls linearly to 0 at duration, for example duration 0.65
        // and age 0.325 give 0.5. Persistent effects stay at 1, and the 0.01 floor prevents
        // division by zero.
        var progress = persistent ? 1f : Mathf.Clamp01(1 - age / Mathf.Max(0.01f, duration));

        // At progress 0 nothing is added, and the upload below leaves the mesh empty.
        if (progress > 0)
        {
            // Floors keep the geometry non-degenerate when sizes are zero or negative.
            var r = Mathf.Max(0.05f, radius);
            var thickness = Mathf.Max(0.03f, width);
            var span = Mathf.Max(0.05f, length);
            // Noise seed steps 28 times per second (age 0.1 gives 2), so the jagged detail
            // flickers at that rate, not every frame.
            var seed = Mathf.FloorToInt(age * 28);
            if (shape == Shape.Beam || shape == Shape.Cut)
            {
                // Beam runs from the origin along +X for span; Cut is centred, from -span/2 to
                // +span/2.
                var start = shape == Shape.Cut ? -span * 0.5f : 0f;
                for (int i = 0; i <= 32; i++)
                    path[i] = new Vector3(start + span * i / 32f, 0);
                // Three layered passes, from wide dim blue to narrow bright white, form the core;
                // for Cut, Stroke tapers each of these 33-point strokes toward both ends.
                Stroke(33, thickness * 0.95f, Blue, progress * 0.4f);
                Stroke(33, thickness * 0.38f, Cyan, progress * 0.85f);
                Stroke(33, thickness * 0.10f, White, progress);
                // Two thin arcs whose sine wiggles are half a cycle apart (lane * PI) and scroll
                // with age, with per-point noise added, both scaled by thickness.
                for (int lane = 0; lane < 2; lane++)
                {
                    for (int i = 0; i <= 32; i++)
                    {
                        var t = i / 32f;
                        var jitter = (Mathf.Sin(t * 35f - age * 28f + lane * Mathf.PI) * 0.32f +
                            Noise(i * 29 + seed * 127) * 0.13f) * thickness;
                        path[i] = new Vector3(start + span * t, jitter);
                    }
                    Stroke(33, 0.014f, Cyan, progress * 0.85f);
                }
                if (shape == Shape.Beam)
                {
                    Flare(new Vector3(start, 0), thickness * 1.3f + 0.13f, progress);
                    Flare(new Vector3(start + span, 0), thickness + 0.10f, progress);
                }
                else
                {
                    Flare(Vector3.zero, thickness * 0.65f, progress);
                }
                Sparks(new Vector3(start + span * 0.65f, 0), 0.5f, age, progress, 8);
            }
            else if (shape == Shape.Ring)
            {
                // Outer circle stays at r; the inner, counter-rotating one grows from 0.3r at
                // birth to r as progress reaches 0.
                Circle(r, age, 0.025f, seed, progress, Cyan);
                Circle(r * (0.3f + 0.7f * (1f - progress)), -age, 0.012f, seed + 12, progress * 0.7f, White);
                // Eight spokes 45 degrees apart turn at 0.6 rad/s, each a jagged arc from 0.72r to
                // the rim with a flare at its end.
                for (int i = 0; i < 8; i++)
                {
                    var angle = i * Mathf.PI / 4f + age * 0.6f;
                    var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
                    Jagged(direction * r * 0.72f, direction * r, seed + i * 79, 0.07f * r, progress);
                    Flare(direction * r, 0.09f, progress);
                }
            }
            else if (shape == Shape.Field)
            {
                // Field ignores progress and uses fixed alphas, so it never fades.
                Disc(Vector3.zero, r, Violet, 0.14f);
                Circle(r, age * 0.2f, 0.016f, seed, 0.55f, Violet);
                // Five spiral arms 72 degrees apart (0.4 PI), each sweeping 4.5 rad from 0.12r out
                // to 0.94r, turning at -1.5 rad/s, with under 2% radial noise.
                for (int line = 0; line < 5; line++)
                {
                    for (int i = 0; i <= 48; i++)
                    {
                        var t = i / 48f;
                        var angle = line * Mathf.PI * 0.4f + t * 4.5f - age * 1.5f;
                        var burning = 1f + Noise(seed * 43 + i * 31 + line) * 0.018f;
                        path[i] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * (r * (0.12f + 0.82f * t) * burning);
                    }
                    Stroke(49, 0.07f, Violet, 0.32f);
                    Stroke(49, 0.020f, Cyan, 0.6f);
                    Stroke(49, 0.006f, White, 0.6f);
                }
                Circle(r * 0.19f, -age, 0.025f, seed, 0.8f, Cyan);
                // age % 0.7 restarts the outward spark drift every 0.7 s.
                Sparks(Vector3.zero, r * 0.65f, age % 0.7f, 0.6f, 10);
            }
            else if (shape == Shape.Javelin)
            {
                // Javelin uses fixed local coordinates: a shaft from -0.75 to 0.7 on X, a chevron
                // head pointing to 0.8, a jagged arc along it and a flare at the tip.
                path[0] = new Vector3(-0.75f, 0);
                path[1] = new Vector3(0.7f, 0);
                Stroke(2, 0.13f, Blue, 0.5f);
                Stroke(2, 0.04f, Cyan, 1f);
                Stroke(2, 0.012f, White, 1f);
                path[0] = new Vector3(0.3f, 0.13f);
                path[1] = new Vector3(0.8f, 0);
                path[2] = new Vector3(0.3f, -0.13f);
                Stroke(3, 0.04f, Cyan, 1f);
                Jagged(new Vector3(-0.9f, 0), new Vector3(0.7f, 0), seed, 0.13f, 0.9f);
                Flare(new Vector3(0.7f, 0), 0.18f, 0.9f);
            }
            else if (shape == Shape.Strike)
            {
                // Main bolt runs from span units up down to the origin; the four forks start at
                // 20%, 39%, 58% and 77% of that height, alternate right and left by 2 × thickness
                // and drop 15% of span.
                Jagged(Vector3.up * span, Vector3.zero, seed * 91, thickness * 0.65f, progress);
                for (int fork = 0; fork < 4; fork++)
                {
                    var start = Vector3.up * span * (0.2f + fork * 0.19f);
                    Jagged(start, start + new Vector3((fork % 2 == 0 ? 1 : -1) * thickness * 2f, -span * 0.15f),
                        seed + fork * 29, thickness * 0.30f, progress * 0.65f);
                }
                Flare(Vector3.zero, thickness + 0.35f, progress);
                // Impact ring widens from thickness to 3 × thickness as progress falls to 0.
                Circle(thickness * (1f + (1 - progress) * 2f), age, 0.015f, seed, progress, Cyan);
                Sparks(Vector3.zero, thickness * 1.5f, age, progress, 12);
            }
        }

        // Upload runs on every call, even with empty lists, so a fully faded effect shows nothing.
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetColors(colors);
        mesh.SetTriangles(indices, 0);
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Closed loop of 65 points at PI/32 steps, so point 64 repeats point 0's angle and i % 64
    /// gives it the same noise, closing the seam; the radius wobbles by at most 1.5%, then a
    /// 3×-wide blue halo, the given colour and a white core are stroked.
    /// </summary>
    void Circle(float r, float angle, float stroke, int seed, float alpha, Color color)
    {
        for (int i = 0; i <= 64; i++)
        {
            var a = i * Mathf.PI / 32f + angle;
            path[i] = new Vector3(Mathf.Cos(a), Mathf.Sin(a)) * r * (1f + Noise(seed * 137 + i % 64 * 31) * 0.015f);
        }
        Stroke(65, stroke * 3f, Blue, alpha * 0.40f);
        Stroke(65, stroke, color, alpha);
        Stroke(65, stroke * 0.25f, White, alpha * 0.7f);
    }

    /// <summary>
    /// 25 points from a to b, pushed sideways along the XY normal by noise times spread; the
    /// sin(t*PI) envelope is zero at both ends, so the arc stays pinned to a and b.
    /// </summary>
    void Jagged(Vector3 a, Vector3 b, int seed, float spread, float alpha)
    {
        var normal = new Vector2(-(b.y - a.y), b.x - a.x).normalized;
        for (int i = 0; i <= 24; i++)
        {
            var t = i / 24f;
            path[i] = Vector3.Lerp(a, b, t) + (Vector3)normal * Noise(seed + i * 43) * spread * Mathf.Sin(t * Mathf.PI);
        }
        Stroke(25, 0.11f, Blue, alpha * 0.40f);
        Stroke(25, 0.038f, Cyan, alpha);
        Stroke(25, 0.012f, White, alpha);
    }

    void Sparks(Vector3 center, float radius, float age, float alpha, int count)
    {
        // Mobile platforms get half the sparks, e.g. 12 become 6.
        if (Application.isMobilePlatform) count /= 2;
        for (int i = 0; i < count; i++)
        {
            // Each spark's angle advances by 2.39996 rad; each one is a 0.12-long dash whose start
            // moves outward from 0.3 × radius as age grows.
            var a = i * 2.39996f;
            var d = new Vector3(Mathf.Cos(a), Mathf.Sin(a));
            path[0] = center + d * radius * (0.3f + age * 1.5f);
            path[1] = path[0] + d * 0.12f;
            Stroke(2, 0.012f, Cyan, alpha);
        }
    }

    /// <summary>
    /// Three nested fans at 1, 0.4 and 0.12 of r, from blue to white, brightest at the centre.
    /// </summary>
    void Flare(Vector3 center, float r, float alpha)
    {
        Disc(center, r, Blue, alpha * 0.5f);
        Disc(center, r * 0.4f, Cyan, alpha);
        Disc(center, r * 0.12f, White, alpha);
    }

    /// <summary>
    /// Hashes an integer to a float in [-1, 1]: the low 16 bits (0 to 65535) divided by 32767.5
    /// give 0 to 2, minus 1. The same seed always gives the same value, which holds shapes steady
    /// between seed steps; unchecked lets the multiplies wrap.
    /// </summary>
    static float Noise(int seed)
    {
        unchecked
        {
            uint n = (uint)seed;
            n = (n ^ (n >> 16)) * 0x7feb352d;
            n = (n ^ (n >> 15)) * 0x846ca68b;
            n = n ^ (n >> 16);
            return ((n & 0xffff) / 32767.5f) - 1f;
        }
    }

    /// <summary>
    /// Turns the first count path points into a ribbon: three vertices per point, the edges at
    /// alpha 0 and the centre at alpha, so colour fades out across the width; four triangles join
    /// consecutive triples. Count 33 adds 99 vertices and 128 triangles.
    /// </summary>
    void Stroke(int count, float width, Color color, float alpha)
    {
        int first = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            // Tangent is taken from the neighbouring points, clamped to the end points at either
            // end.
            var direction = path[Mathf.Min(i + 1, count - 1)] - path[Mathf.Max(0, i - 1)];
            // For Cut strokes of 25 or more points, half-width is scaled by
            // sqrt(sin(PI*i/(count-1))) floored at 0.015, so the ends shrink to about 12% of the
            // middle.
            var normal = new Vector3(-direction.y, direction.x).normalized *
                (width * (shape == Shape.Cut && count >= 25 ? Mathf.Pow(Mathf.Max(0.015f, Mathf.Sin(i / (float)(count - 1) * Mathf.PI)), .5f) : 1));
            Add(path[i] - normal, color, 0);
            Add(path[i], color, alpha);
            Add(path[i] + normal, color, 0);
            if (i == 0) continue;
            // a is the first vertex of the previous triple and b of the current one; +1 is the
            // centre and +2 the far edge.
            int a = first + (i - 1) * 3, b = a + 3;
            Tri(a, b, a + 1); Tri(a + 1, b, b + 1); Tri(a + 1, b + 1, a + 2); Tri(a + 2, b + 1, b + 2);
        }
    }

    /// <summary>
    /// Triangle fan: a centre vertex at full alpha and 25 rim points at alpha 0, the last repeating
    /// the first, giving 24 triangles.
    /// </summary>
    void Disc(Vector3 center, float radius, Color color, float alpha)
    {
        int first = vertices.Count;
        Add(center, color, alpha);
        for (int i = 0; i <= 24; i++)
        {
            var a = i * Mathf.PI / 12f;
            Add(center + new Vector3(Mathf.Cos(a), Mathf.Sin(a)) * radius, color, 0);
            if (i > 0) Tri(first, first + i, first + i + 1);
        }
    }

    void Add(Vector3 p, Color c, float alpha)
    {
        vertices.Add(p);
        // Color is a struct, so this changes only the local copy; each vertex's alpha comes from
        // the argument, not from the colour passed in.
        c.a = alpha;
        colors.Add(c);
    }

    void Tri(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }

    void OnDisable() { if (mesh) mesh.Clear(); }

    void OnDestroy()
    {
        // Releases the mesh and material built in EnsureMesh; outside play mode DestroyImmediate
        // is used, as Destroy is not allowed there.
        if (mesh) { if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh); }
        if (material) { if (Application.isPlaying) Destroy(material); else DestroyImmediate(material); }
    }
}
