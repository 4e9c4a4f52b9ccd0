/*
 * Landmine that, after half a second, checks four times a second for monsters within 80% of the
 * weapon's radius and explodes and removes itself when any are found.
 */
using UnityEngine;

public class BulletLandmine : Bullet
{
    public override void Start()
    {
        radius = fromWeapon.radius;
        InvokeRepeating("CheckEnemy",0.5f,0.25f);
    }

    private void CheckEnemy()
    {
        if (MonsterManager.instance.GetMonstersInCircle(transform.position,fromWeapon.radius* 0.8f).Count > 0)
        {
            DealDamage();
        }
    }

    public void DealDamage() { 
        Destroy(gameObject);
        Explode();
    }

    public override void FixRotation()
    {
        
    }


}
