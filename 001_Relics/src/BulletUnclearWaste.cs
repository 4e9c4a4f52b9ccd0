/*
 * Scans the weapon radius every 0.1 s. The hittedMonsters list lets each monster be damaged and
 * poisoned at most once by this bullet.
 */
using UnityEngine;

public class BulletUnclearWaste : Bullet {
    #region Methods
    
    public override void Start() {
        base.Start();
        InvokeRepeating("DealDamage", 0f, 0.1f);
    }

    public override void HitTarget() {
        
    }

    void DealDamage() {
        foreach (Monster monster in DamageTargetsInCircle(transform.position, fromWeapon.radius)) {
            if (!hittedMonsters.Contains(monster)) {
                hittedMonsters.Add(monster);
                DealDamageToMonster(monster);
                monster.Poisoned(fromWeapon);
            }
        }
    }
    #endregion
}
