/*
 * Flamethrower stream that aims once on Start and hides its legacy particle system. It spawns a
 * child plume sized to the weapon's bulletLength and bulletWidth, lasting the weapon's lastTime.
 * Every 0.25 seconds it damages the monsters in its area, and FixedUpdate is empty, so it does not
 * travel.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletFlamethrower : Bullet
{
    Vector2 size;
    public ParticleSystem flameParticleSystem;
    public Sprite[] flameFrames;
    [Min(1f)] public float flameFramesPerSecond = 15f;

    public override void Start()
    {
        base.Start();

        InvokeRepeating("DealDamage",0.25f,0.25f);

        size = new Vector2(fromWeapon.bulletLength, fromWeapon.bulletWidth);

        FixRotation();

        if (flameParticleSystem)
        {
            flameParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            flameParticleSystem.gameObject.SetActive(false);
        }

        GameObject plume = new GameObject("Continuous flamethrower plume");
        plume.transform.SetParent(transform, false);
        FlamethrowerVfx effect = plume.AddComponent<FlamethrowerVfx>();
        effect.Frames = flameFrames;
        effect.FramesPerSecond = flameFramesPerSecond;
        effect.Length = size.x;
        effect.Width = size.y;
        effect.Duration = fromWeapon.currentWeaponDataContext.lastTime;
    }

    public void DealDamage() {
        // Targets are a box reaching size.x along transform.right plus a radius-2 circle around
        // the origin. The Contains check drops monsters found by both, so each one is hit once per
        // tick.
        List<Monster> monsters = DamageTargetsInBox(transform.position + transform.right * 0.5f * size.x, size, transform.rotation.eulerAngles.z);
        foreach (var monster in DamageTargetsInCircle(transform.position, 2)) {
            if (!monsters.Contains(monster)) monsters.Add(monster);
        }
        foreach (var monster in monsters) {
            DealDamageToMonster(monster);
        }
    }

    public override void FixedUpdate()
    {
        
    }
}
