/*
 * Draws every supported explosive weapon effect into one dynamic mesh owned by a lazily created
 * singleton: projectiles in flight, impact bursts and relic nuclear strikes. Projectile components
 * join through Register, and leave through Unregister or when drawing finds them dead. Impact and
 * the end of a nuke's fall write bursts into a fixed ring of 48 slots, overwriting the oldest.
 * Each LateUpdate empties the vertex, color and index lists, advances the nuclear strikes (which
 * also add their falling geometry), then appends live projectiles and bursts and uploads
 * everything as one submesh. All shapes are made from Disc, Segment and Ring, which write through
 * Add and Triangle.
 */
using Outpost4.Relics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>One mesh renderer for weapon traveling/detonation VFX (single draw call).</summary>
[DefaultExecutionOrder(90)]
public sealed class ExplosiveWeaponVfx : MonoBehaviour
{
    private static readonly Color Orange = new Color(1f, 0.27f, 0.035f);
    private static readonly Color Gold = new Color(1f, 0.65f, 0.13f);
    private static readonly Color Hot = new Color(1f, 0.97f, 0.76f);

    private const float NuclearFallDuration = 1.15f;
    private const float NuclearDamageDelay = 0.35f;
    /// <summary>
    /// Active relic nukes; UpdateNuclearStrikes walks this list backwards so that removals keep the
    /// remaining indices valid.
    /// </summary>
    private readonly List<NuclearStrike> strikes = new List<NuclearStrike>();

    /// <summary>
    /// One relic nuke. elapsed counts fall time until impacted is set, then restarts at zero for
    /// the damage delay. game is the GameManager current at launch, so the strike is dropped if
    /// that game ends or is replaced.
    /// </summary>
    private sealed class NuclearStrike
    {
        public Vector3 start, center;
        public float elapsed, radius, damage;
        public bool impacted;
        public GameManager game;
    }

    /// <summary>
    /// One impact effect in the ring. A slot with born at -100 is idle because its age already
    /// exceeds every drawing window. seed rotates the ray and debris pattern.
    /// </summary>
    private struct Burst
    {
        public Vector3 position;
        public float born, radius, seed;
        public WeaponType type;
    }

    private readonly List<ExplosiveProjectileVfx> projectiles = new List<ExplosiveProjectileVfx>();
    /// <summary>
    /// cursor only grows and cursor % MaxBursts picks the slot, so the 49th burst overwrites the
    /// first.
    /// </summary>
    private readonly Burst[] bursts = new Burst[MaxBursts];
    private int cursor;
    private const int MaxBursts = 48;
    private readonly List<Vector3> vertices = new List<Vector3>(16000);
    private readonly List<Color> colors = new List<Color>(16000);
    private readonly List<int> triangles = new List<int>(48000);
    private Mesh mesh;
    private Material material;
    private static ExplosiveWeaponVfx instance;
    /// <summary>
    /// Cut-off LateUpdate uses for drawing every burst slot, although only nuclear bursts last this
    /// long.
    /// </summary>
    private const float NuclearSmokeDuration = 3.2f;

    /// <summary>Weapon types whose effects are batched here.</summary>
    public static bool Supports(WeaponType type)
    {
        return type == WeaponType.Bomb || type == WeaponType.Landmine
            || type == WeaponType.ShrapnelBomb || type == WeaponType.Nuke
            || type == WeaponType.DetonationBeam
            || type == WeaponType.ExplosiveDrone;
    }

    private static ExplosiveWeaponVfx Get()
    {
        // Unity's bool test also treats a destroyed instance as missing, so a fresh host object is
        // created after teardown.
        if (!instance)
        {
            instance = new GameObject("Explosive weapon effects (batched)").AddComponent<ExplosiveWeaponVfx>();
        }
        return instance;
    }

    private void Awake()
    {
        // 32-bit indices let the mesh pass 65,535 vertices when many bursts overlap; MarkDynamic
        // hints that the mesh is rewritten every frame.
        mesh = new Mesh { name = "Explosive weapon geometry", indexFormat = IndexFormat.UInt32 };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        // Sprites/Default renders vertex colors, so each shape's color and alpha come straight
        // from the colors list.
        material = new Material(Shader.Find("Sprites/Default"));
        MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(renderer);
        renderer.sharedMaterial = material;
        renderer.sortingOrder = 7;
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        // With born at -100, every slot's age is at least 100 seconds, far past
        // NuclearSmokeDuration, so nothing is drawn yet.
        for (int i = 0; i < MaxBursts; i++) bursts[i].born = -100f;
    }

