using UnityEngine;

public class MonsterWalkerBomb : Monster
{
    public override void AttackPoint()
    {
        // A levitated bomber does not explode.
        if (relicLevitating) return;
        Destroy(this.gameObject);
        BombDamage();    
    }
}
