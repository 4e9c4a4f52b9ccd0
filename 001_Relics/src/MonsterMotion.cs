/*
 * BulletFromMonster moves an enemy projectile each physics step. It can home on a decoy, is
 * stopped by an energy barrier, and damages the base after a relic event can change the damage.
 * FlyingFlockMotion gives a flying monster its heading. It blends the straight line to its target
 * with separation, alignment and cohesion from neighbours, which are resampled every 0.12 s. A
 * sideways weave is added, the turn is smoothed, and the result is kept from flipping backwards or
 * sinking below a low line.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletFromMonster : MonoBehaviour {
    public Vector3 moveDir;
    public ScarecrowDecoy decoyTarget;
    public bool aimedAtDecoy;
    public float flySpeed;
    public float damageValue;

    private void Start() {
        // Sets the up axis perpendicular to moveDir in the XY plane so the sprite faces its
        // travel; this is done once, at Start.
        Vector3 axis = Vector3.Cross(Vector3.forward, moveDir);
        transform.rotation = Quaternion.LookRotation(Vector3.forward, axis);
    }

    private void FixedUpdate() {
        if (aimedAtDecoy) {
            // Homes one unit above the decoy, or on the base once the decoy is gone, recomputing
            // the direction every step.
            Vector3 target = decoyTarget
                ? decoyTarget.transform.position + Vector3.up
                : TheBase.instance.transform.position;
            moveDir = (target - transform.position).normalized;
            // The hit radius is at least 0.35, or one step's travel, so a fast shot cannot step
            // past the decoy.
            if (decoyTarget && Vector3.Distance(transform.position, target) <=
                    Mathf.Max(0.35f, flySpeed * Time.deltaTime)) {
                decoyTarget.Hit(damageValue);
                Destroy(gameObject);
                return;
            }
        }
        Vector3 newPosition = transform.position + (moveDir * Time.deltaTime) * flySpeed;
        // The barrier is tested on the segment the shot is about to cross; SetActive(false) hides
        // it at once because Destroy is deferred.
        if (EnergyBarrier.Intercept(transform.position, newPosition, damageValue)) {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        transform.position = newPosition;
        // Only shots with no decoy hit the base, within √0.5 ≈ 0.71 units.
        if (!decoyTarget &&
            (transform.position - TheBase.instance.transform.position).sqrMagnitude < 0.5f) {
            // Destroy is deferred, so HitBase can still read the position.
            Destroy(gameObject); HitBase();
        }
    }

    private void HitBase() {
        // Relic handlers may change context.damage before it is applied to the base.
        var context = Outpost4.Relics.RelicContext.Capture();
        context.damage = damageValue;
        context.hitPosition = transform.position;
        Outpost4.Relics.GameEvents.Raise(
            Outpost4.Relics.RelicEventType.BeforeBaseRangedHit, ref context);
        damageValue = context.damage;
        TheBase.instance.Hitted(damageValue);
    }
}

// Shared per-band steering for flying monsters. Every ant in a band resolves to one
// direction, which (through the monster's existing heading smoothing) makes the whole band
// turn together, while close neighbours simultaneously separate so the living mass never
// collapses into a point.
public sealed class FlyingFlockMotion {
    /// <summary>
    /// Query radius for neighbours; also used to normalize cohesion.
    /// </summary>
    private const float NeighborRadius = 1.8f;
    private const float Spacing = 0.72f;

    /// <summary>
    /// Reused on every sample so no list is allocated.
    /// </summary>
    private readonly List<Monster> neighbors = new List<Monster>(24);
    private Vector2 separation, alignment, cohesion;
    private float nextSample, phase, age;
    private bool initialized;

    // Final world-space heading.
    public Vector2 Heading { get; private set; }

    public Vector2 Direction(Monster self, Vector2 target, float dt) {
        Vector2 position = self.transform.position;
        Vector2 toTarget = target - position;
        float distance = toTarget.magnitude;
        if (distance < 0.001f) {
            Heading = Vector2.zero;
            return Heading;
        }
        Vector2 forward = toTarget / distance;
        if (!initialized) {
            // Stable per-individual phase so big and small occupants of a shared field do not
            // all weave in perfect unison.
            uint hash = unchecked((uint)self.GetInstanceID() * 2654435761u);
            phase = (hash & 0xFFFFu) / 65535f * Mathf.PI * 2f;
            // Spreads each monster's first sample over 0–0.12 s so a band does not sample on the
            // same frame.
            nextSample = phase / (Mathf.PI * 2f) * 0.12f;
            Heading = forward;
            initialized = true;
        }
        // Weave time advances with logic speed, but the sampling timer below uses raw dt.
        age += dt * Mathf.Max(0f, self.monsterLogicSpeed);
        nextSample -= dt;
        if (nextSample <= 0f) {
            nextSample = 0.12f;
            Sample(self, position, forward);
        }
        // Keep the crisp straight approach outside the defenders, then absorb the arriving
        // band into organic jitter and spacing once they are close.
        float lockOn = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(
            Mathf.Max(0.45f, self.attackRange) + 0.25f,
            Mathf.Max(0.45f, self.attackRange) + 3f, distance));
        // The weave sums two sines across the path, with a peak of 0.46.
        Vector2 normal = new Vector2(-forward.y, forward.x);
        float weave = Mathf.Sin(age * 1.65f + phase) * 0.32f
            + Mathf.Sin(age * 0.73f + phase * 2.3f) * 0.14f;
        // Weighted by lockOn: 0 within attackRange + 0.25 and 1 beyond attackRange + 3. With range
        // 1, it is 0.5 at distance 2.625.
        Vector2 steering = separation * 1.15f + alignment * 0.22f + cohesion * 0.12f
            + normal * weave;
        // Removing the forward part lets steering only bend the path sideways, never slow or
        // reverse it.
        steering -= forward * Vector2.Dot(steering, forward);
        Vector2 desired = (forward + Vector2.ClampMagnitude(steering, 1.1f) * lockOn).normalized;
        Heading = BlendHeading(Heading, desired, forward, dt, self.monsterLogicSpeed);
        // Never let shared band swarming carry an air ant below the low line while its
        // goal is still above it.
        if (position.y < -3.25f && Heading.y < 0f && target.y >= -3.5f) {
            // Example: y = −3.48 with a step of 0.05 gives safeDown = −0.4, which limits the drop
            // to reaching about −3.5 this step. Below −3.5, safeDown is positive and forces the
            // heading upward.
            float maximumStep = Mathf.Max(0.001f, self.walkingSpeed * self.monsterLogicSpeed * dt);
            float safeDown = (-3.5f - position.y) / maximumStep;
            Heading = new Vector2(Heading.x, Mathf.Max(Heading.y, safeDown)).normalized;
        }
        return Heading;
    }

    // A forward-locked flock may bend into an arc but may never polar-flip through a
    // latitude-symmetric target.
    public static Vector2 BlendHeading(
        Vector2 previous, Vector2 desired, Vector2 forward, float dt, float logicSpeed) {
        Vector2 heading = Vector2.Lerp(previous, desired,
            1f - Mathf.Exp(-5f * Mathf.Max(0.1f, logicSpeed) * dt)).normalized;
        float along = Vector2.Dot(heading, forward);
        if (along < 0.6f) heading = (forward + (heading - forward * along) * 0.65f).normalized;
        return heading;
    }

    private void Sample(Monster self, Vector2 position, Vector2 forward) {
        separation = alignment = cohesion = Vector2.zero;
        // With no grid, all three terms stay zero and only the weave steers.
        if (!MonsterHashGrid.instance) return;
        MonsterHashGrid.instance.GetFlightNeighbors(self, NeighborRadius, neighbors);
        int commonHeading = 0, close = 0;
        foreach (Monster other in neighbors) {
            Vector2 away = (Vector2)other.transform.position - position;
            float gap = away.magnitude;
            if (gap < Spacing) {
                // Linear push, 1 at zero gap and 0 at Spacing. Coincident monsters split sideways
                // in opposite directions, ordered by instance ID.
                Vector2 repel = gap > 0.001f
                    ? -away / gap
                    : new Vector2(-forward.y, forward.x) * (self.GetInstanceID() < other.GetInstanceID() ? -1 : 1);
                separation += repel * (1f - gap / Spacing);
                close++;
            }
            // Only living, non-levitating neighbours heading within about 72° of forward count
            // toward alignment and cohesion; separation counts all of them.
            if (!other.dead && !other.relicLevitating
                && Vector2.Dot(other.FlightHeading, forward) >= 0.3f) {
                alignment += other.FlightHeading;
                cohesion += away;
                commonHeading++;
            }
        }
        // Dividing by √close makes crowding grow sublinearly: four equal pushes of 0.5 give 2 / 2
        // = 1.
        if (close > 0) separation /= Mathf.Sqrt(close);
        if (commonHeading > 0) {
            alignment /= commonHeading;
            // Average offset to aligned neighbours, as a fraction of NeighborRadius.
            cohesion /= commonHeading * NeighborRadius;
        }
    }
}
