/*
 * Homing bomb that steers straight at its target monster each physics step, adopting the closest
 * monster when it has none. It explodes and removes itself on contact or when no monster exists.
 */
using UnityEngine;

public class BulletBomb : Bullet
{
    public override void FixedUpdate()
    {
        if (targetMonster == null) { targetMonster = MonsterManager.instance.GetCloestMonster(transform.position); FixRotation(); }
        // With no monster left to chase, the bomb detonates where it is.
        if (targetMonster == null) { DealDamage(); return; }

        var pos = targetMonster.MonsterCenterPos() - transform.position;
        pos = pos.normalized;
        transform.position += pos * Time.deltaTime * moveSpeed;
        transform.right = pos;

        if (TouchedMonster(0.45f))
        {
            DealDamage();
        }
    }

    private void DealDamage()
    {
        Explode();

        Destroy(gameObject);
    }
}
