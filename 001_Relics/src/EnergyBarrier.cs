/*
 * Two shield-style combat helpers keep static registries that other game code reaches through
 * static methods. EnergyBarrier stores its health in timers and counters on the owning
 * RelicInstance, so the value outlives the drawn GameObject. Ensure builds at most one barrier per
 * relic. ProtectBase, Intercept and Handle send base damage, projectile segments and monsters to
 * the first available barrier, and its Hit drains health and retires it at zero. ExplodableCorpse
 * marks corpses that HitArea or HitBox queue for Drain, whose explosions queue more corpses in
 * range so a chain resolves in one loop rather than by recursion.
 */
using System.Collections.Generic;
using UnityEngine;
using Outpost4.Relics;

/// <summary>
/// An energy shield drawn around the base. It blocks monsters and their
/// ranged attacks without using a collider.
/// </summary>
public sealed class EnergyBarrier : MonoBehaviour
{
    /// <summary>
    /// Registry of live barriers; OnDestroy removes entries, and Active and Intercept scan it in
    /// insertion order, so the earliest available barrier wins.
    /// </summary>
    private static readonly List<EnergyBarrier> all = new List<EnergyBarrier>();

    /// <summary>
    /// Health, maximum and the initialized and broken flags live on this relic, so a barrier
    /// destroyed and later rebuilt by Ensure resumes the stored health.
    /// </summary>
    private RelicInstance owner;
    private float radius;
    private LineRenderer ring;
    private LineRenderer healthArc;
    private Material material;
    /// <summary>
    /// Set to 1 by each Hit and decayed at 4 per second in Update, so the white tint fades out over
    /// a quarter second.
    /// </summary>
    private float flash;

    /// <summary>
    /// Without an owner this is 0, which also makes Available false.
    /// </summary>
    public float Health => owner != null ? owner.GetTimer("barrierHealth") : 0f;
    public float MaximumHealth => owner != null ? owner.GetTimer("barrierMaximum") : 0f;
    /// <summary>
    /// Follows the base's ground centre while a base exists; otherwise the barrier's own position
    /// is used.
    /// </summary>
    public Vector3 Center => TheBase.instance
        ? BaseGroundVfx.Center
        : transform.position;
    /// <summary>
    /// Health &gt; 0 is tested first and Health is 0 without an owner, so owner is non-null when
    /// dereferenced. The owner must still be the manager's relic: the current copy for a temporary
    /// relic, otherwise the very instance GetModularRelic returns for its data.
    /// </summary>
    public bool Available => Health > 0f && RelicManager.instance && (owner.IsTemporary
        ? RelicManager.instance.IsCurrentCopy(owner)
        : ReferenceEquals(RelicManager.instance.GetModularRelic(owner.Data), owner));

    /// <summary>
    /// Starts the shield's health from the base's current maximum life.
    /// The stored value is then independent of later base-life changes.
    /// </summary>
    public static EnergyBarrier Ensure(RelicInstance relic, float healthFraction, float shieldRadius)
    {
        // Once the broken counter is set, this relic never gets a barrier again.
        if (!TheBase.instance || !RelicManager.instance || relic.GetCounter("barrierBroken") != 0)
        {
            return null;
        }

        // One barrier per relic: an existing one is returned as is, with its stored health
        // untouched.
        foreach (EnergyBarrier existing in all)
        {
            if (existing && ReferenceEquals(existing.owner, relic))
            {
                return existing;
            }
        }

        // Health is seeded only once per relic. Example: lifeMax 200 and fraction 0.25 give 50;
        // fraction 0 is raised to 0.01, giving 2; lifeMax 50 at 0.01 gives 0.5, raised to the
        // floor of 1.
        if (relic.GetCounter("barrierInitialized") == 0)
        {
            float maximum = Mathf.Max(1f, TheBase.instance.lifeMax * Mathf.Max(0.01f, healthFraction));
            relic.SetTimer("barrierMaximum", maximum);
            relic.SetTimer("barrierHealth", maximum);
            relic.SetCounter("barrierInitialized", 1);
        }
        // A relic whose stored health is already zero gets no barrier.
        if (relic.GetTimer("barrierHealth") <= 0f)
        {
            return null;
        }

        GameObject root = new GameObject("Energy barrier");
        EnergyBarrier barrier = root.AddComponent<EnergyBarrier>();
        barrier.owner = relic;
        // The shield radius is never below 1 world unit.
        barrier.radius = Mathf.Max(1f, shieldRadius);
        // One material, owned by the barrier, is shared by both lines and destroyed in OnDestroy.
        barrier.material = new Material(Shader.Find("Sprites/Default"));
        barrier.ring = barrier.Line("Shield perimeter", true);
        barrier.healthArc = barrier.Line("Shield health", false);
        all.Add(barrier);
        // Drawing now places the points in the creation frame rather than leaving them unset until
        // the first Update.
        barrier.Draw();
        return barrier;
    }