    public static void Volley(List<Bullet> bullets, WeaponBase weapon)
    {
        if (!Supports(weapon.currentWeaponType)) return;
        foreach (Bullet bullet in bullets)
        {
            // Reuses a component already on the bullet and adds one only when it is absent.
            ExplosiveProjectileVfx attached = bullet.GetComponent<ExplosiveProjectileVfx>();
            if (!attached) attached = bullet.gameObject.AddComponent<ExplosiveProjectileVfx>();
            attached.Show(bullet);
        }
    }

    public static void Register(ExplosiveProjectileVfx fx)
    {
        ExplosiveWeaponVfx system = Get();
        // The Contains check stops a component from being listed, and drawn, twice.
        if (!system.projectiles.Contains(fx)) system.projectiles.Add(fx);
    }

    public static void Unregister(ExplosiveProjectileVfx fx)
    {
        // Unlike Register, this does not create the system.
        if (instance) instance.projectiles.Remove(fx);
    }

    public static void Clear()
    {
        // Resets without creating the system. Pending strikes are dropped without dealing damage,
        // every slot goes idle, and the mesh empties at once; cursor keeps counting.
        if (!instance) return;
        instance.projectiles.Clear();
        instance.strikes.Clear();
        for (int i = 0; i < MaxBursts; i++) instance.bursts[i].born = -100f;
        instance.mesh.Clear();
    }

    public static void Impact(Bullet bullet, float radius)
    {
        ExplosiveWeaponVfx system = Get();
        // For example, index 49 lands in slot 1 and replaces that burst.
        int index = system.cursor++;
        system.bursts[index % MaxBursts] = new Burst
        {
            position = bullet.transform.position,
            born = Time.time,
            radius = Mathf.Clamp(radius, 0.4f, 5f),
            type = bullet.fromWeapon.currentWeaponType,
            seed = index * 2.39996f
        };
        MissileVfx.Impact(bullet.transform.position, radius, false);
        if (AudioManager.instance) AudioManager.instance.PlayClip("explosive/explosive 6");
    }

    private void LateUpdate()
    {
        // Strikes update first because that step both advances their state and draws the falling
        // warhead.
        vertices.Clear(); colors.Clear(); triangles.Clear();
        UpdateNuclearStrikes();
        // Walking backwards means RemoveAt never skips the entry that slides into the freed index.
        for (int i = projectiles.Count - 1; i >= 0; i--)
        {
            ExplosiveProjectileVfx projectile = projectiles[i];
            // Destroyed or disabled components, and those whose bullet or source weapon is gone,
            // are pruned here.
            if (!projectile || !projectile.isActiveAndEnabled || !projectile.bullet || !projectile.bullet.fromWeapon)
            {
                projectiles.RemoveAt(i);
                continue;
            }
            projectile.Sample();
            DrawProjectile(projectile);
        }
        for (int i = 0; i < MaxBursts; i++)
        {
            // Idle and expired slots fall outside 0..NuclearSmokeDuration; shorter non-nuclear
            // bursts are cut off again inside DrawBurst.
            float age = Time.time - bursts[i].born;
            if (age >= 0f && age < NuclearSmokeDuration) DrawBurst(bursts[i], age);
        }
        // The mesh is cleared before the empty check, so a frame with nothing to draw leaves no
        // stale geometry.
        mesh.Clear();
        if (vertices.Count == 0) return;
        mesh.SetVertices(vertices);
        mesh.SetColors(colors);
        mesh.SetTriangles(triangles, 0);
        // Bounds are recomputed so that culling follows geometry that can be anywhere.
        mesh.RecalculateBounds();
    }

    /// <summary>Launches a falling nuke at the given point without creating a weapon projectile.
    /// Damage is applied once, shortly after impact.</summary>
    public static void LaunchRelicNuke(Vector3 center, float radius, float damage)
    {
        Camera camera = Camera.main;
        // With an orthographic camera, the nuke starts 4 units above the view's top edge measured
        // from the target, and never lower than 12. For example, camera y 0, size 10 and target y
        // -5 give 19. Other cameras use 18.
        float altitude = camera && camera.orthographic ? Mathf.Max(12f, camera.transform.position.y + camera.orthographicSize - center.y + 4f) : 18f;
        Get().strikes.Add(new NuclearStrike
        {
            center = center,
            start = center + new Vector3(-altitude * 0.2f, altitude, 0f),
            radius = radius,
            damage = damage,
            game = GameManager.instance
        });
    }

