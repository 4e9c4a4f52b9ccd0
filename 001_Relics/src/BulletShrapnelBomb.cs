/*
 * Explodes and destroys itself whether it hits a monster or the ground.
 */
using UnityEngine;

public class BulletShrapnelBomb : Bullet {
    #region Methods

    public override void HitTarget() {
        DealDamage();
    }

    void DealDamage()
    {
        Explode();

        Destroy(gameObject);
    }

    public override void HitGroundDestroy()
    {
        DealDamage();
    }
    #endregion
}
