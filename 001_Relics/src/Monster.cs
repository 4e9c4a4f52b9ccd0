/*
 * Drives one enemy from spawn to death. Start loads the level stats, scales the sprite and adds a
 * MonsterStateLogic. FixedUpdate then moves the monster toward TheBase unless an energy barrier,
 * scarecrow or nut wall claims it first, and switches it to Attacking once it is in range. Damage
 * arrives through Hitted, where relic events can rewrite the remaining life before Dead reports
 * the kill, spawns a corpse and may drop ore. monsterLogicSpeed is rebuilt from
 * MonsterStateLogic's status flags and scales both movement and the animator. The ground line y =
 * -3.5 is shared by spawning, walker gravity and the under-ground push.
 */
using System;
using System.Collections.Generic;
using Outpost4.Relics;
using UnityEngine;

public class Monster : MonoBehaviour
{
    public enum MonsterState
    {
        Walking,
        Attacking
    }
    /// <summary>
    /// Movement runs only in Walking. CheckEnterAttacnRange is the only place in this class that
    /// sets Attacking, and nothing here sets it back.
    /// </summary>
    public MonsterState thisMonsterState;
    public enum MonsterType
    {
        Walker,
        Flying
    }

    public GameObject monsterRoot;
    public MonsterType thisMonsterType;
    public float attackTimer;
    /// <summary>
    /// Set to lifeMax in Start after LoadMonsterData. Hitted clamps it at 0 before the relic health
    /// event runs.
    /// </summary>
    public float lifeCurrent = 0;
    public float lifeMax;
    public float walkingSpeed = 1;
    public float attackSpeed = 0.5f;
    public float attackDamage = 1;
    public float attackRange = 0.75f;
    /// <summary>
    /// LoadMonsterData picks the levelDatas entry with level % 3 and multiplies life by 1000 for
    /// each full step of 3. Set it through SetMonsterLevel before Start runs.
    /// </summary>
    public int level = 0;
    public List<MonsterLevelData> levelDatas;
    public SpriteRenderer monsterSprite;
    public bool spriteLookRight = false;
    public Dictionary<WeaponBase, int> hittedByWeaponAndTimesAfterFrature = new Dictionary<WeaponBase, int>();
    public Vector2 FlightHeading => flyingMotion.Heading;
    readonly FlyingFlockMotion flyingMotion = new FlyingFlockMotion();
    public Vector3 centerPosOffset;

    [HideInInspector]
    public float monsterLogicSpeed = 1;
    public MonsterStateLogic monsterStateLogic;
    public Animator animator;
    public bool dead = false;
    public NutWall nutTarget;
    public bool attackingNut = false;
    public ScarecrowDecoy scarecrowTarget;
    public bool attackingScarecrow = false;
    public bool relicLevitating = false;
    public bool attackingEnergyBarrier = false;
    public EnergyBarrier energyBarrierTarget;
    public List<Monster> neighborBuffer = new List<Monster>();
    public float detectRadius = 1f;
    public bool onGround = false;
    public Monster monsterPrefab;
    /// <summary>
    /// Number of extra copies Split creates in Start. Copies get 0, so they never split again.
    /// </summary>
    public int splitCount = 0;

    public enum SortType
    {
        Line,
        Circle,
        Group
    }
    public SortType thisSortType;
    public int hittedTime = 0;

    public Monster self;
    public int frameIndex = 0;
    public MonsterLifeSlider thisMonsterLifeSlider;

    public GameManager gm;
    void Awake()
    {
        self = this;
        // Replaces any inspector value of detectRadius.
        detectRadius = 0.75f;
    }

    readonly GroundWalkMotion groundMotion = new GroundWalkMotion();
    readonly FlyingVisualMotion flightVisual = new FlyingVisualMotion();

