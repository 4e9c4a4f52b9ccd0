/*
 * A pooled impact flash that shows one child sprite per bullet type and grows along sizeCurve.
 * SetBulletType picks the child, sets the pool lifetime and restarts the PoolObject. FollowImpact
 * stores the hit point in the target's local space, and LateUpdate keeps the flash on that point
 * as the target moves. OnEnable resets the scale and the target whenever the object is reused.
 */
using UnityEngine;

public class HitEffect : MonoBehaviour
{
    // bulletType
    public Bullet.BulletType thisBulletType;

    // children
    public SpriteRenderer bulletHit, energyHit, mechanicalHit, bioChamicalHit, explosiveHit;
    // components
    PoolObject poolObject;
    /// <summary>
    /// Transform being followed, or null when nothing is followed.
    /// </summary>
    Transform impactTarget;
    Vector3 localImpact;

    // animation curve
    float sizeTimer;
    public AnimationCurve sizeCurve;

    public void FollowImpact( Monster monster, Vector3 worldPoint )
    {
        transform.position = worldPoint;
        // Prefers the sprite's transform so the flash follows sprite motion. Dead monsters are not
        // followed.
        impactTarget = monster && !monster.dead
            ? ( monster.monsterSprite ? monster.monsterSprite.transform : monster.transform )
            : null;
        if ( impactTarget )
            localImpact = impactTarget.InverseTransformPoint( worldPoint );
    }

    void LateUpdate()
    {
        // While the target is inactive the flash stays where it was last placed.
        if ( impactTarget && impactTarget.gameObject.activeInHierarchy )
            transform.position = impactTarget.TransformPoint( localImpact );
    }

    void Start()
    {
        VisualPreferences.TrackWeapon(gameObject);
    }

    void OnEnable()
    {
        sizeTimer = 0;
        transform.localScale = Vector3.one * sizeCurve.Evaluate(sizeTimer);
        // Cleared so a reused flash does not follow the previous monster.
        impactTarget = null;
    }
    public void SetBulletType(Bullet.BulletType _bulletType)
    {
        thisBulletType = _bulletType;
        bulletHit.gameObject.SetActive(false);
        energyHit.gameObject.SetActive(false);
        mechanicalHit.gameObject.SetActive(false);
        bioChamicalHit.gameObject.SetActive(false);
        explosiveHit.gameObject.SetActive(false);
        // Each case sets lastTime before ReStart so the new lifetime applies.
        poolObject = GetComponent<PoolObject>();
        switch (thisBulletType)
        {
            case Bullet.BulletType.Bullet:
                bulletHit.gameObject.SetActive(true);
                poolObject.lastTime = 0.2f;
                break;
            case Bullet.BulletType.Energy:
                energyHit.gameObject.SetActive(true);
                poolObject.lastTime = 0.5f;
                break;
            case Bullet.BulletType.Mechanical:
                mechanicalHit.gameObject.SetActive(true);
                poolObject.lastTime = 0.3f;
                break;
            case Bullet.BulletType.BioChamical:
                bioChamicalHit.gameObject.SetActive(true);
                poolObject.lastTime = 0.2f;
                break;
            case Bullet.BulletType.Explosive:
                explosiveHit.gameObject.SetActive(true);
                poolObject.lastTime = 0.2f;
                break;
        }
        poolObject.ReStart();
    }

    public static HitEffect NewHitEffect()
    {
        // Returns null if the pool gives nothing or the object has no HitEffect.
        GameObject hit = GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.hitEffectPool);
        if(hit)
        {
            HitEffect effect = hit.GetComponent<HitEffect>();
            if(effect)
                return effect;
        }
        return null;
    }

    void FixedUpdate()
    {
        // Runs five times real speed, so curve time 1 is reached after 0.2 s.
        sizeTimer += Time.deltaTime * 5;
        transform.localScale = Vector3.one * sizeCurve.Evaluate(sizeTimer);
    }
}
