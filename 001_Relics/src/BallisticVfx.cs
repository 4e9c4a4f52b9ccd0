/*
 * Batches the tracers, muzzle flashes, impacts and fading trails of the supported guns into one
 * mesh owned by a singleton created on first use. Live shots register through
 * BallisticProjectileVfx and are redrawn each frame from their bullet's position and direction.
 * One-off effects go into a fixed ring of 96 bursts, where each new burst overwrites the oldest
 * slot. Volley and Hit add bursts, and unregistering a shot adds an afterimage. LateUpdate
 * rebuilds all geometry from world-space points, converts it to local space in Add and uploads it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
[DefaultExecutionOrder(120)]
public sealed class BallisticVfx : MonoBehaviour
{
    static readonly Color Orange = new Color(1, .22f, .025f), Gold = new Color(1, .68f, .15f), White = new Color(1, .96f, .76f),
                          Cyan = new Color(.14f, .85f, 1), Blue = new Color(.12f, .28f, 1);
    public const int BurstCapacity = 96;
    /// <summary>
    /// A default slot has active set to false and is skipped. Trail bursts use shotAge and speed,
    /// and muzzle bursts use length and width.
    /// </summary>
    struct Burst { public Vector3 point, direction; public WeaponType weapon; public float born, length, width, shotAge, speed;
                   public bool impact, active, trail; }
    static BallisticVfx instance;
    readonly Burst[] bursts = new Burst[BurstCapacity];
    readonly HashSet<BallisticProjectileVfx> shots = new HashSet<BallisticProjectileVfx>();
    readonly List<Vector3> vertices = new List<Vector3>(20000);
    readonly List<Color> colors = new List<Color>(20000);
    readonly List<Vector2> softUVs = new List<Vector2>(20000);
    readonly List<int> indices = new List<int>(70000);
    Mesh mesh; Material material; int cursor;
    /// <summary>
    /// The frame on which Clear ran; shots disabled during that frame leave no trail.
    /// </summary>
    int suppressTrailsFrame = -1;
    /// <summary>
    /// Alpha multiplier applied in Add; RenderAt lowers it only while drawing a trail.
    /// </summary>
    float drawAlpha = 1;
    public static bool Supports(WeaponType type)
    {
        return type == WeaponType.Gun || type == WeaponType.Sniper || type == WeaponType.ShotGun ||
               type == WeaponType.AntiAirCannon || type == WeaponType.PlasmaGun || type == WeaponType.GatlingGun ||
               type == WeaponType.MiniGun || type == WeaponType.Revolver;
    }

    static BallisticVfx Get()
    {
        // Because the instance is created on first use, Register, Volley and Hit work without a
        // scene object, while Unregister and Clear do nothing until one exists.
        if (!instance) instance = new GameObject("Ballistic effects (batched)").AddComponent<BallisticVfx>();
        return instance;
    }
    public static void Register(BallisticProjectileVfx shot) { Get().shots.Add(shot); }
    public static void Unregister(BallisticProjectileVfx shot)
    {
        // Remove returns false for a shot that is not registered, so each registration leaves at
        // most one trail.
        if (!instance || !instance.shots.Remove(shot)) return;
        if (instance.suppressTrailsFrame == Time.frameCount || !shot.bullet || shot.weapon == WeaponType.ShotGun) return;
        instance.EmitTrail(shot.weapon, shot.transform.position, shot.bullet.moveDir,
                           Time.time - shot.born, shot.bullet.moveSpeed, Time.time);
    }

    /// <summary>
    /// Every bullet gets a BallisticProjectileVfx, added if missing, which hides its renderers and
    /// registers it. Only the first bullet places the single muzzle burst, and that burst's length
    /// and width come from the weapon.
    /// </summary>
    public static void Volley(List<Bullet> bullets, WeaponBase weapon)
    {
        if (!Supports(weapon.currentWeaponType) || bullets.Count == 0) return;
        foreach (Bullet bullet in bullets)
        {
            BallisticProjectileVfx fx = bullet.GetComponent<BallisticProjectileVfx>();
            if (!fx) fx = bullet.gameObject.AddComponent<BallisticProjectileVfx>();
            fx.Show(bullet);
        }
        Bullet first = bullets[0];
        Get().Emit(weapon.currentWeaponType, first.transform.position, first.moveDir, false,
                   Time.time, weapon.bulletLength, weapon.bulletWidth);
    }
    public static void Hit(WeaponType weapon, Vector3 point, Vector3 direction)
    {
        if (!Supports(weapon)) return;
        Get().Emit(weapon, point, direction, true, Time.time);
    }
    public static void Clear()
    {
        if (!instance) return;
        instance.suppressTrailsFrame = Time.frameCount;
        // Clearing the array sets every slot's active flag to false; the cursor keeps its value.
        instance.shots.Clear(); System.Array.Clear(instance.bursts, 0, BurstCapacity);
        if (instance.mesh) instance.mesh.Clear();
    }

    public void Emit(WeaponType weapon, Vector3 point, Vector3 direction, bool impact, float now, float length = 3, float width = 1)
    {
        // The cursor only grows, so the 97th burst wraps to slot 0 and replaces the oldest one. A
        // near-zero direction falls back to Vector3.right.
        bursts[cursor++ % BurstCapacity] = new Burst { weapon = weapon, point = point,
            direction = direction.sqrMagnitude > .001f ? direction.normalized : Vector3.right, impact = impact,
            born = now, length = length, width = width, active = true };
    }
    public void EmitTrail(WeaponType weapon, Vector3 point, Vector3 direction, float shotAge, float speed, float now)
    {
        bursts[cursor++ % BurstCapacity] = new Burst { weapon = weapon, point = point,
            direction = direction.sqrMagnitude > .001f ? direction.normalized : Vector3.right,
            born = now, shotAge = Mathf.Max(0, shotAge), speed = speed, active = true, trail = true };
    }
    void EnsureMesh()
    {
        if (mesh) return;
        // 32-bit indices let the batched mesh go beyond 65,535 vertices.
        mesh = new Mesh { name = "Ballistic tracers and impacts", indexFormat = IndexFormat.UInt32 };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        material = new Material(Resources.Load<Shader>("BallisticSoftGlow"));
        MeshRenderer r = gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(r); r.sharedMaterial = material; r.sortingOrder = 10;
        r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false;
        r.lightProbeUsage = LightProbeUsage.Off; r.reflectionProbeUsage = ReflectionProbeUsage.Off;
    }
    void LateUpdate() { RenderAt(Time.time); }
    public void RenderAt(float now)
    {
        EnsureMesh();
        vertices.Clear(); colors.Clear(); softUVs.Clear(); indices.Clear();
        foreach (BallisticProjectileVfx shot in shots)
        {
            // Shotgun shots are skipped here because their pellets are drawn by the muzzle burst.
            if (!shot || !shot.isActiveAndEnabled || !shot.bullet || !shot.bullet.gameObject.activeInHierarchy || shot.weapon == WeaponType.ShotGun) continue;
            Vector3 direction = shot.bullet.moveDir.sqrMagnitude > .001f ? shot.bullet.moveDir.normalized : shot.transform.right;
            Projectile(shot.weapon, shot.transform.position, direction, Mathf.Max(0, now - shot.born), shot.bullet.moveSpeed);
        }
        for (int index = 0; index < BurstCapacity; index++)
        {
            Burst b = bursts[index]; float age = now - b.born;
            float life = b.trail
                ? (b.weapon == WeaponType.Sniper ? .32f : .18f)
                : (b.impact ? .32f : (b.weapon == WeaponType.ShotGun ? .22f : .14f));
            // A burst is drawn only while 0 ≤ age < life, so bursts stamped later than the given
            // time stay hidden; RenderSample can cause this when it passes a small age.
            if (!b.active || age < 0 || age >= life) continue;
            // Fades as (1 - age/life)^0.8; for example, a 0.14 s muzzle flash at 0.07 s draws at
            // about 0.57 alpha.
            float a = Mathf.Pow(1 - age / life, .8f);
            if (b.trail)
            {
                // drawAlpha must be reset before the next burst, or every later Add would inherit
                // this trail's fade.
                drawAlpha = a;
                Projectile(b.weapon, b.point, b.direction, b.shotAge, b.speed, true);
                drawAlpha = 1;
                continue;
            }
            bool plasma = b.weapon == WeaponType.PlasmaGun;
            Color hot = plasma ? Cyan : Gold, glow = plasma ? Blue : Orange;
            Vector3 side = new Vector3(-b.direction.y, b.direction.x);
            if (!b.impact)
            {
                float length = b.weapon == WeaponType.Sniper || b.weapon == WeaponType.Revolver ? .9f : (b.weapon == WeaponType.ShotGun ? .85f : .55f);
                Flare(b.point, length * .6f, a, hot, glow);
                // The main streak shrinks as a falls, from its full length down to nothing at the
                // end of the burst's life.
                Streak(b.point - b.direction * .04f, b.point + b.direction * length * a, length * .15f, hot, a);
                for (int r = 0; r < 4; r++)
                {
                    float sign = r % 2 == 0 ? 1 : -1;
                    Streak(b.point, b.point + b.direction * length * .45f + side * sign * length * (.3f + r * .06f), .045f, hot, a * .75f);
                }
                if (b.weapon == WeaponType.ShotGun)
                {
                    const int PelletCount = 11;
                    for (int n = 0; n < PelletCount; n++)
                    {
                        // Pellets spread evenly across the weapon's bullet width: n = 0 sits at
                        // -width/2 and n = 10 at +width/2.
                        float offset = (n / (float)(PelletCount - 1) - .5f) * b.width;
                        // Reach grows with age and saturates at about 0.087 s (0.13 + 10·0.087 =
                        // 1). A fixed 0.72–1.0 factor per pellet scales it, so every shotgun
                        // volley shows the same pattern.
                        float reach = b.length * Mathf.Clamp01(age * 10 + .13f) * (.72f + .28f * (Noise(n * 31) * .5f + .5f));
                        Vector3 center = b.point + b.direction * reach + side * offset;
                        Streak(center - b.direction * .55f, center, .07f, Gold, a);
                        Slug(center, b.direction, .23f, .065f, White, a);
                    }
                }
            }
            else
            {
                float radius = b.weapon == WeaponType.AntiAirCannon ? .48f : (b.weapon == WeaponType.Sniper ? .36f : (b.weapon == WeaponType.Revolver ? .3f : .22f));
                Flare(b.point, radius * 1.35f * (1 + age * 3), a, hot, glow);
                int spokes = b.weapon == WeaponType.AntiAirCannon ? 12 : (plasma ? 8 : 7);
                // Mobile drops three spokes but keeps at least four, so 12 becomes 9 and 7 becomes
                // 4.
                if (Application.isMobilePlatform) spokes = Mathf.Max(4, spokes - 3);
                for (int r = 0; r < spokes; r++)
                {
                    float angle = r * 2.39996f + index;
                    Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
                    // Spokes fly outward at a noise-varied speed and fall by 2·age², so the debris
                    // arcs downward.
                    Vector3 point = b.point + direction * (.03f + age * (1.8f + Noise(r + index) * .65f)) + Vector3.down * age * age * 2;
                    Streak(point, point + direction * (.06f + a * .16f), .012f + radius * .025f, hot, a);
                }
                if (plasma || b.weapon == WeaponType.AntiAirCannon) Ring(b.point, radius * (.3f + age * 5), .016f, hot, a * .8f);
            }
        }
        Upload();
    }
    // Draws the impact and travel builders at a given age without creating bullets.
    public void RenderSample(WeaponType weapon, float age)
    {
        // RenderAt uploads first; the moving projectile is then appended and the mesh uploaded
        // again. It repeats every 0.6 s across 3 units to the right of this object.
        RenderAt(age);
        if (weapon != WeaponType.ShotGun)
            Projectile(weapon, transform.position + Vector3.right * (age * 5 % 3), Vector3.right, age, 10);
        Upload();
    }
    void Upload()
    {
        mesh.Clear(); mesh.SetVertices(vertices); mesh.SetColors(colors); mesh.SetUVs(0, softUVs);
        mesh.SetTriangles(indices, 0); mesh.RecalculateBounds();
    }
    public void Projectile(WeaponType weapon, Vector3 point, Vector3 direction, float age,
                           float speed = 10, bool afterimage = false)
    {
        bool plasma = weapon == WeaponType.PlasmaGun;
        // The tracer grows from its launch point: a round at speed 10 is 0.3 long at 0.03 s and
        // reaches the 0.7 cap at 0.07 s, while the sniper's cap is 2.2.
        float length = Mathf.Min(weapon == WeaponType.Sniper ? 2.2f : (weapon == WeaponType.GatlingGun ? .9f : (weapon == WeaponType.MiniGun ? 1.05f : .7f)), Mathf.Max(.07f, age * speed));
        float cross = weapon == WeaponType.Revolver ? .15f : (weapon == WeaponType.AntiAirCannon ? .19f : (plasma ? .22f : .11f));
        Color hot = plasma ? Cyan : (weapon == WeaponType.Sniper ? White : Gold);
        // A wide, dim glow streak lies under a narrow hot core; both are tapered thin at the tail
        // and bright at the head.
        Streak(point - direction * length, point, cross * 2.7f, plasma ? Blue : Orange, .4f, true);
        Streak(point - direction * length, point, cross, hot, .9f, true);
        if (afterimage) return;
        float round = weapon == WeaponType.AntiAirCannon ? .56f : (weapon == WeaponType.Sniper ? .65f : .4f);
        Vector3 tip = point - direction * .09f;
        Slug(tip, direction, round, cross, hot);
        Slug(tip + direction * .035f, direction, round * .72f, cross * .58f, White);
        if (plasma)
        {
            Flare(point, .36f, .9f, Cyan, Blue);
            Ring(point, .24f + Mathf.Sin(age * 30) * .024f, .024f, Cyan, .9f);
        }
    }
    // A capsule-shaped round, not a line, so a stopped bullet still reads confidently.
    void Slug(Vector3 center, Vector3 direction, float length, float radius, Color color, float alpha = 1)
    {
        Vector3 side = new Vector3(-direction.y, direction.x);
        // Fan of 13 rim points on an ellipse, half of length along the direction and radius
        // across; unlike the other shapes, its edge keeps full alpha.
        int root = vertices.Count; Add(center, color, alpha);
        for (int r = 0; r <= 12; r++)
        {
            float angle = r * Mathf.PI / 6;
            Add(center + direction * (Mathf.Cos(angle) * length * .5f) + side * (Mathf.Sin(angle) * radius), color, alpha);
            if (r > 0) Tri(root, root + r, root + r + 1);
        }
    }
    static float Noise(int seed)
    {
        unchecked
        {
            uint n = (uint)seed;
            n = (n ^ (n >> 16)) * 0x7feb352dU;
            n = (n ^ (n >> 15)) * 0x846ca68bU;
            return ((n ^ (n >> 16)) & 65535) / 32767.5f - 1;
        }
    }
    void Streak(Vector3 a, Vector3 b, float width, Color color, float alpha, bool taper = false)
    {
        // Five cross sections run from a to b. Untapered streaks swell as sin(πt) and vanish at
        // both ends, while tapered ones widen from 8% width at a to full width at b. The center
        // alpha is zero at both ends in either case.
        Vector3 side = new Vector3(-(b - a).y, (b - a).x).normalized; int root = vertices.Count;
        for (int i = 0; i < 5; i++)
        {
            float t = i * .25f;
            float taperWidth = width * (taper ? (.08f + .92f * t) : Mathf.Sin(t * Mathf.PI));
            float fade = i == 0 || i == 4 ? 0 : (taper ? t : 1);
            Vector3 p = Vector3.Lerp(a, b, t);
            Add(p - side * taperWidth, color, 0); Add(p, color, alpha * fade); Add(p + side * taperWidth, color, 0);
            if (i == 0) continue;
            int n = root + (i - 1) * 3, m = n + 3;
            Tri(n, m, n + 1); Tri(n + 1, m, m + 1); Tri(n + 1, m + 1, n + 2); Tri(n + 2, m + 1, m + 2);
        }
    }
    // A real hollow ring with transparent inner and outer edges.
    void Ring(Vector3 center, float radius, float width, Color color, float alpha)
    {
        int root = vertices.Count;
        for (int i = 0; i <= 40; i++)
        {
            float angle = i * Mathf.PI * 2 / 40;
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
            // The inner radius clamps at zero, so a ring smaller than its width becomes a filled
            // spot.
            Add(center + direction * Mathf.Max(0, radius - width), color, 0);
            Add(center + direction * radius, color, alpha);
            Add(center + direction * (radius + width), color, 0);
            if (i == 0) continue;
            int n = root + (i - 1) * 3, m = n + 3;
            Tri(n, m, n + 1); Tri(n + 1, m, m + 1); Tri(n + 1, m + 1, n + 2); Tri(n + 2, m + 1, m + 2);
        }
    }
    void Flare(Vector3 center, float radius, float alpha, Color hot, Color glow)
    {
        Disc(center, radius, glow, alpha * .55f);
        Disc(center, radius * .42f, hot, alpha);
        Disc(center, radius * .13f, White, alpha);
    }
    void Disc(Vector3 center, float radius, Color color, float alpha)
    {
        int root = vertices.Count;
        // Each disc is a quad whose corner UVs run from (-1,-1) to (1,1), replacing the zero UV
        // that Add stored; every other shape keeps zero UVs.
        Add(center + new Vector3(-radius, -radius), color, alpha); softUVs[root] = new Vector2(-1, -1);
        Add(center + new Vector3(radius, -radius), color, alpha); softUVs[root + 1] = new Vector2(1, -1);
        Add(center + new Vector3(radius, radius), color, alpha); softUVs[root + 2] = new Vector2(1, 1);
        Add(center + new Vector3(-radius, radius), color, alpha); softUVs[root + 3] = new Vector2(-1, 1);
        Tri(root, root + 1, root + 2); Tri(root, root + 2, root + 3);
    }
    /// <summary>
    /// Positions arrive in world space and are stored relative to this object, and drawAlpha scales
    /// every alpha.
    /// </summary>
    void Add(Vector3 p, Color c, float alpha) { vertices.Add(transform.InverseTransformPoint(p)); c.a = alpha * drawAlpha; colors.Add(c); softUVs.Add(Vector2.zero); }
    void Tri(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }
    void OnDisable() { shots.Clear(); System.Array.Clear(bursts, 0, BurstCapacity); if (mesh) mesh.Clear(); }
    void OnDestroy()
    {
        // Clearing the static reference lets Get create a new instance once this one is destroyed.
        if (instance == this) instance = null;
        if (mesh) { if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh); }
        if (material) { if (Application.isPlaying) Destroy(material); else DestroyImmediate(material); }
    }
}