    // Start is called before the first frame update
    void Start()
    {
        // Replaces the inspector value. CheckEnterAttacnRange passes this value to the animator.
        attackSpeed = 0.4f;

        // Must run before the scaling below, because it assigns the sprite whose height is
        // measured there.
        LoadMonsterData();

        lifeCurrent = lifeMax;

        gameObject.AddComponent<MonsterStateLogic>();
        monsterStateLogic = GetComponent<MonsterStateLogic>();
        monsterStateLogic.monsterSpriteRenderer = monsterSprite;
        monsterStateLogic.monster = this;
        animator = GetComponent<Animator>();

        float spriteHeight = monsterSprite.sprite.textureRect.size.y;
        float radiusScaleFactor = GetComponent<CircleCollider2D>().radius / 0.3f;
        // Scale is inversely proportional to the sprite's texture height, grows 15% per level and
        // follows the collider radius relative to 0.3. For example, height 100, level 2 and radius
        // 0.3 give 2 × 1.3 × 1 = 2.6.
        monsterRoot.transform.localScale = Vector3.one * (200f / spriteHeight) * (1f + 0.15f * level) * radiusScaleFactor;

        if (splitCount > 0)
        {
            // Runs after this monster is scaled, so the copies are laid out around its current
            // position.
            Split();
        }

        gm = GameManager.instance;
        if (TrainingRange.IsActive) TrainingRange.ConfigureTarget(this);
        groundMotion.Initialize(this);
        flightVisual.Initialize(this);
    }

    void LateUpdate()
    {
        groundMotion.Tick(this);
        flightVisual.Tick(this);
    }

    void FixedUpdate()
    {
        // A levitating monster, or any monster while the training range is active, gets no
        // movement, ground or speed update.
        if (TrainingRange.IsActive || relicLevitating) return;

        // Speed and ground corrections update only within 10 units of the base. Monsters farther
        // out keep their last monsterLogicSpeed.
        if (InRange())
        {
            if (gm.thisGamePlayingState == GameManager.GamePlayingState.GameOver)
                return;
            SetMonsterLogicSpeed();
            CheckIfUnderGround();
            CheckUnderGround();
        }

        // Each handler that returns true ends this step. Because of the call order, a barrier
        // takes precedence over a scarecrow, and a scarecrow over a nut wall.
        if (EnergyBarrier.Handle(this)) return;
        if (ScarecrowDecoy.Handle(this)) return;
        if (NutWall.HandleGroundMonster(this)) return;

        switch (thisMonsterState)
        {
            case MonsterState.Walking:
                MovingLogic();
                break;
            case MonsterState.Attacking:
                break;
            default:
                break;
        }
    }

    public void SetMonsterLogicSpeed()
    {
        // Later checks override earlier ones, so freeze and stun (0.1) beat hit (0.45), which
        // beats slow (0.33). A monster that is both slowed and hit moves at 0.45.
        monsterLogicSpeed = 1;

        if (monsterStateLogic.slowed)
        {
            monsterLogicSpeed = 0.33f;
        }

        if (monsterStateLogic.hitted)
        {
            monsterLogicSpeed = 0.45f;
        }

        if (monsterStateLogic.stuned)
        {
            monsterLogicSpeed = 0.1f;
        }

        if (monsterStateLogic.freezed)
        {
            monsterLogicSpeed = 0.1f;
        }

        animator.speed = monsterLogicSpeed;
    }

    public void CheckIfUnderGround()
    {
        if (thisMonsterType == MonsterType.Walker)
        {
            // Walkers above the ground line fall at one unit per second. Anything at or below it
            // is snapped to y = -3.5 and marked grounded.
            if (transform.position.y > -3.5f)
            {
                onGround = false;
                transform.position += Vector3.up * -1 * Time.deltaTime;
            }
            else
            {
                onGround = true;

                if (transform.position.y < -3.5f)
                {
                    transform.position = new Vector3(transform.position.x, -3.5f, 0f);
                }
            }
        }
    }

    void LoadMonsterData()
    {
        // level % 3 chooses the stat set, so levelDatas needs an entry at each index that can be
        // reached. For example, level 4 uses entry 1.
        MonsterLevelData currentMonsterLevelData = levelDatas[level % 3];
        lifeMax = currentMonsterLevelData.life;
        walkingSpeed = currentMonsterLevelData.moveSpeed;
        monsterSprite.sprite = currentMonsterLevelData.sprite;
        attackDamage = currentMonsterLevelData.attackDamage;
        spriteLookRight = currentMonsterLevelData.spriteLookRight;

        // Each completed block of three levels multiplies life by 1000. Level 4 gives ×1000 and
        // level 7 gives ×1,000,000.
        int jumpIndex = level / 3;

        if (jumpIndex > 0)
        {
            for (int i = 0; i < jumpIndex; i++)
            {
                lifeMax = lifeMax * 1000f;
            }
        }

        // Endless scaling is split around the global and planet multipliers. The late-base
        // adjustments run first; the wave life multiplier, speed factor and opening-wave ramps run
        // after them.
        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            lifeMax = LevelDataSO.LateBaseHealth(lifeMax, levelDatas[0].life, level, GameManager.instance.waveIndex);
            walkingSpeed = LevelDataSO.LateBaseSpeed(walkingSpeed, GameManager.instance.waveIndex);
        }

