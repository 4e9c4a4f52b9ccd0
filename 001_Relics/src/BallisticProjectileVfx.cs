/*
 * Ties one bullet to the batched ballistic drawing: Show stores the bullet, its weapon type and
 * start time, turns off the object's own renderers and registers it; disabling unregisters it.
 */
using UnityEngine;
// Keeps legacy shot visuals addressable while hiding all their per-shot renderers.
public sealed class BallisticProjectileVfx : MonoBehaviour
{
    public Bullet bullet;
    public WeaponType weapon;
    public float born;
    Renderer[] legacy;
    public void Show(Bullet source)
    {
        bullet = source; weapon = source.fromWeapon.currentWeaponType;
        born = Time.time;
        if (legacy == null) legacy = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in legacy) if (r) r.enabled = false;
        BallisticVfx.Register(this);
    }
    void OnDisable() { BallisticVfx.Unregister(this); }
}
