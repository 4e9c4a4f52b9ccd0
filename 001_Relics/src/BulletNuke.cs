/*
 * Explodes once on hitting a target, then destroys itself; the detonated flag blocks a repeat
 * explosion.
 */
using UnityEngine;

public class BulletNuke : BulletGuidedRocket {
    #region Methods

    public override void HitTarget() {
        DealDamage();
    }

    void DealDamage()
    {
        if (detonated)
        {
            return;
        }

        detonated = true;
        Explode();

        Destroy(gameObject);
    }
    #endregion
}
