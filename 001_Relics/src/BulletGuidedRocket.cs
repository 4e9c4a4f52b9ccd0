/*
 * Abstract guided rocket that flies straight up for its first 0.35 seconds. After that, each
 * physics step it turns toward the closest living, active monster by at most 300 degrees per
 * second before the base class moves it. A detonated rocket or a missing weapon stops all of this.
 */
using UnityEngine;

public abstract class BulletGuidedRocket : Bullet
{
    protected bool detonated;
    const float LaunchDuration = 0.35f;
    const float TurnSpeed = 300f;
    /// <summary>
    /// Seconds of flight since the last enable, advanced by fixedDeltaTime at the end of each step.
    /// </summary>
    float flightAge;
    public override void OnEnable()
    {
        flightAge = 0;
        detonated = false;
        base.OnEnable();
    }

    public override void FixRotation()
    {
        if (flightAge < LaunchDuration) moveDir = Vector3.up;
        base.FixRotation();
    }

    public override void FixedUpdate()
    {
        if (detonated || !fromWeapon) return;
        if (flightAge < LaunchDuration)
        {
            moveDir = Vector3.up;
        }
        else
        {
            if (!targetMonster || targetMonster.dead || !targetMonster.gameObject.activeInHierarchy)
            {
                if (MonsterManager.instance)
                {
                    targetMonster = MonsterManager.instance.GetCloestMonster(transform.position);
                }
            }
            if (targetMonster && !targetMonster.dead && targetMonster.gameObject.activeInHierarchy)
            {
                Vector3 direction = (targetMonster.MonsterCenterPos() - transform.position);
                direction.z = 0;
                if (direction.sqrMagnitude > 0.0001f)
                {
                    float heading = Mathf.Atan2(moveDir.y, moveDir.x) * Mathf.Rad2Deg;
                    float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                    float difference = Mathf.DeltaAngle(heading, targetAngle);
                    // At a 0.02 second fixed step the rocket turns at most 6 degrees per step, so
                    // a target 90 degrees off takes 15 steps to line up.
                    float maximumTurn = TurnSpeed * Time.fixedDeltaTime;
                    moveDir = Quaternion.AngleAxis(Mathf.Clamp(difference, -maximumTurn, maximumTurn), Vector3.forward) * moveDir;
                    moveDir.Normalize();
                }
            }
        }
        FixRotation();
        flightAge += Time.fixedDeltaTime;
        base.FixedUpdate();
    }
}
