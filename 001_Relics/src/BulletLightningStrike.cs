/*
 * Drops a vertical strike at the target monster's x position and a fixed height, then stops the
 * bullet. It damages monsters in a box that rises from that point, as wide as the weapon's bullet
 * width and as tall as its bullet length, and flashes a strike of the same size.
 */
using UnityEngine;

public class BulletLightningStrike : Bullet {
    #region Properties

    public SpriteRenderer lightningSpriteRenderer;

    #endregion

    #region Methods
    public override void Start() {
        moveDir = Vector3.right;
        base.Start();
        
        EnergyWeaponVfx.HideLegacy(this);
        // With no target, nothing is damaged or flashed.
        if (!targetMonster) {
            return;
        }
        
        transform.position = new Vector3 (targetMonster.transform.position.x, -3.5f);
        moveSpeed = 0f;

        Vector2 effectSize = new Vector2(fromWeapon.bulletWidth, fromWeapon.bulletLength);
        Vector3 center = transform.position + new Vector3(0f, effectSize.y * 0.5f);

        foreach (Monster monster in DamageTargetsInBox(center, effectSize, 0f)) {
            DealDamageToMonster(monster);
        }
        
        EnergyWeaponVfx.Flash(EnergyWeaponVfx.Shape.Strike, transform.position, Quaternion.identity, 1f, effectSize.y, effectSize.x);
    }
    #endregion
}
