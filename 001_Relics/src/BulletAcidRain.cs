/*
 * An acid cloud fixed at height -1 that drifts sideways in its firing direction. Every 0.5 s it
 * damages and poisons the monsters in a box under it. The box is as wide as the weapon's
 * bulletWidth and 3 units tall. Start replaces the base version, so there is no pool lookup, and
 * the cloud is destroyed after the weapon's DotDuration. FixRotation does nothing, which keeps the
 * cloud upright.
 */
using UnityEngine;

public class BulletAcidRain : Bullet
{
    public bool movingRight;
    public SpriteRenderer cloudSpriteRenderer;
    public SpriteRenderer rainSpriteRenderer;
    public ParticleSystem rainParticleSystem;
    public override void Start()
    {
        transform.position = new Vector3(transform.position.x, -1, 0); //固定高度
        movingRight = moveDir.x > 0;
        InvokeRepeating("DealDamage", 0, 0.5f);
        Destroy(gameObject, BaseRetrofit.DotDuration(fromWeapon.lastTime, fromWeapon));
    }


    public override void FixedUpdate()
    {
        // Only the sign of moveDir.x matters here, and the speed is always moveSpeed.
        transform.position += Vector3.right * Time.deltaTime * moveSpeed * (movingRight ? 1 : -1);
    }

    void DealDamage()
    {
        var rainWidth = fromWeapon.bulletWidth;
        var damageSize = new Vector2(rainWidth, 3);


        // The center is moved down by half the height (1.5), so the box's top edge sits on the
        // cloud.
        var targets = DamageTargetsInBox(
            transform.position + new Vector3(0f, -damageSize.y * 0.5f, 0f),
            damageSize,
            0f);
        foreach (var monster in targets)
        {
            DealDamageToMonster(monster);
            monster.Poisoned(fromWeapon);
        }
    }

    public override void FixRotation()
    {

    }
}
