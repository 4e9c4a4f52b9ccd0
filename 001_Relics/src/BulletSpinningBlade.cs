/*
 * A blade that moves as a normal bullet while its sprite turns 55 degrees each physics step. It
 * ignores single hits and instead damages the monsters found within the weapon radius every 0.15
 * s.
 */
using UnityEngine;

public class BulletSpinningBlade : Bullet {
    #region Properties

    public SpriteRenderer blade;

    #endregion

    #region Methods
    
    public override void Start() {
        base.Start();
        InvokeRepeating("DealDamage", 0f, 0.15f);
    }

    public override void HitTarget() {
        
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        blade.transform.Rotate(new Vector3(0f, 0f, 55f));
    }

    void DealDamage() {
        foreach (Monster monster in DamageTargetsInCircle(transform.position, fromWeapon.radius)) {
            DealDamageToMonster(monster);
        }
    }
    #endregion
}
