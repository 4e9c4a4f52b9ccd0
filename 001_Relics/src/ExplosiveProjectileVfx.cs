/*
 * Drives the flight visuals of an explosive projectile, and Show must run first. It stores the
 * bullet and its weapon type, takes a starting heading, hides the prefab's own particles, lines,
 * trails and damage-range sprites (every sprite for DetonationBeam), and registers with
 * ExplosiveWeaponVfx; OnDisable unregisters. Sample follows the heading from displacement between
 * calls and emits MissileVfx exhaust and smoke behind the projectile.
 */
using UnityEngine;

public sealed class ExplosiveProjectileVfx : MonoBehaviour
{
    public Bullet bullet;
    public WeaponType type;
    public float born;
    public Vector3 direction;
    public Vector3 previous;
    float smokeTimer;

    public void Show(Bullet source)
    {
        bullet = source;
        type = source.fromWeapon.currentWeaponType;
        born = Time.time;
        previous = transform.position;
        // Falls back to +X when moveDir is near zero.
        direction = source.moveDir.sqrMagnitude > 0.001f ? source.moveDir.normalized : Vector3.right;
        smokeTimer = 0f;

        // Retire every authored body and trace so only the weapon's analytic
        // flame/vapor silhouette can be seen in the arena.
        foreach (var system in GetComponentsInChildren<ParticleSystem>(true))
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        foreach (var line in GetComponentsInChildren<LineRenderer>(true)) line.enabled = false;
        foreach (var trail in GetComponentsInChildren<TrailRenderer>(true)) { trail.Clear(); trail.enabled = false; }
        if (source.circleDamageRangeSpriteRenderer) source.circleDamageRangeSpriteRenderer.enabled = false;
        if (source.boxDamageRangeSpriteRenderer) source.boxDamageRangeSpriteRenderer.enabled = false;
        if (type == WeaponType.DetonationBeam)
            foreach (var r in GetComponentsInChildren<SpriteRenderer>(true)) r.enabled = false;

        ExplosiveWeaponVfx.Register(this);
    }

    public void Sample()
    {
        // Flight motion turns the procedural flame's authored +X toward it.
        var current = transform.position - previous;
        // Moves under 0.001 units keep the previous heading, so a stalled projectile keeps its
        // direction.
        if (current.sqrMagnitude > 0.000001f) direction = current.normalized;
        previous = transform.position;

        // Nothing is emitted while paused, or for landmines and detonation beams.
        if (Time.deltaTime <= 0f || type == WeaponType.Landmine ||
            type == WeaponType.DetonationBeam)
            return;
        // Scale comes from lossyScale.x clamped to 0.65–1.5, and the emission point sits 0.22 ×
        // scale behind along the heading.
        var scale = Mathf.Clamp(Mathf.Abs(transform.lossyScale.x), 0.65f, 1.5f);
        var aft = transform.position - direction * 0.22f * scale;
        var drone = bullet as BulletExplosiveDrone;
        if (type == WeaponType.Nuke || (drone && !drone.floating))
            MissileVfx.Exhaust(aft, direction,
                scale * (type == WeaponType.Nuke ? 1.5f : .85f));

        // Smoke is emitted every 0.06 s of accumulated frame time; resetting to 0 discards any
        // overshoot.
        smokeTimer += Time.deltaTime;
        if (smokeTimer >= 0.06f)
        {
            smokeTimer = 0f;
            MissileVfx.Smoke(aft, scale * .8f);
        }
    }

    void OnDisable() { ExplosiveWeaponVfx.Unregister(this); }
}