    private void UpdateNuclearStrikes()
    {
        for (int i = strikes.Count - 1; i >= 0; i--)
        {
            NuclearStrike strike = strikes[i];
            // The strike is cancelled with no burst and no damage once its game is gone or
            // replaced, is at the title, or is not Playing.
            if (!strike.game || strike.game != GameManager.instance || strike.game.thisGameState == GameManager.GameState.Title
                || strike.game.thisGamePlayingState != GameManager.GamePlayingState.Playing)
            {
                strikes.RemoveAt(i);
                continue;
            }
            float previous = strike.elapsed;
            // Pausing freezes both the fall and the damage countdown. previous lets
            // DrawFallingNuke see whether the nuke moved this frame.
            if (!strike.game.paused) strike.elapsed += Time.deltaTime;
            if (strike.impacted)
            {
                if (strike.elapsed >= NuclearDamageDelay)
                {
                    strikes.RemoveAt(i);
                    RelicTacticalEffect.Burst(strike.center, strike.radius, strike.damage);
                    // The loop continues only while index i - 1 stays valid; if the damage call
                    // shrank the list past that point, the loop stops.
                    if (i <= strikes.Count) continue;
                    break;
                }
                continue;
            }
            // The impact frame itself draws no warhead.
            if (strike.elapsed < NuclearFallDuration)
            {
                DrawFallingNuke(strike, previous);
                continue;
            }
            // Impact: elapsed restarts for the damage delay, and a nuclear burst enters the ring
            // as a weapon impact would.
            strike.impacted = true;
            strike.elapsed = 0f;
            int burstIndex = cursor++;
            bursts[burstIndex % MaxBursts] = new Burst
            {
                position = strike.center,
                born = Time.time,
                radius = Mathf.Clamp(strike.radius * 0.6f, 4f, 9f),
                type = WeaponType.Nuke,
                seed = burstIndex * 2.39996f
            };
            MissileVfx.Impact(strike.center, strike.radius, false);
            if (MainCam.instance) MainCam.instance.NuclearImpactShake();
            if (AudioManager.instance) AudioManager.instance.PlayClip("explosive/explosive 6");
        }
    }

