/*
 * Defines a Unity asset type for one lab upgrade: its key, icon, per-level prices, value step, ore
 * costs and the UpgradeDataType that names what it changes. Display code reads the player's saved
 * value for that type from GameFileManager. It formats the current and next value, in percent form
 * when percentMode is set and with a max tag once levelMax is reached. Price lookups clamp to the
 * price list and ore costs grow linearly with level. Descriptions come from LocalizationManager
 * keyed by the enum name, except one type, which is handed to BaseRetrofitResearch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/lab upgrade data so", fileName = "lab upgrade data so")]
public class LabUpgradaDataSO : ScriptableObject //所有综合强化皆为此数据结构
{
    public string upgradeKey;
    public string upgradeNameCH;
    public string upgradeDesc;
    public Sprite upgradeIcon;
    /// <summary>
    /// Indexed directly by level in GetPriceWithLevel; levels past the end reuse the last entry.
    /// </summary>
    public List<int> priceList;
    public List<float> valueList;
    public bool ban;


    /// <summary>
    /// When set, the value strings multiply the stored fraction by 100 and add a percent sign, so
    /// 0.15 shows as 15%.
    /// </summary>
    public bool percentMode;
    public int priceBase = 2;
    /// <summary>
    /// Amount one level adds: GetValueWithLevel returns valueBase × level, and the preview adds it
    /// once to the saved value.
    /// </summary>
    public float valueBase = 1;
    /// <summary>
    /// At or above this level GetUpgradeValueStringByLevel shows only the saved value with the
    /// localized max tag.
    /// </summary>
    public int levelMax = 5;




    public TreeDataType thisTreeDataType;
    public BaseDataSO baseDataSO;
    public WeaponDataSO weaponDataSO;
    public MiningDeviceDataSO miningDeviceDataSO;
    public FunctionDataSO functionDataSO;
    public LevelDataSO levelDataSO;
    [Space(30f)]
    public List<WeaponDataSO> unlockWeaponDataSOs;
    /// <summary>
    /// Per-ore base cost; GetOreNeedPrice scales each count by level + 1.
    /// </summary>
    public List<OreWithCount> orePriceList;
    /// <summary>
    /// The member name of this value doubles as the localization key in GetDesc, so renaming a
    /// member changes which text is shown.
    /// </summary>
    public UpgradeDataType thisUpgradeDataType;
    public bool importantRemind;
    
    public enum TreeDataType
    {
        DataUpgrade,
        BaseData,
        WeaponData,
        MiningDeviceData,
        OneTimeUnlock,
        FunctionData,
        LevelData
    }
    /// <summary>
    /// Unity serializes enum fields by their numeric value, so inserting or reordering members
    /// shifts which upgrade existing assets refer to.
    /// </summary>
    public enum UpgradeDataType
    {
        baseAdditionalLifeMax, //设施生命上限
        baseLifeRestore, //设施生命恢复值

        baseHitDropGold, //基地啥啥受到伤害掉金币
        goldPercentInterestDiamond, //持有金币转钻石

        baseAdditionalReduceDamage, //投入一定的材料伤害减免
        slowDownChance, //投入一定的材料添加概率减速

        upgradeGetDiamondCount,

        allTypeDamageMultiplier,
        bulletTypeDamageMultiplier,
        energyTypeDamageMultiplier,
        mechanicalTypeDamageMultiplier,
        biochamicalTypeDamageMultiplier,
        explosiveTypeDamageMultiplier,

        miningRobotAdditionalMoveSpeed,
        miningRobotAdditionalMiningSpeed,

        beginGoldCount,

        goldCountAdditionalMultiplier,

        goldRushAdditionalSpeed, //实验室加速装置加速
        missileMiningAdditionalSpeed,

        relicSupplyActive,
        relicSupplyWaveReduce,
        relicSupplyRefreshTime,
        relicSupplyAdditionalChooseCount,

        allWeaponAdditionalAttackSpeed, //实验室全武器攻击速度加成

        secondWeapon,thirdWeapon,fourthWeapon,fivethWeapon,

        weaponSupplyReduceWave, //实验室改装服用武器掉落减少轮次

        goldRushDeviceActive,
        missileMiningDeviceActive,

        miningRobotSpeedUpInFirstWave, //第一波采集机器人加速

        monsterDropOreChanceAdditionalMultiplier, //怪物掉落概率额外加成
        miningRobotAdditionalCount, //额外机器人

        diamondCountAdditionalMultiplier, //钻石掉落数量额外加成
        diamondAutoSpawner, //钻石重力棒
        diamondAutoSpawnerSpeed, //钻石重力棒速度
        redOreCountAdditionalMultiplier, //红色矿石掉落数量额外加成
        redOreAutoSpawner, //红色矿石重力棒
        redOreAutoSpawnerSpeed, //红色矿石重力棒速度
        yellowOreCountAdditionalMultiplier, //金色矿石掉落数量额外加成
        yellowOreAutoSpawner, //金色矿石重力棒
        yellowOreAutoSpawnerSpeed, //金色矿石重力棒速度
        greenOreCountAdditionalMultiplier, //绿色矿石掉落数量额外加成
        greenOreAutoSpawner, //绿色矿石重力棒
        greenOreAutoSpawnerSpeed, //绿色矿石重力棒速度
        purpleOreCountAdditionalMultiplier, //紫色矿石掉落数量额外加成
        purpleOreAutoSpawner, //紫色矿石重力棒
        purpleOreAutoSpawnerSpeed, //紫色矿石重力棒速度
        pinkOreCountAdditionalMultiplier, //粉色矿石掉落数量额外加成
        pinkOreAutoSpawner, //粉色矿石重力棒
        pinkOreAutoSpawnerSpeed, //粉色矿石重力棒速度

        relicDisplayFunction, //遗物显示面板功能，在设定中解锁
        weaponDisplayFunction, //武器显示面板功能，在设定中解锁
        empty,

        miningRobotCollectOtherOreChance, //机器人采集其他矿石概率
        miningRobotCollectOtherOrePercent, //机器人采集其他矿石比例
        oreRainSpawnSpeedAdditionalMultiplier, //矿石雨生成速度
        oreRainOreCountAdditionalMultiplier, //矿石雨掉落倍率

        oreRainOreAutoPick,
        battleOverGoldTurnToOtherOrePercent,
        monsterDropAdditionalOreCountMultiplier,
        miningDeviceBeginLevel,
        weaponBeginLevel,
        levelUpReducePricePercent, //升级降低价格
        additionalMaxLevel, //额外强化等级
        levelUpAdditionalLevelCount, //额外升级数
        normalWeaponAdditionalDamageMultiplier, //普通武器伤害倍率
        rareWeaponAdditionalDamageMultiplier, //稀有武器伤害倍率
        advancedWeaponAdditionalDamageMultiplier, //进阶武器伤害倍率
        topWeaponAdditionalDamageMultiplier, //顶级武器伤害倍率
        mythWeaponAdditionalDamageMultiplier, //神话武器伤害倍率
        allOreSpawnerAdditionalSpeedMultiplier, //全矿重力棒速度
        robotAccelerateAdditionalSpeedMultiplier, //机器人加速速度
        baseRepairAdditionalValue, //基地修复附加数值
        speedForDamageTime,
        goldForDamageTime,
        relicFunctionBlackMarket, //古董黑市
		starOreCountAdditionalMultiplier,
        meatOreCountAdditionalMultiplier,
        earOreCountAdditionalMultiplier,
        pyramindOreCountAdditionalMultiplier,
        unlockEndlessMode,
        unlockBaseRetrofit,
    }



    public int GetPriceWithLevel(int level)
    {
        // An empty list means the upgrade costs nothing rather than raising an index error.
        if (priceList.Count <= 0)
        {
            return 0;
        }

        // Only the top end is clamped: with three prices, level 5 reads index 2.
        return priceList[Mathf.Min(level, priceList.Count - 1)];
    }

    public float GetValueWithLevel(int level)
    {
        // Linear in level with no cap, e.g. valueBase 0.5 at level 4 gives 2.
        return valueBase * level;
    }

    public string GetUpgradeValueStringByLevel(int level)
    {
        string str = "";
        // The preview starts from the saved total for this upgrade type, not from the level
        // argument, which only decides whether the max branch applies.
        float savedUpgradeTypeValue = GameFileManager.instance.GetSavedUpgradeTypeValue(thisUpgradeDataType);

        if (level >= levelMax)
        {
            return (percentMode?GameEngine.FloatToString(savedUpgradeTypeValue*100)+"%":GameEngine.FloatToString(savedUpgradeTypeValue)) + "  (" + LocalizationManager.Instance.Get("max") + ")";
        }
        else
        {
            // Next value is one valueBase step above the saved one, e.g. saved 0.2 and valueBase
            // 0.05 give 0.25.
            float upgradedValue = savedUpgradeTypeValue + valueBase;
            str += GameEngine.FloatToString(savedUpgradeTypeValue) + " -> <color=yellow>" + GameEngine.FloatToString(upgradedValue) + "</color>";

            if (percentMode)
            {
                // Replaces the plain string built above instead of appending to it, so percent
                // mode shows 20% -> 25% for the same numbers.
                str = GameEngine.FloatToString(savedUpgradeTypeValue * 100) + "% -> <color=yellow>" + GameEngine.FloatToString(upgradedValue * 100) + "%</color>";
            }

            return str;
        }
    }

    public List<OreWithCount> GetOreNeedPrice(int level)
    {
        List<OreWithCount> retList = new List<OreWithCount>();
        {
            foreach (var priceData in orePriceList)
            {
                // Builds fresh entries so the asset's orePriceList keeps its base counts; base
                // count 10 at level 2 costs 30.
                OreWithCount data = new OreWithCount()
                {
                    oreCount = priceData.oreCount * (level + 1),
                    oreDataSO = priceData.oreDataSO
                };
                retList.Add(data);
            }

            return retList;
        }
    }

    public string GetDesc()
    {
        // Base retrofit upgrades get their text from BaseRetrofitResearch; every other type looks
        // up the key equal to its enum member name.
        if (thisUpgradeDataType == UpgradeDataType.unlockBaseRetrofit)
            return BaseRetrofitResearch.Description(this);
        return LocalizationManager.Instance.Get(thisUpgradeDataType.ToString());
    }
}

[Serializable]
public class OreWithCount
{
    public OreDataSO oreDataSO;
    public int oreCount;
}

[Serializable]
public class OreStringWithCount
{
    public string oreNameString;
    public int oreCount;
}
