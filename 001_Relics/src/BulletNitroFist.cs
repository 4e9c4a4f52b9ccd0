/*
 * After the normal damage, pushes each hit monster along the direction from the bullet to it.
 */
using UnityEngine;

public class BulletNitroFist : Bullet {
    #region Methods

    public override void DealDamageToMonster(Monster monster) {
        base.DealDamageToMonster(monster);
        monster.Pushed((monster.transform.position - transform.position).normalized, 1f);
    }
    #endregion
}
