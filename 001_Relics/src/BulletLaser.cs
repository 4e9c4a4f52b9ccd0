/*
 * Fires an instant straight beam. On start it damages the monsters found in a box ahead of the
 * bullet and notes each one's centre and height. It passes those to a hand-drawn laser effect
 * parented under the bullet, and the bullet is destroyed after one second.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletLaser : Bullet {
    #region Properties

    public GameObject laserRoot;
    [Min(1)] public float laserFramesPerSecond = 15f;
    public Sprite[] laserBodyFrames, laserEmissionFrames, laserHitFrames;

    #endregion

    #region Methods
    
    public override void Start() {
        base.Start();
        
        width = fromWeapon.bulletWidth;

        Destroy(gameObject, 1f);
        // The box is 20 long by the weapon's bullet width, and its centre sits half the length
        // forward, so the box begins at the bullet.
        Vector2 effectSize = new Vector2(20f, width);
        var targets = DamageTargetsInBox(transform.position + transform.right * effectSize.x * 0.5f, effectSize, transform.eulerAngles.z);
        var impacts = new List<HandDrawLaserVfx.Impact>();
        foreach (var monster in targets)
        {
            if (!monster)
            {
                continue;
            }

            float height = 0f;
            if (monster.monsterSprite && monster.monsterSprite.sprite)
            {
                height = monster.monsterSprite.bounds.size.y;
            }

            // A near-zero sprite height falls back to the collider's height, or to 1 when there is
            // no collider.
            if (height <= 0.01f)
            {
                var collider2D = monster.GetComponent<Collider2D>();
                height = collider2D ? collider2D.bounds.size.y : 1f;
            }

            impacts.Add(new HandDrawLaserVfx.Impact(monster.MonsterCenterPos(), height));
        }

        DealDamageToMonsters(targets);

        EnergyWeaponVfx.HideLegacy(this);

        GameObject effect = new GameObject("Hand-drawn laser");
        effect.transform.SetParent(transform, false);
        var laser = effect.AddComponent<HandDrawLaserVfx>();

        laser.FramesPerSecond = laserFramesPerSecond;
        laser.Initialize(laserBodyFrames, laserEmissionFrames, laserHitFrames, effectSize.x, width, impacts);
    }
    #endregion
}
