/*
 * Drives one weapon from stat setup to spawned projectiles. LoadData builds the weapon's stats
 * from DataManager values, then from relic event handlers, then from game-wide multipliers. Each
 * FixedUpdate fills a cooldown timer at the relic-adjusted attack speed. When the timer is full
 * and a target is in range (or alwaysFire is set while mining), Fire raises relic events and may
 * run a second, mirrored payload. FirePayload sends each weapon type to its spawner, and most
 * spawners call SpawnNewBullet, which takes bullets from pools or prefabs, initialises them
 * through InitBullet and spreads them out. Missiles are queued instead and launched one at a time.
 * A single mirrored attack temporarily changes shared state (targetMonster, mirroredFire,
 * relicExtraProjectiles), and that state is restored afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Outpost4.Relics;

/// <summary>
/// One component per equipped weapon. Relic systems tell weapons apart by GetInstanceID, which is
/// sent as weaponId in every relic context raised here.
/// </summary>
public class WeaponBase : MonoBehaviour
{
    #region bullets
    /// <summary>
    /// Sent with every relic event as bulletType. LoadData also uses it to pick which
    /// damage-category multiplier applies.
    /// </summary>
    public Bullet.BulletType currentBulletType = Bullet.BulletType.Bullet;
    #endregion

    #region Attack Params, some of them just only be used by special bullet
    /// <summary>
    /// Cooldown progress. A shot is ready at 1.0. FixedUpdate adds attackRate × step only while the
    /// value is at most 1, so it can overshoot by one step. Fire resets it to 0, and
    /// AfterWeaponFire handlers may then set it to some other value.
    /// </summary>
    public float timer = 0.0f;
    #endregion

    #region Targets Params
    /// <summary>
    /// Fire swaps this for the mirror target during a mirrored payload and restores it in a finally
    /// block. It can be null, in which case bullets keep their existing moveDir.
    /// </summary>
    public Monster targetMonster = null; // 目标怪物
    /// <summary>
    /// True only while a mirrored payload or a mirrored missile launch is running. InitBullet,
    /// LandMineFire, MissileFire and the CuttingLaser/Sludge branches of SpawnNewBullet read it.
    /// </summary>
    private bool mirroredFire;
    /// <summary>
    /// Set on every Fire to the weapon-to-target vector (or Vector3.right when there is no target)
    /// with x negated. Queued mirrored missiles keep using whatever value the most recent Fire left
    /// here.
    /// </summary>
    private Vector3 mirrorDirection;
    /// <summary>
    /// Snapshot taken in LoadData just before the CalculateWeaponStats relic handlers change
    /// attackDamage.
    /// </summary>
    [NonSerialized] public float damageBeforeRelicStats; // attackDamage before relic multipliers
    #endregion

    /// <summary>
    /// Chooses the spawner in FirePayload, the stat block in LoadData, and the audio folder loaded
    /// in Start.
    /// </summary>
    [SerializeField] public WeaponType currentWeaponType = WeaponType.Gun;

    [Header("Base Weapon Params")]
    [SerializeField] public float attackSpeed = 0.3f; // 攻击速度
    [SerializeField] public float attackDamage = 2f;  // 攻击力
    /// <summary>
    /// Projectile count per spawn. It is a float: SpawnNewBullet loops while i &lt; count, so 1.5
    /// produces 2 bullets, and MissileFire rounds up with CeilToInt.
    /// </summary>
    [SerializeField] public float attackCount = 1f;   // 攻击次数
    /// <summary>
    /// Compared against 2D distance (Vector2.Distance), so z is ignored. It is also the radius used
    /// for random target picks by Revolver, CuttingLaser and Sludge.
    /// </summary>
    [SerializeField] public float attackRange = 7.0f; // 攻击范围
    /// <summary>
    /// Reset to 0 in LoadData, adjusted by relic stats, then handed to each bullet after
    /// ProjectileInitialized handlers run.
    /// </summary>
    public float critChance;

    [Header("Special Weapon Params")]
    [SerializeField] public float radius = 1.0f;
    [SerializeField] public float bulletLength = 1.0f;
    [SerializeField] public float bulletWidth = 1.0f;
    /// <summary>
    /// Besides the per-type duration copied into currentWeaponDataContext, this is also how long
    /// the object returned by the fire sound is kept before Destroy.
    /// </summary>
    [SerializeField] public float lastTime = 5.0f;
    [SerializeField] public int targetCount = 1;
    /// <summary>
    /// Value bulletCountInMag is refilled to when a reload completes and when LoadData runs.
    /// </summary>
    [SerializeField] public int magazineSize = 1;
    /// <summary>
    /// Reload progress per second. A reload finishes when the accumulated value reaches 1, so 0.5
    /// means 2 seconds.
    /// </summary>
    [SerializeField] public float reloadingSpeed = 1.0f;
    /// <summary>
    /// Assigned only in the DryIceSpray branch of LoadData.
    /// </summary>
    [SerializeField] public float damageSpeed = 1.0f;
    /// <summary>
    /// Base ricochet count given to ProjectileInitialized as ricochets. Handlers may change it
    /// before it reaches bullet.reboundTime.
    /// </summary>
    public int rebound;
    /// <summary>
    /// Added to the relic extraPenetration value to give each bullet's penetrateTime.
    /// </summary>
    public int penetrateTime;
    /// <summary>
    /// Lets the weapon fire during the Mining state without needing a target or a range check.
    /// </summary>
    public bool alwaysFire;
    public float bulletSize = 0.5f;
    /// <summary>
    /// Cap on live explosive drones, checked against bulletExplosiveDroneList.Count in both Fire
    /// and CanSharedAttack.
    /// </summary>
    public int bulletMaxCount;
    public int killMonstersCount = 0; // it records all of the killed monsters,it always be added.
    public int killMonstersCountAfterMachineLEarningGot = 0; // it be reset after fightState has changed to fighting
    /// <summary>
    /// Increased on every successful Fire. While the game is in Mining, it is set back to zero on
    /// every fixed step.
    /// </summary>
    public int attackTimeInThisRound = 0;
    public int killMonstersCountThisRound = 0;
    public int attackTimeInThisRoundAfterBulletStorm = 0;
    /// <summary>
    /// One entry per missile still to launch. Each entry records whether that missile belongs to
    /// the mirrored payload, so a single barrage can mix normal and mirrored launches.
    /// </summary>
    private readonly Queue<bool> missileMirrorQueue = new Queue<bool>();
    /// <summary>
    /// Extra projectiles granted by WeaponAttackStarted handlers. The first SpawnNewBullet or
    /// MissileFire of a payload uses them and sets this to zero, so Fire puts the value back before
    /// running the mirrored payload.
    /// </summary>
    private int relicExtraProjectiles;
    /// <summary>
    /// Seconds between missile launches. A barrage of 3 missiles launches at 0, 0.14 and 0.28
    /// seconds.
    /// </summary>
    private const float MissileLaunchInterval = 0.14f;
    /// <summary>
    /// Missiles still waiting to launch. While this is above zero, Fire and CanSharedAttack refuse
    /// to start a new attack.
    /// </summary>
    private int pendingMissiles;
    /// <summary>
    /// Counts down only in Fighting, or in Mining with alwaysFire. A new missile launches only
    /// after it reaches 0.
    /// </summary>
    private float missileLaunchDelay;
    public int weaponUpgradeTime = 0;
    public int weaponUpgradeTimeAfterRiflingPolish = 0;
    public WeaponDisplayContainer weaponDisplayContainer;
    /// <summary>
    /// Loaded in Start and shared with every initialised bullet. Fire plays a random clip from it.
    /// </summary>
    public AudioClip[] fireClips;
    /// <summary>
    /// weaponDataSO very important content
    /// 1. weapon level
    /// 2. weapon name
    /// 3. weapon description
    /// 4. based weapon params
    /// 5. Evolved description 1 2 and Param
    /// </summary>
    public WeaponDataSO weaponDataSO;


    /// <summary>
    /// Taken from GameManager.waveIndex when Start runs.
    /// </summary>
    public int appearWaveIndex; // the wave index that this weapon appeared

    //when hit monsters,add damage to this field
    public double damageThisWave = 0; // damage dealt in this wave
    /// <summary>
    /// Both totals grow through DealDamageThisWave. WaveBegin clears only damageThisWave.
    /// </summary>
    public double damageTotal = 0; // all damages dealt
    /// <summary>
    /// The single persistent spikes object. SpikesFire creates it once and then only calls
    /// SetBullet on it.
    /// </summary>
    public BulletSpikes currentBulletSpikes;
    /// <summary>
    /// Created in Start. Fire and CanSharedAttack read its Count, so they depend on Start having
    /// run.
    /// </summary>
    public List<BulletExplosiveDrone> bulletExplosiveDroneList;

    // 武器每发子弹的间隔为1/attackSpeed

    public bool needReloading;
    public float reloadingTimer;
    public int bulletCountInMag;
    public bool reloading;
    /// <summary>
    /// Key that NewBullet uses to choose a pool or prefab. SpawnNewBullet and LaunchNextMissile set
    /// it just before calling NewBullet.
    /// </summary>
    public string bulletName;
    /// <summary>
    /// Replaced on every LoadData call. Its lastTime holds the duration after relic changes, while
    /// the lastTime field keeps the value before them.
    /// </summary>
    public WeaponDataContext currentWeaponDataContext;

    /// <summary>
    /// True while any copy of the sharedAmmo relic effect is active. FixedUpdate then never fires
    /// by itself, and Fire only goes ahead for the weapon named by
    /// WeaponManager.SharedAmmoFiringWeapon.
    /// </summary>
    public static bool SharedAmmoActive =>
        RelicManager.instance && RelicManager.instance.EffectCopies("sharedAmmo") > 0;

    /// <summary>
    /// Goes up once for each Fire that gets past every gate. The mirrored payload does not add a
    /// second count.
    /// </summary>
    public int AttackSerial { get; private set; }

    /// <summary>
    /// Gives CalculateAttackSpeed handlers the stored attackSpeed to adjust and clamps their result
    /// at 0. The stored field is never changed. Handlers run on every FixedUpdate and every
    /// CanSharedAttack call.
    /// </summary>
    public float EffectiveAttackSpeed()
    {
        RelicContext c = RelicContext.Capture();
        c.weaponId = GetInstanceID(); c.bulletType = currentBulletType; c.attackSpeed = attackSpeed;
        GameEvents.Raise(RelicEventType.CalculateAttackSpeed, ref c);
        return Mathf.Max(0, c.attackSpeed);
    }


    /// <summary>
    /// Readiness check without the cooldown timer. Returns false while disabled, reloading, missing
    /// weapon data, at zero speed, during a missile barrage or at the drone cap. In Mining it
    /// returns alwaysFire. Otherwise it requires an in-range target. As a side effect it re-runs
    /// GetTargetMonster, which overwrites targetMonster.
    /// </summary>
    public bool CanSharedAttack()
    {
        if (!isActiveAndEnabled || reloading || !weaponDataSO || EffectiveAttackSpeed() <= 0)
            return false;
        if (currentWeaponType == WeaponType.Missile && (pendingMissiles > 0 || missileLaunchDelay > 0))
            return false;
        if (currentWeaponType == WeaponType.ExplosiveDrone && bulletExplosiveDroneList.Count >= bulletMaxCount)
            return false;
        if (GameManager.instance.thisGameState == GameManager.GameState.Mining)
            return alwaysFire;
        GetTargetMonster();
        return targetMonster &&
               Vector2.Distance(transform.position, targetMonster.transform.position) <= attackRange;
    }

    private void Start()
    {
        // The sound folder name is the weapon type's enum name passed through
        // GameEngine.FirstCharacterLow.
        string weaponString = currentWeaponType.ToString();
        weaponString = GameEngine.FirstCharacterLow(weaponString);
        fireClips = Resources.LoadAll<AudioClip>("Audio/weapons/" + weaponString);
        appearWaveIndex = GameManager.instance.waveIndex;
        bulletExplosiveDroneList = new List<BulletExplosiveDrone>();
    }

    /// <summary>
    /// The order of these steps matters. GameOver drops the barrage and stops here. Missile
    /// countdown runs next. An active reload returns early, so nothing fires while reloading.
    /// Shared ammo returns before the timer moves. Only after all that does the timer advance and
    /// the weapon fire.
    /// </summary>
    private void FixedUpdate()
    {
        if (GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.GameOver)
        {
            ClearMissileBarrage();
            return;
        }

        // Operator precedence reads this as Fighting || (Mining && alwaysFire). In any other
        // state, queued missiles are discarded.
        if (GameManager.instance.thisGameState == GameManager.GameState.Fighting ||
            GameManager.instance.thisGameState == GameManager.GameState.Mining && alwaysFire)
        {
            missileLaunchDelay = Mathf.Max(0, missileLaunchDelay - Time.fixedDeltaTime);
            if (pendingMissiles > 0 && missileLaunchDelay <= 0)
                LaunchNextMissile();
        }
        else
        {
            ClearMissileBarrage();
        }
        if (reloading)
        {
            // Inside FixedUpdate, Time.deltaTime gives the fixed step, so with reloadingSpeed 0.5
            // and a 0.02 s step the reload takes 100 steps, or 2 seconds.
            reloadingTimer += Time.deltaTime * reloadingSpeed;
            if (reloadingTimer >= 1)
            {
                reloadingTimer = 0;
                reloading = false;
                bulletCountInMag = magazineSize;
            }
            return;
        }

        // With shared ammo the timer is frozen too, and firing is left to whatever calls Fire on
        // the designated weapon.
        if (SharedAmmoActive)
            return;

        float attackRate = EffectiveAttackSpeed();
        // The timer stops growing once it passes 1, so a weapon waiting for a target fires on the
        // first tick a target comes into range.
        if (timer <= 1.0f)
            timer += Time.deltaTime * attackRate;


        if (GameManager.instance.thisGameState == GameManager.GameState.Mining)
        {
            // 攻击总开关，挖矿阶段的武器类型
            // 目前包含：基础武器，矿车专用武器，黄金射击武器
            if (alwaysFire && timer >= 1.0f)
                Fire();

            // These per-round counters are cleared on every Mining tick, not only when the state
            // changes.
            attackTimeInThisRound = 0;
            killMonstersCountThisRound = 0;
            return;
        }

        if (GameManager.instance.thisGameState == GameManager.GameState.Fighting)
        {
            if (timer >= 1.0f)
            {
                // 如果没有目标怪物，尝试找到距离更近的目标
                if (targetMonster == null)
                    GetTargetMonster();

                if (targetMonster)
                {
                    // Out of range: the timer stays full and the weapon tries again next tick.
                    if (Vector2.Distance(transform.position, targetMonster.transform.position) > attackRange)
                        return;
                    // 如果范围内存在怪物，执行攻击
                    Fire();
                }
            }
        }
    }

    /// <summary>
    /// An AntiAirCannon prefers the closest flying monster and falls back to the closest monster of
    /// any kind. The result can be null when no monsters exist.
    /// </summary>
    public void GetTargetMonster()
    {
        if (currentWeaponType == WeaponType.AntiAirCannon)
        {
            var flyingTarget = MonsterManager.instance.GetCloestFlyingMonster(transform.position);
            if (flyingTarget != null)
            {
                targetMonster = flyingTarget;
                return;
            }
        }

        targetMonster = MonsterManager.instance.GetCloestMonster(transform.position);
    }

    // 攻击方式
    public void Fire()
    {
        // With shared ammo active, any weapon other than the designated one leaves without
        // changing state.
        if (SharedAmmoActive && (!WeaponManager.instance || WeaponManager.instance.SharedAmmoFiringWeapon != this))
            return;

        if (currentWeaponType == WeaponType.Missile)
        {
            if (pendingMissiles > 0 || missileLaunchDelay > 0)
                return;
        }

        RelicContext preFire = RelicContext.Capture();
        preFire.bulletType = currentBulletType;
        preFire.weaponId = GetInstanceID();
        // BeforeWeaponFire handlers can cancel the attack by setting preventFire. In that case the
        // timer stays full and no counters change.
        GameEvents.Raise(RelicEventType.BeforeWeaponFire, ref preFire);
        if (preFire.preventFire)
            return;

        if (weaponDataSO.thisWeaponType == WeaponType.ExplosiveDrone && bulletExplosiveDroneList.Count >= bulletMaxCount)
            return;

        // From here on the attack is committed: the cooldown resets and the serial and round
        // counters go up before anything is spawned.
        timer = 0.0f;
        AttackSerial++;
        attackTimeInThisRound++;
        RelicContext started = RelicContext.Capture();
        started.bulletType = currentBulletType;
        started.weaponId = GetInstanceID();
        GameEvents.Raise(RelicEventType.WeaponAttackStarted, ref started);
        // Stored in the field so the first spawn of the payload can use it, and kept in a local so
        // the mirrored payload can get the same amount.
        relicExtraProjectiles = started.extraProjectiles;
        int extraProjectiles = relicExtraProjectiles;
        bool mirrorThisAttack = RelicSpecialEffect.RollMirror(UnityEngine.Random.value);
        Monster originalTarget = targetMonster;
        // Example: a target centre 3 to the right of and 4 above the weapon gives (3,4,0), which
        // becomes (-3,4,0) after the x flip. With no target the result is (-1,0,0).
        mirrorDirection = originalTarget
            ? originalTarget.MonsterCenterPos() - transform.position
            : Vector3.right;
        mirrorDirection.x = -mirrorDirection.x;
        FirePayload();
        if (mirrorThisAttack)
        {
            // The mirrored payload aims at whatever MirrorTarget picks, which can be null. The
            // finally block restores the original target, clears the flag and zeroes the extras
            // even if the payload throws.
            targetMonster = MirrorTarget(transform.position, mirrorDirection);
            mirroredFire = true;
            relicExtraProjectiles = extraProjectiles;
            try { FirePayload(); }
            finally { mirroredFire = false; targetMonster = originalTarget; relicExtraProjectiles = 0; }
        }

        // 攻击时的额外效果
        switch (currentBulletType)
        {
            case Bullet.BulletType.Bullet:
                {
                    break;
                }
            case Bullet.BulletType.Energy:
                {
                    break;
                }
            case Bullet.BulletType.Mechanical:
                {
                    break;
                }
            case Bullet.BulletType.BioChamical:
                {
                    break;
                }
            case Bullet.BulletType.Explosive:
                {
                    break;
                }
        }

        // AfterWeaponFire handlers receive the fresh cooldown (0). Whatever they write back
        // becomes the timer, so setting 0.5 leaves only half a cooldown before the next shot.
        RelicContext completed = RelicContext.Capture();
        completed.bulletType = currentBulletType;
        completed.cooldownProgress = timer;
        completed.weaponId = GetInstanceID();
        GameEvents.Raise(RelicEventType.AfterWeaponFire, ref completed);
        timer = completed.cooldownProgress;

        // Refreshes the buffs panel after each attack while the lubricant relic value is positive.
        if (RelicManager.instance.lubricant > 0)
        {
            BuffsPanel.instance.CheckBuffs();
        }
        if (fireClips.Length > 0)
        {
            var clip = fireClips[UnityEngine.Random.Range(0, fireClips.Length)];
            // PlayClip's returned object is destroyed after lastTime seconds.
            Destroy(AudioManager.instance.PlayClip(clip), lastTime);
        }

        if (needReloading)
        {
            // The magazine decreases once per Fire, however many projectiles were spawned.
            // Reaching 0 starts the reload that FixedUpdate advances.
            bulletCountInMag--;
            if (bulletCountInMag <= 0)
            {
                reloading = true;
                reloadingTimer = 0;
            }
        }
    }

    /// <summary>
    /// Among live, active monsters on the same x-side as direction (a product of 0 counts), picks
    /// the one closest to origin + direction, because delta - direction is the monster's offset
    /// from that point. With direction (-3,4) from the origin, the pick is the monster nearest
    /// (-3,4). Returns null when there is no manager or no candidate.
    /// </summary>
    public static Monster MirrorTarget(Vector3 origin, Vector3 direction)
    {
        Monster result = null;
        float best = float.MaxValue;
        if (!MonsterManager.instance) return null;
        foreach (Monster monster in MonsterManager.instance.monsterList)
        {
            if (!monster || monster.dead || !monster.isActiveAndEnabled)
                continue;
            Vector3 delta = monster.MonsterCenterPos() - origin;
            if (delta.x * direction.x < 0)
                continue;
            float score = (delta - direction).sqrMagnitude;
            if (score < best)
            {
                best = score;
                result = monster;
            }
        }
        return result;
    }

    private void FirePayload()
    {
        // These types spawn nothing through Fire, though they still go through its counters, relic
        // events and sound. Types missing from the switch below also spawn nothing.
        if (currentWeaponType == WeaponType.Base || currentWeaponType == WeaponType.Mining || currentWeaponType == WeaponType.GoldRush || currentWeaponType == WeaponType.MissileDrone)
            return;

        switch (currentWeaponType)
        {
            case WeaponType.Gun: GunFire(); break;
            case WeaponType.Sniper: SniperFire(); break;
            case WeaponType.ShotGun: ShotGunFire(); break;
            case WeaponType.AntiAirCannon: AntiAitConnonFire(); break;
            case WeaponType.PlasmaGun: PlasmaGunFire(); break;
            case WeaponType.Laser: LaserFire(); break;
            case WeaponType.ElectricRing: ElectricRingFire(); break;
            case WeaponType.TeslaCoil: TeslaCoilFire(); break;
            case WeaponType.BallLightning: BallLightningFire(); break;
            case WeaponType.DistortionField: DistortionFieldFire(); break;
            case WeaponType.Gear: GearFire(); break;
            case WeaponType.FlyingDagger: FlyingDaggerFire(); break;
            case WeaponType.Boomerang: BoomerangFire(); break;
            case WeaponType.SpinningBlade: SpinningBladeFire(); break;
            case WeaponType.NitroFist: NitroFistFire(); break;
            case WeaponType.FlameThrower: FlamethrowerFire(); break;
            case WeaponType.ToxicCloud: ToxicCloudFire(); break;
            case WeaponType.AcidRain: AcidRainFire(); break;
            case WeaponType.CurseBeam: CurseBeamFire(); break;
            case WeaponType.NuclearWaste: NuclearWasteFire(); break;
            case WeaponType.Missile: MissileFire(); break;
            case WeaponType.Bomb: BombFire(); break;
            case WeaponType.Landmine: LandMineFire(); break;
            case WeaponType.ShrapnelBomb: ShrapnelBombFire(); break;
            case WeaponType.Nuke: NukeFire(); break;
            case WeaponType.GatlingGun: GatlingGunFire(); break;
            case WeaponType.MiniGun: MiniGunFire(); break;
            case WeaponType.Revolver: RevolverFire(); break;
            case WeaponType.CuttingLaser: CuttingLaserFire(); break;
            case WeaponType.ElectricJavalin: ElectrifiedJavalinFire(); break;
            case WeaponType.ChainLightning: ChainLightningFire(); break;
            case WeaponType.LightningStrike: LightningStrikeFire(); break;
            case WeaponType.Shuriken: ShurikenFire(); break;
            case WeaponType.Spikes: SpikesFire(); break;
            case WeaponType.Droplet: DropletFire(); break;
            case WeaponType.Sludge: SludgeFire(); break;
            case WeaponType.OilBarrel: OilBarrelFire(); break;
            case WeaponType.DryIceSpray: DryIceSprayFire(); break;
            case WeaponType.DetonationBeam: DetonationBeamFire(); break;
            case WeaponType.ExplosiveDrone: ExplosiveDroneFire(); break;
        }
    }

    // 具体的攻击方式，可以在这里实现
    private void GunFire()
    {
        // Like most spawners here, this only passes a bullet key to SpawnNewBullet. NewBullet maps
        // that key to a pool or to a Resources prefab.
        SpawnNewBullet("bullet");
    }

    private void MissileFire()
    {
        // Example: attackCount 2.3 plus 1 relic extra gives CeilToInt(3.3) = 4 missiles. A
        // negative total gives 0.
        int missileCount = Mathf.Max(0, Mathf.CeilToInt(attackCount + relicExtraProjectiles));
        for (int i = 0; i < missileCount; i++) missileMirrorQueue.Enqueue(mirroredFire);
        // pendingMissiles is taken from the queue count, so the mirrored call adds its missiles on
        // top of those still queued from the first payload.
        pendingMissiles = missileMirrorQueue.Count; relicExtraProjectiles = 0;
        // Only the first payload's call launches immediately. By the time the mirrored call runs,
        // the first launch has already set the 0.14 s delay, so mirrored missiles wait their turn.
        if (pendingMissiles > 0 && missileLaunchDelay <= 0) LaunchNextMissile();
    }

    private void LaunchNextMissile()
    {
        // If the stored target has died or been deactivated since the barrage was queued, a new
        // one is looked up before launching.
        bulletName = "bulletMissile"; if (!targetMonster || targetMonster.dead || !targetMonster.gameObject.activeInHierarchy) GetTargetMonster();
        bool savedMirror = mirroredFire; Monster savedTarget = targetMonster;
        // The dequeued flag decides whether this missile aims at the mirror pick from the saved
        // mirrorDirection. The saved flag and target are restored afterwards, so Fire's state is
        // unchanged.
        mirroredFire = missileMirrorQueue.Count > 0 && missileMirrorQueue.Dequeue();
        if (mirroredFire) targetMonster = MirrorTarget(transform.position, mirrorDirection);
        // Missiles skip SpawnNewBullet, so they get no spacing offsets, no relic extras and no
        // volley VFX. InitBullet chooses their target and direction.
        Bullet b = NewBullet(); if (b) { b.targetMonster = null; InitBullet(b); }
        mirroredFire = savedMirror; targetMonster = savedTarget;
        pendingMissiles--; missileLaunchDelay = MissileLaunchInterval;
    }
    /// <summary>
    /// Drops every queued launch and the spacing delay. It runs on game over, outside firing states
    /// and when the component is disabled.
    /// </summary>
    public void ClearMissileBarrage() { missileMirrorQueue.Clear(); pendingMissiles = 0; missileLaunchDelay = 0; }
    private void OnDisable() { ClearMissileBarrage(); }
    private void LaserFire()
    {
        SpawnNewBullet("bulletLaser");
    }

    private void BombFire()
    {
        SpawnNewBullet("bulletBomb");
    }
    private void SniperFire()
    {
        SpawnNewBullet("bulletSniper");
    }

    private void ShotGunFire()
    {
        SpawnNewBullet("bulletShotGun");
    }
    private void AntiAitConnonFire()
    {
        SpawnNewBullet("bulletAntiAirConnon");
    }
    private void PlasmaGunFire()
    {
        SpawnNewBullet("bulletPlasmaGun");
    }

    private void ElectricRingFire()
    {
        SpawnNewBullet("bulletElectricRing");
    }

    private void TeslaCoilFire()
    {
        SpawnNewBullet("bulletTeslaCoil");
    }
    private void BallLightningFire()
    {
        SpawnNewBullet("bulletBallLightning");
    }
    private void DistortionFieldFire()
    {
        SpawnNewBullet("bulletDistortionField");
    }
    private void GearFire()
    {
        SpawnNewBullet("bulletGear");
    }
    private void FlyingDaggerFire()
    {
        SpawnNewBullet("bulletFlyingDagger");
    }
    private void BoomerangFire()
    {
        SpawnNewBullet("bulletBoomerang");
    }

    private void SpinningBladeFire()
    {
        SpawnNewBullet("bulletSpinningBlade");
    }
    private void NitroFistFire()
    {
        SpawnNewBullet("bulletNitroFist");
    }

    private void FlamethrowerFire()
    {
        SpawnNewBullet("bulletFlamethrower");
    }
    private void ToxicCloudFire()
    {
        SpawnNewBullet("bulletToxicCloud");
    }
    private void AcidRainFire()
    {
        SpawnNewBullet("bulletAcidRain");
    }
    private void CurseBeamFire()
    {
        SpawnNewBullet("bulletCurseBeam");
    }
    private void NuclearWasteFire()
    {
        SpawnNewBullet("bulletNuclearWaste");
    }

    private void LandMineFire()
    {
        // Counts every landmine in the scene, not only this weapon's. Nothing spawns once more
        // than 10 exist, so the field tops out at 11.
        var mines = FindObjectsOfType(typeof(BulletLandmine));
        var landmines = new List<BulletLandmine>();
        foreach (var mine in mines)
            landmines.Add((BulletLandmine)mine);
        if (landmines.Count > 10) return;
        // Only the first spawned mine is moved below. Any extra mines from attackCount stay at the
        // spacing offsets SpawnNewBullet gave them.
        var landmine = SpawnNewBullet("bulletLandMine").GetComponent<BulletLandmine>();
        var newBulletPos = TheBase.instance.transform.position;
        if (landmines.Count == 0)
            newBulletPos = TheBase.instance.transform.position + new Vector3(-1, 0, 0);
        else
        {
            var leftMost = landmines[0];
            var rightMost = landmines[0];
            foreach (var mine in landmines)
            {
                if (mine.transform.position.x < leftMost.transform.position.x)
                    leftMost = mine;
                if (mine.transform.position.x > rightMost.transform.position.x)
                    rightMost = mine;
            }
            // The line grows at whichever end is closer to world x = 0. With mines at -2 and 1,
            // |-2| ≥ |1|, so the new mine goes to 1.5. With mines at -0.5 and 3, it goes to -1.0.
            // A right-side placement is never below x = 1.
            if (Mathf.Abs(leftMost.transform.position.x) >= Mathf.Abs(rightMost.transform.position.x))
            {
                newBulletPos = rightMost.transform.position + new Vector3(0.5f, 0, 0);
                if (newBulletPos.x <= 1)
                    newBulletPos.x = 1;
            }
            else
                newBulletPos = leftMost.transform.position + new Vector3(-0.5f, 0, 0);
        }
        // Reflects the position across the base's x. With the base at 0, a mine planned for 1.5
        // lands at -1.5.
        if (mirroredFire) newBulletPos.x = 2 * TheBase.instance.transform.position.x - newBulletPos.x;
        landmine.transform.position = newBulletPos;
    }
    private void ShrapnelBombFire()
    {
        SpawnNewBullet("bulletShrapnelBomb");
    }
    private void NukeFire()
    {
        SpawnNewBullet("bulletNuke");

    }

    private void GatlingGunFire()
    {
        SpawnNewBullet("bulletGatling");
    }
    private void MiniGunFire()
    {
        SpawnNewBullet("bulletMiniGun");
    }

    private void RevolverFire()
    {
        var bullet = SpawnNewBullet("bulletRevolver");
        // Only the first bullet is retargeted: it gets a random monster within attackRange,
        // replacing any mirror or main target.
        var monstersInRange = MonsterManager.instance.GetMonstersInCircle(transform.position, attackRange);
        if (monstersInRange.Count > 0)
        {
            bullet.targetMonster = monstersInRange[UnityEngine.Random.Range(0, monstersInRange.Count)];
        }
    }
    private void CuttingLaserFire()
    {
        SpawnNewBullet("bulletCuttingLaser");
    }
    private void ElectrifiedJavalinFire()
    {
        SpawnNewBullet("bulletElectrifiedJavalin");
    }
    private void ChainLightningFire()
    {
        SpawnNewBullet("bulletChainLightning");
    }
    private void LightningStrikeFire()
    {
        SpawnNewBullet("bulletLightningStrike");
    }
    private void ShurikenFire()
    {
        SpawnNewBullet("bulletShuriken");
    }
    private void DropletFire()
    {
        SpawnNewBullet("bulletDroplet");
    }
    private void SludgeFire()
    {
        SpawnNewBullet("bulletSludge");
    }
    private void OilBarrelFire()
    {
        SpawnNewBullet("bulletOilBarrel");
    }
    private void DryIceSprayFire()
    {
        SpawnNewBullet("bulletDryIceSpray");
    }
    private void DetonationBeamFire()
    {
        SpawnNewBullet("bulletDetonationBeam");
    }
    private void ExplosiveDroneFire()
    {
        // The drone is parented to the weapon, and all drones are re-spaced evenly on an upper
        // semicircle of radius 3 centred 0.5 above the base.
        var bullet = SpawnNewBullet("bulletExplosiveDrone").GetComponent<BulletExplosiveDrone>();
        bulletExplosiveDroneList.Add(bullet);
        bullet.transform.parent = transform;
        var droneCount = bulletExplosiveDroneList.Count;
        // Example: with 3 drones the step is π/4, giving angles of 45°, 90° and 135°. Positions
        // update only here, so a destroyed drone leaves a gap until the next drone is added.
        var deltaAngle = Mathf.PI / (droneCount + 1);
        for (int i = 0; i < droneCount; i++)
        {
            var forwardAngle = deltaAngle * (i + 1);
            Vector3 dir = new Vector2(Mathf.Cos(forwardAngle), Mathf.Sin(forwardAngle));
            bulletExplosiveDroneList[i].SetFloatingPos(TheBase.instance.transform.position + new Vector3(0, 0.5f, 0) + dir * 3);
        }
    }

    private void SpikesFire()
    {
        if (currentBulletSpikes == null)
        {
            currentBulletSpikes = SpawnNewBullet("bulletSpikes").gameObject.GetComponent<BulletSpikes>();
            currentBulletSpikes.transform.parent = transform;
            // Set after parenting, so this is a fixed world position, not one relative to the
            // weapon.
            currentBulletSpikes.transform.position = new Vector3(0, -3.5f, 0);
            currentBulletSpikes.fromWeapon = this;
        }
        currentBulletSpikes.SetBullet();
    }

    // 不同武器类型的基础参数在这里定义
    public void LoadData()
    {
        critChance = 0;
        bulletSize = 0.5f;
        attackCount = 1;
        currentWeaponDataContext = new WeaponDataContext();
        currentWeaponDataContext.lastTime = 5f;
        switch (currentWeaponType)
        {
            case WeaponType.Gun:
                attackDamage = DataManager.instance.gunDamageValue;
                attackSpeed = DataManager.instance.gunAttackSpeedValue;
                attackCount = DataManager.instance.gunCountValue; // 子弹数量如果获取到的是小数，那么，1*小数就是最后创建的子弹数量
                break;
            case WeaponType.Laser:
                // 配方部分
                attackDamage = DataManager.instance.laserDamageValue;
                attackSpeed = DataManager.instance.laserAttackSpeedValue;
                bulletWidth = DataManager.instance.laserWidthValue;
                break;
            case WeaponType.Sniper:
                attackDamage = DataManager.instance.sniperDamageValue;
                attackSpeed = DataManager.instance.sniperAttackSpeedValue;
                critChance = DataManager.instance.sniperCritValue;
                break;
            case WeaponType.ShotGun:
                // Within a case, a later DataManager assignment replaces an earlier literal for
                // the same field. Literals never reassigned, here attackRange, bulletLength and
                // lastTime, are the ones that stay.
                attackRange = 3;
                attackDamage = 3;
                attackSpeed = 0.5f;
                bulletLength = 3;
                bulletWidth = 1;
                lastTime = 0.4f;

                attackDamage = DataManager.instance.shotGunDamageValue;
                attackSpeed = DataManager.instance.shotGunAttackSpeedValue;
                bulletWidth = DataManager.instance.shotGunWidthValue;
                break;
            case WeaponType.AntiAirCannon:
                attackDamage = DataManager.instance.antiAirCannonDamageValue;
                attackSpeed = DataManager.instance.antiAirCannonAttackSpeedValue;
                attackCount = DataManager.instance.antiAirCannonCountValue;
                break;
            case WeaponType.PlasmaGun:
                attackSpeed = 3f;
                attackDamage = 1;
                attackDamage = DataManager.instance.plasmaGunDamageValue;
                critChance = DataManager.instance.plasmaGunCritValue;
                attackCount = DataManager.instance.plasmaGunCountValue;
                break;
            case WeaponType.ElectricRing:
                attackSpeed = 0.5f;
                radius = 6;
                lastTime = 0.5f;

                attackDamage = DataManager.instance.electricRingDamageValue;
                attackSpeed = DataManager.instance.electricRingAttackSpeedValue;
                radius = DataManager.instance.electricRingRadiusValue;
                // Ties targeting range to the ring size, so the weapon only fires at monsters the
                // ring can reach.
                attackRange = radius; // 多加这一步避免忘数改错
                break;
            case WeaponType.TeslaCoil:
                attackDamage = 8;
                attackSpeed = 0.35f;
                lastTime = 0.5f;

                attackDamage = DataManager.instance.teslaCoilDamageValue;
                attackSpeed = DataManager.instance.teslaCoilAttackSpeedValue;
                critChance = DataManager.instance.teslaCoilCritValue;
                break;
            case WeaponType.BallLightning:
                attackSpeed = 0.25f;
                lastTime = 3f;
                radius = 1f;

                attackDamage = DataManager.instance.ballLightningDamageValue;
                attackSpeed = DataManager.instance.ballLightningAttackSpeedValue;
                radius = DataManager.instance.ballLightningRadiusValue;
                break;
            case WeaponType.DistortionField:
                attackSpeed = 0.2f;

                // 配方
                attackDamage = DataManager.instance.distortionFieldDamageValue;
                radius = DataManager.instance.distortionFieldRadiusValue;
                lastTime = DataManager.instance.distortionFieldLastTimeValue;
                break;
            case WeaponType.Gear:
                rebound = 3;

                // 配方
                attackDamage = DataManager.instance.gearDamageValue;
                attackSpeed = DataManager.instance.gearAttackSpeedValue;
                critChance = DataManager.instance.gearCritValue;
                break;
            case WeaponType.FlyingDagger:
                penetrateTime = 3;

                attackDamage = DataManager.instance.flyingDaggerDamageValue;
                attackSpeed = DataManager.instance.flyingDaggerAttackSpeedValue;
                attackCount = DataManager.instance.flyingDaggerCountValue;
                break;
            case WeaponType.Boomerang:
                attackSpeed = 0.2f;
                attackDamage = 4;
                bulletSize = 0.6f;

                attackDamage = DataManager.instance.boomerangDamageValue;
                attackSpeed = DataManager.instance.boomerangAttackSpeedValue;
                critChance = DataManager.instance.boomerangCritValue;
                break;
            case WeaponType.SpinningBlade:
                attackSpeed = 0.2f;
                attackDamage = 2;

                attackDamage = DataManager.instance.spinningBladeDamageValue;
                attackSpeed = DataManager.instance.spinningBladeAttackSpeedValue;
                lastTime = DataManager.instance.spinningBladeLastTimeValue;
                radius = 0.5f;
                break;
            case WeaponType.NitroFist:
                attackSpeed = 0.5f;
                attackDamage = 5;

                attackDamage = DataManager.instance.nitroFistDamageValue;
                attackSpeed = DataManager.instance.nitroFistAttackSpeedValue;
                attackCount = DataManager.instance.nitroFistCountValue;
                break;
            case WeaponType.FlameThrower:
                bulletLength = 3;
                bulletWidth = 2;
                attackSpeed = 0.2f;
                attackDamage = 1;
                lastTime = 3;
                // Range is set from the literal bulletLength before relics adjust it, so it does
                // not follow later length changes.
                attackRange = bulletLength;

                attackDamage = DataManager.instance.flameThrowerDamageValue;
                bulletWidth = DataManager.instance.flameThrowerWidthValue;
                critChance = DataManager.instance.flameThrowerCritValue;
                break;
            case WeaponType.ToxicCloud:
                attackSpeed = 0.2f;
                attackDamage = 1;
                radius = 1;

                attackDamage = DataManager.instance.toxicCloudDamageValue;
                attackSpeed = DataManager.instance.toxicCloudAttackSpeedValue;
                radius = DataManager.instance.toxicCloudRadiusValue;
                break;
            case WeaponType.AcidRain:
                attackSpeed = 0.2f;
                attackDamage = 2;
                lastTime = 6;

                attackDamage = DataManager.instance.acidRainDamageValue;
                attackSpeed = DataManager.instance.acidRainAttackSpeedValue;
                bulletWidth = DataManager.instance.acidRainWidthValue;
                break;
            case WeaponType.CurseBeam:
                attackSpeed = 0.3f;
                attackDamage = 3;
                lastTime = 0.45f;

                attackDamage = DataManager.instance.curseBeamDamageValue;
                attackSpeed = DataManager.instance.curseBeamAttackSpeedValue;
                targetCount = (int)DataManager.instance.curseBeamTargetCountValue;
                break;
            case WeaponType.NuclearWaste:
                attackSpeed = 5f;
                attackDamage = 0.25f;

                attackDamage = DataManager.instance.nuclearWasteDamageValue;
                critChance = DataManager.instance.nuclearWasteCritValue;
                radius = DataManager.instance.nuclearWasteRadiusValue;
                break;
            case WeaponType.Missile:
                attackSpeed = 0.2f;
                attackDamage = 5;

                attackDamage = DataManager.instance.missileDamageValue;
                radius = DataManager.instance.missileRadiusValue;
                attackCount = DataManager.instance.missileCountValue;
                break;
            case WeaponType.Bomb:
                attackDamage = DataManager.instance.bombDamageValue;
                radius = DataManager.instance.bombRadiusValue;
                attackSpeed = DataManager.instance.bombAttackSpeedValue;
                break;
            case WeaponType.Landmine:
                attackSpeed = 0.35f;
                attackDamage = 4;
                radius = 2;
                attackRange = 10;

                attackDamage = DataManager.instance.landmineDamageValue;
                attackSpeed = DataManager.instance.landmineAttackSpeedValue;
                radius = DataManager.instance.landmineRadiusValue;
                break;
            case WeaponType.ShrapnelBomb:
                attackSpeed = 0.3f;
                attackDamage = 3;
                radius = 0.75f;
                attackCount = 3;

                attackDamage = DataManager.instance.shrapnelBombDamageValue;
                attackSpeed = DataManager.instance.shrapnelBombAttackSpeedValue;
                critChance = DataManager.instance.shrapnelBombCritValue;
                break;
            case WeaponType.Nuke:
                attackSpeed = 0.1f;
                attackDamage = 20;

                attackDamage = DataManager.instance.nukeDamageValue;
                radius = DataManager.instance.nukeRadiusValue;
                critChance = DataManager.instance.nukeCritValue;
                break;
            case WeaponType.GatlingGun:
                attackDamage = DataManager.instance.gatlingGunDamageValue;
                magazineSize = (int)DataManager.instance.gatlingGunMagazineSizeValue;
                critChance = DataManager.instance.gatlingGunCritValue;
                attackSpeed = 4.0f;
                break;
            case WeaponType.MiniGun:
                attackDamage = DataManager.instance.miniGunDamageValue;
                attackSpeed = DataManager.instance.miniGunAttackSpeedValue;
                attackCount = DataManager.instance.miniGunCountValue;
                break;
            case WeaponType.Revolver:
                attackDamage = DataManager.instance.revolverDamageValue;
                magazineSize = (int)DataManager.instance.revolverMagazineSizeValue;
                reloadingSpeed = DataManager.instance.revolverReloadSpeedValue;
                critChance = 0.75f;
                attackSpeed = 4.25f;
                break;
            case WeaponType.CuttingLaser:
                bulletWidth = 2f;
                bulletLength = 0.2f;
                lastTime = 0.2f;
                attackDamage = DataManager.instance.cuttingLaserDamageValue;
                attackSpeed = DataManager.instance.cuttingLaserAttackSpeedValue;
                attackCount = (int)DataManager.instance.cuttingLaserCountValue;
                break;
            case WeaponType.ElectricJavalin:
                attackDamage = DataManager.instance.electricJavalinDamageValue;
                attackSpeed = DataManager.instance.electricJavalinAttackSpeedValue;
                radius = DataManager.instance.electricJavalinRadiusValue;
                break;
            case WeaponType.ChainLightning:
                lastTime = 0.5f;
                attackDamage = DataManager.instance.chainLightningDamageValue;
                attackSpeed = DataManager.instance.chainLightningAttackSpeedValue;
                targetCount = (int)DataManager.instance.chainLightningTargetCountValue;
                break;
            case WeaponType.LightningStrike:
                bulletLength = 10f;
                attackDamage = DataManager.instance.lightningStrikeDamageValue;
                attackSpeed = DataManager.instance.lightningStrikeAttackSpeedValue;
                bulletWidth = DataManager.instance.lightningStrikeWidthValue;
                break;
            case WeaponType.Shuriken:
                attackDamage = DataManager.instance.shurikenDamageValue;
                attackSpeed = DataManager.instance.shurikenAttackSpeedValue;
                attackCount = DataManager.instance.shurikenCountValue;
                break;
            case WeaponType.Spikes:
                bulletLength = 0.2f;
                attackDamage = DataManager.instance.spikesDamageValue;
                attackSpeed = DataManager.instance.spikesAttackSpeedValue;
                bulletWidth = DataManager.instance.spikesWidthValue;
                break;
            case WeaponType.Droplet:
                lastTime = 10f;
                penetrateTime = 100;
                attackDamage = DataManager.instance.dropletDamageValue;
                attackSpeed = DataManager.instance.dropletAttackSpeedValue;
                bulletSize = DataManager.instance.dropletSizeValue;
                break;
            case WeaponType.Sludge:
                attackDamage = DataManager.instance.sludgeDamageValue;
                attackSpeed = DataManager.instance.sludgeAttackSpeedValue;
                attackCount = (int)DataManager.instance.sludgeTargetCountValue;
                break;
            case WeaponType.OilBarrel:
                bulletLength = 0.5f;
                attackDamage = DataManager.instance.oilBarrelDamageValue;
                attackSpeed = DataManager.instance.oilBarrelAttackSpeedValue;
                bulletWidth = DataManager.instance.oilBarrelWidthValue;
                break;
            case WeaponType.DryIceSpray:
                bulletLength = 4f;
                lastTime = 3.0f;
                attackSpeed = 0.2f;
                attackRange = 4f;
                attackDamage = DataManager.instance.dryIceSprayDamageValue;
                bulletWidth = DataManager.instance.dryIceSprayWidthValue;
                damageSpeed = DataManager.instance.dryIceSprayColdSpeedValue;
                break;
            case WeaponType.DetonationBeam:
                attackDamage = DataManager.instance.detonationBeamDamageValue;
                attackSpeed = DataManager.instance.detonationBeamAttackSpeedValue;
                radius = DataManager.instance.detonationBeamRadiusValue;
                break;
            case WeaponType.ExplosiveDrone:
                attackSpeed = 0.35f;
                attackRange = 4;

                attackDamage = DataManager.instance.explosiveDroneDamageValue;
                radius = DataManager.instance.explosiveDroneRadiusValue;
                bulletMaxCount = (int)DataManager.instance.explosiveDroneCountValue;
                break;
            default: break;
        }
        currentWeaponDataContext.lastTime = lastTime; // DamageSpeed初始数据保持和lastTime一致
        // Loading data also fills the magazine completely, cancelling any partial usage.
        bulletCountInMag = magazineSize;

        damageBeforeRelicStats = attackDamage;
        var relicStats = RelicContext.Capture();
        relicStats.bulletType = currentBulletType;
        relicStats.radius = radius;
        relicStats.critChance = critChance;
        relicStats.attackSpeed = attackSpeed;
        relicStats.damage = attackDamage;
        // Duration changes from relics go into currentWeaponDataContext.lastTime only. The
        // lastTime field keeps its value from before the relics.
        relicStats.duration = currentWeaponDataContext.lastTime;
        GameEvents.Raise(RelicEventType.CalculateWeaponStats, ref relicStats);
        radius = relicStats.radius;
        critChance = relicStats.critChance;
        attackSpeed = relicStats.attackSpeed;
        attackDamage = relicStats.damage;
        currentWeaponDataContext.lastTime = relicStats.duration;

        switch (currentBulletType)
        {
            case Bullet.BulletType.Bullet:
                {
                    break;
                }
            case Bullet.BulletType.Energy:
                {
                    break;
                }
            case Bullet.BulletType.Mechanical:
                {
                    break;
                }
            case Bullet.BulletType.BioChamical:
                {
                    break;
                }
            case Bullet.BulletType.Explosive:
                {
                    break;
                }
        }

        var startArgs = RelicContext.Capture();
        // The length event is keyed on weaponDataSO.thisWeaponType, not on currentWeaponType.
        startArgs.weaponType = weaponDataSO.thisWeaponType;
        startArgs.bulletLength = bulletLength;
        GameEvents.Raise(RelicEventType.CalculateWeaponLength, ref startArgs);
        bulletLength = startArgs.bulletLength;
        //本大章节的攻击速度和伤害倍率设置
        attackSpeed *= 1 + GameFileManager.instance.allWeaponAdditionalAttackSpeed;
        // The multipliers compound. Example: base 10 with allType 0.2, a Bullet-type 0.1 and rare
        // 0.5 gives 10 × 1.2 × 1.1 × 1.5 = 19.8. One speedForDamage doubling makes it 39.6, one
        // goldForDamage tripling 118.8, and commander level 10 in a non-endless level ×1.5 gives
        // 178.2.
        attackDamage *= (1 + GameFileManager.instance.allTypeDamageMultiplier);

        //射击方式
        switch (currentBulletType)
        {
            case Bullet.BulletType.Bullet:
                {
                    attackDamage *= (1 + GameFileManager.instance.bulletTypeDamageMultiplier);
                    break;
                }
            case Bullet.BulletType.Energy:
                {
                    attackDamage *= (1 + GameFileManager.instance.energyTypeDamageMultiplier);
                    break;
                }
            case Bullet.BulletType.Mechanical:
                {
                    attackDamage *= (1 + GameFileManager.instance.mechanicalTypeDamageMultiplier);
                    break;
                }
            case Bullet.BulletType.BioChamical:
                {
                    attackDamage *= (1 + GameFileManager.instance.biochamicalTypeDamageMultiplier);
                    break;
                }
            case Bullet.BulletType.Explosive:
                {
                    attackDamage *= (1 + GameFileManager.instance.explosiveTypeDamageMultiplier);
                    break;
                }
        }

        //稀有度
        switch (weaponDataSO.weaponLevel)
        {
            // Rarity levels 0 to 4 each have their own multiplier. Any other level value gets
            // none.
            case 0:
                attackDamage *= (1 + GameFileManager.instance.normalWeaponAdditionalDamageMultiplier);
                break;
            case 1:
                attackDamage *= (1 + GameFileManager.instance.rareWeaponAdditionalDamageMultiplier);
                break;
            case 2:
                attackDamage *= (1 + GameFileManager.instance.advancedWeaponAdditionalDamageMultiplier);
                break;
            case 3:
                attackDamage *= (1 + GameFileManager.instance.topWeaponAdditionalDamageMultiplier);
                break;
            case 4:
                attackDamage *= (1 + GameFileManager.instance.mythWeaponAdditionalDamageMultiplier);
                break;

        }

        //倍率系统计算
        for (int i = 0; i < GameFileManager.instance.speedForDamageTime; i++)
        {
            attackDamage *= 2;
        }
        for (int i = 0; i < GameFileManager.instance.goldForDamageTime; i++)
        {
            attackDamage *= 3;
        }

        // A debug flag that multiplies projectile count by 10 after every other count change.
        if (DebugManager.instance.tenTimesBullet)
        {
            attackCount = attackCount * 10;
        }

        if (GameManager.instance.currentPlanetDataSO.endlessLevel == false)
        {
            attackDamage *= 1 + (CommanderLevelManager.instance.commanderLevel * 0.05f);
            // Each commander level adds 5% damage and 2% attack speed. Level 10 gives ×1.5 and
            // ×1.2. Endless levels skip this bonus.
            attackSpeed *= 1 + (CommanderLevelManager.instance.commanderLevel * 0.02f);
        }


        var weaponMulti = GameManager.instance.currentPlanetDataSO.weaponFireSpeedMultiplier;
        // The planet multiplier only speeds weapons up. Values of 1 or less are ignored.
        if (weaponMulti > 1)
        {
            attackSpeed *= weaponMulti;
        }
    }

    // 生成新的子弹
    public Bullet SpawnNewBullet(string _string)
    {
        bulletName = _string;
        float attackTime = attackCount;
        attackTime += relicExtraProjectiles;
        relicExtraProjectiles = 0;
        List<Bullet> aliveBulletList = new List<Bullet>();
        // The float count with i < count rounds up: 2.5 spawns 3. A null from an empty pool is
        // skipped, so fewer bullets than requested can come back.
        for (int i = 0; i < attackTime; i++)
        {
            Bullet bullet = NewBullet();
            if (bullet)
            {
                InitBullet(bullet);
                aliveBulletList.Add(bullet);
            }
        }

        if (aliveBulletList.Count <= 0)
            return null;

        for (int i = 0; i < aliveBulletList.Count; i++)
        {
            // Bullets are spread along the line perpendicular to the first bullet's moveDir, 0.25
            // apart and centred. With 3 bullets the offsets are -0.25, 0 and +0.25.
            var dir = Vector3.Cross(aliveBulletList[0].moveDir, Vector3.forward);
            var offsetOriginPos = -dir * (aliveBulletList.Count - 1) * 0.5f * 0.25f;
            aliveBulletList[i].transform.position += offsetOriginPos + dir * i * 0.25f;
        }

        if (weaponDataSO.thisWeaponType == WeaponType.Shuriken)
        {
            const float angleDelta = 0.15f;
            // The fan is centred on the aim: with 3 shuriken the values given to FixAngle are
            // -0.15, 0 and +0.15.
            var totalAngleOffSet = -(aliveBulletList.Count - 1) * 0.5f * angleDelta;
            for (int i = 0; i < aliveBulletList.Count; i++)
            {
                aliveBulletList[i].FixAngle(totalAngleOffSet + angleDelta * i);
            }
        }

        if (weaponDataSO.thisWeaponType == WeaponType.CuttingLaser)
        {
            var monsterInRange = MonsterManager.instance.GetMonstersInCircle(transform.position, attackRange);
            if (monsterInRange.Count > 0)
                foreach (var bullet in aliveBulletList)
                    bullet.targetMonster = mirroredFire ? targetMonster : monsterInRange[Random.Range(0, monsterInRange.Count)];
            if (targetMonster)
                aliveBulletList[0].targetMonster = targetMonster;
        }

        if (weaponDataSO.thisWeaponType == WeaponType.Sludge)
        {
            if (targetMonster)
                aliveBulletList[0].targetMonster = targetMonster;
            var monsterInRange = MonsterManager.instance.GetMonstersInCircle(transform.position, attackRange);
            if (monsterInRange.Count > 0)
                // 随机选取攻击范围内的非目标怪物作为一个技能目标
                foreach (var bullet in aliveBulletList)
                {
                    // The first bullet and every mirrored bullet keep the current target. The
                    // others take random picks from every monster in range, which can include the
                    // target itself. Each re-aimed bullet's moveDir points straight at its pick.
                    bullet.targetMonster = mirroredFire || (targetMonster && bullet == aliveBulletList[0]) ? targetMonster : monsterInRange[Random.Range(0, monsterInRange.Count)];
                    if (bullet.targetMonster)
                        bullet.moveDir = (bullet.targetMonster.MonsterCenterPos() - bullet.transform.position).normalized;
                }
        }

        // Checks the bullet type stored in weaponDataSO, not currentBulletType, and hides the
        // range indicator sprites for biochemical shots.
        if (weaponDataSO.thisBulletType == Bullet.BulletType.BioChamical)
        {
            foreach (var bullet in aliveBulletList)
            {
                if (bullet.circleDamageRangeSpriteRenderer)
                    bullet.circleDamageRangeSpriteRenderer.enabled = false;
                if (bullet.boxDamageRangeSpriteRenderer)
                    bullet.boxDamageRangeSpriteRenderer.enabled = false;
            }
        }

        // The whole volley goes to each VFX family, ballistic, mechanical, bio and explosive.
        BallisticVfx.Volley(aliveBulletList, this);
        MechanicalVfx.Volley(aliveBulletList, this);
        BioWeaponVfx.Volley(aliveBulletList, this);
        ExplosiveWeaponVfx.Volley(aliveBulletList, this);
        // The first bullet is returned so callers such as LandMineFire, RevolverFire,
        // ExplosiveDroneFire and SpikesFire can adjust it.
        return aliveBulletList[0];
    }

    // 垃圾桶实现
    public Bullet NewBullet()
    {
        // The listed keys come from pools and return null when GetFromPool finds nothing. Any
        // other key creates a fresh instance from Resources "Prefab/bullet/" plus the key,
        // parented to the weapon. Pooled bullets are not re-parented.
        if (bulletName == "bullet")
        {
            return GetFromPool(GameObjectPoolManager.instance.bulletPool);
        }
        else if (bulletName == "bulletAntiAirConnon")
        {
            return GetFromPool(GameObjectPoolManager.instance.antiAirBulletPool);
        }
        switch (bulletName)
        {
            case "bulletPlasmaGun":
                return GetFromPool(GameObjectPoolManager.instance.plasmaBulletPool);
            case "bulletGear":
                return GetFromPool(GameObjectPoolManager.instance.gearBulletPool);
            case "bulletFlyingDagger":
                return GetFromPool(GameObjectPoolManager.instance.flyingDaggerBulletPool);
            case "bulletBoomerang":
                return GetFromPool(GameObjectPoolManager.instance.boomerangBulletPool);
            case "bulletNitroFist":
                return GetFromPool(GameObjectPoolManager.instance.nitroFistBulletPool);
            case "bulletNuclearWaste":
                return GetFromPool(GameObjectPoolManager.instance.nuclearWasteBulletPool);
            case "bulletMissile":
                return GetFromPool(GameObjectPoolManager.instance.missileBulletPool);
            case "bulletMiniGun":
                return GetFromPool(GameObjectPoolManager.instance.miniGunBulletPool);
            case "bulletCuttingLaser":
                return GetFromPool(GameObjectPoolManager.instance.cuttingLaserBulletPool);
            case "bulletShuriken":
                return GetFromPool(GameObjectPoolManager.instance.shurikenBulletPool);
            case "bulletSludge":
                return GetFromPool(GameObjectPoolManager.instance.sludgeBulletPool);
        }

        Bullet newBullet = Instantiate(Resources.Load<Bullet>("Prefab/bullet/" + bulletName));
        newBullet.transform.parent = transform;
        return newBullet;
    }

    private Bullet GetFromPool(List<GameObject> objList)
    {
        // Turns the pooled GameObject into its Bullet component, or null when the pool gives
        // nothing back.
        var target = GameObjectPoolManager.instance.GetFromPool(objList);
        if (target)
            return target.GetComponent<Bullet>();
        else
            return null;
    }

    /// <summary>
    /// Places the bullet at the weapon, gives it base damage and clears its target. Mirrored
    /// bullets get a direction first, then relic projectile rules are applied, then a live target
    /// overrides the direction. With no target and no mirror, the bullet keeps whatever moveDir it
    /// already had.
    /// </summary>
    public void InitBullet(Bullet bullet)
    {
        bullet.transform.position = transform.position; // 武器和子弹的初始位置
        bullet.attackDamage = attackDamage;
        bullet.fromWeapon = this;
        bullet.targetMonster = null;
        if (mirroredFire)
        {
            // Mirrored shots never aim downward: a mirror direction of (-3,-2) becomes (-1,0)
            // after the y clamp and normalising.
            bullet.moveDir = new Vector3(mirrorDirection.x, Mathf.Max(0, mirrorDirection.y), 0).normalized;
        }

        RelicContext projectileRules = RelicContext.Capture();
        projectileRules.bulletType = currentBulletType;
        projectileRules.ricochets = rebound;
        projectileRules.weaponId = GetInstanceID();
        projectileRules.critChance = critChance;
        projectileRules.damage = attackDamage;
        // ProjectileInitialized handlers may change ricochets, damage, crit chance, extra
        // penetration and infinite penetration. The results are copied onto this bullet only.
        GameEvents.Raise(RelicEventType.ProjectileInitialized, ref projectileRules);
        bullet.reboundTime = projectileRules.ricochets;
        bullet.attackDamage = projectileRules.damage;
        bullet.infinitePenetration = projectileRules.infinitePenetration;
        bullet.penetrateTime = penetrateTime + projectileRules.extraPenetration;
        bullet.critChance = projectileRules.critChance;

        bullet.fireClips = fireClips;
        if (targetMonster)
        {
            bullet.targetMonster = targetMonster;
            var dir = (targetMonster.MonsterCenterPos() - transform.position).normalized;
            // Downward aim is flattened to horizontal. A direction of (0.6,-0.8) becomes (1,0), so
            // bullets never head below the weapon.
            if (dir.y < 0)
                dir = new Vector3(dir.x, 0f).normalized;
            bullet.moveDir = dir;
            bullet.FixRotation();
        }
    }


    // 击杀怪物计数
    public void KillMonsterCountAdd(Vector3 hitPosition, float weaponDamage)
    {
        // Lifetime kills, the WeaponKilledMonster relic event with hit position and damage, the
        // per-round count and a buffs refresh all happen on every reported kill.
        killMonstersCount++;
        RelicContext killed = RelicContext.Capture();
        killed.weaponId = GetInstanceID();
        killed.bulletType = currentBulletType;
        killed.hitPosition = hitPosition;
        killed.damage = weaponDamage;
        GameEvents.Raise(RelicEventType.WeaponKilledMonster, ref killed);
        killMonstersCountThisRound++;
        BuffsPanel.instance.CheckBuffs();
    }


    public void WeaponUpgrade()
    {
        // Increases the upgrade count and lets relic handlers react through WeaponUpgraded. Stats
        // are not recalculated here.
        weaponUpgradeTime++;
        RelicContext upgraded = RelicContext.Capture();
        upgraded.weaponId = GetInstanceID(); upgraded.bulletType = currentBulletType;
        GameEvents.Raise(RelicEventType.WeaponUpgraded, ref upgraded);
    }

    public void DealDamageThisWave(double _damageValue)
    {
        // The same amount goes to both the per-wave total and the lifetime total.
        damageThisWave += _damageValue;
        damageTotal += _damageValue;
    }

    public void WaveBegin()
    {
        damageThisWave = 0;
    }

    public void WaveOver()
    {
        // Every weapon reloads after a wave, whether needReloading is set or not. reloadingTimer
        // is not reset here, so any earlier progress counts, and FixedUpdate refills the magazine
        // at 1.
        reloading = true;
    }

    public void DroneDestroyed(BulletExplosiveDrone drone)
    {
        // Removing a drone lowers the count checked against bulletMaxCount, which lets a new drone
        // spawn. Drones not in the list are ignored.
        if (bulletExplosiveDroneList.Contains(drone))
            bulletExplosiveDroneList.Remove(drone);
    }
}
