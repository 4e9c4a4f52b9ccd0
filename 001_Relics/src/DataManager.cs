/*
 * Turns upgrade levels into stat values for the weapon, mining device and base branches. Levels
 * live in the public int fields, and results go into the float fields of the same name with Value
 * added. SetData loads every UpgradeBranchDataSO asset and builds each branch's field name. It
 * reads the level with GetLevel, shifts it by the begin-level settings in GameFileManager and
 * writes the looked-up value with SetValue. LevelUp raises one level and reruns SetData, and Start
 * and LevelStart rerun it too. All field access goes through reflection by name, so the field
 * names act as the data keys.
 */
using System.Reflection;
using UnityEngine;

public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance; other code reaches the levels and
    /// values through it.
    /// </summary>
    public static DataManager instance;
    private void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// Fills the value fields once at scene start. SetData reads DebugManager.instance and
    /// GameFileManager.instance, so both must be set before this runs.
    /// </summary>
    void Start()
    {
        SetData();
    }

    /// <summary>
    /// Recomputes all values at the start of a level so they match any levels changed since the
    /// last SetData.
    /// </summary>
    public void LevelStart()
    {
        SetData();
    }

    public void LoadData()
    {

    }

    /// <summary>
    /// Upgrade levels, one per branch. SetData and GetLevel find each one by its exact field name,
    /// built from the weapon type and the branch's typeString. A renamed field no longer matches
    /// its branch, reads as level 0 and cannot be raised by LevelUp under the new name.
    /// </summary>
    public int baseLifeMax;
    public int baseRestore;
    public int baseRepair;

    public int miningWalkingSpeed;
    public int miningMiningValue;
    public int miningMiningSpeed;
    public int miningGoldRobotCount;
    public int miningDiamondRobotCount;

    public int goldRushDrawSpeed;
    public int goldRushWashSpeed;
    public int goldRushPackSpeed;
    public int goldRushDrawCount;
    public int goldRushGoldQuality;
    public int goldRushTankCapacity;

    public int missileDroneDropPiecesCount;
    public int missileDroneFireSpeed;
    public int missileDroneFlySpeed;
    public int missileDroneCatchCountMax;
    public int missileDroneDroneCount;
    public int gunDamage;
    public int gunAttackSpeed;
    public int gunCount;
    public int sniperDamage;
    public int sniperAttackSpeed;
    public int sniperCrit;
    public int shotGunDamage;
    public int shotGunAttackSpeed;
    public int shotGunWidth;
    public int antiAirCannonDamage;
    public int antiAirCannonAttackSpeed;
    public int antiAirCannonCount;
    public int plasmaGunDamage;
    public int plasmaGunCrit;
    public int plasmaGunCount;
    public int laserDamage;
    public int laserAttackSpeed;
    public int laserWidth;

    public int electricRingDamage;
    public int electricRingAttackSpeed;
    public int electricRingRadius;
    public int teslaCoilDamage;
    public int teslaCoilAttackSpeed;
    public int teslaCoilCrit;
    public int ballLightningDamage;
    public int ballLightningAttackSpeed;
    public int ballLightningRadius;
    public int distortionFieldDamage;
    public int distortionFieldRadius;
    public int distortionFieldLastTime;

    public int gearDamage;
    public int gearAttackSpeed;
    public int gearCrit;
    public int flyingDaggerDamage;
    public int flyingDaggerAttackSpeed;
    public int flyingDaggerCount;
    public int boomerangDamage;
    public int boomerangAttackSpeed;
    public int boomerangCrit;
    public int spinningBladeDamage;
    public int spinningBladeAttackSpeed;
    public int spinningBladeLastTime;

    public int nitroFistDamage;
    public int nitroFistAttackSpeed;
    public int nitroFistCount;
    public int flameThrowerDamage;
    public int flameThrowerWidth;
    public int flameThrowerCrit;
    public int toxicCloudDamage;
    public int toxicCloudAttackSpeed;
    public int toxicCloudRadius;
    public int acidRainDamage;
    public int acidRainAttackSpeed;
    public int acidRainWidth;
    public int curseBeamDamage;
    public int curseBeamAttackSpeed;
    public int curseBeamTargetCount;
    public int nuclearWasteDamage;
    public int nuclearWasteCrit;
    public int nuclearWasteRadius;

    public int missileDamage;
    public int missileRadius;
    public int missileCount;
    public int bombDamage;
    public int bombRadius;
    public int bombAttackSpeed;
    public int landmineDamage;
    public int landmineAttackSpeed;
    public int landmineRadius;
    public int shrapnelBombDamage;
    public int shrapnelBombAttackSpeed;
    public int shrapnelBombCrit;
    public int nukeDamage;
    public int nukeRadius;
    public int nukeCrit;

    public int gatlingGunDamage;
    public int gatlingGunMagazineSize;
    public int gatlingGunCrit;
    public int miniGunDamage;
    public int miniGunAttackSpeed;
    public int miniGunCount;
    public int revolverDamage;
    public int revolverMagazineSize;
    public int revolverReloadSpeed;
    public int cuttingLaserDamage;
    public int cuttingLaserAttackSpeed;
    public int cuttingLaserCount;
    public int electricJavalinDamage;
    public int electricJavalinAttackSpeed;
    public int electricJavalinRadius;
    public int chainLightningDamage;
    public int chainLightningAttackSpeed;
    public int chainLightningTargetCount;
    public int lightningStrikeDamage;
    public int lightningStrikeAttackSpeed;
    public int lightningStrikeWidth;
    public int shurikenDamage;
    public int shurikenAttackSpeed;
    public int shurikenCount;
    public int spikesDamage;
    public int spikesAttackSpeed;
    public int spikesWidth;

    public int dropletDamage;
    public int dropletAttackSpeed;
    public int dropletSize;
    public int sludgeDamage;
    public int sludgeAttackSpeed;
    public int sludgeTargetCount;
    public int oilBarrelDamage;
    public int oilBarrelAttackSpeed;
    public int oilBarrelWidth;
    public int dryIceSprayDamage;
    public int dryIceSprayWidth;
    public int dryIceSprayColdSpeed;
    public int detonationBeamDamage;
    public int detonationBeamAttackSpeed;
    public int detonationBeamRadius;
    public int explosiveDroneDamage;
    public int explosiveDroneRadius;
    public int explosiveDroneCount;

    /// <summary>
    /// Derived stat values, each named as its level field plus Value. SetData overwrites them from
    /// the levels on every call, so a value edited here directly lasts only until the next SetData,
    /// LevelUp or LevelStart.
    /// </summary>
    public float baseLifeMaxValue;
    public float baseRestoreValue;
    public float baseRepairValue;

    public float miningWalkingSpeedValue;
    public float miningMiningValueValue;
    public float miningMiningSpeedValue;
    public float miningGoldRobotCountValue;
    public float miningDiamondRobotCountValue;

    public float goldRushDrawSpeedValue;
    public float goldRushWashSpeedValue;
    public float goldRushPackSpeedValue;
    public float goldRushDrawCountValue;
    public float goldRushGoldQualityValue;
    public float goldRushTankCapacityValue;

    public float missileDroneDropPiecesCountValue;
    public float missileDroneFireSpeedValue;
    public float missileDroneFlySpeedValue;
    public float missileDroneCatchCountMaxValue;
    public float missileDroneDroneCountValue;
    public float gunDamageValue;
    public float gunAttackSpeedValue;
    public float gunCountValue;
    public float sniperDamageValue;
    public float sniperAttackSpeedValue;
    public float sniperCritValue;
    public float shotGunDamageValue;
    public float shotGunAttackSpeedValue;
    public float shotGunWidthValue;
    public float antiAirCannonDamageValue;
    public float antiAirCannonAttackSpeedValue;
    public float antiAirCannonCountValue;
    public float plasmaGunDamageValue;
    public float plasmaGunCritValue;
    public float plasmaGunCountValue;
    public float laserDamageValue;
    public float laserAttackSpeedValue;
    public float laserWidthValue;

    public float electricRingDamageValue;
    public float electricRingAttackSpeedValue;
    public float electricRingRadiusValue;
    public float teslaCoilDamageValue;
    public float teslaCoilAttackSpeedValue;
    public float teslaCoilCritValue;
    public float ballLightningDamageValue;
    public float ballLightningAttackSpeedValue;
    public float ballLightningRadiusValue;
    public float distortionFieldDamageValue;
    public float distortionFieldRadiusValue;
    public float distortionFieldLastTimeValue;

    public float gearDamageValue;
    public float gearAttackSpeedValue;
    public float gearCritValue;
    public float flyingDaggerDamageValue;
    public float flyingDaggerAttackSpeedValue;
    public float flyingDaggerCountValue;
    public float boomerangDamageValue;
    public float boomerangAttackSpeedValue;
    public float boomerangCritValue;
    public float spinningBladeDamageValue;
    public float spinningBladeAttackSpeedValue;
    public float spinningBladeLastTimeValue;

    public float nitroFistDamageValue;
    public float nitroFistAttackSpeedValue;
    public float nitroFistCountValue;
    public float flameThrowerDamageValue;
    public float flameThrowerWidthValue;
    public float flameThrowerCritValue;
    public float toxicCloudDamageValue;
    public float toxicCloudAttackSpeedValue;
    public float toxicCloudRadiusValue;
    public float acidRainDamageValue;
    public float acidRainAttackSpeedValue;
    public float acidRainWidthValue;
    public float curseBeamDamageValue;
    public float curseBeamAttackSpeedValue;
    public float curseBeamTargetCountValue;
    public float nuclearWasteDamageValue;
    public float nuclearWasteCritValue;
    public float nuclearWasteRadiusValue;

    public float missileDamageValue;
    public float missileRadiusValue;
    public float missileCountValue;
    public float bombDamageValue;
    public float bombRadiusValue;
    public float bombAttackSpeedValue;
    public float landmineDamageValue;
    public float landmineAttackSpeedValue;
    public float landmineRadiusValue;
    public float shrapnelBombDamageValue;
    public float shrapnelBombAttackSpeedValue;
    public float shrapnelBombCritValue;
    public float nukeDamageValue;
    public float nukeRadiusValue;
    public float nukeCritValue;

    public float gatlingGunDamageValue;
    public float gatlingGunMagazineSizeValue;
    public float gatlingGunCritValue;
    public float miniGunDamageValue;
    public float miniGunAttackSpeedValue;
    public float miniGunCountValue;
    public float revolverDamageValue;
    public float revolverMagazineSizeValue;
    public float revolverReloadSpeedValue;
    public float cuttingLaserDamageValue;
    public float cuttingLaserAttackSpeedValue;
    public float cuttingLaserCountValue;
    public float electricJavalinDamageValue;
    public float electricJavalinAttackSpeedValue;
    public float electricJavalinRadiusValue;
    public float chainLightningDamageValue;
    public float chainLightningAttackSpeedValue;
    public float chainLightningTargetCountValue;
    public float lightningStrikeDamageValue;
    public float lightningStrikeAttackSpeedValue;
    public float lightningStrikeWidthValue;
    public float shurikenDamageValue;
    public float shurikenAttackSpeedValue;
    public float shurikenCountValue;
    public float spikesDamageValue;
    public float spikesAttackSpeedValue;
    public float spikesWidthValue;

    public float dropletDamageValue;
    public float dropletAttackSpeedValue;
    public float dropletSizeValue;
    public float sludgeDamageValue;
    public float sludgeAttackSpeedValue;
    public float sludgeTargetCountValue;
    public float oilBarrelDamageValue;
    public float oilBarrelAttackSpeedValue;
    public float oilBarrelWidthValue;
    public float dryIceSprayDamageValue;
    public float dryIceSprayWidthValue;
    public float dryIceSprayColdSpeedValue;
    public float detonationBeamDamageValue;
    public float detonationBeamAttackSpeedValue;
    public float detonationBeamRadiusValue;
    public float explosiveDroneDamageValue;
    public float explosiveDroneRadiusValue;
    public float explosiveDroneCountValue;

    /// <summary>
    /// Rebuilds the value fields from the current levels, the assets and the begin-level and debug
    /// settings, keeping no running state, so repeated calls give the same result.
    /// </summary>
    public void SetData()
    {
        // Loads every UpgradeBranchDataSO asset under a Resources folder named UpgradeBranchs, on
        // each SetData call. If two branches produce the same field name, the one processed later
        // decides the stored value.
        UpgradeBranchDataSO[] upgradeBranchData = Resources.LoadAll<UpgradeBranchDataSO>("UpgradeBranchs");
        foreach (UpgradeBranchDataSO data in upgradeBranchData)
        {

            foreach (UpgradeBranch upgradeBranch in data.upgradeBranches)
            {
                // The weapon type text and the branch's typeString, each passed through a
                // GameEngine first-character helper, are joined into the level field name. The int
                // fields above follow this joined pattern, and a name with no matching int field
                // gets level 0 from GetLevel.
                string newString = GameEngine.FirstCharacterLow(data.thisWeaponType.ToString()) + GameEngine.FirstCharacterUp(upgradeBranch.typeString);
                string valueString = newString + "Value";
                int level = GetLevel(newString);
                // Mining-device branches whose typeString contains value or Value read from
                // miningDeviceBeginLevel levels higher, with the offset truncated to int. For
                // example, a stored level of 1 with a begin level of 2 reads the list for level 3.
                if (data.thisUpgradeBranchType == UpgradeBranchType.MiningDevice)
                {
                    if (upgradeBranch.typeString.Contains("value") || upgradeBranch.typeString.Contains("Value"))
                    {
                        level += (int)GameFileManager.instance.miningDeviceBeginLevel;
                    }
                }
                // Weapon branches whose typeString contains damage or Damage are shifted the same
                // way by weaponBeginLevel, so even a weapon at stored level 0 uses that higher
                // entry.
                if (data.thisUpgradeBranchType == UpgradeBranchType.Weapon)
                {
                    if (upgradeBranch.typeString.Contains("damage") || upgradeBranch.typeString.Contains("Damage"))
                    {
                        level += (int)GameFileManager.instance.weaponBeginLevel;
                    }
                }
                // Base result for every branch; the damage case below overwrites it.
                SetValue(valueString, upgradeBranch.GetValueInValueList(level));
                // Tests the joined name rather than typeString. The value list result is then
                // scaled by the asset's damageMultiplier: an entry of 10 with a multiplier of 1.5
                // stores 15.
                if (newString.Contains("Damage"))
                {
                    SetValue(valueString, upgradeBranch.GetValueInValueList(level) * data.damageMultiplier);
                    // With the weaponsEqualityDamage debug switch on, the multiplier is dropped
                    // and the raw valueList entry at the shifted level is stored instead. This
                    // reads DebugManager.instance, which must be set whenever a damage branch is
                    // processed.
                    if (DebugManager.instance.weaponsEqualityDamage)
                    {
                        SetValue(valueString, upgradeBranch.valueList[level]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the int field whose name matches exactly, or 0 when none does, so callers cannot
    /// tell a missing field from level 0.
    /// </summary>
    public int GetLevel(string _string)
    {
        // GetFields with no binding flags returns public instance and static fields, so the static
        // instance field is scanned too, though the type check skips it.
        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.FieldType == typeof(int))//判断类型
            {
                if (v.Name == _string)
                {
                    return (int)v.GetValue(this);
                }
            }
        }

        return 0;
    }
    /// <summary>
    /// Returns the float stat with this exact name, or 0f when none exists. Each call scans every
    /// public field by reflection, so each read pays that cost.
    /// </summary>
    public float GetValue(string _string)
    {
        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.FieldType == typeof(float))//判断类型
            {
                if (v.Name == _string)
                {
                    return (float)v.GetValue(this);
                }
            }
        }

        return 0f;
    }
    /// <summary>
    /// Writes value into any public field whose name matches, with no type check. SetData only
    /// passes names ending in Value, which match the float fields, and a name with no match changes
    /// nothing.
    /// </summary>
    private void SetValue(string _string, float value)
    {
        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.Name == _string)
            {
                v.SetValue(this, value);
            }
        }
    }

    /// <summary>
    /// Raises one level field by one, adding levelUpAddAdditionalLevelCount more when the field was
    /// still 0. With that setting at 2, a level goes from 0 to 3, then from 3 to 4. The value
    /// fields are then recomputed, so callers need not call SetData themselves.
    /// </summary>
    public void LevelUp(string _string)
    {
        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.Name == _string)
            {
                int value = (int)v.GetValue(this);//原值
                int newvalue = 1;
                if (value == 0)
                {
                    newvalue += (int)GameFileManager.instance.levelUpAddAdditionalLevelCount;
                }
                v.SetValue(this, value + newvalue);
            }
        }
        // Runs even when no field matched the name, refreshing all values anyway.
        SetData();
    }

    /// <summary>
    /// Inspector context-menu test that levels up baseLifeMax and recomputes the values.
    /// </summary>
    [ContextMenu("base life level up test")]
    public void BaseLifeLevelUpTest()
    {
        LevelUp("baseLifeMax");
        SetData();
    }

}