        lifeMax = lifeMax * GameManager.instance.monsterHealthMultiplier;
        walkingSpeed = walkingSpeed * GameManager.instance.monsterSpeedMultiplier;

        if (GameManager.instance.currentPlanetDataSO.monsterLifeMultiplier != 1)
        {
            lifeMax = lifeMax * GameManager.instance.currentPlanetDataSO.monsterLifeMultiplier;
        }

        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            float wMul = GameManager.instance.currentPlanetDataSO.GetLifeMultiplierWithWaveIndex(GameManager.instance.waveIndex);
            lifeMax = lifeMax * wMul;
            walkingSpeed *= 1.25f * LevelDataSO.GetEndlessLateSpeedFactor(GameManager.instance.waveIndex);
            int wave = GameManager.instance.waveIndex;
            lifeMax *= OpeningWaveFactor(wave, 0.50f, 0.80f);
            attackDamage *= OpeningWaveFactor(wave, 0.45f, 0.80f);
            walkingSpeed *= OpeningWaveFactor(wave, 0.80f, 0.95f);
        }
    }

    // Ramps only the first five waves of Endless: linear from firstWave at wave 1 to fifthWave at wave 5; all other waves are unchanged.
    static float OpeningWaveFactor(int wave, float firstWave, float fifthWave)
    {
        if (wave < 1 || wave > 5) return 1f;
        // For example, wave 3 with 0.50 and 0.80 gives 0.50 + 0.30 × 2 / 4 = 0.65.
        return firstWave + (fifthWave - firstWave) * (wave - 1) / 4f;
    }

    public void WalkingToPos(Vector3 pos)
    {
        if (pos.x > transform.position.x)
        {
            // A yaw of 180 mirrors the sprite. spriteLookRight swaps the two angles to match which
            // way the art faces.
            monsterRoot.transform.rotation = Quaternion.Euler(0, spriteLookRight ? 180 : 0, 0);
        }
        else
        {
            monsterRoot.transform.rotation = Quaternion.Euler(0, spriteLookRight ? 0 : 180, 0);
        }

        Vector3 dir = Vector3.right;

        // Walkers move only horizontally toward the target x, while fliers take their direction
        // from flyingMotion. Both cover walkingSpeed × monsterLogicSpeed units per second.
        if (thisMonsterType == MonsterType.Walker)
        {
            if (pos.x > transform.position.x)
            {
                dir = Vector3.right;
            }
            else
            {
                dir = Vector3.left;
            }
        }
        else if (thisMonsterType == MonsterType.Flying)
        {
            dir = flyingMotion.Direction(this, pos, Time.deltaTime);
        }

        transform.position += dir * Time.deltaTime * walkingSpeed * monsterLogicSpeed;
    }

    public virtual void AttackPoint()
    {
        if (GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.GameOver) return;

        MeleeAttackPoint();
    }

    public void GetBeginPos()
    {
        float currentDistance = 10;
        float eachIndexDistance = 0.25f;

        switch (thisMonsterType)
        {
            case MonsterType.Walker:
                eachIndexDistance = 0.25f;
                break;
            case MonsterType.Flying:
                eachIndexDistance = 0.10f;
                break;
        }

        // Spawn distance grows with the monster count modulo 20, so simultaneous spawns spread
        // out. With 23 monsters, a walker starts at 10 + 3 × 0.25 = 10.75.
        currentDistance = currentDistance + ((MonsterManager.instance.monsterList.Count) % 20) * eachIndexDistance;

        switch (thisMonsterType)
        {
            case MonsterType.Walker:
                Vector3 targetPos0 = new Vector3(currentDistance, -3.5f, 0f);

                // Walkers start on the ground line, on a random side of x = 0.
                if (UnityEngine.Random.value < 0.5f)
                {
                    targetPos0 = new Vector3(-1 * currentDistance, -3.5f, 0f);
                }

                transform.position = targetPos0;
                break;
            case MonsterType.Flying:
                // Fliers start at 45° or 135° above the ground line, jittered by up to ±0.1π
                // (18°).
                float randomStart = 45 * Mathf.Deg2Rad;
                if (UnityEngine.Random.value < 0.5f)
                {
                    randomStart = 135 * Mathf.Deg2Rad;
                }
                randomStart += UnityEngine.Random.Range(-0.1f, 0.1f) * Mathf.PI;

                Vector3 targetPos1 = new Vector3(Mathf.Cos(randomStart), Mathf.Sin(randomStart), 0f) * currentDistance;

                transform.position = targetPos1 + new Vector3(0f, -3.5f, 0f);
                break;
        }
    }

    public void SetMonsterLevel(int _level)
    {
        level = _level;
    }

    public void Hitted(float damage)
    {
        Hitted(damage, false);
    }

    public void Hitted(float damage, bool critDamage)
    {
        if (GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.GameOver)
            return;

        // Debug overrides are checked before the dead check. With monsterOneHitDead the damage
        // becomes lifeMax, and the recycle bonus still multiplies it afterward.
        if (DebugManager.instance.monsterCantHurt)
            return;

        if (DebugManager.instance.monsterOneHitDead)
        {
            damage = lifeMax;
        }

        // Hits after life reaches 0 are ignored, so a dying monster is not reported or killed
        // twice through here.
        if (lifeCurrent <= 0)
            return;

        if (TempDataManager.instance)
        {
            // The bonus is added to 1, so a bonus of 0.2 turns 50 damage into 60.
            damage = damage * (1 + TempDataManager.instance.recycleDamageBonus);
        }

        float lifeBeforeHit = lifeCurrent;
        lifeCurrent = lifeCurrent - damage;
        if (lifeCurrent < 0)
            lifeCurrent = 0;

        if (!thisMonsterLifeSlider)
        {
            thisMonsterLifeSlider = MonsterLifeSlider.NewMonsterLifeSlider();
            thisMonsterLifeSlider.SetMonster(this);
        }

        hittedTime++;

        // The relic event receives the clamped life by ref, and the targetHealth it leaves becomes
        // the new life.
        Outpost4.Relics.RelicContext relicContext = Outpost4.Relics.RelicContext.Capture();
        relicContext.targetHealth = lifeCurrent;
        relicContext.targetMaxHealth = lifeMax;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.AfterMonsterHealthDamage, ref relicContext);
        lifeCurrent = relicContext.targetHealth;
        if (relicContext.headshotVisual)
        {
            CombatRelicVisual.Play(transform.position + Vector3.up * 0.55f, CombatRelicVisual.Style.Headshot);
        }

        // Reports only the life actually removed, not the overkill. For example, 30 life hit for
        // 50 reports 30.
        WaveReportFlow.Damage(Mathf.Max(0f, lifeBeforeHit - Mathf.Max(0f, lifeCurrent)));

        if (lifeCurrent <= 0)
        {
            // Dead runs before the damage text is shown. Unity defers the Destroy inside Dead to
            // the end of the frame, so the rest of this method still runs.
            Dead();
        }

        // Shows the damage after the recycle bonus but before any relic change. The thresholds are
        // strict, so 1000 shows "1000", 2500 shows "2.5k" and 1,500,000 shows "1.5M".
        string damageShow = damage.ToString("#");

        if (damage > 1000)
        {
            damageShow = (damage / 1000).ToString("0.#") + "k";
        }

        if (damage > 1000000)
        {
            damageShow = (damage / 1000000).ToString("0.#") + "M";
        }

        if (damage > 1000000000)
        {
            damageShow = (damage / 1000000000).ToString("0.#") + "G";
        }

        if (damage > 1000000000000)
        {
            damageShow = (damage / 1000000000000).ToString("0.#") + "T";
        }

        // With HideDamage set, no text is spawned and the styling below is skipped.
        TextEffect textEffect = VisualPreferences.HideDamage ? null : TextEffect.SpawnText(damageShow, MonsterCenterPos());
        if (textEffect)
        {
            textEffect.transform.position = textEffect.transform.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 0.15f;
            textEffect.lastTime = 0.5f;
            textEffect.GetComponent<PoolObject>().lastTime = 0.5f;
            textEffect.SetColor(Color.white);
            textEffect.SetSize(0.65f);
            if (critDamage)
            {
                textEffect.SetColor(Color.yellow);
                textEffect.SetSize(1.2f);
            }
            textEffect.animationSpeed = 2f;
            textEffect.PlayDamage(critDamage);
        }
        monsterStateLogic.Hitted();

        GameObject tempAudioPlayer = GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.hitMonsterAudioPool);
    }

    public void HittedByWeapon(WeaponBase weaponBase)
    {
        // Only raises the weapon-hit event; it does not change life itself.
        if (!weaponBase || dead || lifeCurrent <= 0) return;
        RelicContext context = RelicContext.Capture();
        context.weaponId = weaponBase.GetInstanceID();
        context.bulletType = weaponBase.currentBulletType;
        context.targetId = GetInstanceID();
        context.targetMonster = this;
        context.targetMaxHealth = lifeMax;
        GameEvents.Raise(RelicEventType.AfterTargetWeaponHit, ref context);
    }

    public void EliminateByInfinitySnap()
    {
        if (dead)
            return;

        // Bypasses Hitted, so this kill produces no damage report, relic health event or damage
        // text.
        lifeCurrent = 0;

        Dead();
    }

    void Dead()
    {
        // The dead flag means only the first call takes effect, whichever of the two kill paths
        // reaches it.
        if (dead)
            return;

        // In the training range the target is only marked dead and handed back, with no destroy,
        // events, corpse or drops.
        if (TrainingRange.IsActive)
        {
            dead = true;
            TrainingRange.TargetDefeated(this);
            return;
        }

        WaveReportFlow.Kill();
        dead = true;
        MonsterManager.instance.MonsterDead(this);
        // Destroy is deferred, so the transform and fields can still be read by the event, corpse
        // and drop code below.
        Destroy(gameObject);

        RelicContext context = RelicContext.Capture();
        context.targetMonster = this;
        context.targetId = GetInstanceID();
        context.hitCount = hittedTime;
        context.targetMaxHealth = lifeMax;
        context.hitPosition = MonsterCenterPos();
        GameEvents.Raise(RelicEventType.MonsterDied, ref context);

        MonsterCorpse monsterCorpse = MonoBehaviour.Instantiate(Resources.Load<MonsterCorpse>("Prefab/effect/monsterCorpse"));
        monsterCorpse.transform.position = MonsterCenterPos();
        // Keep the effect object at the monster's root scale, then apply its sprite-size scale.
        monsterCorpse.corpseSpriteRenderer.transform.localScale = monsterSprite.transform.localScale * monsterRoot.transform.localScale.x;
        monsterCorpse.SetSprite(monsterSprite.sprite);
        monsterCorpse.corpseSpriteRenderer.transform.position = monsterSprite.transform.position;
        monsterCorpse.corpseSpriteRenderer.transform.rotation = monsterSprite.transform.rotation;
        if (RelicManager.instance.EffectCopies("corpseExplosion") > 0) ExplodableCorpse.Arm(monsterCorpse, lifeMax);

        AudioManager.PlayClips("MonsterDead");

        // With base index 3 there is a 2% chance of a diamond pickup at the base.
        if (GameFileManager.instance.currentGameFile.currentChooseBaseIndex == 3 && UnityEngine.Random.value < 0.02f)
        {
            var resultDrop = GetGoldEffect.NewGetGoldEffect(TheBase.instance.transform.position, RelicExpansionEffect.EnemyDropCount(1));
            resultDrop.thisOreType = OreDataSO.OreType.Diamond;
        }

        TempDataManager.instance.MonsterDead();

        float randomValue = UnityEngine.Random.value;
        float dropOreRate = 0.33f;

        // The base ore chance of 0.33 is scaled by the save's bonus, so a bonus of 0.5 gives
        // 0.495. monsterDontDropOre forces the chance to 0.
        dropOreRate = dropOreRate * (1 + GameFileManager.instance.monsterDropOreChanceAdditionalMultiplier);

        if (GameManager.instance.currentPlanetDataSO.monsterDontDropOre)
        {
            dropOreRate = 0;
        }

        if (randomValue < dropOreRate)
        {
            int dropOreCount = 1;

            // The ceiling means any positive fraction adds a whole ore, so a multiplier of 0.2
            // yields 2.
            dropOreCount *= Mathf.CeilToInt(1 + GameFileManager.instance.monsterDropAdditionalOreCountMultiplier);

            MonsterDropOre.NewMonsterDropOre().SetData(transform.position, dropOreCount, GameManager.instance.currentPlanetDataSO.GetRandomDropOreType());
        }
    }

    public Vector3 MonsterCenterPos()
    {
        return transform.position + centerPosOffset;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position + centerPosOffset, 0.1f);
    }

    public void ShootBullet(BulletFromMonster bulletFromMonsterPrefab)
    {
        if (relicLevitating) return;
        BulletFromMonster bullet = Instantiate(bulletFromMonsterPrefab);
        bullet.decoyTarget = scarecrowTarget; bullet.aimedAtDecoy = scarecrowTarget;
        bullet.transform.position = MonsterCenterPos();
        // The bullet spawns at the center offset and aims from the root position toward the base.
        // When the monster is attacking an energy barrier, it aims at the barrier surface instead.
        bullet.moveDir = (TheBase.instance.transform.position - transform.position).normalized;
        if (attackingEnergyBarrier && energyBarrierTarget) bullet.moveDir = (energyBarrierTarget.SurfaceFor(this) - bullet.transform.position).normalized;
        bullet.damageValue = attackDamage;
    }

    public void Pushed(Vector3 dir, float force)
    {
        // Moves by dir × force directly, with no time scaling. DragedTo does the same, and
        // levitating monsters ignore both.
        if (!relicLevitating) transform.position += dir * force;
    }

    public void DragedTo(Vector3 dir, float force)
    {
        if (!relicLevitating) transform.position += dir * force;
    }

    public void Poisoned(WeaponBase source = null)
    {
        monsterStateLogic.Poisoned(source);
    }

    public void Stuned()
    {
        monsterStateLogic.Stuned();

        TextEffect.SpawnText(LocalizationManager.Instance.Get("stun"), MonsterCenterPos());
    }

    public void Slowed()
    {
        monsterStateLogic.Slowed();
    }

    public void Cold()
    {
        monsterStateLogic.Cold();
    }

    public void MeleeAttackPoint()
    {
        // When AttackNut returns true, another target took the blow, so the base hit, the melee
        // event and both slow effects are skipped.
        if (AttackNut()) return;

        TheBase.instance.Hitted(attackDamage);
        RelicContext relicContext = RelicContext.Capture();
        relicContext.targetMonster = this;
        relicContext.targetMaxHealth = lifeMax;
        GameEvents.Raise(RelicEventType.AfterBaseMeleeHit, ref relicContext);

        // With base index 4, every melee hit on the base slows the attacker. slowDownChance adds a
        // separate random chance to slow it.
        if (GameFileManager.instance.currentGameFile.currentChooseBaseIndex == 4)
        {
            Slowed();
        }

        if (GameFileManager.instance.slowDownChance > 0 && UnityEngine.Random.value < GameFileManager.instance.slowDownChance)
        {
            monsterStateLogic.Slowed();
        }
    }

    public void BombDamage()
    {
        if (AttackNut()) return;
        float damage = attackDamage;
        RelicContext relicContext = RelicContext.Capture();
        relicContext.damage = damage;
        // Relic handlers can change the explosion damage before the base takes it.
        GameEvents.Raise(RelicEventType.BeforeBaseExplosionDamage, ref relicContext);
        damage = relicContext.damage;
        TheBase.instance.Hitted(damage);
    }

    public float LifePercent()
    {
        // Fraction of life remaining; for example, 25 of 100 gives 0.25.
        return lifeCurrent / lifeMax;
    }

    public bool AttackNut()
    {
        // The order sets priority: levitation swallows the attack, then barrier, scarecrow and nut
        // wall are tried in turn. A true result blocks the base hit even if the target reference
        // is gone.
        if (relicLevitating) return true;
        if (attackingEnergyBarrier)
        {
            if (energyBarrierTarget && energyBarrierTarget.Available) energyBarrierTarget.Hit(attackDamage);
            return true;
        }
        if (attackingScarecrow)
        {
            if (scarecrowTarget) scarecrowTarget.Hit(attackDamage);
            return true;
        }
        if (!attackingNut) return false;
        if (nutTarget) nutTarget.Hit(attackDamage);
        return true;
    }

    public void Split()
    {
        if (splitCount > 0)
        {
            List<Monster> allCreatedMonster = new List<Monster>();
            // The original monster is index 0 and is repositioned along with the copies.
            allCreatedMonster.Add(this);

            Vector3 originPos = transform.position;
            Vector3 rightDir = transform.position - TheBase.instance.transform.position;
            rightDir = rightDir.normalized;

            for (int i = 0; i < splitCount; i++)
            {
                // Copies are parented under MonsterManager and registered there. Each copy's own
                // Start later loads stats for the copied level.
                Monster newMonster = Instantiate(monsterPrefab, MonsterManager.instance.transform);
                newMonster.SetMonsterLevel(level);
                newMonster.splitCount = 0;
                MonsterManager.instance.MonsterSpawn(newMonster);

                allCreatedMonster.Add(newMonster);
            }

            switch (thisSortType)
            {
                case SortType.Line:
                    // Line places each monster 0.5 farther from the base along the base-to-origin
                    // direction.
                    for (int i = 0; i < allCreatedMonster.Count; i++)
                    {
                        allCreatedMonster[i].transform.position = originPos + rightDir * 0.5f * i;
                    }
                    break;
                case SortType.Circle:
                    // Circle spreads all monsters evenly on a radius of 0.5. For example,
                    // splitCount 3 gives four monsters at 0°, 90°, 180° and 270°.
                    for (int i = 0; i < allCreatedMonster.Count; i++)
                    {
                        float ratio = (float)i / allCreatedMonster.Count;
                        float angleStart = ratio * Mathf.PI * 2f;
                        Vector3 targetPos = new Vector3(Mathf.Cos(angleStart), Mathf.Sin(angleStart), 0f);
                        allCreatedMonster[i].transform.position = originPos + targetPos * 0.5f;
                    }
                    break;
                case SortType.Group:
                    // Group fills a triangle: row n holds n + 1 monsters centred across the
                    // approach direction, and each row is 0.5 farther back. Three monsters give
                    // one at the origin and two at ±0.25 sideways, 0.5 back.
                    int indexStart = 0;
                    int lineIndex = 0;
                    int currentLineCount = 1;

                    // This is perpendicular to rightDir within the XY plane and serves as the
                    // sideways axis.
                    Vector2 layoutOffsetDir = Vector3.Cross(Vector3.forward, rightDir);
                    Vector2 rowStepDir = rightDir;

                    float stepDistance = 0.5f;

                    foreach (Monster monster in allCreatedMonster)
                    {
                        Vector3 finalPos = (indexStart - (currentLineCount - 1) * 0.5f) * layoutOffsetDir + lineIndex * rowStepDir;

                        finalPos *= stepDistance;
                        monster.transform.position = originPos + finalPos;

                        indexStart++;

                        if (indexStart >= currentLineCount)
                        {
                            indexStart = 0;
                            currentLineCount++;
                            lineIndex++;
                        }
                    }
                    break;
            }
        }
    }

    public virtual void MovingLogic()
    {
        switch (thisMonsterType)
        {
            case MonsterType.Walker:
                WalkingToPos(TheBase.instance.transform.position);
                break;
            case MonsterType.Flying:
                // Fliers aim 0.5 above the base, the same point the range check uses.
                WalkingToPos(TheBase.instance.transform.position + new Vector3(0, 0.5f, 0f));
                break;
        }

        CheckEnterAttacnRange();
    }

    public virtual void CheckEnterAttacnRange()
    {
        // Walkers compare horizontal distance only, while fliers use the full distance to the
        // raised aim point. Squared values are compared, so attackRange 0.75 becomes 0.5625.
        float dis = Mathf.Abs(transform.position.x - TheBase.instance.transform.position.x);

        float disSquare = dis * dis;

        float attackRangeSquare = attackRange * attackRange;

        switch (thisMonsterType)
        {
            case MonsterType.Walker:

                break;
            case MonsterType.Flying:

                disSquare = (transform.position - (TheBase.instance.transform.position + new Vector3(0, 0.5f, 0f))).sqrMagnitude;

                break;
        }

        if (disSquare < attackRangeSquare)
        {
            thisMonsterState = MonsterState.Attacking;
            animator.SetBool("attacking", true);
            animator.SetFloat("attackingSpeed", attackSpeed);
        }
    }

    public void CheckUnderGround()
    {
        // Pushes anything below the ground line up by 0.1 per step, fliers included.
        if (transform.position.y < -3.5f)
        {
            transform.position = transform.position + new Vector3(0f, 0.1f, 0f);
        }
    }

    public bool InRange()
    {
        // True within 10 units of the base in the XY plane (100 is 10 squared).
        if (((Vector2)(transform.position - TheBase.instance.transform.position)).sqrMagnitude < 100f)
        {
            return true;
        }

        return false;
    }
}