    /// <summary>
    /// Each line is a child object with 65 points, all of which Draw rewrites; the looped ring is
    /// thinner than the open health arc.
    /// </summary>
    private LineRenderer Line(string name, bool loop)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(transform, false);
        LineRenderer line = child.AddComponent<LineRenderer>();
        line.sharedMaterial = material;
        // 64 segments plus a final point at angle 2π, which lands back on the first point.
        line.positionCount = 65;
        line.loop = loop;
        line.useWorldSpace = true;
        line.sortingOrder = 25;
        line.startWidth = line.endWidth = loop ? .065f : .1f;
        return line;
    }

    /// <summary>
    /// Non-positive damage and an unavailable barrier are ignored. Health clamps at zero, e.g.
    /// health 10 hit for 25 becomes 0, sets the broken flag and retires the barrier.
    /// </summary>
    public void Hit(float damage)
    {
        if (!Available || damage <= 0f)
        {
            return;
        }

        owner.SetTimer("barrierHealth", Mathf.Max(0f, Health - damage));
        flash = 1f;
        RelicDisplayPanel.NotifyTriggered(owner);
        if (Health <= 0f)
        {
            owner.SetCounter("barrierBroken", 1);
            Retire();
        }
    }

    /// <summary>
    /// The first registered barrier that is alive and Available, or null.
    /// </summary>
    public static EnergyBarrier Active
    {
        get
        {
            foreach (EnergyBarrier barrier in all)
            {
                if (barrier && barrier.Available)
                {
                    return barrier;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps all base damage interception in one place. Callers retain their
    /// existing death/UI/audio handling when there is no active shield.
    /// </summary>
    public static bool ProtectBase(float damage)
    {
        // A true result means the whole hit went to the shield even when it exceeds the remaining
        // health: health 5 hit for 30 breaks the shield and nothing reaches the base.
        EnergyBarrier barrier = Active;
        if (!barrier || damage <= 0f)
        {
            return false;
        }

        barrier.Hit(damage);
        return true;
    }

    /// <summary>
    /// Projects the centre onto the segment, clamps to its endpoints and compares squared
    /// distances. Example: a (0,0), b (10,0), centre (5,2), radius 3 gives amount 0.5, closest
    /// point (5,0), 4 ≤ 9, so true. A zero-length segment tests point a alone.
    /// </summary>
    public static bool SegmentTouches(Vector3 a, Vector3 b, Vector3 center, float radius)
    {
        Vector3 line = b - a;
        float amount = line.sqrMagnitude > 0f
            ? Mathf.Clamp01(Vector3.Dot(center - a, line) / line.sqrMagnitude)
            : 0f;
        return (a + line * amount - center).sqrMagnitude <= radius * radius;
    }

    /// <summary>
    /// Projectile paths are authored as moving segments, so an analytic
    /// segment-circle intersection is more precise and cheaper than sweeping
    /// colliders through the shielded disk.
    /// </summary>
    public static bool Intercept(Vector3 from, Vector3 to, float damage)
    {
        // The first available barrier touched by the segment takes the full damage and the
        // projectile is reported blocked.
        foreach (EnergyBarrier barrier in all)
        {
            if (barrier && barrier.Available && SegmentTouches(from, to, barrier.Center, barrier.radius))
            {
                barrier.Hit(damage);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walkers get a point on the ground line y = -3.5 where it crosses the circle, on the
    /// monster's side of the centre. Example: centre y -1, radius 4 gives feet -2.5 and half √9.75
    /// ≈ 3.12. The 0.25 floor keeps half at least 0.5 even when the ground lies outside the circle.
    /// </summary>
    public Vector3 SurfaceFor(Monster monster)
    {
        Vector3 center = Center;
        if (monster.thisMonsterType == Monster.MonsterType.Walker)
        {
            float feet = -3.5f - center.y;
            float half = Mathf.Sqrt(Mathf.Max(.25f, radius * radius - feet * feet));
            bool left = monster.transform.position.x < center.x;
            return new Vector3(center.x + (left ? -half : half), -3.5f, 0f);
        }

        // Other monsters are projected radially onto the circle; one sitting on the centre uses
        // straight up.
        Vector3 normal = (monster.transform.position - center);
        if (normal.sqrMagnitude < .001f)
        {
            normal = Vector3.up;
        }
        return center + normal.normalized * radius;
    }

    /// <summary>
    /// Redirects a monster to attack the active shield's surface, keeping it
    /// outside the shield, or releases it when no shield is active.
    /// </summary>
    public static bool Handle(Monster monster)
    {
        // Without a shield, or for a dead monster, only a monster flagged as attacking the barrier
        // is reset, and false lets the caller's normal handling run.
        EnergyBarrier barrier = Active;
        if (!barrier || monster.dead)
        {
            if (monster.attackingEnergyBarrier)
            {
                monster.attackingEnergyBarrier = false;
                monster.energyBarrierTarget = null;
                monster.thisMonsterState = Monster.MonsterState.Walking;
                if (monster.animator)
                {
                    monster.animator.SetBool("attacking", false);
                }
            }
            return false;
        }

        monster.attackingEnergyBarrier = true;
        monster.energyBarrierTarget = barrier;
        // Nut and scarecrow targets are cleared so the barrier is the monster's only target.
        monster.attackingNut = monster.attackingScarecrow = false;
        monster.nutTarget = null;
        monster.scarecrowTarget = null;

        Vector3 surface = barrier.SurfaceFor(monster);
        Vector3 outward = (surface - barrier.Center).normalized;
        // The stand point is 0.25 outside the surface; walkers keep ground height.
        Vector3 destination = surface + outward * .25f;
        if (monster.thisMonsterType == Monster.MonsterType.Walker)
        {
            destination.y = -3.5f;
        }
        // A negative dot means the monster is nearer the centre than the stand point, so it is
        // pushed out. The same check after the walk step stops walking from carrying it inside.
        if (Vector3.Dot(monster.transform.position - destination, outward) < 0f)
        {
            monster.transform.position = destination;
        }

        // Attacking starts within max(0.6, attackRange) of the surface point, e.g. attackRange 0.3
        // still gives 0.6.
        bool nearest = Vector3.Distance(monster.transform.position, surface) <= Mathf.Max(.6f, monster.attackRange);
        monster.thisMonsterState = nearest ? Monster.MonsterState.Attacking : Monster.MonsterState.Walking;
        if (monster.animator)
        {
            monster.animator.SetBool("attacking", nearest);
            monster.animator.SetFloat("attackingSpeed", monster.attackSpeed);
        }
        if (!nearest)
        {
            monster.WalkingToPos(destination);
            if (Vector3.Dot(monster.transform.position - destination, outward) < 0f)
            {
                monster.transform.position = destination;
            }
        }
        return true;
    }

    /// <summary>
    /// Retiring only removes the visuals; health and flags remain on the relic.
    /// </summary>
    private void Update()
    {
        if (!Available || !GameManager.instance || GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.GameWin)
        {
            Retire();
            return;
        }

        flash = Mathf.MoveTowards(flash, 0f, Time.deltaTime * 4f);
        Draw();
    }

    private void Draw()
    {
        transform.position = Center;
        Color color = Color.Lerp(new Color(.15f, .8f, 1f, .65f), Color.white, flash);
        ring.startColor = ring.endColor = color;
        healthArc.startColor = healthArc.endColor = new Color(.3f, 1f, 1f, .9f);
        // The divisor is floored at 1; 30 of 120 gives 0.25.
        float fraction = Mathf.Clamp01(Health / Mathf.Max(1f, MaximumHealth));
        for (int i = 0; i < 65; i++)
        {
            // Step 2π/64, so index 64 closes the ring at 2π.
            float angle = i * Mathf.PI * 2f / 64f;
            ring.SetPosition(i, BaseGroundVfx.Clip(Center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius));

            // The remaining health sweeps from the top in proportion to the
            // shield's remaining fraction. This does not alter the shield disk
            // or any combat radii.
            float healthAngle = Mathf.PI * .5f + (i / 64f) * Mathf.PI * 2f * fraction;
            // The arc sits 0.13 outside the ring; at fraction 0.25 it runs from π/2 to π, a
            // quarter turn counterclockwise from the top.
            healthArc.SetPosition(i, BaseGroundVfx.Clip(Center + new Vector3(Mathf.Cos(healthAngle), Mathf.Sin(healthAngle), 0f) * (radius + .13f)));
        }
    }

    /// <summary>
    /// Deactivating first hides the barrier at once, since Destroy only takes effect at the end of
    /// the frame; edit mode needs DestroyImmediate.
    /// </summary>
    private void Retire()
    {
        gameObject.SetActive(false);
        if (Application.isPlaying)
        {
            Destroy(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    /// <summary>
    /// Unregisters so Active and Intercept skip it, then destroys the owned material.
    /// </summary>
    private void OnDestroy()
    {
        all.Remove(this);
        if (material)
        {
            if (Application.isPlaying)
            {
                Destroy(material);
            }
            else
            {
                DestroyImmediate(material);
            }
        }
    }
}

/// <summary>
/// Marks a monster corpse that explodes when hit, damaging nearby monsters.
/// Chained explosions resolve one at a time.
/// </summary>
public sealed class ExplodableCorpse : MonoBehaviour
{
    /// <summary>
    /// Armed corpses not yet detonated.
    /// </summary>
    private static readonly List<ExplodableCorpse> corpses = new List<ExplodableCorpse>();
    /// <summary>
    /// Corpses waiting to explode; filled by HitBox and QueueArea and emptied only by Drain.
    /// </summary>
    private static readonly Queue<ExplodableCorpse> pending = new Queue<ExplodableCorpse>();
    /// <summary>
    /// True while Drain runs, so a nested HitArea or HitBox only enqueues and the outer loop picks
    /// the corpse up.
    /// </summary>
    private static bool detonating;
    private float damage;
    /// <summary>
    /// Stops a corpse from being enqueued twice in one chain.
    /// </summary>
    private bool queued;
    private const float Radius = 2;

    /// <summary>
    /// Damage is the monster's maximum health times the relic effect value, e.g. 80 × 0.5 = 40. The
    /// corpse is made persistent and tinted to show it is armed.
    /// </summary>
    public static void Arm(MonsterCorpse corpse, float maximumHealth)
    {
        ExplodableCorpse marker = corpse.gameObject.AddComponent<ExplodableCorpse>();
        marker.damage = maximumHealth * RelicManager.instance.EffectValue("corpseExplosion");
        corpse.persistent = true;
        corpse.corpseSpriteRenderer.color = new Color(.65f, .43f, .35f, .85f);
        corpses.Add(marker);
    }

    public static void HitArea(Vector3 position, float radius)
    {
        // The radius is floored at 0.1 before corpses are gathered.
        QueueArea(position, Mathf.Max(.1f, radius));
        Drain();
    }

    public static void HitBox(Vector3 position, Vector2 size, float angle)
    {
        // Rotating the offset by -angle puts it in the box's own axes; half-extents get a 0.3
        // margin. Example: size (4,1), angle 90, offset (0,1.5) becomes local (1.5,0), within 2.3
        // and 0.8, so it is hit.
        Quaternion inverse = Quaternion.Euler(0, 0, -angle);
        foreach (ExplodableCorpse corpse in corpses)
        {
            if (!corpse || corpse.queued)
            {
                continue;
            }
            Vector3 local = inverse * (corpse.transform.position - position);
            if (Mathf.Abs(local.x) <= size.x * .5f + .3f && Mathf.Abs(local.y) <= size.y * .5f + .3f)
            {
                corpse.queued = true;
                pending.Enqueue(corpse);
            }
        }
        Drain();
    }

    private static void Drain()
    {
        // A nested call returns here; the running loop drains what was just enqueued.
        if (detonating)
        {
            return;
        }
        detonating = true;
        try
        {
            while (pending.Count > 0)
            {
                ExplodableCorpse corpse = pending.Dequeue();
                if (!corpse)
                {
                    continue;
                }
                Vector3 position = corpse.transform.position;
                // Removing and hiding the corpse first keeps it out of the scans below and stops
                // it drawing during the chain.
                corpses.Remove(corpse);
                corpse.gameObject.SetActive(false);
                // Gathers corpses within the blast before the hits; the pass after the hits adds
                // corpses registered while monsters were being hit.
                QueueArea(position, Radius);
                // Iterates a copy, so changes to the manager's collection during Hitted do not
                // disturb the loop.
                List<Monster> targets = new List<Monster>(MonsterManager.instance.GetMonstersInCircle(position, Radius));
                foreach (Monster monster in targets)
                {
                    if (monster && !monster.dead)
                    {
                        monster.Hitted(corpse.damage);
                    }
                }
                QueueArea(position, Radius);
                DamageRangeDisplayer.NewDamageRangeDisplayer(position).ShowCircle(Radius);
                if (RelicManager.instance)
                {
                    RelicDisplayPanel.NotifyTriggered(RelicManager.instance.GetModularRelic("corpseExplosion"));
                }
                // Deferred destroy; OnDestroy's second Remove finds nothing.
                Destroy(corpse.gameObject);
            }
        }
        finally
        {
            // Runs even if a hit throws, so later calls are not locked out.
            detonating = false;
        }
    }

    /// <summary>
    /// Adds a 0.3 margin to the radius, e.g. radius 2 reaches corpses within 2.3.
    /// </summary>
    private static void QueueArea(Vector3 center, float radius)
    {
        foreach (ExplodableCorpse corpse in corpses)
        {
            if (!corpse || corpse.queued)
            {
                continue;
            }
            Vector3 delta = corpse.transform.position - center;
            if (delta.sqrMagnitude <= (radius + .3f) * (radius + .3f))
            {
                corpse.queued = true;
                pending.Enqueue(corpse);
            }
        }
    }

    private void Update()
    {
        // Armed corpses are cleared when there is no game manager or the game is won.
        if (!GameManager.instance || GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.GameWin)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        corpses.Remove(this);
    }
}
