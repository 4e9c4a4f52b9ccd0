/*
 * A guided rocket that explodes once on hitting a target and then disappears. It gathers blast
 * victims with a circle overlap that includes trigger colliders. In flight it draws exhaust at a
 * nozzle just behind it each frame and lays smoke puffs along its path. The trail state resets on
 * each enable, which also switches off a fallback child visual.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletMissile : BulletGuidedRocket {
    #region Properties

    bool trailStarted;
    Vector3 lastTrailPosition;
    float trailTimer;

    #endregion

    #region Methods

    /// <summary>
    /// This is a tenth of the weapon radius, capped at 0.05 and never negative: radius 0.3 gives
    /// 0.03, radius 2 gives 0.05.
    /// </summary>
    protected override float MonsterContactRadius => Mathf.Min(0.05f, Mathf.Max(0f, fromWeapon.radius) * 0.1f);

    protected override List<Monster> GetExplosionTargets(Vector3 position, float range)
    {
        explosionContacts.Clear();
        var filter = new ContactFilter2D { useTriggers = true };
        Physics2D.OverlapCircle(position, Mathf.Max(0f, range), filter, explosionContacts);

        var targets = new List<Monster>();
        foreach (var contact in explosionContacts)
        {
            if (!contact)
            {
                continue;
            }

            var monster = contact.GetComponentInParent<Monster>();
            // One monster can own several colliders, so the Contains check keeps it once. Dead,
            // disabled or zero-life monsters are skipped.
            if (monster && monster.isActiveAndEnabled && !monster.dead && monster.lifeCurrent > 0f && !targets.Contains(monster))
            {
                targets.Add(monster);
            }
        }

        return targets;
    }

    public override void OnEnable() {
        base.OnEnable();
        trailStarted = false;
        trailTimer = 0f;
        var fallbackVisual = transform.Find("Square (1)");
        if (fallbackVisual) {
            fallbackVisual.gameObject.SetActive(false);
        }
    }

    void LateUpdate()
    {
        if (detonated || !fromWeapon || Time.deltaTime <= 0f)
        {
            return;
        }

        Vector3 travel = moveDir.sqrMagnitude > 0.001f ? moveDir.normalized : transform.right;
        float scale = Mathf.Clamp(Mathf.Abs(transform.lossyScale.x), 0.5f, 2f);
        Vector3 nozzle = transform.position - travel * 0.20f * scale;

        MissileVfx.Exhaust(nozzle, travel, scale);

        if (!trailStarted)
        {
            lastTrailPosition = nozzle;
            trailStarted = true;
        }

        trailTimer += Time.deltaTime;
        float distance = Vector3.Distance(lastTrailPosition, nozzle);
        if (distance >= 0.12f * scale || trailTimer >= 0.045f)
        {
            // Puffs fill the gap evenly, one per 0.12×scale of travel, clamped to 1–6. At scale 1
            // a 0.3 gap gives ceil(2.5)=3 puffs, at 1/3, 2/3 and the nozzle itself.
            int puffs = Mathf.Clamp(Mathf.CeilToInt(distance / (0.12f * scale)), 1, 6);
            for (int index = 1; index <= puffs; index++)
            {
                MissileVfx.Smoke(Vector3.Lerp(lastTrailPosition, nozzle, index / (float)puffs), scale);
            }
            lastTrailPosition = nozzle;
            trailTimer = 0f;
        }
    }

    public override void HitTarget()
    {
        if (detonated)
        {
            return;
        }

        detonated = true;
        Explode();
        Disappear();
    }

    protected override void ShowExplosionVisual(float effectRadius)
    {
        MissileVfx.Impact(transform.position, effectRadius, false);
        if (AudioManager.instance)
        {
            AudioManager.instance.PlayClip("explosive/explosive 6");
        }
    }

    readonly List<Collider2D> explosionContacts = new List<Collider2D>();
    #endregion
}
