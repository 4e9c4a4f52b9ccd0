/*
 * Explosive drone with two modes. While floating it flies at half speed toward floatingPos, and it
 * switches to attack once its target is within attackRange. While attacking it flies at full speed
 * at the target; on contact it notifies the weapon, explodes and destroys itself. Losing the
 * target sends it back to floating.
 */
using UnityEngine;

public class BulletExplosiveDrone : Bullet
{
    public Vector3 floatingPos;
    public bool floating;
    float floatingTimerOffset;
 
    public override void Start()
    {
        floating= true;
        floatingTimerOffset = Random.Range(0,1);
    }

    public override void FixedUpdate()
    {
        

        if (floating)
        {
            // Within 0.2 units of its float point the drone holds still.
            if (Vector2.Distance(transform.position, FloatingPosFixed()) > 0.2f)
            {
                moveDir = FloatingPosFixed() - transform.position;
                moveDir=moveDir.normalized;
                transform.position += moveDir * Time.deltaTime * moveSpeed * 0.5f;
                transform.rotation = Quaternion.Euler(0, 0, 0);
            }

            if (targetMonster == null)
                RefindMonster();

            if (targetMonster)
            {
                if(Vector2.Distance(transform.position, targetMonster.MonsterCenterPos()) < fromWeapon.attackRange)
                {
                    floating = false;
                }

                transform.rotation = Quaternion.Euler(0, 0, 0);
                // Returning here skips the attack branch, so the switch to attack takes effect on
                // the next step.
                return;
            }
        }
        else
        {
            if (targetMonster == null)
                RefindMonster();

            if (targetMonster == null)
                floating = true;
            if (targetMonster)
            {
                moveDir = targetMonster.MonsterCenterPos() - transform.position;
                moveDir = moveDir.normalized;
                transform.position += moveDir * Time.deltaTime * moveSpeed;

                if (TouchedMonster(fromWeapon.bulletSize))
                {
                    fromWeapon.DroneDestroyed(this);
                    Explode();
                    Destroy(gameObject);
                }
            }
           

        }
    }

    public Vector3 FloatingPosFixed()
    {
        return floatingPos;
    }

    /// <summary>
    /// Sets the point the drone hovers at while floating.
    /// </summary>
    public void SetFloatingPos(Vector3 pos)
    {
        floatingPos = pos;
    }
}
