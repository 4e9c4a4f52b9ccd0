/*
 * A projectile component that moves each physics step, finds the nearest monster it has not yet
 * hit inside its contact circle, and resolves the touch as a rebound, a penetration or a final
 * hit. All damage runs through one chain. DealDamageToMonsterEvent raises the hit-multiplier and
 * hit-count relic events, then calls DealDamageToMonster(monster, multiplier) once per counted
 * hit. That method raises the prepare, critical and before-damage events, applies the damage,
 * plays the effects, credits kills, raises the after-hit event and records the monster. Relic
 * handlers change values through the RelicContext passed by ref, and each value is read back right
 * after its event. Pooled bullets reset their per-flight state in OnEnable, while unpooled ones
 * are destroyed on a timer from Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Outpost4.Relics;

public class Bullet : MonoBehaviour
{
    /// <summary>
    /// Each value is copied into every relic context raised here, so handlers can react by bullet
    /// type.
    /// </summary>
    public enum BulletType{
        Bullet = 0,
        Energy = 1,
        Mechanical = 2,
        BioChamical = 3,
        Explosive = 4
    }

    /// <summary>
    /// Multiplied by moveSpeed each step. RefindMonster and FixAngle normalize it, while ground
    /// sliding keeps its length.
    /// </summary>
    public Vector3 moveDir;
    public float moveSpeed = 10;


    /// <summary>
    /// Set by TouchedMonster when it finds a hit and by RefindMonster. HitTarget damages whichever
    /// monster is held here.
    /// </summary>
    public Monster targetMonster;

    public float attackDamage;
    //子弹碰撞范围
    public float radius;
    public float length;
    public float width;
    public float critChance;
    /// <summary>
    /// Each rebound or penetration uses up one count. HitTarget checks rebounds before
    /// penetrations.
    /// </summary>
    public int reboundTime;
    public int penetrateTime;
    public float gravity = 1;
    /// <summary>
    /// Reset to false on every enable. While it is true, every touch deals damage without using up
    /// any count and without ending the bullet.
    /// </summary>
    public bool infinitePenetration;

    public BulletType thisBulletType;
    public WeaponBase fromWeapon;

    public bool canMovingOnGround;
    public SpriteRenderer circleDamageRangeSpriteRenderer;
    public SpriteRenderer boxDamageRangeSpriteRenderer;
    /// <summary>
    /// Builds up downward speed each step while drop is set, and is cleared on enable.
    /// </summary>
    public Vector3 dropVelocity;
    public bool drop;

    /// <summary>
    /// TouchedMonster skips these monsters and RefindMonster excludes them, so within one flight a
    /// monster is hit at most once by touch. A new list is made on each enable.
    /// </summary>
    public List<Monster> hittedMonsters = new();

    public PoolObject poolObject;

    public AudioClip[] fireClips;
    public AudioSource fireAudioSource;
    /// <summary>
    /// The first damage pass after this is cleared gets isFirstTarget true. Later passes get false
    /// until the next area hit or the next enable.
    /// </summary>
    bool firstTargetConsumed;

    /// <summary>
    /// Bullets with a PoolObject are removed through the pool. Bullets without one destroy
    /// themselves after the weapon's lastTime seconds.
    /// </summary>
    public virtual void Start(){
        poolObject = GetComponent<PoolObject>();
        if (poolObject == null)
        {
            Destroy(gameObject, fromWeapon.currentWeaponDataContext.lastTime);
        }  
        FixRotation();
    }

    /// <summary>
    /// Runs on every reuse of a pooled bullet, so everything tied to one flight is reset here
    /// rather than in Start.
    /// </summary>
    public virtual void OnEnable()
    {
        infinitePenetration = false;
        VisualPreferences.TrackWeapon(gameObject);
        firstTargetConsumed = false;
        hittedMonsters = new();
        FixRotation();
        dropVelocity = Vector3.zero;
    }

    /// <summary>
    /// The order of steps is: move, test for contact, test for the ground, then apply the drop.
    /// </summary>
    public virtual void FixedUpdate(){
        transform.position += moveDir * Time.deltaTime * moveSpeed;
        // A hit also stores the monster in targetMonster, which HitTarget then reads.
        var monster = TouchedMonster(MonsterContactRadius);
        if (monster != null)
        {
            HitTarget();
        }
        CheckHitGround();
        if(drop)
        {
            // With gravity 1 and a step of 0.02 s, dropVelocity gains 0.02 downward per step,
            // reaching (0,-1,0) after one second.
            dropVelocity += Vector3.down * Time.deltaTime * 1f * gravity;
            transform.position += dropVelocity * Time.deltaTime * 1;
        }
    }

    /// <summary>
    /// The cases are tried in order: infinite penetration, then rebound, then penetration, then the
    /// final hit.
    /// </summary>
    public virtual void HitTarget()
    {
        if (infinitePenetration)
        {
            DealDamageToMonster(targetMonster);
            return;
        }
        //反弹优先级大于穿透
        if (reboundTime > 0)
        {
            // Damages the monster, marks it as hit and retargets. A new target more than 3 units
            // away counts as none, and the bullet is then removed.
            reboundTime -=1;
            DealDamageToMonster(targetMonster);
            hittedMonsters.Add(targetMonster);
            RefindMonster();
            if (targetMonster && Vector2.Distance(transform.position, targetMonster.transform.position) > 3)
            {
                targetMonster = null;
            }
            if (targetMonster == null)
            {
                if (poolObject == null)
                {
                    Disappear();
                }
                else
                {
                    poolObject.BackToPool();
                }
                return;
            }
        }
        else if (penetrateTime > 0) //穿甲
        {
            // The bullet damages the monster and flies on. The damage pass records the monster, so
            // it will not be touched again.
            penetrateTime -=1;  
            DealDamageToMonster(targetMonster);
        }
        else
        {
            // This is the last allowed hit: the bullet is removed and the target is damaged.
            Disappear(); //一伤害后就消失
            DealDamageToMonster(targetMonster);
        }
    }

    public void RefindMonster()
    {
      
        // Picks the closest monster not in hittedMonsters. If none is found, moveDir keeps its old
        // value.
        targetMonster = MonsterManager.instance.GetCloestMonsterSubMonsters(transform.position, hittedMonsters);
        if (targetMonster)
        {
            // Aims at the monster's center and turns the sprite to match.
            moveDir = targetMonster.MonsterCenterPos() - transform.position;
            moveDir = moveDir.normalized;
            FixRotation(); //修正子弹朝向
        }

    }


    /// <summary>
    /// Damage for an area attack. The first-target flag is reset so that one monster in the list is
    /// treated as first. If SelectTarget returns null, which covers an empty list, nobody is
    /// damaged. Otherwise every monster gets one pass, and only the selected one is flagged as the
    /// priority target.
    /// </summary>
    public virtual void DealDamageToMonsters(List<Monster> monsters)
    {
        firstTargetConsumed = false;
        var target = PriorityTargetCondition.SelectTarget(monsters);
        if (target == null) return;
        foreach (var monster in monsters)
        {
            DealDamageToMonsterEvent(monster, 1f, monster == target);
        }
    }

    /// <summary>
    /// Subclasses can override this radius. The default is the weapon's bulletSize.
    /// </summary>
    protected virtual float MonsterContactRadius => fromWeapon.bulletSize;

    /// <summary>
    /// Corpses in the same circle are notified before the monsters are gathered, so area attacks
    /// reach corpses as well.
    /// </summary>
    protected List<Monster> DamageTargetsInCircle(Vector3 position, float range)
    {
        ExplodableCorpse.HitArea(position, range);
        return MonsterManager.instance.GetMonstersInCircle(position, range);
    }

    protected List<Monster> DamageTargetsInBox(Vector3 position, Vector2 size, float angle)
    {
        // Does the same as the circle version, but for a rotated box.
        ExplodableCorpse.HitBox(position, size, angle);
        return MonsterManager.instance.GetMonstersInBox(position, size, angle);
    }

    public virtual void DealDamageToMonster(Monster monster)
    {
        DealDamageToMonsterEvent(monster, 1f);
    }

    /// <summary>
    /// Skips dead monsters and monsters with no life left. If a handler raises hitCount to 2, the
    /// monster gets two separate damage passes at the same multiplier, each with its own critical
    /// roll. The second pass does nothing if the first one killed it.
    /// </summary>
    public void DealDamageToMonsterEvent(Monster monster, float multiplier, bool isPriorityTarget = true)
    {
        if (!monster || monster.dead || monster.lifeCurrent <= 0) return;
        var multiContext = RelicContext.Capture();
        multiContext.bulletType = thisBulletType;
        multiContext.isPriorityTarget = isPriorityTarget;
        multiContext.isFirstTarget = !firstTargetConsumed;
        firstTargetConsumed = true;
        multiContext.hitMultiplier = multiplier;
        GameEvents.Raise(RelicEventType.CalculateHitMultiplier, ref multiContext);
        multiplier = multiContext.hitMultiplier;
        var hitCount = 1;
        var countContext = RelicContext.Capture();
        countContext.hitCount = hitCount;
        countContext.bulletType = thisBulletType;
        GameEvents.Raise(RelicEventType.CalculateHitCount, ref countContext);
        hitCount = countContext.hitCount;
        if (countContext.doubleStrikeVisual)
            CombatRelicVisual.Play(monster.transform.position, CombatRelicVisual.Style.DoubleStrike);
        for (var index = 0; index < hitCount; index++)
            DealDamageToMonster(monster, multiplier);
    }

    /// <summary>
    /// Damage runs in this order: prepare from attackDamage, roll a critical, before-damage event,
    /// apply the multiplier, apply to the monster, then the after-hit event.
    /// </summary>
    public virtual void DealDamageToMonster(Monster monster, float multiplier)
            {
                if (!monster || monster.dead || monster.lifeCurrent <= 0) return;
                var sourceContext = RelicContext.Capture();
                sourceContext.bulletType = thisBulletType;
                sourceContext.targetMonster = monster;
                sourceContext.targetMaxHealth = monster.lifeMax;
                sourceContext.damage = attackDamage;
                GameEvents.Raise(RelicEventType.PrepareWeaponDamage, ref sourceContext);
                var originalDamage = sourceContext.damage;


                switch (thisBulletType)
                {
                    //普通子弹伤害计算
                    case BulletType.Bullet:
                        break;
                    //电磁武器伤害计算

                    case BulletType.Energy:
                        break;
                    //机械武器伤害计算
                    case BulletType.Mechanical:
                        break;
                    //生化武器伤害计算
                    case BulletType.BioChamical:
                        break;
                    //爆炸武器伤害计算
                    case BulletType.Explosive:
                        break;
                }


                var isCrit = false;
                // Random.value lies in [0,1], so a critChance of 0.25 crits about a quarter of the
                // time, and a critChance of 0 or less never crits.
                if ((UnityEngine.Random.value < critChance))
                {
                    var multiplierValue = 2f;
                    var critContext = RelicContext.Capture();
                    critContext.critMultiplier = multiplierValue;
                    critContext.bulletType = thisBulletType;
                    GameEvents.Raise(RelicEventType.CalculateCriticalDamage, ref critContext);
                    multiplierValue = critContext.critMultiplier;
                    // The default critical multiplier is 2, and handlers may change it. For
                    // example, 10 damage with a critical hit gives 20, and a hit multiplier of 1.5
                    // later makes it 30.
                    originalDamage *= multiplierValue;
                    isCrit = true;

                }

                var context = RelicContext.Capture();
                context.damage = originalDamage;
                context.bulletType = thisBulletType;
                context.weaponId = fromWeapon ? fromWeapon.GetInstanceID() : 0;
                context.weaponWaveKills = fromWeapon ? fromWeapon.killMonstersCountThisRound : 0;
                context.targetDistance = Vector3.Distance(monster.transform.position, TheBase.instance.transform.position);
                GameEvents.Raise(RelicEventType.BeforeWeaponDamage, ref context);
                var damage = context.damage;
                if (context.ironNailVisual)
                    CombatRelicVisual.Play(monster.transform.position, CombatRelicVisual.Style.IronNail);
                // The multiplier from the hit-multiplier event is applied only after the
                // before-damage handlers have run.
                damage *= multiplier;

                // Only the weapon's wave statistic is capped at the remaining life. For example,
                // 30 damage against 12 life records 12, while Hitted still receives 30. A negative
                // value is recorded as 0.
                var actualDamage = Mathf.Min(damage, monster.lifeCurrent);
                if (actualDamage < 0) actualDamage = 0;
                fromWeapon.DealDamageThisWave(actualDamage);

                var hitPoint = monster.MonsterCenterPos();
                // Uses the center of the sprite bounds when a sprite exists, and falls back to the
                // monster's center point otherwise.
                var bodyHitPoint = monster.monsterSprite ? monster.monsterSprite.bounds.center : hitPoint;
                monster.Hitted(damage, isCrit);
                monster.HittedByWeapon(fromWeapon);
                // Each of the three effect families plays only for the weapon types it supports.
                // The generic HitEffect is made only when none of them supports the type.
                var ownsBallisticVfx = fromWeapon
                    && BallisticVfx.Supports(fromWeapon.currentWeaponType);
                var ownsMechanicalVfx = fromWeapon
                    && MechanicalVfx.Supports(fromWeapon.currentWeaponType);
                var ownsBioVfx = fromWeapon
                    && BioWeaponVfx.Supports(fromWeapon.currentWeaponType);
                if (ownsBallisticVfx) BallisticVfx.Hit(fromWeapon.currentWeaponType, bodyHitPoint, moveDir);
                if (ownsMechanicalVfx) MechanicalVfx.Hit(fromWeapon.currentWeaponType, bodyHitPoint, moveDir);
                if (ownsBioVfx) BioWeaponVfx.Hit(fromWeapon.currentWeaponType, bodyHitPoint);
                var hitEffect = ownsBallisticVfx || ownsMechanicalVfx || ownsBioVfx
                    ? null : HitEffect.NewHitEffect();
                if (hitEffect)
                {
                    hitEffect.FollowImpact(monster, bodyHitPoint);
                    hitEffect.SetBulletType(thisBulletType);
                }
                // Checked after Hitted so that a killing blow is credited. The base attackDamage
                // is passed, not the final damage.
                if (monster.dead)
                {
                    fromWeapon.KillMonsterCountAdd(hitPoint, attackDamage);
                    TempDataManager.instance.KillMonster();
                }
                var afterContext = RelicContext.Capture();
                afterContext.bulletType = thisBulletType;
                afterContext.damage = damage;
                afterContext.targetPosition = hitPoint;
                afterContext.hitPosition = transform.position;
                GameEvents.Raise(RelicEventType.AfterWeaponHit, ref afterContext);
                switch (thisBulletType)
                {
                    //普通子弹伤害计算
                    case BulletType.Bullet:
                        // Only the plain Bullet type moves the generic hit effect to the bullet's
                        // own position.
                        if (hitEffect != null) //子弹结束生命周期
                            hitEffect.transform.position = transform.position;
                        break;
                    //电磁武器伤害计算

                    case BulletType.Energy:
                        break;
                    //机械武器伤害计算
                    case BulletType.Mechanical:
                        break;
                    //生化武器伤害计算
                    case BulletType.BioChamical:
                        break;
                    //爆炸武器伤害计算
                    case BulletType.Explosive:
                        break;
                }


                // Records the monster so that touch tests and retargeting skip it later.
                hittedMonsters.Add(monster);
            }


        /// <summary>
        /// The up vector is moveDir turned 90° in the XY plane, which keeps the sprite's +X along
        /// moveDir. For example, moveDir (1,0,0) gives up (0,1,0), which is the identity rotation.
        /// </summary>
        public virtual void FixRotation()
        {
            var rotateAxis = Vector3.Cross(Vector3.forward, moveDir);
            transform.rotation = Quaternion.LookRotation(Vector3.forward, rotateAxis);
        }

        /// <summary>
        /// Uses a fixed contact radius of 0.3.
        /// </summary>
        public Monster TouchedMonster()
    {
        //检测子弹碰撞范围内的敌人
        return TouchedMonster(0.3f);
    }

    /// <summary>
    /// This buffer is reused by every contact test, so no new list is made each step.
    /// </summary>
    readonly List<Collider2D> hitCandidates = new();

    //0.3f 需要修正参数，因为碰撞范围不准确
    public Monster TouchedMonster(float _radius)
    {
        if (fromWeapon && attackDamage > 0) ExplodableCorpse.HitArea(transform.position, _radius);
        hitCandidates.Clear();
        var filter = new ContactFilter2D { useTriggers = true };
        Physics2D.OverlapCircle(transform.position, Mathf.Max(0f, _radius), filter, hitCandidates);
        Monster nearest = null;
        var nearestSqrDistance = float.PositiveInfinity;
        foreach (var candidate in hitCandidates)
        {
            if (!candidate) continue;
            var monster = candidate.GetComponentInParent<Monster>();
            // Do not allow one projectile to hit the same enemy twice.
            if (!monster || monster.dead || monster.lifeCurrent <= 0 || hittedMonsters.Contains(monster)) continue;
            var sqrDistance = ((Vector2)monster.MonsterCenterPos() - (Vector2)transform.position).sqrMagnitude;
            if (sqrDistance >= nearestSqrDistance) continue;
            nearest = monster;
            nearestSqrDistance = sqrDistance;
        }
        if (nearest) targetMonster = nearest;
        return nearest;
    }




    void CheckHitGround()
    {
        // A y value below -4.2 counts as reaching the ground.
        if (transform.position.y < -4.2f) //子弹碰到地面
        {
            if(canMovingOnGround){
                // Flattens the direction but keeps its length: (3,-4) becomes (5,0). A purely
                // vertical direction becomes zero, and the bullet stops moving sideways.
                moveDir = new Vector3(moveDir.x,0).normalized * moveDir.magnitude;
            }else{
                //子弹碰到地面
                HitGroundDestroy();
            }
            
        }
    }
    /// <summary>
    /// When a relic asks for a bounce, the vertical direction is made upward, x is kept, and the
    /// bullet survives. Otherwise it is removed, and the same context is raised again as destroyed.
    /// </summary>
    public virtual void HitGroundDestroy()
    {
        var context = RelicContext.Capture();
        context.bulletType = thisBulletType;
        context.hitPosition = transform.position;
        GameEvents.Raise(RelicEventType.ProjectileGroundHit, ref context);
        if (context.bounceProjectile)
        {
            moveDir = new Vector3(moveDir.x, Mathf.Abs(moveDir.y), 0);
            return;
        }
        Disappear();
        GameEvents.Raise(RelicEventType.ProjectileGroundDestroyed, ref context);
    }

    public void FixCircleDamageRange(float _radius)
    {
        // The prefab's range sprite is hidden in favor of an attached outline.
        if (circleDamageRangeSpriteRenderer) circleDamageRangeSpriteRenderer.gameObject.SetActive(false);
        DamageRangeDisplayer.Attach(transform, "Circle damage boundary", Vector3.zero)
            .ShowCircle(_radius);
    }

    public void FixBoxDamageRange(Vector2 _size)
    {
        if (boxDamageRangeSpriteRenderer) boxDamageRangeSpriteRenderer.gameObject.SetActive(false);
        // The box is offset by half its width, so it starts at the bullet and extends along its
        // local +X.
        DamageRangeDisplayer.Attach(transform, "Box damage boundary", new Vector3(_size.x * 0.5f, 0, 0))
            .ShowBox(_size);
    }
    //爆炸
    public virtual void Explode()
    {
        //爆炸
        //检测爆炸范围内的敌人
        ExplodableCorpse.HitArea(transform.position, fromWeapon.radius);
        // Targets come from an overridable method, so subclasses can change who is caught.
        var monsters = GetExplosionTargets(transform.position, fromWeapon.radius);
        DealDamageToMonsters(monsters);
        // The plain range outline is drawn only when no explosive effect supports this weapon
        // type.
        if (!ExplosiveWeaponVfx.Supports(fromWeapon.currentWeaponType))
            DamageRangeDisplayer.NewDamageRangeDisplayer(transform.position)
                .ShowCircle(fromWeapon.radius);
        ShowExplosionVisual(fromWeapon.radius);
        var context = RelicContext.Capture();
        context.bulletType = thisBulletType;
        context.hitPosition = transform.position;
        context.targetsHit = monsters.Count;
        context.weaponId = fromWeapon.GetInstanceID();
        // Relic handlers can change the weapon's cooldown progress, and the value is written back
        // to the weapon's timer.
        context.cooldownProgress = fromWeapon.timer;
        GameEvents.Raise(RelicEventType.ProjectileExploded, ref context);
        fromWeapon.timer = context.cooldownProgress;
    }

    protected virtual List<Monster> GetExplosionTargets(Vector3 position, float range)
    {
        return MonsterManager.instance.GetMonstersInCircle(position, range);
    }

    protected virtual void ShowExplosionVisual(float effectRadius)
    {
        if (fromWeapon && ExplosiveWeaponVfx.Supports(fromWeapon.currentWeaponType))
        {
            ExplosiveWeaponVfx.Impact(this, effectRadius);
            return;
        }
        var _explosiveEffect = ExplosiveEffect.NewExplosiveEffect();
        _explosiveEffect.SetRadius(effectRadius);
        _explosiveEffect.ShowShape(0);
        _explosiveEffect.transform.position = transform.position;
    }



    //修正子弹角度
    public void FixAngle(float angle)
    {
        //修正子弹角度，使得子弹朝向目标方向
        var rotateAxis = Vector3.Cross(Vector3.forward, moveDir);
        // Subtracts the perpendicular scaled by angle and then normalizes. For example, (1,0,0)
        // with angle 0.5 becomes about (0.894,-0.447,0). The sprite rotation is left unchanged.
        moveDir = (moveDir - rotateAxis * angle).normalized;
    }

    public void Disappear()
    {
        // Pooled bullets go back to the pool, and all others are destroyed.
        if (poolObject != null)
        {
            poolObject.BackToPool(); // 如果子弹有对象池管理，则回池
        }
        else
        {
            Destroy(gameObject); // 直接销毁
        }
    }
}
