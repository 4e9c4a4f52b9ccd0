/*
 * Carries the data of one relic event as a value type, so each copy can be filled in and changed
 * without affecting others. Capture snapshots shared game state from the global managers, and
 * every other field keeps its default of zero, false or null until the caller sets it for the
 * event at hand.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    public struct RelicContext
    {
        /// <summary>
        /// Capture leaves this at the enum's default value, so callers set it.
        /// </summary>
        public RelicEventType eventType;
        public bool doubleStrikeVisual;
        public bool headshotVisual;
        public bool ironNailVisual;
        public bool isFirstTarget;
        public bool victory;
        public bool paidReroll;
        public bool baseDamagedThisWave;
        public float settlementOreBonus;
        public UpgradeBranchDataSO upgradedBranch;
        public int ownedRelicTypes;
        /// <summary>
        /// Capture never sets this or the next two source fields.
        /// </summary>
        public RelicInstance sourceRelic;
        public RelicTriggerData sourceTrigger;
        public RelicEventType sourceEvent;
        public Bullet.BulletType bulletType;
        public float damage;
        public float moveSpeed;
        public float cooldownProgress;
        public int weaponCount;
        public float baseHealth;
        public float baseMaxHealth;
        public string upgradeName;
        public int waveIndex;
        public int waveTotal;
        public int gold;
        public float radius;
        public float critChance;
        public int ricochets;
        public Vector3 hitPosition;
        public float upgradePriceMultiplier;
        public int weaponId;
        public Monster targetMonster;
        public float targetMaxHealth;
        public float targetDistance;
        public float attackSpeed;
        public float gatlingSpeedBonus;
        public float overheatBonus;
        public bool isFighting;
        public bool isPriorityTarget;
        public float hitMultiplier;
        public int weaponWaveKills;
        public int oreAmount;
        public ToDoEventType supplyType;
        public float combatElapsed;
        public float deltaTime;
        public float duration;
        public bool preventFire;
        public bool survivedFatalDamage;
        public bool recyclingGearApplied;
        public bool robotOutbound;
        public int targetId;
        public int freeRefreshes;
        public bool initialSupply;
        public int paidRefreshes;
        public int refreshPrice;
        public int extraProjectiles;
        public int splitProjectiles;
        public int extraPenetration;
        public bool infinitePenetration;
        public int targetsHit;
        public int rewardSteps;
        public Vector3 targetPosition;
        public int hitCount;
        public int goldSpent;
        public float targetHealth;
        public float critMultiplier;
        public float bulletLength;
        public float poisonSpeed;
        public int robotCount;
        public bool bounceProjectile;
        public bool allowCombatMining;
        public bool upgradeAllWeapons;
        public bool suppressGoldRewards;
        public WeaponType weaponType;
        public float previousBaseHealth;
        public float repairAmount;
        public int goldAmount;
        public bool fromMining;
        public RelicDataSO acquiredRelic;
        /// <summary>
        /// True only on the last wave of a run with a known total: wave 10 of 10 is a boss wave,
        /// while 0 of 0 is not, because the total must be positive.
        /// </summary>
        public bool IsBossWave { get { return waveTotal > 0 && waveIndex == waveTotal; } }
        /// <summary>
        /// Each value falls back to 0 or false when its manager is missing, so Capture can run in
        /// any scene or startup order.
        /// </summary>
        public static RelicContext Capture()
        {
            return new RelicContext
            {
                ownedRelicTypes = RelicManager.instance ? RelicManager.instance.OwnedRelicTypes : 0,
                weaponCount = WeaponManager.instance ? WeaponManager.instance.WeaponsCount() : 0,
                baseHealth = TheBase.instance ? TheBase.instance.lifeCurrent : 0f,
                baseMaxHealth = TheBase.instance ? TheBase.instance.lifeMax : 0f,
                waveIndex = GameManager.instance ? GameManager.instance.waveIndex : 0,
                waveTotal = GameManager.instance ? GameManager.instance.waveTotal : 0,
                baseDamagedThisWave = TempDataManager.instance && TempDataManager.instance.baseDamagedThisWave,
                gold = MoneyManager.instance ? MoneyManager.instance.goldCount : 0,
                combatElapsed = GameManager.instance ? GameManager.instance.fightningTimer : 0f,
                isFighting = GameManager.instance && GameManager.instance.thisGameState == GameManager.GameState.Fighting
            };
        }
    }
}
