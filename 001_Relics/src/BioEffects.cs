/*
 * Draws the visuals of the biochemical weapon types into one dynamic mesh, which a lazily created
 * BioWeaponVfx instance rebuilds every LateUpdate. Volley attaches or reuses a BioProjectileVfx on
 * each bullet, resets it through Show and registers it. Each projectile removes itself again when
 * it is disabled. Hit and Curse stamp short-lived splashes and beams into a fixed ring of bursts.
 * RenderAt turns the registered projectiles and the live bursts into vertex, color and index lists
 * and uploads them to the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-bullet state that the batched renderer reads: weapon type, spawn time and current heading.
/// </summary>
public sealed class BioProjectileVfx : MonoBehaviour
{
    public Bullet bullet;
    public WeaponType type;
    public float born;
    public Vector3 previous;
    public Vector3 direction;
    private Renderer[] legacyRenderers;
    private ParticleSystem[] legacyParticles;
    private bool ignited;

    public void Show(Bullet source)
    {
        bullet = source;
        type = source.fromWeapon.currentWeaponType;
        born = Time.time;
        ignited = false;
        previous = transform.position;
        // Falls back to facing right when the bullet's move vector is nearly zero.
        direction = source.moveDir.sqrMagnitude > 0.001f ? source.moveDir.normalized : Vector3.right;
        // Renderers and particle systems are gathered once, inactive children included, and the
        // lists are reused on later Show calls.
        if (legacyRenderers == null)
        {
            legacyRenderers = GetComponentsInChildren<Renderer>(true);
            legacyParticles = GetComponentsInChildren<ParticleSystem>(true);
        }
        foreach (var particle in legacyParticles) if (particle) particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // Oil barrels keep their own renderers until Ignite; every other type is drawn only by the
        // batched mesh.
        if (type != WeaponType.OilBarrel) foreach (var renderer in legacyRenderers) if (renderer) renderer.enabled = false;
    }

    /// <summary>
    /// Called once per rendered frame. It takes the heading from the actual movement since the last
    /// call and ignores moves shorter than 0.001 units, so a stalled bullet keeps its last heading.
    /// </summary>
    public void Sample()
    {
        var next = transform.position - previous;
        if (next.sqrMagnitude > 0.000001f) direction = next.normalized;
        previous = transform.position;
    }

    public void Ignite()
    {
        // Runs at most once per Show. ignited is reset in Show, so a reused component can
        // ignite again.
        if (ignited || !bullet || !bullet.fromWeapon) return;
        ignited = true;
        foreach (var renderer in legacyRenderers) if (renderer) renderer.enabled = false;
        // Spreads the flames across the gauge. For example, a gauge of 2 gives ceil(3.08) = 4
        // segments at -0.8, -0.27, 0.27 and 0.8, each 0.7 wide. Their lengths cycle through 0.7,
        // 0.88 and 1.06. The minimum of 2 segments keeps segments - 1 from being zero.
        float gauge = Mathf.Max(0.3f, bullet.fromWeapon.bulletWidth);
        int segments = Mathf.Clamp(Mathf.CeilToInt(gauge / 0.65f), 2, Application.isMobilePlatform ? 5 : 8);
        for (int s = 0; s < segments; s++)
        {
            var segment = new GameObject("Burning oil flame");
            // worldPositionStays false, so the local position below is relative to the barrel.
            segment.transform.SetParent(transform, false);
            segment.transform.localPosition = Vector3.right * (((float)s / (segments - 1) - 0.5f) * gauge * 0.8f);
            segment.transform.localRotation = Quaternion.Euler(0, 0, 90);
            var flame = segment.AddComponent<FlamethrowerVfx>();
            flame.Length = 0.7f + 0.18f * (s % 3);
            flame.Width = gauge / segments * 1.4f;
            flame.Duration = 5f;
        }
    }

    private void OnDisable() => BioWeaponVfx.Unregister(this);
}

/// <summary>
/// Execution order 126 runs this LateUpdate after components with a lower order value, including
/// the default of 0.
/// </summary>
[DefaultExecutionOrder(126)]
public sealed class BioWeaponVfx : MonoBehaviour
{
    /// <summary>
    /// One splash or beam. active marks a used slot, and beam selects the from-to lightning shape
    /// over the radial splash.
    /// </summary>
    private struct Burst { public Vector3 from, to; public WeaponType type; public float born; public bool beam, active; }
    /// <summary>
    /// Number of burst slots; once the cursor wraps, each new burst overwrites the oldest slot.
    /// </summary>
    private const int Capacity = 72;
    private static BioWeaponVfx instance;
    private readonly Burst[] bursts = new Burst[Capacity];
    private readonly HashSet<BioProjectileVfx> projectiles = new HashSet<BioProjectileVfx>();
    /// <summary>
    /// Preallocated so that the per-frame rebuild rarely grows the lists.
    /// </summary>
    private readonly List<Vector3> vertices = new List<Vector3>(20000);
    private readonly List<Color> colors = new List<Color>(20000);
    private readonly List<int> indices = new List<int>(60000);
    private Mesh mesh;
    private Material material;
    private int cursor;
    private static readonly Color Green = new Color(0.22f, 0.8f, 0.06f), Lime = new Color(0.73f, 1, 0.13f);
    private static readonly Color Violet = new Color(0.49f, 0.08f, 0.85f), Pink = new Color(0.96f, 0.28f, 0.78f);
    private static readonly Color Ice = new Color(0.4f, 0.78f, 1), White = new Color(0.88f, 0.98f, 1);
    private static readonly Color Oil = new Color(0.45f, 0.17f, 0.035f);

    public static bool Supports(WeaponType type) =>
        type == WeaponType.ToxicCloud || type == WeaponType.AcidRain || type == WeaponType.CurseBeam || type == WeaponType.NuclearWaste ||
        type == WeaponType.Droplet || type == WeaponType.Sludge || type == WeaponType.OilBarrel || type == WeaponType.DryIceSpray;

    private static BioWeaponVfx Get()
    {
        // Created on first use, so any call site can start the effects without scene setup.
        if (!instance) instance = new GameObject("Biochemical effects (batched)").AddComponent<BioWeaponVfx>();
        return instance;
    }

    public static void Volley(List<Bullet> bullets, WeaponBase weapon)
    {
        if (!Supports(weapon.currentWeaponType)) return;
        foreach (var bullet in bullets)
        {
            var visual = bullet.GetComponent<BioProjectileVfx>();
            if (!visual) visual = bullet.gameObject.AddComponent<BioProjectileVfx>();
            visual.Show(bullet);
            // The set ignores a visual that is already registered, so re-firing a reused bullet
            // adds no duplicate.
            Get().projectiles.Add(visual);
        }
    }
    public static void Unregister(BioProjectileVfx visual) { if (instance) instance.projectiles.Remove(visual); }

    public static void Hit(WeaponType type, Vector3 point)
    {
        if (!Supports(type)) return;
        var effect = Get();
        // Only the origin is set for a splash; to stays at zero and beam stays false.
        effect.bursts[effect.cursor++ % Capacity] = new Burst { type = type, from = point, born = Time.time, active = true };
    }

    public static void Curse(Vector3 from, Vector3 to)
    {
        var effect = Get();
        // Unlike Hit, this skips the Supports check.
        effect.bursts[effect.cursor++ % Capacity] = new Burst { type = WeaponType.CurseBeam, from = from, to = to, beam = true, born = Time.time, active = true };
    }

    public static void Clear()
    {
        if (!instance) return;
        instance.projectiles.Clear();
        // Zeroing the slots sets active to false, so no burst is drawn until a new one is stamped.
        System.Array.Clear(instance.bursts, 0, Capacity);
        if (instance.mesh) instance.mesh.Clear();
    }

    private void EnsureMesh()
    {
        if (mesh) return;
        // 32-bit indices, because many puffs and lines in one frame can pass the 65,535 vertices
        // that 16-bit indices address.
        mesh = new Mesh { name = "Biochemical plumes and liquid", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        // The material uses the TeslaArc shader from Resources; Add writes each vertex's alpha
        // into its color, which is how the soft edges are drawn.
        material = new Material(Resources.Load<Shader>("TeslaArc"));
        var renderer = gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(renderer);
        renderer.sharedMaterial = material;
        renderer.sortingOrder = 8;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
    }

    private void LateUpdate() { RenderAt(Time.time); }

    /// <summary>
    /// Rebuilds the whole mesh from scratch at the given time; nothing drawn in earlier frames is
    /// kept.
    /// </summary>
    public void RenderAt(float now)
    {
        EnsureMesh();
        vertices.Clear(); colors.Clear(); indices.Clear();
        foreach (var projectile in projectiles)
        {
            // Destroyed, inactive or weaponless entries are skipped but stay in the set until
            // their OnDisable removes them.
            if (!projectile || !projectile.isActiveAndEnabled || !projectile.bullet || !projectile.bullet.fromWeapon) continue;
            projectile.Sample();
            var weapon = projectile.bullet.fromWeapon; var pos = projectile.transform.position; var dir = projectile.direction;
            // Radius and width are floored at 0.1 so that zero weapon stats still draw a visible
            // shape.
            float age = Mathf.Max(0, now - projectile.born), radius = Mathf.Max(0.1f, weapon.radius), side = Mathf.Max(0.1f, weapon.bulletWidth);
            switch (projectile.type)
            {
                case WeaponType.ToxicCloud:
                    Puff(pos, radius, radius * 0.75f, Green, 0.18f);
                    int toxic = Application.isMobilePlatform ? 10 : 16;
                    for (int i = 0; i < toxic; i++)
                    {
                        // Each cell turns slowly with age, and its distance from the centre swings
                        // between 0.25 and 0.7 of the radius.
                        float angle = i * 2.39996f + age * 0.28f, lift = radius * (0.25f + 0.45f * (0.5f + 0.5f * Mathf.Sin(i * 3.1f + age)));
                        Vector3 cell = pos + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) * 0.78f) * lift;
                        Puff(cell, radius * 0.42f, radius * 0.32f, i % 3 == 0 ? Lime : Green, 0.26f);
                        // drip runs from 0 to 1 and repeats, so each small droplet rises and fades
                        // out in a loop.
                        float drip = Mathf.Repeat(age * 0.4f + i * 0.618f, 1); Puff(cell + Vector3.up * drip * radius * 0.35f, 0.035f, 0.055f, Lime, (1 - drip) * 0.65f);
                    }
                    break;
                case WeaponType.AcidRain:
                    for (int i = 0; i < 7; i++) Puff(pos + new Vector3((i / 6f - 0.5f) * side, Mathf.Sin(age * 2 + i) * 0.08f), side * 0.22f, 0.25f, i % 2 == 0 ? Green : Lime, 0.48f);
                    int drops = Application.isMobilePlatform ? 18 : 30;
                    for (int i = 0; i < drops; i++)
                    {
                        // Drops fall 3 units per cycle, and a cycle lasts 1/1.5 s; x is fixed per
                        // drop, so each drop keeps its own lane.
                        float phase = Mathf.Repeat(age * 1.5f + i * 0.618f, 1), x = Mathf.Sin(i * 12.7f) * side * 0.48f;
                        Vector3 drop = pos + new Vector3(x, -phase * 3f);
                        Line(drop, drop + Vector3.up * 0.24f, 0.018f, Lime, 0.85f);
                        // A splash shows on the ground line in the last fifth of the fall, with
                        // alpha (1 - phase) * 3: 0.6 at phase 0.8, falling to 0.
                        if (phase > 0.8f) Puff(new Vector3(drop.x, pos.y - 3f), 0.12f, 0.035f, Lime, (1 - phase) * 3f);
                    }
                    break;
                case WeaponType.NuclearWaste:
                    Puff(pos, radius, radius * 0.55f, Green, 0.25f);
                    // Three rings, a third of a cycle apart, each grow from 0.15 to 0.9 of the
                    // radius while they fade.
                    for (int i = 0; i < 3; i++) { float ring = Mathf.Repeat(age * 0.9f + i / 3f, 1); Ring(pos, radius * (0.15f + ring * 0.75f), 0.5f, Lime, (1 - ring) * 0.65f); }
                    for (int i = 0; i < 6; i++) { float angle = i * 2.39996f + age; Vector3 chunk = pos + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) * 0.5f) * radius * 0.55f; Puff(chunk, radius * 0.12f, radius * 0.09f, Lime, 0.7f); }
                    break;
                case WeaponType.Droplet: case WeaponType.Sludge:
                    // Droplet scales with bullet size, clamped to 0.16 to 1.3; Sludge uses a fixed
                    // body of 0.25.
                    bool liquid = projectile.type == WeaponType.Droplet; float body = liquid ? Mathf.Clamp(weapon.bulletSize * 0.32f, 0.16f, 1.3f) : 0.25f; Color flowColor = liquid ? Ice : Green, core = liquid ? White : Lime;
                    Vector3 side2 = new Vector3(-dir.y, dir.x);
                    // The trail is drawn from the farthest puff to the nearest, so the nearer
                    // puffs land later in the triangle list and cover the farther ones; side2 is
                    // the heading turned 90 degrees for the wobble.
                    for (int i = 4; i >= 1; i--) { float depth = i / 4f; Vector3 drop = pos - dir * depth * body * 3f + side2 * Mathf.Sin(age * 20 - i) * body * depth * 0.18f; Puff(drop, body * (1 - depth * 0.65f), body * (1 - depth * 0.65f), flowColor, 0.24f * (1 - depth * 0.5f)); }
                    Puff(pos, body * 1.3f, body, flowColor, 0.8f); Puff(pos + new Vector3(-body * 0.2f, body * 0.25f), body * 0.4f, body * 0.24f, core, 1);
                    if (!liquid) for (int i = 0; i < 3; i++) Puff(pos + new Vector3(Mathf.Cos(age * 5 + i * 2), Mathf.Sin(age * 5 + i * 2)) * body * 0.65f, body * 0.5f, body * 0.45f, Green, 0.65f);
                    break;
                case WeaponType.OilBarrel:
                    var barrel = projectile.bullet as BulletOilBarrel;
                    // Draws only while the barrel is burning; before that its own renderers show
                    // it.
                    if (barrel == null || !barrel.burning) break;
                    Puff(pos, side * 0.5f, Mathf.Max(0.1f, weapon.bulletLength * 0.5f), Oil, 0.7f); Ring(pos, side * 0.47f, 0.15f, new Color(1, 0.3f, 0.04f), 0.55f);
                    break;
                case WeaponType.DryIceSpray:
                    // Uses the transform's axes rather than the sampled heading, so the spray
                    // follows the bullet's rotation.
                    float length = Mathf.Max(0.1f, weapon.bulletLength); Vector3 axis = projectile.transform.right, across = projectile.transform.up;
                    int particles = Application.isMobilePlatform ? 16 : 26;
                    for (int i = 0; i < particles; i++)
                    {
                        // Each particle moves out along the axis, and its sideways spread and size
                        // grow with phase while it fades.
                        float phase = Mathf.Repeat(age * 1.3f + i * 0.618f, 1), spread = Mathf.Sin(i * 9.7f + age * 2f) * side * 0.4f * phase;
                        Vector3 cell = pos + axis * length * phase + across * spread;
                        float drift = 0.07f + side * phase * 0.17f; Puff(cell, drift * 1.6f, drift, Ice, (1 - phase) * 0.4f);
                        if (i % 2 == 0) { Line(cell - axis * 0.05f, cell + axis * 0.05f, 0.014f, White, 1 - phase); Line(cell - across * 0.06f, cell + across * 0.06f, 0.014f, White, 1 - phase); }
                    }
                    Line(pos, pos + axis * length * 0.55f, side * 0.08f, White, 0.35f);
                    break;
            }
        }
        for (int i = 0; i < Capacity; i++)
        {
            var burst = bursts[i]; float age = now - burst.born;
            // A burst lives 0.42 s and its fade drops from 1 to 0 over that time. Bursts stamped
            // later than now are skipped.
            if (!burst.active || age < 0 || age >= 0.42f) continue; float fade = 1 - age / 0.42f;
            if (burst.beam)
            {
                Vector3 axis = burst.to - burst.from, side = new Vector3(-axis.y, axis.x).normalized;
                // Three layers of 28 segments each; the wave is scaled by sin(t * PI), so it is
                // zero at both ends and each beam stays pinned to from and to.
                for (int layer = 0; layer < 3; layer++) { Vector3 previous = burst.from; for (int s = 1; s <= 28; s++) { float t = s / 28f; Vector3 point = Vector3.Lerp(burst.from, burst.to, t) + side * Mathf.Sin(t * 24 - age * 25 + layer * 2) * 0.15f * Mathf.Sin(t * Mathf.PI); Line(previous, point, layer == 0 ? 0.08f : 0.022f, layer == 0 ? Violet : Pink, fade * 0.8f); previous = point; } }
                Puff(burst.to, 0.3f, 0.3f, Violet, fade); Ring(burst.to, 0.12f + age * 0.5f, 1, Pink, fade);
            }
            else
            {
                // Splash colors: ice for dry ice and droplets, pink for curse, orange for oil, and
                // lime for every other type.
                Color color = burst.type == WeaponType.DryIceSpray || burst.type == WeaponType.Droplet ? Ice : burst.type == WeaponType.CurseBeam ? Pink : burst.type == WeaponType.OilBarrel ? new Color(1, 0.4f, 0.05f) : Lime;
                Puff(burst.from, 0.3f, 0.2f, color, fade * 0.6f); int count = Application.isMobilePlatform ? 5 : 8;
                // Eight fragments on desktop and five on mobile fly out at 1.8 units per second
                // and drop by 2 * age²; adding the slot index to the angle turns the pattern from
                // slot to slot.
                for (int j = 0; j < count; j++) { float angle = j * 2.39996f + i; Vector3 point = burst.from + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * age * 1.8f + Vector3.down * age * age * 2f; Puff(point, 0.045f * fade, 0.06f * fade, color, fade); }
            }
        }
        // Clearing first keeps the old indices from referring to vertices that the new list no
        // longer has; the bounds are recalculated for culling.
        mesh.Clear(); mesh.SetVertices(vertices); mesh.SetColors(colors); mesh.SetTriangles(indices, 0); mesh.RecalculateBounds();
    }

    private void Ring(Vector3 center, float radius, float aspect, Color color, float alpha)
    {
        // 32 segments of PI/16 each close the circle; aspect squashes the y axis into an ellipse.
        for (int i = 0; i < 32; i++) { float a = i * Mathf.PI / 16, b = (i + 1) * Mathf.PI / 16; Line(center + new Vector3(Mathf.Cos(a), Mathf.Sin(a) * aspect) * radius, center + new Vector3(Mathf.Cos(b), Mathf.Sin(b) * aspect) * radius, 0.018f, color, alpha); }
    }
    private void Line(Vector3 a, Vector3 b, float width, Color color, float alpha)
    {
        // The strip's half-width runs perpendicular to the segment in the XY plane; equal
        // endpoints give a zero offset.
        Vector3 side = new Vector3(-(b - a).y, (b - a).x).normalized * width;
        int start = vertices.Count;
        // Six vertices per segment, with full alpha on the centre line and zero alpha on both
        // edges, so the strip is feathered; four triangles join them.
        Add(a - side, color, 0); Add(a, color, alpha); Add(a + side, color, 0); Add(b - side, color, 0); Add(b, color, alpha); Add(b + side, color, 0);
        Tri(start, start + 3, start + 1); Tri(start + 1, start + 3, start + 4); Tri(start + 1, start + 4, start + 2); Tri(start + 2, start + 4, start + 5);
    }
    private void Puff(Vector3 center, float x, float y, Color color, float alpha)
    {
        int start = vertices.Count; Add(center, color, alpha);
        // A fan around the centre vertex: 17 rim points at zero alpha, the last at 2π on the
        // first, make 16 triangles that fade toward the rim.
        for (int i = 0; i <= 16; i++) { float a = i * Mathf.PI / 8; Add(center + new Vector3(Mathf.Cos(a) * x, Mathf.Sin(a) * y), color, 0); if (i > 0) Tri(start, start + i, start + i + 1); }
    }
    /// <summary>
    /// Converts world points into this object's local space, because the mesh is drawn with this
    /// transform; the color is a copy, so setting its alpha changes no shared value.
    /// </summary>
    private void Add(Vector3 point, Color color, float alpha) { vertices.Add(transform.InverseTransformPoint(point)); color.a = alpha; colors.Add(color); }
    private void Tri(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }
    private void OnDisable() { projectiles.Clear(); System.Array.Clear(bursts, 0, Capacity); if (mesh) mesh.Clear(); }
    private void OnDestroy()
    {
        if (instance == this) instance = null;
        // Destroy works only in play mode, so DestroyImmediate is used outside play.
        if (mesh) { if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh); }
        if (material) { if (Application.isPlaying) Destroy(material); else DestroyImmediate(material); }
    }
}