    private void DrawFallingNuke(NuclearStrike strike, float previous)
    {
        // Squaring progress makes the fall accelerate, so halfway through the time the nuke has
        // covered a quarter of the distance.
        float progress = Mathf.Clamp01(strike.elapsed / NuclearFallDuration);
        Vector3 center = Vector3.Lerp(strike.start, strike.center, progress * progress);
        Vector3 fall = (strike.center - strike.start).normalized;
        Vector3 tail = -fall;
        // side is the fall direction turned 90 degrees in the XY plane; it widens the body and
        // places the fins.
        Vector3 side = new Vector3(-fall.y, fall.x, 0f);
        // The pulse swings between 0.4 and 0.9 and drives the target ring's alpha and the exhaust
        // length.
        float pulse = 0.65f + 0.25f * Mathf.Sin(strike.elapsed * 16f);

        // A cross and a ring mark the landing site before damage is applied.
        Ring(strike.center, 1.2f + (1f - progress) * 1.8f, 0.055f, Tint(Orange, pulse));
        Segment(strike.center - Vector3.right * 1.8f, strike.center + Vector3.right * 1.8f, 0.025f, Tint(Gold, 0.65f));
        Segment(strike.center - Vector3.up * 1.8f, strike.center + Vector3.up * 1.8f, 0.025f, Tint(Gold, 0.65f));

        int first = vertices.Count;
        Add(center, Hot);
        Add(center + tail * 0.55f + side * 0.25f, Orange);
        Add(center + tail * 0.55f - side * 0.25f, Orange);
        Triangle(first, first + 1, first + 2);
        // The body is a quad from 0.5 to 1.8 units behind the nose, light on one side and dark on
        // the other.
        first = vertices.Count;
        Add(center + tail * 0.5f + side * 0.25f, new Color(0.8f, 0.85f, 0.9f));
        Add(center + tail * 0.5f - side * 0.25f, new Color(0.35f, 0.42f, 0.5f));
        Add(center + tail * 1.8f - side * 0.25f, new Color(0.35f, 0.42f, 0.5f));
        Add(center + tail * 1.8f + side * 0.25f, new Color(0.8f, 0.85f, 0.9f));
        Triangle(first, first + 1, first + 2);
        Triangle(first, first + 2, first + 3);
        for (int side_sign = -1; side_sign <= 1; side_sign += 2)
        {
            first = vertices.Count;
            Add(center + tail * 1.15f + side * 0.2f * side_sign, Orange);
            Add(center + tail * 1.95f + side * 0.6f * side_sign, Orange);
            Add(center + tail * 1.85f + side * 0.2f * side_sign, Gold);
            Triangle(first, first + 1, first + 2);
        }
        Vector3 heat = center + tail * 1.85f;
        Segment(heat, heat + tail * (1.8f + pulse), 0.28f, Tint(Orange, 0.8f));
        Segment(heat, heat + tail * 1.5f, 0.12f, Hot);

        // No smoke is added while paused, because elapsed did not advance.
        if (strike.elapsed > previous)
        {
            float previousProgress = Mathf.Clamp01(previous / NuclearFallDuration);
            Vector3 previousHeat = Vector3.Lerp(strike.start, strike.center, previousProgress * previousProgress) + tail * 1.85f;
            // One puff per roughly 0.3 units travelled, clamped to 1..16. For example, 1.0 unit
            // gives ceil(3.33) = 4 puffs, so fast frames still leave an unbroken trail.
            int steps = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(previousHeat, heat) / 0.3f), 1, 16);
            for (int step = 1; step <= steps; step++)
            {
                MissileVfx.Smoke(Vector3.Lerp(previousHeat, heat, step / (float) steps), 3f);
            }
        }
    }

    private void DrawProjectile(ExplosiveProjectileVfx projectile)
    {
        Vector3 center = projectile.transform.position;
        float age = Time.time - projectile.born;
        // Follows the projectile's scale within 0.65..1.5; the sign is dropped, so mirrored
        // objects draw the same.
        float scale = Mathf.Clamp(Mathf.Abs(projectile.transform.lossyScale.x), 0.65f, 1.5f);

        if (projectile.type == WeaponType.DetonationBeam)
        {
            BulletDetonationBeam fusion = projectile.bullet as BulletDetonationBeam;
            // A beam whose bullet is not a BulletDetonationBeam draws nothing.
            if (!fusion) return;
            Vector3 tip = fusion.pointPos;
            Vector3 direction = tip - center;
            Vector3 side = Vector3.Cross(direction.normalized, Vector3.forward);
            // travel ramps from 0 to 1 over three seconds, widening the beam and tip glow while
            // the tip ring shrinks.
            float travel = Mathf.Clamp01(age / 3f);
            Segment(center, tip, 0.028f + travel * 0.06f, Tint(Orange, 0.5f));
            Segment(center, tip, 0.008f + travel * 0.018f, Tint(Hot, 0.85f));
            for (int i = 0; i < 9; i++)
            {
                // Nine sparks start evenly spaced and slide from emitter to tip, wrapping around.
                // They move faster as travel grows and wobble sideways by up to 0.05.
                float progress = Mathf.Repeat(i / 9f + age * (0.45f + travel), 1f);
                Vector3 spark = Vector3.Lerp(center, tip, progress) + side * Mathf.Sin(progress * 24f - age * 9f) * 0.05f;
                Disc(spark, Vector2.one * (0.035f + travel * 0.035f), 0f, Tint(Gold, 0.85f), 8);
            }
            Ring(tip, 0.12f + (1f - travel) * 0.38f, 0.025f, Tint(Gold, 0.8f));
            Disc(tip, Vector2.one * (0.09f + travel * 0.21f), 0f, Tint(Orange, 0.6f), 14);
            Disc(tip, Vector2.one * (0.035f + travel * 0.1f), 0f, Tint(Hot, 0.9f), 12);
        }
        else if (projectile.type == WeaponType.Landmine)
        {
            // One pulse brightens the glow and the three lights together.
            float pulse = 0.5f + 0.5f * Mathf.Sin(age * 9f);
            Disc(center + Vector3.up * 0.065f * scale, new Vector2(0.22f, 0.1f) * scale, 0f, Tint(Orange, 0.2f + 0.3f * pulse), 12);
            for (int i = -1; i <= 1; i++) Disc(center + new Vector3(i * 0.12f, 0.06f, 0f) * scale, Vector2.one * 0.032f * scale, 0f, Tint(Hot, 0.45f + 0.5f * pulse), 8);
        }
        else if (projectile.type == WeaponType.ExplosiveDrone)
        {
            // Twin downward drive flames drawn in mesh space.
            for (int side = -1; side <= 1; side += 2)
            {
                Vector3 nozzle = center + new Vector3(side * 0.23f, -0.14f, 0f) * scale;
                // Adding side to the phase keeps the two flames out of step.
                float flicker = 1f + 0.2f * Mathf.Sin(age * 65f + side);
                Disc(nozzle, new Vector2(0.07f, 0.22f * flicker) * scale, 0f, Tint(Orange, 0.8f), 10);
                Disc(nozzle, new Vector2(0.028f, 0.11f * flicker) * scale, 0f, Tint(Hot, 0.95f), 10);
            }
        }
        else
        {
            // Warhead and short heat tail.
            Vector3 tail = center - projectile.direction * 0.18f * scale + Vector3.up * 0.1f * scale;
            Disc(tail, Vector2.one * 0.14f * scale, 0f, Tint(Orange, 0.65f), 10);
            Disc(tail, Vector2.one * 0.045f * scale, 0f, Tint(Hot, 1f), 8);
            // Short mesh spark trail, fewer sparks on mobile.
            int sparkCount = Application.isMobilePlatform ? 4 : 7;
            for (int i = 0; i < sparkCount; i++)
            {
                // Each spark loops every half second, staggered by i / sparkCount. It flies
                // outward, droops by up to 0.15 units and fades as life nears 1.
                float life = Mathf.Repeat(age * 2f + i / (float) sparkCount, 1f);
                // The born time gives each projectile its own spark directions.
                float angle = i * 2.39996f + projectile.born;
                Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                Vector3 spark = tail + direction * (0.03f + life * 0.28f) * scale + Vector3.down * life * life * 0.15f;
                Segment(spark - direction * 0.05f * scale, spark, 0.012f * scale, Tint(Gold, 1f - life));
            }
        }
    }

    private void DrawBurst(Burst b, float age)
    {
        float r = b.radius;
        // Nuclear bursts draw shockwave, flash, rays and cloud here, then fall through to the
        // shared debris as a generic ten-streak type.
        if (b.type == WeaponType.Nuke)
        {
            if (age < 1.2f)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Three rings start 0.12 s apart and expand over 0.85 s each. Easing with 1 -
                    // (1 - p)^2 slows them toward 1.77 r, while width and alpha thin to zero.
                    float p = (age - i * 0.12f) / 0.85f;
                    if (p < 0f || p > 1f) continue;
                    float eased = 1f - Mathf.Pow(1f - p, 2f);
                    Ring(b.position, r * (0.12f + eased * 1.65f), r * 0.045f * (1f - p), Tint(i == 0 ? Hot : Gold, 0.85f * (1f - p)));
                }
            }
            if (age < 0.65f)
            {
                float flash = 1f - age / 0.65f;
                Disc(b.position, Vector2.one * r * (0.22f + age * 1.1f), 0f, Tint(Orange, flash * 0.85f), 32);
                Disc(b.position, Vector2.one * r * (0.12f + age * 0.65f), 0f, Tint(Hot, flash), 32);
                Segment(b.position - Vector3.right * r * 1.4f, b.position + Vector3.right * r * 1.4f, r * 0.055f * flash, Tint(Hot, flash * 0.85f));
            }
            if (age < 1.1f)
            {
                float expansion = age / 1.1f;
                int rays = Application.isMobilePlatform ? 24 : 40;
                for (int i = 0; i < rays; i++)
                {
                    float angle = i * 2.39996f + b.seed;
                    Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                    // The sine term varies each ray's final reach between 1.2 and 1.8 r, giving a
                    // ragged edge.
                    Vector3 tip = b.position + direction * r * (0.2f + expansion * (1.3f + 0.3f * Mathf.Sin(i * 4.7f)));
                    Segment(tip - direction * r * 0.22f * (1f - expansion), tip, r * 0.017f * (1f - expansion), Tint(Gold, 1f - expansion));
                }
            }
            // rise lifts the column over 1.6 s. life reaches zero at NuclearSmokeDuration, and the
            // 0.8 exponent keeps the smoke denser for longer.
            float rise = Mathf.Clamp01(age / 1.6f);
            float life = Mathf.Pow(Mathf.Clamp01(1f - age / NuclearSmokeDuration), 0.8f);
            for (int i = 0; i < 7; i++)
            {
                float t = i / 6f;
                Vector3 puff = b.position + Vector3.up * r * t * (0.25f + rise * 1.1f);
                Disc(puff, new Vector2(0.16f + t * 0.06f, 0.22f) * r, 0f, Tint(new Color(0.28f, 0.24f, 0.21f), life * 0.55f), 12);
                if (age < 0.65f) Disc(puff, Vector2.one * 0.12f * r, 0f, Tint(Orange, (1f - age / 0.65f) * 0.55f), 10);
            }
            // Nine bubbles around an ellipse atop the stem form the cap and swell with rise; their
            // orange cores fade over 0.8 s.
            for (int i = 0; i < 9; i++)
            {
                float angle = i * Mathf.PI * 2f / 9f;
                Vector3 bubble = b.position + new Vector3(Mathf.Cos(angle) * (0.3f + rise * 0.32f), 0.25f + rise * 1.1f + Mathf.Sin(angle) * 0.13f, 0f) * r;
                Disc(bubble, new Vector2(0.3f, 0.22f) * r * (0.5f + rise), angle * 0.1f, Tint(new Color(0.3f, 0.27f, 0.24f), life * 0.65f), 14);
                Disc(bubble, Vector2.one * 0.17f * r, 0f, Tint(Orange, Mathf.Max(0f, 1f - age / 0.8f) * 0.65f), 12);
            }
            if (age < 0.55f) Ring(b.position, r * (0.2f + age * 2f), 0.055f * r * (1f - age / 0.55f), Tint(Hot, 0.6f * (1f - age / 0.55f)));
        }

        // This shared debris phase runs for every burst type.
        float duration = b.type == WeaponType.ShrapnelBomb ? 0.85f : 0.6f;
        if (age >= duration) return;
        float growth = age / duration;
        int debris = b.type == WeaponType.ShrapnelBomb ? 24 : b.type == WeaponType.Landmine ? 15 : 10;
        // Integer division keeps two thirds on mobile: 24, 15 and 10 become 16, 10 and 6.
        if (Application.isMobilePlatform) debris = debris * 2 / 3;
        for (int i = 0; i < debris; i++)
        {
            // Landmine debris fans across the upper half circle from 0.15 to pi - 0.15; other
            // types circle from the seed. Landmine counts of 10 or 15 keep debris - 1 above zero.
            float angle = b.type == WeaponType.Landmine ? 0.15f + i / (float) (debris - 1) * (Mathf.PI - 0.3f) : b.seed + i * 2.39996f;
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            float speed = 0.65f + 0.35f * Mathf.Sin(i * 7.1f + b.seed);
            // Distance eases out to 1.2 r times speed, with speed in 0.3..1.0, while a
            // growth-squared drop of up to 0.35 r pulls debris down.
            Vector3 position = b.position + direction * r * (growth * (1.6f - 0.4f * growth)) * speed + Vector3.down * r * growth * growth * 0.35f;
            // Every third streak is hot; length, width and alpha all shrink toward zero.
            Segment(position - direction * r * (0.14f * (1f - growth) + 0.015f), position, r * 0.012f * (1f - growth), Tint(i % 3 == 0 ? Hot : Gold, 1f - growth));
            // Shrapnel adds a spinning four-sided fragment at each streak's head.
            if (b.type == WeaponType.ShrapnelBomb)
                Disc(position, new Vector2(0.036f, 0.018f) * r * (1f - growth), angle + age * 16f, Tint(new Color(0.8f, 0.75f, 0.63f), 1f - growth), 4);
        }
        // The flash cross is taller above the point than below it.
        if (b.type == WeaponType.DetonationBeam && age < 0.23f)
        {
            float fade = 1f - age / 0.23f;
            Segment(b.position - Vector3.up * r * 0.8f, b.position + Vector3.up * r * 1.5f, 0.06f * r * fade, Tint(Hot, fade));
            Segment(b.position - Vector3.right * r, b.position + Vector3.right * r, 0.025f * r * fade, Tint(Gold, fade));
        }
        else if (b.type == WeaponType.Bomb || b.type == WeaponType.ExplosiveDrone)
        {
            if (age < 0.4f)
            {
                // Five tongues 1.2566 radians apart cover the full turn; they move out to 0.48 r
                // while shrinking and fading.
                float fade = age / 0.4f;
                for (int i = 0; i < 5; i++)
                {
                    float angle = b.seed + i * 1.2566f;
                    Vector3 tongue = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                    Disc(b.position + tongue * r * fade * 0.48f, new Vector2(0.22f, 0.13f) * r * (1f - fade), angle, Tint(Gold, 0.7f * (1f - fade)), 10);
                }
            }
        }

    }
    /// <summary>
    /// A segment is an eight-sided Disc stretched along the line: half its length on one axis,
    /// width as half-thickness, rotated to the line's angle.
    /// </summary>
    private void Segment(Vector3 a, Vector3 b, float width, Color color)
    {
        Vector3 delta = b - a;
        Disc((a + b) * 0.5f, new Vector2(delta.magnitude * 0.5f, width), Mathf.Atan2(delta.y, delta.x), color, 8);
    }

    /// <summary>
    /// Color is a struct, so only the returned copy changes.
    /// </summary>
    private static Color Tint(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Soft-edged ellipse: a center vertex, an inner rim at 60% radius with the full alpha, and an
    /// outer rim with zero alpha. Each inner rim vertex sits exactly segments indices before its
    /// outer twin, which the triangle indices rely on.
    /// </summary>
    private void Disc(Vector3 center, Vector2 radius, float angle, Color color, int segments)
    {
        int first = vertices.Count;
        Add(center, color);
        float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
        for (int pass = 0; pass < 2; pass++)
        {
            float scale = pass == 0 ? 0.6f : 1f;
            for (int i = 0; i < segments; i++)
            {
                float a = i * Mathf.PI * 2f / segments;
                float x = Mathf.Cos(a) * radius.x * scale;
                float y = Mathf.Sin(a) * radius.y * scale;
                Add(center + new Vector3(x * cos - y * sin, x * sin + y * cos, 0f), Tint(color, pass == 0 ? color.a : 0f));
            }
        }
        for (int i = 0; i < segments; i++)
        {
            // next wraps to the first rim vertex on the last step to close the shape.
            int outer = first + 1 + i, next = first + 1 + (i + 1) % segments;
            Triangle(first, outer, next);
            Triangle(outer, outer + segments, next + segments);
            Triangle(outer, next + segments, next);
        }
    }

    /// <summary>
    /// A 48-step band of transparent inner edge, opaque middle and transparent outer edge, so it
    /// fades on both sides; the inner radius never drops below zero.
    /// </summary>
    private void Ring(Vector3 center, float radius, float width, Color color)
    {
        int first = vertices.Count;
        const int segments = 48;
        for (int i = 0; i < segments; i++)
        {
            float angle = i * Mathf.PI * 2f / segments;
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            Add(center + direction * Mathf.Max(0f, radius - width), Tint(color, 0f));
            Add(center + direction * radius, color);
            Add(center + direction * (radius + width), Tint(color, 0f));
        }
        for (int i = 0; i < segments; i++)
        {
            // va and vb start this step's vertex triple and the next step's; four triangles fill
            // the two strips between them.
            int va = first + i * 3, vb = first + ((i + 1) % segments) * 3;
            Triangle(va, vb, va + 1);
            Triangle(va + 1, vb, vb + 1);
            Triangle(va + 1, vb + 1, va + 2);
            Triangle(va + 2, vb + 1, vb + 2);
        }
    }

    /// <summary>
    /// Positions and colors are appended together so their indices stay matched.
    /// </summary>
    private void Add(Vector3 position, Color color)
    {
        vertices.Add(position);
        colors.Add(color);
    }

    private void Triangle(int a, int b, int c)
    {
        triangles.Add(a);
        triangles.Add(b);
        triangles.Add(c);
    }

    private void OnDestroy()
    {
        // The static reference is cleared only if it points here; the mesh and material Awake
        // created are then destroyed.
        if (instance == this) instance = null;
        if (mesh) Destroy(mesh);
        if (material) Destroy(material);
    }
}
