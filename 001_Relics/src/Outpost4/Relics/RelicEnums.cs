/*
 * Declares the event kinds that relic effects respond to and the ways a RelicValue can derive its
 * number. Effects branch on the event type, as the sacrifice effects do for
 * CalculateFinalBaseStats and CalculateFinalRobotCount. Every member carries an explicit integer,
 * so adding a member in the middle does not shift the others. Anything stored or compared by
 * number depends on these values staying fixed.
 */
namespace Outpost4.Relics
{
    /// <summary>
    /// An effect can be reached through several events and tell them apart by context.eventType.
    /// ResonancePulseEffect also reports AfterRelicTriggered itself once it fires.
    /// </summary>
    public enum RelicEventType
    {
        BeforeWeaponDamage = 0,
        CalculateRobotStats = 1,
        AfterWeaponFire = 2,
        AfterUpgradePurchased = 3,
        WaveStarted = 4,
        WaveCleared = 5,
        CalculateWeaponStats = 6,
        BeforeBaseDamage = 7,
        ProjectileInitialized = 8,
        AfterWeaponHit = 9,
        UpgradeOfferRolled = 10,
        WeaponKilledMonster = 11,
        MonsterDied = 12,
        AfterBaseMeleeHit = 13,
        BeforeBaseRangedHit = 14,
        SupplyReceived = 15,
        CalculateAttackSpeed = 16,
        PrepareWeaponDamage = 17,
        CalculateHitMultiplier = 18,
        RobotReturned = 19,
        ProjectileExploded = 20,
        WeaponWaveCleared = 21,
        BeforeBaseExplosionDamage = 22,
        CalculateBaseStats = 23,
        GameplayTick = 24,
        BeforeWeaponFire = 25,
        CalculateRobotMoveSpeed = 26,
        BeforeBaseHealthDamage = 27,
        CalculateSupplyRefresh = 28,
        WeaponAttackStarted = 29,
        WeaponKillRewardsSettled = 30,
        AfterTargetWeaponHit = 31,
        AfterBaseHealthDamage = 32,
        WeaponUpgraded = 33,
        RobotMined = 34,
        RelicAcquired = 35,
        GoldReceived = 36,
        CalculateRobotOre = 37,
        BeforeBaseRepair = 38,
        SupplyRerolled = 39,
        BeforeGoldSpent = 40,
        BaseWaveSettlement = 41,
        CalculateHitCount = 42,
        AfterMonsterHealthDamage = 43,
        CalculateCriticalDamage = 44,
        RobotMiningCompleted = 45,
        CalculatePoisonDamage = 46,
        CalculatePoisonSpeed = 47,
        ProjectileGroundHit = 48,
        ProjectileGroundDestroyed = 49,
        CalculateRobotCount = 50,
        CalculateRobotPermissions = 51,
        RobotThreatEncountered = 52,
        BeforeWeaponUpgrade = 53,
        AfterBaseWaveSettlement = 54,
        CalculateWeaponLength = 55,
        RobotOreDelivered = 56,
        BaseWaveRecovery = 57,
        BaseRecoveryCompleted = 58,
        AfterRelicTriggered = 59,
        BaseDamageApplied = 60,
        BeforeRunSettlement = 61,
        AfterWeaponPropertyPurchased = 62,
        /// <summary>
        /// SacrificeMaxHealthEffect subtracts its recorded health from baseMaxHealth on this event
        /// instead of recording a new sacrifice.
        /// </summary>
        CalculateFinalBaseStats = 63,
        /// <summary>
        /// SacrificeRobotEffect subtracts its recorded robot count from robotCount on this event.
        /// </summary>
        CalculateFinalRobotCount = 64,
        WaveCombatCompleted = 65,
        WaveRewardsSettled = 66,
        BaseLethalDamage = 67,
        PlayerShopping = 68,
    }

    /// <summary>
    /// Chosen per RelicValue through its source field. The effects in this namespace default to
    /// Constant or RelicTotal.
    /// </summary>
    public enum RelicValueSource
    {
        /// <summary>
        /// RepairBaseEffect defaults to this source with a constant of 2.
        /// </summary>
        Constant = 0,
        /// <summary>
        /// The default for base shield fractions and timer durations.
        /// </summary>
        RelicTotal = 1,
        RelicTotalPerWeapon = 2,
        IntervalPerStack = 3,
        RelicTotalTimesCounter = 4,
        GoldScaledCapped = 5,
        CounterScaledCapped = 6,
        ProximityScaled = 7,
        RelicTotalPlusConstant = 8,
        CounterValue = 9,
        WaveScaled = 10,
        HealthGroupsScaled = 11,
        BaseHealthValue = 12,
        SpentGoldScaled = 13,
        RelicTotalTimesRewardSteps = 14,
        OwnedRelicTypes = 15,
        OwnedRelicTypesTimesRelicValue = 16,
    }
}
