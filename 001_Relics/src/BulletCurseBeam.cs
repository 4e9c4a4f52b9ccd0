/*
 * Curse beam that destroys itself after the weapon's lastTime. It picks up to targetCount random
 * monsters within radius 7 of the bullet, draws a curse effect chaining through them in pick
 * order, then damages each.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletCurseBeam : Bullet
{
    public List<Monster> monsters;
    public LineRenderer lineRenderer;

    public override void Start()
    {
        Destroy(gameObject,fromWeapon.lastTime);

        
         var ms = MonsterManager.instance.GetMonstersInCircle(transform.position,7);

        if (ms.Count == 0) return;

        var targets = new List<Monster>();

        for (int i = 0; i < fromWeapon.targetCount; i++)
        {
            if (ms.Count > 0)
            {
                var s = ms[Random.Range(0, ms.Count)];
                // Removing each pick stops a monster from being chosen twice; once the pool runs
                // out, fewer than targetCount are taken.
                ms.Remove(s);
                targets.Add(s);
            }
        }
        Vector3 previous = transform.position;
        foreach (Monster target in targets)
        {
            if (!target) continue;
            Vector3 center = target.MonsterCenterPos();
            BioWeaponVfx.Curse(previous, center);
            previous = center;
        }
        foreach (var monster in targets)
        {
            DealDamageToMonster(monster);
        }
       
    }
}
