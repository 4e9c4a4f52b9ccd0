/*
 * A barrel that spins while the base movement runs, until it first hits a monster. It then stops
 * turning, ignites, damages that monster, and every 0.5 s damages monsters in a box around it. It
 * is destroyed after a burn time that BaseRetrofit.DotDuration derives from 5 s and the weapon.
 */
using UnityEngine;

public class BulletOilBarrel : Bullet {
    #region Properties

    public bool burning = false;
    public float fireSpeed = 0.5f;
    float fireTimer = 0f;
    
    public ParticleSystem flameParticleSys;

    #endregion

    #region Methods
    
    public override void Start() {
        // Vertical motion is removed and the direction renormalised, so the barrel travels only
        // left or right.
        moveDir = new Vector3(moveDir.x, 0f, 0f).normalized;
        flameParticleSys.gameObject.SetActive(false);
        // A barrel that touches nothing is gone after the weapon's lastTime, as the base bullet is.
        Invoke("Disappear", fromWeapon.currentWeaponDataContext.lastTime);
    }

    /// <summary>
    /// Once burning, the base movement update is skipped and rotation is held at zero.
    /// </summary>
    public override void FixedUpdate() {
        if (!burning) {
            base.FixedUpdate();
            transform.Rotate(new Vector3(0f, 0f, 50f));
        } else {
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        }
    }

    void BurnDamage() {
        Vector2 effectSize = new Vector2(fromWeapon.bulletWidth, fromWeapon.bulletLength);
        foreach (Monster monster in DamageTargetsInBox(transform.position, effectSize, 0f)) {
            DealDamageToMonster(monster);
        }
    }

    /// <summary>
    /// Only the first hit counts; later hits while burning do nothing. Cancelling the pending
    /// Disappear lets the burn last its full time.
    /// </summary>
    public override void HitTarget() {
        if (burning) {
        } else {
            burning = true;
            CancelInvoke("Disappear");
            DealDamageToMonster(targetMonster);
            Destroy(gameObject, BaseRetrofit.DotDuration(5f, fromWeapon));
            InvokeRepeating("BurnDamage", 0f, 0.5f);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            var vfx = GetComponent<BioProjectileVfx>();
            if (vfx)
            {
                vfx.Ignite();
            }
        }
    }
    #endregion
}
