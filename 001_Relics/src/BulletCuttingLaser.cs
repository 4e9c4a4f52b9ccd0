/*
 * Cutting slash that strikes 0.1 seconds after each enable. It jumps to its target monster's
 * centre, turns to a random angle, and damages the monsters found in a bulletWidth by bulletLength
 * box there. It then flashes a cut effect, and it does not move on its own.
 */
using UnityEngine;

public class BulletCuttingLaser : Bullet
{
    public SpriteRenderer slashSpriteRenderer;
    public LineEffect lineEffect;

    public override void Start()
    {
        base.Start();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        EnergyWeaponVfx.HideLegacy(this);
        // Cancelling first means repeated enables leave only one pending strike.
        CancelInvoke("DealDamage");
        Invoke("DealDamage", 0.1f);
    }

    private void DealDamage() {
        if (targetMonster == null) return;

        moveDir = Vector3.Lerp(Vector3.right, Vector3.left, Random.value);
       
        transform.position = targetMonster.MonsterCenterPos();
        transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, 360));

        Vector2 cuttingSize = new Vector2(fromWeapon.bulletWidth, fromWeapon.bulletLength);
        foreach (var m in DamageTargetsInBox(base.transform.position, cuttingSize, base.transform.rotation.eulerAngles.z))
        {
            DealDamageToMonster(m);
        }
        EnergyWeaponVfx.Flash(EnergyWeaponVfx.Shape.Cut, transform.position, transform.rotation, 1f, cuttingSize.x, cuttingSize.y);
    }

    public override void FixedUpdate()
    {
    }

    private void OnDisable()
    {
        CancelInvoke("DealDamage");
    }

    public override void FixRotation()
    {
        base.FixRotation();
    }
}
