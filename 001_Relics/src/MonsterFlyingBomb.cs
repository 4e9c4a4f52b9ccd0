/*
 * A flying monster that dies and deals bomb damage at its attack point, unless it is levitating.
 */
using UnityEngine;

public class MonsterFlyingBomb : Monster
{
    public override void AttackPoint()
    {
        if (relicLevitating) return;
        MonsterManager.instance.MonsterDead(this);
        BombDamage();
        Destroy(this.gameObject);
    }
}
