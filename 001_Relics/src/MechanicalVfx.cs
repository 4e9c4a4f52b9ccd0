/*
 * Draws procedural cutting trails and impact bursts for a fixed set of weapon types into one
 * shared mesh that is rebuilt every frame. Volley attaches or resets a MechanicalProjectileVfx on
 * each bullet and registers it with a lazily created singleton. Each projectile keeps a small ring
 * buffer of recent positions. Hit writes impacts into a fixed circular array. LateUpdate calls
 * RenderAt, which samples every registered projectile, appends streak, arc and disc geometry for
 * its type and for live impacts, then uploads the lists to the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// Attaches to each cutting projectile. Keeps a cheap world-position history.
public sealed class MechanicalProjectileVfx : MonoBehaviour
{
    public const int Samples = 10;
    /// <summary>
    /// points and times form a ring buffer: head indexes the newest sample and count is how many
    /// entries are valid, up to Samples, so the oldest valid entry is count-1 steps behind head.
    /// </summary>
    public readonly Vector3[] points = new Vector3[Samples];
    public readonly float[] times = new float[Samples];
    public Bullet bullet;
    public WeaponType type;
    public Vector3 direction;
    /// <summary>
    /// born drives the spin angle of the shapes, pulseAt restarts the Spikes flash, and
    /// visualRadius sizes the shapes drawn around the bullet.
    /// </summary>
    public float born, pulseAt, visualRadius;
    float lastSample;
    public int head, count;

    /// <summary>
    /// Resets the trail to a single sample at the current position so a reused bullet does not draw
    /// last flight's trail; a near-zero moveDir falls back to facing right.
    /// </summary>
    public void Show(Bullet source)
    {
        bullet = source;
        type = source.fromWeapon.currentWeaponType;
        born = pulseAt = Time.time;
        head = 0;
        count = 1;
        lastSample = born;
        direction = source.moveDir.sqrMagnitude > 0.001f ? source.moveDir.normalized : Vector3.right;
        points[0] = transform.position;
        times[0] = born;

        // Keep the reel about the visible roller, not the physics/extended contact circle.
        visualRadius = 0.35f;
        // Takes the largest half-extent of any enabled, visible child sprite, starting from 0.35,
        // so after the clamp the radius stays within 0.35 to 0.8; a sprite with extents (0.5, 0.3)
        // gives 0.5, one with 1.2 gives 0.8.
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
            if (sprite.enabled && sprite.gameObject.activeInHierarchy && sprite.sprite)
                visualRadius = Mathf.Max(visualRadius, Mathf.Max(sprite.bounds.extents.x, sprite.bounds.extents.y));
        visualRadius = Mathf.Clamp(visualRadius, 0.25f, 0.8f);
    }

    public void Sample(float now)
    {
        // At most one sample per 16 ms, so high frame rates do not shorten the trail's time span.
        if (now - lastSample < 0.016f) return;
        Vector3 travel = transform.position - points[head];
        // Direction only follows actual movement; a bullet that moved less than 0.001 units keeps
        // its previous heading.
        if (travel.sqrMagnitude > 0.000001f) direction = travel.normalized;
        // Advancing head overwrites the oldest slot once the buffer is full, e.g. head 9 wraps to
        // 0.
        head = (head + 1) % Samples;
        points[head] = transform.position;
        times[head] = now;
        count = Mathf.Min(count + 1, Samples);
        lastSample = now;
    }

    public void Pulse() => pulseAt = Time.time;
    /// <summary>
    /// Removing itself from the renderer's set keeps a disabled bullet from being drawn; Show sets
    /// count back to 1 on reuse.
    /// </summary>
    void OnDisable() { MechanicalVfx.Unregister(this); count = 0; }
}

/// <summary>
/// The execution order places this LateUpdate after scripts with lower order, so bullets read here
/// have their positions for the frame.
/// </summary>
[DefaultExecutionOrder(125)]
public sealed class MechanicalVfx : MonoBehaviour
{
    /// <summary>
    /// Maximum simultaneous impacts; the 73rd Hit overwrites the slot of the first.
    /// </summary>
    const int Capacity = 72;
    // The trail ring buffer read below belongs to MechanicalProjectileVfx, so the sizes must match.
    const int Samples = MechanicalProjectileVfx.Samples;
    static MechanicalVfx instance;
    /// <summary>
    /// Impacts are value copies, so they do not depend on the bullet still existing; a cleared slot
    /// has active false.
    /// </summary>
    struct Impact
    {
        public Vector3 point;
        public Vector3 direction;
        public WeaponType type;
        public float born;
        public bool active;
    }

    readonly Impact[] impacts = new Impact[Capacity];
    readonly HashSet<MechanicalProjectileVfx> projectiles = new HashSet<MechanicalProjectileVfx>();
    /// <summary>
    /// Lists are preallocated and cleared each frame so rebuilding the mesh does not reallocate
    /// them.
    /// </summary>
    readonly List<Vector3> vertices = new List<Vector3>(20000);
    readonly List<Color> colors = new List<Color>(20000);
    readonly List<int> indices = new List<int>(70000);
    Mesh mesh;
    Material material;
    int cursor;

    static readonly Color Steel = new Color(0.65f, 0.83f, 1f), White = new Color(0.96f, 0.98f, 1f);
    static readonly Color Gold = new Color(1f, 0.65f, 0.17f), Orange = new Color(1f, 0.25f, 0.04f);

    /// <summary>
    /// Only these seven types get effects; Volley and Hit return early for any other.
    /// </summary>
    public static bool Supports(WeaponType type) =>
        type == WeaponType.Gear || type == WeaponType.FlyingDagger || type == WeaponType.Boomerang ||
        type == WeaponType.SpinningBlade || type == WeaponType.NitroFist || type == WeaponType.Shuriken || type == WeaponType.Spikes;

    static MechanicalVfx Get()
    {
        // Unity's object test treats a destroyed instance as missing, so a new host GameObject is
        // created in that case.
        if (!instance) instance = new GameObject("Mechanical effects (batched)").AddComponent<MechanicalVfx>();
        return instance;
    }

    /// <summary>
    /// Pooled bullets reuse their existing component; the HashSet keeps a refired bullet from being
    /// registered twice.
    /// </summary>
    public static void Volley(List<Bullet> bullets, WeaponBase weapon)
    {
        if (!Supports(weapon.currentWeaponType)) return;
        foreach (Bullet bullet in bullets)
        {
            MechanicalProjectileVfx visual = bullet.GetComponent<MechanicalProjectileVfx>();
            if (!visual) visual = bullet.gameObject.AddComponent<MechanicalProjectileVfx>();
            visual.Show(bullet);
            Get().projectiles.Add(visual);
        }
    }

    public static void Unregister(MechanicalProjectileVfx visual)
    {
        // Does not create the singleton, so disabling a bullet after teardown creates nothing.
        if (instance) instance.projectiles.Remove(visual);
    }

    public static void Hit(WeaponType type, Vector3 point, Vector3 direction)
    {
        if (!Supports(type)) return;
        MechanicalVfx v = Get();
        // cursor only grows and the modulo picks the slot, so writes cycle through all 72 slots
        // oldest first.
        v.impacts[v.cursor++ % Capacity] = new Impact { type = type, point = point, direction = direction.sqrMagnitude > 0.001f ? direction.normalized : Vector3.right, born = Time.time, active = true };
    }

    public static void Clear()
    {
        if (!instance) return;
        instance.projectiles.Clear();
        // Zeroing the array sets active to false on every impact.
        System.Array.Clear(instance.impacts, 0, Capacity);
        if (instance.mesh) instance.mesh.Clear();
    }

    void EnsureMesh()
    {
        if (mesh) return;
        // 32-bit indices lift the 65,535-vertex limit of 16-bit meshes, which many bullets plus
        // impacts can pass; MarkDynamic hints that the buffers change every frame.
        mesh = new Mesh { name = "Mechanical cutting trails", indexFormat = IndexFormat.UInt32 };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        material = new Material(Resources.Load<Shader>("TeslaArc"));
        var renderer = gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(renderer);
        renderer.sharedMaterial = material;
        renderer.sortingOrder = 9;
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.lightProbeUsage = LightProbeUsage.Off;
        renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
    }

    void LateUpdate()
    {
        RenderAt(Time.time);
    }

    /// <summary>
    /// Takes the time explicitly, so rendering can be driven for any time value as well as from
    /// LateUpdate.
    /// </summary>
    public void RenderAt(float now)
    {
        EnsureMesh();
        vertices.Clear(); colors.Clear(); indices.Clear();
        foreach (MechanicalProjectileVfx v in projectiles)
        {
            // Skips projectiles that were destroyed or disabled, or whose bullet or weapon is
            // gone, since their fields would be read below.
            if (!v || !v.isActiveAndEnabled || !v.bullet || !v.bullet.fromWeapon) continue;
            v.Sample(now);
            Bullet b = v.bullet;
            Vector3 p = v.transform.position, dir = v.direction;
            // The direction rotated 90 degrees counter-clockwise in the XY plane, used to offset
            // side streaks.
            Vector3 normal = new Vector3(-dir.y, dir.x);
            float age = now - v.born;
            float radius = v.visualRadius;

            if (v.type == WeaponType.Spikes)
            {
                // pulse is 1 right after Pulse and falls linearly to 0 over 0.34 s; at 0.17 s it
                // is 0.5 and a tooth rises 0.25 + 0.14 = 0.39.
                float pulse = Mathf.Clamp01(1f - (now - v.pulseAt) / 0.34f);
                // Spikes draw a horizontal toothed bar instead of a trail; with bulletWidth 1 the
                // bar is 3 long and gets ceil(3 / 0.35) = 9 teeth.
                float length = Mathf.Max(0.2f, b.fromWeapon.bulletWidth + 2f);
                int teeth = Mathf.Clamp(Mathf.CeilToInt(length / 0.35f), 3, Application.isMobilePlatform ? 22 : 32);
                Streak(p - Vector3.right * (length * 0.5f), p + Vector3.right * (length * 0.5f), 0.035f, Steel, 0.25f + pulse * 0.4f);
                for (int i = 0; i < teeth; i++)
                {
                    // i / (teeth - 1) runs from 0 to 1 so the first and last teeth sit on the
                    // bar's ends; teeth is at least 3, so the divisor is never zero.
                    Vector3 root = p + Vector3.right * ((i / (float)(teeth - 1) - 0.5f) * length);
                    Vector3 spike = root + Vector3.up * (0.25f + pulse * 0.28f);
                    Streak(root - Vector3.right * 0.08f, spike, 0.025f, Steel, 0.35f + pulse * 0.65f);
                    Streak(spike, root + Vector3.right * 0.08f, 0.012f, White, 0.35f + pulse * 0.65f);
                    if (pulse > 0.05f) Flare(spike, 0.07f, pulse, White, Gold);
                }
                continue;
            }

            // Walks segments from newest to oldest; with head 2, i = 1 joins slots 1 and 2, and i
            // = 3 wraps to join slots 9 and 0.
            for (int i = 1; i < v.count; i++)
            {
                int newer = (v.head - i + 1 + Samples) % Samples;
                int older = (v.head - i + Samples) % Samples;
                // Each segment fades over 0.18 s from its older sample's time, so stale segments
                // drop out even while the buffer is full.
                float fade = Mathf.Clamp01(1f - (now - v.times[older]) / 0.18f);
                if (fade <= 0f) continue;
                float width = v.type == WeaponType.NitroFist ? 0.12f : 0.045f;
                // A wide dim streak under a narrow bright one gives a glow with a hot core.
                Streak(v.points[older], v.points[newer], width * 2f, v.type == WeaponType.NitroFist ? Orange : Steel, fade * 0.23f);
                Streak(v.points[older], v.points[newer], width, v.type == WeaponType.NitroFist ? Gold : White, fade * 0.65f);
            }

            switch (v.type)
            {
                case WeaponType.Gear:
                    // Two arcs on opposite sides plus six teeth 60 degrees apart, all turning at
                    // 13 radians per second.
                    Arc(p, radius * 1.1f, age * 13f, 2.1f, 0.035f, Steel, 0.85f);
                    Arc(p, radius * 1.1f, age * 13f + Mathf.PI, 1.4f, 0.014f, White, 0.9f);
                    for (int i = 0; i < 6; i++)
                    {
                        float a = age * 13f + i * Mathf.PI / 3f;
                        Vector3 pointOnRim = new Vector3(Mathf.Cos(a), Mathf.Sin(a));
                        Streak(p + pointOnRim * radius, p + pointOnRim * (radius * 1.17f), 0.025f, Gold, 0.7f);
                    }
                    break;
                case WeaponType.FlyingDagger:
                    Streak(p - dir * (radius * 0.8f), p + dir * radius, 0.025f, White, 0.9f);
                    // Two short streaks behind the blade, offset 0.13 to each side along the
                    // normal.
                    for (int side = -1; side <= 1; side += 2) Streak(p - dir * 0.85f + normal * side * 0.13f, p - dir * 0.25f + normal * side * 0.13f, 0.018f, Steel, 0.55f);
                    break;
                case WeaponType.Boomerang:
                    // The negative angle makes the boomerang arcs turn clockwise, opposite to the
                    // gear.
                    Arc(p, radius * 1.12f, -age * 17f, 3.8f, 0.055f, Steel, 0.8f);
                    Arc(p, radius * 0.9f, -age * 17f + 0.4f, 2.5f, 0.016f, White, 0.9f);
                    break;
                case WeaponType.SpinningBlade:
                    // Uses the weapon's radius clamped to 0.2 to 3 rather than the sprite size,
                    // with three blades 120 degrees apart.
                    radius = Mathf.Clamp(b.fromWeapon.radius, .2f, 3f);
                    for (int blade = 0; blade < 3; blade++)
                    {
                        Arc(p, radius, age * 21f + blade * Mathf.PI * 2f / 3f, 1.7f, 0.055f, Steel, 0.8f);
                        Arc(p, radius * 0.84f, age * 21f + blade * Mathf.PI * 2f / 3f, 1.2f, 0.013f, White, 0.9f);
                    }
                    break;
                case WeaponType.Shuriken:
                    // Four arcs 90 degrees apart.
                    for (int blade = 0; blade < 4; blade++)
                        Arc(p, radius * 1.12f, age * 24f + blade * Mathf.PI * 0.5f, 0.95f, 0.03f, Steel, 0.85f);
                    break;
                case WeaponType.NitroFist:
                    // wave oscillates between 0.53 and 0.77, so the flame length behind the fist
                    // flickers; taper makes each streak thin and transparent at its far end.
                    float wave = .65f + .12f * Mathf.Sin(age * 47f);
                    Streak(p - dir * (radius + wave), p - dir * radius * .4f, .22f, Orange, .65f, true);
                    Streak(p - dir * (radius + wave * .7f), p - dir * radius * .4f, .095f, Gold, .95f, true);
                    Streak(p - dir * (radius + wave * .35f), p - dir * radius * .4f, .035f, White, 1f, true);
                    break;
            }
        }

        // Impact geometry uses cached copies of the short fracture trails, not Transforms.
        for (int i = 0; i < Capacity; i++)
        {
            Impact impact = impacts[i];
            float age = now - impact.born;
            // Impacts live 0.3 s; a negative age, from rendering at a time before the impact, is
            // skipped too.
            if (!impact.active || age < 0f || age >= 0.3f) continue;
            float fade = 1f - age / 0.3f;
            bool blast = impact.type == WeaponType.NitroFist;
            Flare(impact.point, blast ? 0.48f : 0.25f, fade, White, Gold);
            // Sparks are spread by a fixed angle step plus the slot index, so neighboring impacts
            // differ; each flies out at 2 plus a noise term between -1 and 1, and drops 3 * age
            // squared, 0.12 at age 0.2.
            for (int line = Application.isMobilePlatform ? 5 : 9, j = 0; j < line; j++)
            {
                float angle = j * 2.39996f + i;
                Vector3 d = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
                Vector3 q = impact.point + d * age * (2f + Noise(j * 71 + i)) + Vector3.down * age * age * 3f;
                Streak(q, q + d * (0.08f + 0.19f * fade), 0.018f, j % 3 == 0 ? Steel : Gold, fade);
            }
            // The blast ring grows from 0.14 to 0.92 in radius over the 0.3 s life.
            if (blast) Ring(impact.point, 0.14f + age * 2.6f, 0.028f, Steel, fade);
            else
            {
                // (x - y, x + y) turns the hit direction 45 degrees counter-clockwise; for
                // direction (1, 0) the 0.8-long slash runs along (1, 1) normalized.
                Vector3 cutNormal = new Vector3(impact.direction.x - impact.direction.y, impact.direction.x + impact.direction.y).normalized;
                Streak(impact.point - cutNormal * 0.4f, impact.point + cutNormal * 0.4f, 0.045f, White, fade);
            }
        }

        // Clearing first lets the new vertex count differ from the previous frame; recalculated
        // bounds keep culling in step with the new geometry.
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetColors(colors);
        mesh.SetTriangles(indices, 0);
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Splits the sweep into 12 or 18 streaks whose width and alpha ramp by (i + 1) / segments, so
    /// the arc is faint at its start angle and full at angle + sweep.
    /// </summary>
    void Arc(Vector3 center, float radius, float angle, float sweep, float width, Color color, float alpha)
    {
        int segments = Application.isMobilePlatform ? 12 : 18;
        for (int i = 0; i < segments; i++)
        {
            float a = angle + sweep * i / segments, b = angle + sweep * (i + 1) / segments;
            float strength = (i + 1f) / segments;
            Streak(center + new Vector3(Mathf.Cos(a), Mathf.Sin(a)) * radius,
                center + new Vector3(Mathf.Cos(b), Mathf.Sin(b)) * radius, width * strength, color, alpha * strength);
        }
    }

    /// <summary>
    /// Integer hash mixing the bits of seed; the low 16 bits map to -1 at 0 and 1 at 65535.
    /// </summary>
    static float Noise(int seed)
    {
        uint x = unchecked((uint)seed);
        x = (x ^ (x >> 16)) * 0x7feb352d;
        x = (x ^ (x >> 15)) * 0x846ca68b;
        x ^= x >> 16;
        return (x & 0xffff) / 32767.5f - 1f;
    }

    /// <summary>
    /// Builds three rows of three vertices at t = 0, 0.5 and 1; only the centre vertex carries
    /// alpha, so edges fade out, and without taper the width is 0.18 at the ends and full at the
    /// middle.
    /// </summary>
    void Streak(Vector3 a, Vector3 b, float width, Color color, float alpha, bool taper = false)
    {
        Vector3 normal = new Vector3(-(b - a).y, (b - a).x).normalized;
        int first = vertices.Count;
        for (int i = 0; i < 3; i++)
        {
            float t = i * 0.5f;
            float currentWidth = width * (taper ? 0.08f + 0.92f * t : i == 1 ? 1f : 0.18f);
            Vector3 point = Vector3.Lerp(a, b, t);
            Add(point - normal * currentWidth, color, 0f);
            Add(point, color, alpha * (taper ? t : 1f));
            Add(point + normal * currentWidth, color, 0f);
            if (i != 0)
            {
                // previous and current are the first vertex of the row before and of this row;
                // four triangles join the two rows.
                int previous = first + (i - 1) * 3, current = previous + 3;
                // Counter-clockwise from the sprite camera, so Back culling WORKS.
                Tri(previous, current, previous + 1);
                Tri(previous + 1, current, current + 1);
                Tri(previous + 1, current + 1, previous + 2);
                Tri(previous + 2, current + 1, current + 2);
            }
        }
    }

    void Ring(Vector3 center, float radius, float width, Color color, float alpha)
    {
        // 24 streaks of 15 degrees each close the circle.
        for (int i = 0; i < 24; i++)
            Streak(center + new Vector3(Mathf.Cos(i * Mathf.PI / 12f), Mathf.Sin(i * Mathf.PI / 12f)) * radius,
                   center + new Vector3(Mathf.Cos((i + 1) * Mathf.PI / 12f), Mathf.Sin((i + 1) * Mathf.PI / 12f)) * radius, width, color, alpha);
    }

    void Flare(Vector3 center, float radius, float alpha, Color hot, Color glow)
    {
        // Three stacked discs: the glow at 55 percent alpha, the hot core at 42 percent radius and
        // a white centre at 13 percent radius.
        Disc(center, radius, glow, alpha * 0.55f); Disc(center, radius * 0.42f, hot, alpha); Disc(center, radius * 0.13f, White, alpha);
    }

    void Disc(Vector3 center, float radius, Color color, float alpha)
    {
        int first = vertices.Count;
        Add(center, color, alpha);
        // Triangle fan with 21 rim points from 0 to 2 pi, so the last point meets the first; the
        // centre is opaque and the rim transparent.
        for (int i = 0; i <= 20; i++) { float a = i * Mathf.PI / 10f; Add(center + new Vector3(Mathf.Cos(a), Mathf.Sin(a)) * radius, color, 0f); if (i > 0) Tri(first, first + i, first + i + 1); }
    }

    void Add(Vector3 p, Color c, float alpha)
    {
        // Geometry is built in world space and stored in this object's local space, since the mesh
        // is drawn with this transform.
        vertices.Add(transform.InverseTransformPoint(p));
        c.a = alpha;
        colors.Add(c);
    }
    void Tri(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }

    /// <summary>
    /// Same reset as Clear, so a disabled host keeps no stale projectiles or impacts.
    /// </summary>
    void OnDisable()
    {
        projectiles.Clear();
        System.Array.Clear(impacts, 0, Capacity);
        if (mesh) mesh.Clear();
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
        // Releases the mesh and material made in EnsureMesh; Destroy is not allowed in edit mode,
        // hence DestroyImmediate there.
        if (mesh) { if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh); }
        if (material) { if (Application.isPlaying) Destroy(material); else DestroyImmediate(material); }
    }
}
