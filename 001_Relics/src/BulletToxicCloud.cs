/*
 * A cloud that ignores single hits. Every 0.5 s it damages the monsters within the weapon radius
 * and poisons each one still alive afterwards, so poisoning repeats on every tick.
 */
using UnityEngine;

public class BulletToxicCloud : Bullet {
    #region Properties

    public ParticleSystem cloudParticleSys;

    #endregion

    #region Methods

    public override void Start() {
        base.Start();
        InvokeRepeating("DealDamage", 0f, 0.5f);
    }

    public override void HitTarget() {
        
    }

    void DealDamage() {
        foreach (Monster monster in DamageTargetsInCircle(transform.position, fromWeapon.radius)) {
            DealDamageToMonster(monster);
            if (monster && !monster.dead) {
                monster.Poisoned(fromWeapon);
            }
        }
    }
    #endregion
}
