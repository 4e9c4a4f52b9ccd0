/*
 * Defines a Unity asset type holding one planet level's settings, together with the balance curves
 * for its endless variant. Instance methods build the display name and description, pick a
 * weighted random ore type, and compute monster life multipliers and spawn intervals per wave.
 * Static helpers supply the wave-dependent health, speed and recycle-bonus factors that those
 * methods combine. Endless curves repeat in five-wave cycles, with thresholds at waves 5, 10, 25
 * and 42. The life multiplier also reads the run's recycle bonuses from TempDataManager when an
 * instance exists.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[CreateAssetMenu(menuName ="SO/level data so",fileName ="level data so")]
public class LevelDataSO : ScriptableObject // 关卡(纵轴排布的星球)所有数据、产出和怪物平衡结构
{
    public int levelIndex;
    public Sprite levelImage;
    public Sprite levelIcon;

    public string levelNameKey;
    public string levelName;
    public int levelDifficult;
    /// <summary>
    /// GetLevelDesc counts waves from currentPlanetWavesDataSO rather than from this field.
    /// </summary>
    public int wavesCount;
    public float averageGameTime;

    public string desc;
    public List<MiningDeviceDataSO> miningDeviceDataSOs;
    public bool notAvailableInDemo;
    public List<LevelDataSO> unlockLevelDataSOList;
    /// <summary>
    /// Weights for GetRandomDropOreType; each chance is relative to their sum, not a percentage.
    /// </summary>
    public List<OreWithChance> oreWithChanceList;
    public bool beginWithFightning; //直接进入战斗
    public bool noMeteorShower; //无陨石
    public bool hideInLevelChoosePanel; //选择页面中隐藏
    public bool fightOverSetChoosedLevel; //战斗结束设置为
    public int fightOverSetChoosedLevelIndex; //战斗结束设置为 星球 序号
    public bool noBaseUpgrade;
    public bool noMiningDeviceUpgrade;
    public bool useCustomWeaponWaveIndexList; //波次物品
    public bool useCustomRelicWaveIndexList; //波次物品
    public bool useCustomPlanetBGSprite;
    public int customPlanetBGSpriteIndex; //星球背景替换
    public bool monsterDontDropOre;

    public bool leavePlanetWithBaseDestroyedStoryAnimation;

    public float resourcesMultiplier = 1;

    [Header("----- custom data -----")]
    public int weaponCountMultiplier = 1;
    public float weaponFireSpeedMultiplier = 1;
    public float weaponDamageMultiplier = 1;
    public float monsterCountMultiplier = 1;
    public float monsterLifeMultiplier = 1;
    public float goldOreCountMultiplier = 1;
    public int minerRobotCountMultiplier = 1;
    public float miningRobotMoveSpeedMultiplier = 1;
    public float miningRobotMiningSpeedMultiplier = 1;
    public float baseLifeMultiplier = 1;
    public List<int> customWeaponWaveIndexList = new List<int>();
    public List<int> customRelicWaveIndexList = new List<int>();
    public List<WeaponDataSO> customUnlockWeaponDataSOList = new List<WeaponDataSO>();

    //=========================

    public PlanetWavesDataSO currentPlanetWavesDataSO;
    public int additionalWeaponLevelAdd;

    [Space(50f)]

    public bool endlessLevel;
    [Min(1f)] public float endlessHealthGrowthPerStage = 1.9f;
    public bool noLabAddition;

    /// <summary>
    /// GetLifeMultiplierWithWaveIndex expects ascending waveIndex order, since the last matching
    /// entry wins and the final entry anchors the endless extension.
    /// </summary>
    public List<MonsterLifeMultiplierAfterWaveIndex> monsterLifeMultiplierAfterWaveIndexList = new List<MonsterLifeMultiplierAfterWaveIndex>();

    public string GetDisplayName()
    {
        return LocalizationManager.Instance.Get(endlessLevel ? "endlessSectorName" : levelNameKey);
    }

    public string GetLevelDesc()
    {
        // Endless levels skip the difficulty, wave and time lines.
        if (endlessLevel)
            return GetDisplayName() + "\n\n" + LocalizationManager.Instance.Get("endlessSectorRules");

        string str = "";
        str += LocalizationManager.Instance.Get(levelNameKey);
        // The wave count comes from currentPlanetWavesDataSO.waveDatas, so that asset must be
        // assigned for this text to build.
        str += "\n\n"
        + LocalizationManager.Instance.Get("difficulty")
        + ": "
        + levelDifficult.ToString()
        + "\n"
        + LocalizationManager.Instance.Get("waves")
        + ": "
        + currentPlanetWavesDataSO.waveDatas.Count.ToString()
        + "\n"
        + LocalizationManager.Instance.Get("estimatedTime")
        + ": "
        + averageGameTime.ToString()
        + " min";
        return str;
    }

    public OreDataSO.OreType GetRandomDropOreType()
    {
        int total = 0;

        foreach (var oreWithChance in oreWithChanceList)
        {
            total += oreWithChance.chance;
        }

        // Example: chances 3 and 1 give a total of 4; a roll below 3 picks the first ore, so it
        // drops three times in four.
        float random = UnityEngine.Random.value * total;
        float cum = 0;

        foreach (var oreWithChance in oreWithChanceList)
        {
            cum += oreWithChance.chance;

            if (random < cum)
            {
                return oreWithChance.oreDataSO.thisOreType;
            }
        }

        // Reached when the list is empty or every chance is zero.
        return OreDataSO.OreType.Diamond;
    }

    public static float GetEndlessPhaseHealthFactor(int wave)
    {
        // From wave 11 onward the boss stages get a modest fixed uplift;
        // waves 6-10 keep the old shape.
        if (wave <= 5) return 1f;
        // Position within the five-wave cycle that starts at wave 6, so waves 8 and 10 are the
        // light and heavy bosses. Past wave 10 these become 1.705 = 1.55 × 1.1 and 2.415 = 2.10 ×
        // 1.15; wave 15 gives 2.415.
        switch ((wave - 6) % 5)
        {
            case 0: return 1.00f;
            case 1: return 1.05f; // reward reads
            case 2: return wave <= 10 ? 1.55f : 1.705f; // light boss
            case 3: return 1.18f;
            case 4: return wave <= 10 ? 2.10f : 2.415f; // heavy boss
            default: return 1f;
        }
    }


    public static float LateRecyclePressure(int wave, int damageBonus, int oreBonus)
    {
        // The heaviest choices are runtime recycle shop bonuses: +0.12 damage
        // and +0.06 resources each, shared by economy and enemy HP.
        if (wave <= 42) return 1f;
        // Negative bonuses count as zero and the extra is capped at 1.25, so the factor stays
        // between 1 and 2.25; damage 3 and ore 4 give 1 + 0.36 + 0.24 = 1.60.
        return 1f + Mathf.Min(1.25f, 0.12f * Mathf.Max(0, damageBonus) + 0.06f * Mathf.Max(0, oreBonus));
    }

    public static float LateBaseHealth(float raw, float baseHealth, int level, int wave)
    {
        // Up to wave 42 the caller's value passes through unchanged.
        if (wave <= 42) return raw;
        // Within each group of three levels the gate runs 1, 4, 8, and the power doubles per
        // completed group (integer division). Levels 0 to 5 therefore give 1, 4, 8, 2, 8, 16 times
        // baseHealth.
        float floorGate = level % 3 == 0 ? 1f : level % 3 == 1 ? 4f : 8f;
        return baseHealth * floorGate * (float)Math.Pow(2.0, level / 3);
    }

    public static float LateBaseSpeed(float speed, int wave)
    {
        // After wave 42 base speed is capped at 0.85; before that it passes through.
        return wave > 42 ? Mathf.Min(speed, 0.85f) : speed;
    }

    public static float GetEndlessLateHealthFactor(int wave)
    {
        // Starting at wave 26 the player already owns high-rarity,
        // max-explore kits.  Make every later heavy pressure-test
        // boss meaningfully tougher instead of repeating the low,
        // mid and high variants at the same HP.
        if (wave <= 25) return 1f;
        // Integer stage count: waves 26–30 give 2.1, 31–35 give 2.7, 36–40 give 3.3 and 41–45 give
        // 3.9; from wave 46 the 4.5 cap holds.
        int pressure = (wave - 26) / 5;
        return Mathf.Min(4.5f, 2.1f + pressure * 0.6f);
    }

    public static float GetEndlessLateSpeedFactor(int wave)
    {
        // The heavy stages need pursuit pressure in addition to damage
        // sponge: late normal enemies outrun even a restored upgraded
        // base, so keep every meaningful heavy checkpoint fast.
        if (wave <= 25) return 1f;
        // Since 41 − 26 = 15 is a multiple of five, the cycle position matches the branch below
        // and only the values drop, e.g. wave 43 gives 1.35 and wave 44 gives 1.20.
        if (wave > 42)
            return (wave - 41) % 5 == 2 || (wave - 41) % 5 == 4 ? 1.35f : 1.20f;
        // Waves 26 to 42: cycle positions 2 and 4 (waves 28, 30, 33, 35, …) get 1.65, the rest get
        // 1.35.
        switch ((wave - 26) % 5)
        {
            case 2:
            case 4:
                return 1.65f;
            default:
                return 1.35f;
        }
    }
    public float GetEndlessSpawnInterval(int wave, int copies)
    {
        // Late-wave interval, seconds per enemy copy
        if (wave > 42)
            return (new[] {0.15f,0.145f,0.135f,0.155f,0.130f})[(wave-41)%5] * Mathf.Max(0.82f, 1f - (wave-43)*0.0010f) * Math.Max(1, copies);
        // Early waves use a flat 0.35 s that does not scale with copies.
        if (wave <= 5) return 0.35f;
        float interval;
        switch ((wave - 6) % 5)
        {
            case 0: interval = 0.24f; break; // continuous threat
            case 1: interval = 0.24f; break;
            case 2: interval = 0.18f; break; // boss bursts
            case 3: interval = 0.26f; break;
            case 4: interval = 0.15f; break; // heavy boss
            default: interval = 0.24f; break;
        }
        // For waves above 10 this second table replaces the value just chosen.
        if (wave > 10)
            switch ((wave - 6) % 5)
            {
                case 0: interval = 0.21f; break;
                case 1: interval = 0.21f; break;
                case 2: interval = 0.15f; break;
                case 3: interval = 0.24f; break;
                case 4: interval = 0.12f; break;
                default: interval = 0.21f; break;
            }

        // Waves above 42 returned earlier, so this applies to waves 30–42: 0.70, except 0.85 at
        // wave 40 and 1.00 at wave 42.
        float late = (wave >= 30 && wave <= 50) ? (wave == 42 ? 1.00f : (wave == 40 ? 0.85f : 0.70f)) : 1f;
        // Example, wave 33: cycle index 2 gives 0.15, then × 0.85 × 0.70 ≈ 0.089 s per copy;
        // copies below 1 count as 1.
        return interval * (wave > 25 ? 0.85f : 1f) * late * Math.Max(1, copies);
    }



    /// <summary>
    /// Adding 5 before the second modulo keeps the index non-negative for waves below 41: wave 38
    /// gives −3 + 5 = 2, which selects 1.10.
    /// </summary>
    static float LatePhaseFactor(int wave)
    {
        // The 5-wave cycle is phased on wave 41, also for waves before it.
        return (new[] {0.90f,1.00f,1.10f,0.94f,1.18f})[((wave-41)%5+5)%5];
    }

    public float GetLifeMultiplierWithWaveIndex(int _waveIndex)
    {
        // With no entries every wave uses multiplier 1.
        if (monsterLifeMultiplierAfterWaveIndexList.Count == 0)
        {
            return 1f;
        }

        // Starting from the first entry means waves before its waveIndex still use its multiplier.
        MonsterLifeMultiplierAfterWaveIndex curData = monsterLifeMultiplierAfterWaveIndexList[0];

        foreach (var item in monsterLifeMultiplierAfterWaveIndexList)
        {
            if(_waveIndex >= item.waveIndex)
            {
                curData = item;
            }
        }

        // The last list entry anchors the endless extension beyond the authored waves.
        var last = monsterLifeMultiplierAfterWaveIndexList[monsterLifeMultiplierAfterWaveIndexList.Count - 1];
        if (endlessLevel && _waveIndex > last.waveIndex)
        {
            // Pin waves 26-30, then add a mild ratio per 5-wave stage.
            int pressure = (_waveIndex - 6) / 5 - (last.waveIndex - 6) / 5;
            // Example: last entry at wave 26 and current wave 36 give pressure 6 − 4 = 2, so 1.14²
            // ≈ 1.30; both waves sit at phase 0.90, so the phase ratio is 1.
            double endlessHealth = last.lifeMultiplier * Math.Pow(1.14f, pressure) * LatePhaseFactor(_waveIndex) / LatePhaseFactor(last.waveIndex);
            // That result is then × 3.3 from GetEndlessLateHealthFactor(36) and × 1 from recycle
            // pressure (wave ≤ 42), ≈ 4.29 × the last multiplier, capped at 1e18. Without a
            // TempDataManager instance the recycle bonuses count as 0.
            return (float)Math.Min(1e18, endlessHealth * GetEndlessLateHealthFactor(_waveIndex) * LateRecyclePressure(_waveIndex, TempDataManager.instance ? TempDataManager.instance.recycleDamageBonus : 0, TempDataManager.instance ? TempDataManager.instance.recycleOreBonus : 0));
        }
        // Inside the authored range, endless levels still apply the late health and recycle
        // factors to the matched entry; other levels use the entry as is.
        return curData.lifeMultiplier * (endlessLevel ? GetEndlessLateHealthFactor(_waveIndex) * LateRecyclePressure(_waveIndex, TempDataManager.instance ? TempDataManager.instance.recycleDamageBonus : 0, TempDataManager.instance ? TempDataManager.instance.recycleOreBonus : 0) : 1f);
    }
}

[Serializable]
public class OreWithChance
{
    public OreDataSO oreDataSO;
    /// <summary>
    /// Relative weight; see GetRandomDropOreType.
    /// </summary>
    public int chance;
}

[Serializable]
public class MonsterLifeMultiplierAfterWaveIndex
{
    /// <summary>
    /// This multiplier applies from this wave on until a later entry's waveIndex is reached.
    /// </summary>
    public int waveIndex;
    public float lifeMultiplier = 1;
}
