/*
 * On start it damages the monsters in a box of the weapon's bullet length by bullet width. The box
 * begins at the bullet and extends along its facing. It then hides the legacy visuals and spawns a
 * hand-drawn blast effect of the same size under the bullet.
 */
using UnityEngine;

public class BulletShotGun : Bullet {
    #region Properties
    
    public SpriteRenderer damageAreaSpriteRenderer;

    [Min(1)] public float shotgunFramesPerSecond = 20f;
    public Sprite[] shotgunFrames;

    #endregion

    #region Methods

    public override void Start() {
        base.Start();
        
        Vector2 effectSize = new Vector2(fromWeapon.bulletLength, fromWeapon.bulletWidth);
        Vector3 center = transform.position + transform.right * effectSize.x * 0.5f;
        foreach (Monster monster in DamageTargetsInBox(center, effectSize, transform.rotation.eulerAngles.z)) {
            DealDamageToMonster(monster);
        }

        EnergyWeaponVfx.HideLegacy(this);

        GameObject effect = new GameObject("Hand-drawn shotgun blast");
        effect.transform.SetParent(transform, false);
        var shotgun = effect.AddComponent<HandDrawShotgunVfx>();
        shotgun.Initialize(shotgunFrames, shotgunFramesPerSecond, effectSize);
    }
    #endregion
}
