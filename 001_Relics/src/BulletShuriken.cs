/*
 * Its FixedUpdate override just calls base, so it moves as Bullet.
 */
using UnityEngine;

public class BulletShuriken : Bullet {
    #region Methods
    
    public override void FixedUpdate() {
        base.FixedUpdate();
    }
    #endregion
}
