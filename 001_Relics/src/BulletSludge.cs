/*
 * Each damaged monster is also slowed after the normal damage.
 */
using UnityEngine;

public class BulletSludge : Bullet {
    #region Methods

    public override void DealDamageToMonster(Monster monster) {
        base.DealDamageToMonster(monster);
        monster.Slowed();
    }
    #endregion
}
