/*
 * A ball of lightning that keeps the base movement and lifetime but ignores contact hits. Every
 * 0.25 s, starting after 0.1 s, it damages every monster within the weapon's radius through the
 * area damage path. It draws arcs to at most 3 living monsters and pulses its electric shell.
 */
using UnityEngine;


public class BulletBallLightning : Bullet
{
    public SpriteRenderer damageRangeSpriteRenderer;
    public ParticleSystem lightningPart;

    BallLightningVfx electricBall;

    public override void Start()
    {
        base.Start();
        InvokeRepeating("Lightning", 0.1f, 0.25f);
        // The radius is copied from the weapon. The shell and the damage circle both use this
        // copy.
        radius = fromWeapon.radius;
        if(damageRangeSpriteRenderer != null)
            damageRangeSpriteRenderer.enabled = false;
        if (lightningPart != null)
            lightningPart.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var visualContainerObject = new GameObject("Ball lightning electric shell");
        visualContainerObject.transform.SetParent(transform, false);
        electricBall = visualContainerObject.AddComponent<BallLightningVfx>();
        electricBall.Radius = radius;
    }


    /// <summary>
    /// Left empty so that touching a monster neither uses up counts nor removes the ball.
    /// </summary>
    public override void HitTarget()
    {
      //不碰撞
    }

    void Lightning()
    {
       var monsters = DamageTargetsInCircle(transform.position, radius);
        if (electricBall)
            electricBall.Pulse();

        var arcs = 0;
        foreach (var monster in monsters)
        {
            if (monster == null || monster.dead) continue;
            TeslaArcVfx.Discharge(transform.position, monster.MonsterCenterPos());
            // Only the arcs are capped at 3. Every monster gathered still takes damage.
            if (++arcs >= 3) break;
        }
        DealDamageToMonsters(monsters);
    }
}
