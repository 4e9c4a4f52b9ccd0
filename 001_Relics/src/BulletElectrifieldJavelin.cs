/*
 * Electrified javelin that moves under the base bullet motion until it hits the ground or a
 * target. It then stops, lives one more second, and every 0.25 seconds damages the monsters within
 * the weapon's radius.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletElectrifieldJavelin : Bullet
{
    public bool hitGround;
    public ParticleSystem electricEffect;

    public override void Start()
    {
        base.Start();
        EnergyWeaponVfx.HideLegacy(this);
        EnergyWeaponVfx.Attach(this, EnergyWeaponVfx.Shape.Javelin);
    }

    public override void HitGroundDestroy()
    {
        // This guard lets landing happen only once, whether it is reached from the ground or from
        // a monster hit.
        if (hitGround) return;
        hitGround = true;
        moveSpeed = 0;
        gravity = 0;
        moveDir = Vector3.zero;
        dropVelocity = Vector3.zero;
        Destroy(gameObject, 1);

        InvokeRepeating("DealDamage",0,0.25f);
        if (!landingFlashShown)
        {
            landingFlashShown = true;
            EnergyWeaponVfx.Flash(EnergyWeaponVfx.Shape.Ring, transform.position, Quaternion.identity, fromWeapon.radius, 1f, 0.25f);
        }
    }
    private bool landingFlashShown;
    public void DealDamage() {
        List<Monster> monsters = DamageTargetsInCircle(transform.position,fromWeapon.radius);
        int hits = 0;
        // Arc effects go to at most three living monsters per tick, while damage goes to the whole
        // list.
        foreach (var monster in monsters)
        {
            if (!monster || monster.dead) continue;
            TeslaArcVfx.Discharge(transform.position, monster.MonsterCenterPos());
            if (++hits >= 3) break;
        }
        DealDamageToMonsters(monsters);
    }

    public override void HitTarget()
    {
        if (hitGround) return;
        HitGroundDestroy();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
    }
}
