/*
 * Stationary dry-ice spray that, starting at once and then damageSpeed times per second, damages,
 * slows and chills the monsters in a box in front of it.
 */
using UnityEngine;

public class BulletDryIceSpray : Bullet
{
    Vector2 size;
    public ParticleSystem iceParticleSystem;

    public override void Start()
    {
        base.Start();

        size = new Vector2(fromWeapon.bulletLength,fromWeapon.bulletWidth);

        InvokeRepeating("DealDamage",0,1 / fromWeapon.damageSpeed);

        moveSpeed = 0;

        if (iceParticleSystem)
        {
            iceParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    public void DealDamage(){

        // The box is centred half its length along transform.right, so it starts at the spray's
        // origin and reaches forward.
        foreach (var monster in DamageTargetsInBox(transform.position + transform.right * size.x*0.5f,size,transform.rotation.eulerAngles.z)){
            DealDamageToMonster(monster);
            monster.Slowed();
            monster.Cold();
        }
    }

}
