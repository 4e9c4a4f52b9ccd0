/*
 * Spawns and flies a staggered volley of five air-dropped missiles. Launch places each missile in
 * the sky above and around a target, hidden, carrying one fifth of the total damage. Update keeps
 * each one hidden until its stagger delay runs out, then moves it in a straight line. It explodes
 * on the first living monster it crosses or at the ground line. Explode deals area damage once. A
 * missile is destroyed when play leaves the Playing state, and after 8 seconds of flight without
 * an impact.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Outpost4.Relics { public sealed class AirdropMissile : MonoBehaviour
{
    /// <summary>
    /// GroundY is the world height where missiles detonate. Speed is in world units per second.
    /// </summary>
    const float GroundY = -3.5f, Speed = 26;
    float delay, radius, damage, lifetime; Vector3 direction; SpriteRenderer body; bool exploded;
    public static void Launch(Vector3 target, float radius, float totalDamage)
    {
        const int count = 5;
        var template = Resources.Load<BulletMissile>("Prefab/bullet/bulletMissile");
        var rocket = template ? template.transform.Find("Square") : null; var visual = rocket ? rocket.GetComponent<SpriteRenderer>() : null;
        // At least 9 units above the target, and 2 units above the top edge of an orthographic
        // camera. Without one it falls back to 10. Example: camera y 0 with size 6 gives 8, while
        // a target at y -3 gives 6, so the result is 8.
        float skyY = Mathf.Max(target.y + 9f, Camera.main && Camera.main.orthographic ? Camera.main.transform.position.y + Camera.main.orthographicSize + 2f : 10f);
        // All five bombs enter as one close volley; later indexes arrive a few tenths of a second after the first.
        for (int index = 0; index < count; index++)
        {
            // Offsets of -2 to +2 steps around the target, with the step set to radius × 0.14
            // clamped to 0.1–0.65. Example: radius 5 gives 0.7, clamped to 0.65, so the offsets
            // are ±1.3, ±0.65 and 0.
            float lateral = (index - 2) * Mathf.Min(.65f, Mathf.Max(.1f, radius * .14f));
            var aim = new Vector3(target.x + lateral, Mathf.Max(GroundY, target.y), 0);
            // Each missile starts 0.8 units left of its aim point, so it falls slightly rightward.
            // The aim point never lies below GroundY.
            var GO = new GameObject("Airdrop missile " + (index + 1)) { transform = { position = new Vector3(aim.x - .8f, skyY, 0) } };
            var missile = GO.AddComponent<AirdropMissile>();
            missile.direction = (aim - GO.transform.position).normalized;
            // Delays are 0, 0.09 … 0.36 s. A negative total damage becomes 0, and the radius is at
            // least 0.1.
            missile.delay = index * .09f; missile.radius = Mathf.Max(.1f, radius); missile.damage = Mathf.Max(0, totalDamage) / count;
            missile.body = GO.AddComponent<SpriteRenderer>(); missile.body.sprite = visual ? visual.sprite : SpriteManager.instance.circleBgSprite; missile.body.sortingOrder = 16;
            var size = missile.body.sprite.bounds.size;
            // Scales any sprite to 0.75 × 0.22 world units. The 0.001 floor avoids dividing by a
            // zero-sized sprite.
            GO.transform.localScale = new Vector3(.75f / Mathf.Max(.001f, size.x), .22f / Mathf.Max(.001f, size.y), 1);
            GO.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(missile.direction.y, missile.direction.x) * Mathf.Rad2Deg);
            missile.body.enabled = false;
        }
    }
    void Update()
    {
        var manager = GameManager.instance; if (!manager || manager.thisGameState == GameManager.GameState.Title || manager.thisGamePlayingState != GameManager.GamePlayingState.Playing) { Destroy(gameObject); return; }
        if (manager.paused || exploded) return; float dt = Time.deltaTime;
        // Any frame time left after the delay runs out is used for movement in the same frame.
        // Example: delay 0.01 and dt 0.016 give 0.006 s of travel.
        if (delay > 0) { float consumed = Mathf.Min(delay, dt); delay -= consumed; dt -= consumed; }
        if (dt <= 0) return; body.enabled = true;
        var start = transform.position; var rawTarget = start + direction * Speed * dt; bool groundHit = rawTarget.y <= GroundY;
        // A step that crosses the ground is cut short where it meets GroundY. Example: from y -3
        // to -4 it is scaled by 0.5/1, ending at -3.5.
        if (groundHit) rawTarget = Vector3.Lerp(start, rawTarget, Mathf.Clamp01((start.y - GroundY) / Mathf.Max(.001f, start.y - rawTarget.y)));
        // A thin circle cast along this frame's path finds monsters passed through between frames.
        // The nearest living, active one becomes the impact point.
        var delta = (Vector2)(rawTarget - start); var hits = Physics2D.CircleCastAll(start, .06f, delta.normalized, delta.magnitude);
        float first = float.MaxValue; Monster monster = null; var impact = rawTarget;
        foreach (var hit in hits)
        {
            var candidate = hit.collider ? hit.collider.GetComponentInParent<Monster>() : null; if (!candidate || candidate.dead || !candidate.isActiveAndEnabled || hit.distance >= first) continue;
            first = hit.distance; impact = hit.centroid; monster = candidate;
        }
        transform.position = monster ? impact : rawTarget;
        // Drops 1–8 smoke puffs, about one every 0.18 units travelled.
        MissileVfx.Exhaust(transform.position - direction * .3f, direction, 1); int steps = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(start, transform.position) / .18f), 1, 8);
        for (int i = 1; i <= steps; i++) MissileVfx.Smoke(Vector3.Lerp(start, transform.position, (float)i / steps), 1);
        // Lifetime only accumulates flight time after the delay.
        if (monster || groundHit) Explode(); else { lifetime += dt; if (lifetime > 8) Destroy(gameObject); }
    }
    void Explode()
    {
        // The exploded guard makes damage happen once. The set makes a monster with several
        // colliders take the hit only once.
        if (exploded) return; exploded = true; var seen = new HashSet<Monster>();
        foreach (var collider in Physics2D.OverlapCircleAll(transform.position, radius))
        { var monster = collider.GetComponentInParent<Monster>(); if (monster && monster.isActiveAndEnabled && !monster.dead) seen.Add(monster); }
        foreach (var monster in seen) if (monster && !monster.dead) monster.Hitted(damage);
        ExplodableCorpse.HitArea(transform.position, radius); MissileVfx.Impact(transform.position, radius, false);
        if (AudioManager.instance) AudioManager.instance.PlayClip("explosive/explosive 6"); Destroy(gameObject);
    }
}
}
