/*
 * Plays a short death effect for at most 18 corpses at once. Each corpse drifts away from x = 0
 * while shrinking and fading over 0.34 s of unscaled time, then destroys itself. A static counter
 * tracks how many corpses are live; OnDestroy releases a slot only for corpses counted in Start.
 * Particle bursts come from a pool and are throttled across all corpses. Persistent corpses skip
 * all of this.
 */
using UnityEngine;

public class MonsterCorpse : MonoBehaviour
{
    public bool persistent;
    public Vector3 moveDir;
    public float gravity;
    public float flySpeed = 3f;
    public SpriteRenderer corpseSpriteRenderer;

    float timer;
    Vector3 origin, initialScale;
    Color tint;
    bool counted;
    static int visible;
    static float nextBurst;

    void Start()
    {
        if (persistent) return;
        // Past the cap, or with no renderer, the corpse is destroyed immediately without being
        // counted.
        if (visible >= 18 || !corpseSpriteRenderer) { Destroy(gameObject); return; }
        visible++; counted = true;
        // Start runs after the caller has placed the corpse, so this captures its final position.
        origin = transform.position;
        initialScale = transform.localScale;
        tint = corpseSpriteRenderer.color;
        moveDir = new Vector3(origin.x >= 0 ? 0.18f : -0.18f, 0.06f, 0);
        SpawnDeadEffect();
    }

    void Update()
    {
        if (persistent) return;
        if (!counted) return;
        timer += Time.unscaledDeltaTime;
        // Cubic ease-out: at t = 0.5, the corpse has already covered 87.5% of moveDir.
        float t = Mathf.Clamp01(timer / 0.34f);
        transform.position = origin + moveDir * (1f - Mathf.Pow(1f - t, 3f));
        transform.localScale = initialScale * Mathf.Lerp(1f, 0.78f, t);
        corpseSpriteRenderer.color = new Color(tint.r, tint.g, tint.b, tint.a * (1f - t));
        if (t >= 1f) Destroy(gameObject);
    }

    public void SetSprite(Sprite sprite)
    {
        corpseSpriteRenderer.sprite = sprite;
    }

    void SpawnDeadEffect()
    {
        // A single global throttle: any corpse dying within 0.08 s of the last burst spawns no
        // particles.
        if (DebugManager.instance.noMonsterDeadBodyEffect || Time.unscaledTime < nextBurst) return;
        nextBurst = Time.unscaledTime + 0.08f;
        GameObject effect = GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.monsterDeadBodyPieceEffectPool);
        if (!effect) return;
        effect.transform.position = origin;
        int used = 0;
        foreach (var system in effect.GetComponentsInChildren<ParticleSystem>(true))
        {
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // Every child system is stopped and cleared, but only the first two are restarted as a
            // one-shot burst of 4.
            if (used++ >= 2)
            {
                continue;
            }
            var main = system.main; main.loop = false; main.startLifetime = 0.22f; main.startSpeed = 0.65f; main.startSize = 0.07f; main.maxParticles = 5;
            var emission = system.emission;
            emission.rateOverTime = 0;
            emission.rateOverDistance = 0;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0, 4) });
            var trails = system.trails; trails.enabled = false;
            var sub = system.subEmitters; sub.enabled = false;
            var velocity = system.velocityOverLifetime; velocity.enabled = false;
            var force = system.forceOverLifetime; force.enabled = false;
            var noise = system.noise; noise.enabled = false;
            var collision = system.collision; collision.enabled = false;
            var shape = system.shape; shape.radius = 0.12f;
            system.Play(false);
        }
    }

    void OnDestroy()
    {
        // Only corpses that were counted release a slot, and the counter never drops below 0.
        if (counted) visible = Mathf.Max(0, visible - 1);
    }
}
