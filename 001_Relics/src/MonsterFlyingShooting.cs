/*
 * A flying monster that fires a monster bullet at each attack point.
 */
using UnityEngine;

public class MonsterFlyingShooting : Monster
{
    public override void AttackPoint()
    {
        ShootBullet(Resources.Load<BulletFromMonster>("Prefab/bulletFromMonster/bulletFromMonster"));
    }
}
