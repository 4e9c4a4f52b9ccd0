/*
 * Distortion field that first homes on the nearest monster and stops once it touches one. After
 * that, every 0.3 seconds it damages the monsters within the weapon's radius and nudges each of
 * them away from its centre.
 */
using UnityEngine;

public class BulletDistortionField : Bullet
{
    public bool flying;

    public override void Start()
    {
        base.Start();
        EnergyWeaponVfx.HideLegacy(this);
        EnergyWeaponVfx.Attach(this, EnergyWeaponVfx.Shape.Field);
        flying = true;
        // Ticks begin after 0.5 seconds but return early while the field is still flying.
        InvokeRepeating("DealDamage",0.5f, 0.3f);
    }

    public override void FixedUpdate()
    {
        if (flying)
        {
            if (targetMonster == null)
            {
                targetMonster = MonsterManager.instance.GetCloestMonster(transform.position);
            }

            if (targetMonster)
            {
                moveDir = targetMonster.MonsterCenterPos() - transform.position;
            }
            // With no target, the previous moveDir is kept, so the field drifts on in its last
            // direction.
            moveDir = moveDir.normalized;

            transform.position += moveDir * Time.deltaTime * moveSpeed;

            if (TouchedMonster(0.3f))
            {
                flying = false;
            }
        }

    }

    public void DealDamage()
    {
        if (flying) return;

        var monsters = DamageTargetsInCircle(transform.position,fromWeapon.radius);
        foreach (var m in monsters)
        {
            m.transform.position += (m.MonsterCenterPos() - transform.position).normalized * Time.deltaTime * 0.1f;
        }
        DealDamageToMonsters(monsters);
    }

}
