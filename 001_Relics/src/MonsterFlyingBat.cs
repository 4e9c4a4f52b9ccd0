/*
 * A flying monster that moves in one-second cycles: each cycle it picks a point 1.5 units away, 45
 * degrees to a random side of the direction to the base, flies toward it for half a second, and
 * checks its attack range every frame.
 */
using UnityEngine;

public class MonsterFlyingBat : Monster
{
    public float movingTimer;
    public Vector3 movingTargetPos;

    public override void MovingLogic()
    {
        movingTimer += Time.deltaTime;
        if (movingTimer >= 1)
        {
            movingTimer = 0;
            Vector3 lookRay = (TheBase.instance.transform.position - MonsterCenterPos()).normalized;
            Vector3 dirRay = Vector3.Cross(Vector3.forward, lookRay).normalized;
            dirRay *= Random.value > 0.5f ? 1 : -1;
            Vector3 finalRay = (lookRay + dirRay).normalized;
            movingTargetPos = transform.position + (finalRay * 1.5f);
            if (movingTargetPos.y < -3.5f) movingTargetPos += new Vector3(0, 1);
        }
        if (movingTimer < 0.5f) WalkingToPos(movingTargetPos);
        CheckEnterAttacnRange();
    }
}
