/*
 * Boomerang projectile: a 0-to-1 timer samples moveDirCurve, which scales travel along moveDir,
 * and the bullet spins 40 degrees per step and returns to its pool when the timer reaches 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletBoomerang : Bullet
{
    public AnimationCurve moveDirCurve;
    public float timer;
    public float timerSpeed = 0.4f;
    public bool flyingBack;
 

    public override void OnEnable()
    {
        base.OnEnable();
        timer = 0;
        flyingBack = false;
    }

    public override void FixedUpdate()
    {
        // At the default timerSpeed of 0.4 the trip lasts 2.5 seconds.
        timer += Time.deltaTime * timerSpeed;

        float v = moveDirCurve.Evaluate(timer);

        transform.position += moveDir * v * Time.deltaTime * moveSpeed;

        // Past the midpoint the hit list is replaced, so monsters struck going out can be struck
        // again coming back.
        if (timer>0.5f&&!flyingBack) {
            flyingBack = true;
            hittedMonsters = new List<Monster>();
        }

        if (timer >= 1f)
        {
            poolObject.BackToPool();
        }

        if (TouchedMonster(fromWeapon.bulletSize))
        {
            DealDamageToMonster(targetMonster);
        }

        transform.Rotate(0, 0, 40);
    }
}
