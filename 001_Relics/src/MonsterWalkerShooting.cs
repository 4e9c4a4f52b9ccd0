using UnityEngine;

public class MonsterWalkerShooting : Monster
{
    public override void AttackPoint()
    {
        // When AttackNut handles the attack, no bullet is fired.
        if (AttackNut()) return;
        ShootBullet(Resources.Load<BulletFromMonster>("Prefab/bulletFromMonster/bulletFromMonster"));
    }
}
