/*
 * One-shot electric ring: on Start it damages the monsters within the weapon's radius and flashes
 * a ring effect of that radius in place of the legacy visuals.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletElectricRing : Bullet
{
    public ParticleSystem electricRingPart;

    public override void Start()
    {
        base.Start();

        List<Monster> monsters = DamageTargetsInCircle(transform.position, fromWeapon.radius);
        DealDamageToMonsters(monsters);
        EnergyWeaponVfx.HideLegacy(this);
        EnergyWeaponVfx.Flash(EnergyWeaponVfx.Shape.Ring, transform.position, Quaternion.identity, fromWeapon.radius, 1f, 0.25f);
    }
}
