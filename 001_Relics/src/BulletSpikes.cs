/*
 * A stationary spike field. Start leaves it motionless with a fresh hit list, and rotation fixing
 * is disabled. Each SetBullet call pulses the visual, damages monsters in a box around it, and
 * resizes the sprite.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletSpikes : Bullet {
    #region Properties
    
    public SpriteRenderer spikesSpriteRenderer;

    public float fireSpeed = 0.25f;
    float fireTimer = 0f;

    #endregion

    #region Methods

    public override void Start() {
        hittedMonsters = new List<Monster>();
        moveSpeed = 0f;
    }

    public void SetBullet() {
        var vfx = GetComponent<MechanicalProjectileVfx>();
        if (vfx)
        {
            vfx.Pulse();
        }

        BulletWork();
        // The sprite width is five times the damage box width: bullet width 1 gives a box 3 wide
        // and a sprite 15 wide.
        spikesSpriteRenderer.size = new Vector2((fromWeapon.bulletWidth + 2f) * 5f, 2.45f);
    }

    public void BulletWork() {
        foreach (Monster monster in DamageTargetsInBox(transform.position, new Vector2(fromWeapon.bulletWidth + 2f, 1f), 0f)) {
            DealDamageToMonster(monster);
        }
    }

    public override void FixRotation() {
        return;
    }
    #endregion
}
