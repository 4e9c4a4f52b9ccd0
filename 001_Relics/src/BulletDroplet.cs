/*
 * Droplet bullet whose sprite is scaled on Start to 0.3 times the weapon's bulletSize.
 */
using UnityEngine;

public class BulletDroplet : Bullet
{
    public SpriteRenderer bulletSpriteRenderer;
    public override void Start()
    {
        base.Start();
        bulletSpriteRenderer.transform.localScale = Vector3.one * fromWeapon.bulletSize * 0.3f;
    }
}
