/*
 * Instant chain lightning. On Start it gathers up to targetCount monsters, each the closest one
 * not yet chosen, then arcs from the bullet to the first and from each target to the next. At
 * every link it plays discharge and hit effects, deals damage and slows the target. FixedUpdate is
 * empty, so the bullet never moves.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletChainLightning : Bullet
{
    public LineRenderer lightningLine;
    [Min(1f)] public float lightningFramesPerSecond = 21f;
    [Min(1f)] public float lightningHitFramesPerSecond = 12f;
    public Sprite[] lightningFrames;
    public Sprite[] lightningHitFrames;
    public override void Start()
    {
        moveDir = Vector3.right;
        base.Start();
        EnergyWeaponVfx.HideLegacy(this);
        List<Monster> monsters = new List<Monster>();

        for (int i = 0; i < fromWeapon.targetCount; i++)
        {
            // The chosen list is passed as the exclusion set; when nothing is returned, the chain
            // is just shorter than targetCount.
            Monster m = MonsterManager.instance.GetCloestMonsterSubMonsters(transform.position,monsters);
            if (m)
            {
                monsters.Add(m);
            }
        }

        Vector3 origin = transform.position;
        foreach (Monster target in monsters)
        {
            if (!target) continue;
            Vector3 targetCenter = target.MonsterCenterPos();
            HandDrawChainLightningVfx.Discharge(origin, targetCenter, lightningFrames, lightningFramesPerSecond);
            // The hit effect's height comes from the sprite bounds. If the sprite is missing or
            // under 0.01 units tall, it falls back to the collider height, and to 1 without a
            // collider.
            float targetHeight = target.monsterSprite && target.monsterSprite.sprite ? target.monsterSprite.bounds.size.y : 0f;
            if (targetHeight <= .01f)
            {
                Collider2D targetCollider = target.GetComponent<Collider2D>();
                targetHeight = targetCollider ? targetCollider.bounds.size.y : 1f;
            }
            HandDrawChainLightningVfx.Hit(targetCenter, targetHeight, lightningHitFrames, lightningHitFramesPerSecond);

            DealDamageToMonster(target);
            if (target) target.Slowed();
            // The next arc starts from this target's centre.
            origin = targetCenter;
        }
    }

    public override void FixedUpdate()
    {
    }
}
