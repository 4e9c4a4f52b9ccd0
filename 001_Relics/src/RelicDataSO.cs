/*
 * Defines a Unity asset type for one relic: its values per level, rarity, limits and modular
 * trigger list, plus the text shown for it. The relic's current level comes from RelicManager, and
 * the value for a level comes from valueList, extended linearly past its end. Two relics, matched
 * by name, switch to built-in endless formulas and hard-coded English or Chinese descriptions
 * while the current planet is an endless level. Other descriptions fill the localized
 * "<relicName>Desc" template with a colored value string for the base, current or next level.
 */
using System.Collections.Generic;
using System.Linq;
using Outpost4.Relics;
using UnityEngine;

[CreateAssetMenu(fileName ="relic data so",menuName ="SO/relic data so")]
public class RelicDataSO : ScriptableObject //遗物数据,皆需实现
{
    /// <summary>
    /// False when GameManager or its current planet is missing; both properties are re-evaluated on
    /// every read.
    /// </summary>
    public bool UsesEndlessIronBlockRules => relicName == "ironBlock" && GameManager.instance && GameManager.instance.currentPlanetDataSO && GameManager.instance.currentPlanetDataSO.endlessLevel;
    public bool UsesEndlessGoldenSandpaperRules => relicName == "goldenSandpaper" && GameManager.instance && GameManager.instance.currentPlanetDataSO && GameManager.instance.currentPlanetDataSO.endlessLevel;

    string EndlessGoldenSandpaperDescription(int level)
    {
        // Both Chinese language variants share the Chinese text; every other language gets
        // English.
        bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        // The value is a per-coin fraction shown per 100 coins, hence × 10000: level 0 gives
        // 0.0001 → 1% and level 5 gives 0.0002 → 2%.
        string percent = (GetValueWithLevel(level) * 10000f).ToString("0.#");
        percent = "<color=yellow>" + percent + "%</color>";
        return LocalizationManager.Instance.Get(relicName) + "\n\n" + (chinese ? "每获100非挖矿金币，伤害+" + percent + "。\n合计每100金币最多+6%；每件累计上限+100%，多件叠加上限。" : "Per 100 non-mining coins: +" + percent + " damage.\nCombined gain capped at 6% per 100 coins. Total cap: +100% per copy; caps stack.");
    }

    string EndlessIronBlockDescription(int level)
    {
        bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        // The shown value is × 100: level 0 gives 0.010 → 1% and level 5 gives 0.020 → 2%.
        return LocalizationManager.Instance.Get(relicName) + "\n\n" + (chinese ? "无尽模式：每完成一波，每件铁块使所有武器伤害 +" + (GetValueWithLevel(level) * 100f).ToString("0.#") + "%。多件合计每波最多 +3%，铁块自身累计加成最多 +100%。" : "Endless: each Iron Block grants +" + (GetValueWithLevel(level) * 100f).ToString("0.#") + "% weapon damage per cleared wave. Combined gain is capped at +3% per wave and +100% total from Iron Block.");
    }

    public string GetDesc()
    {
        if (UsesEndlessGoldenSandpaperRules)
            return EndlessGoldenSandpaperDescription(GetRelicLevel());
        if (UsesEndlessIronBlockRules)
            return EndlessIronBlockDescription(GetRelicLevel());
        string desc = "";

        desc = "";

        string n = LocalizationManager.Instance.Get(relicName);
        // Only this full description uppercases the name and adds a blank line; the level variants
        // below do neither.
        n = n.ToUpper();
        desc += n;
        desc += "\n";
        desc += "\n";

        try
        {
            // The template's {0} receives the current value string; a malformed template throws
            // FormatException.
            desc += string.Format(LocalizationManager.Instance.Get(relicName + "Desc"), GetValueString());
            
        }
        catch (System.Exception)
        {
            // Logs the relic name and its relicDesc field, then rethrows so the caller still sees
            // the failure.
            Debug.LogError("wrong relic"+relicName+"\n text"+relicDesc);
            throw;
        }

        return desc;
    }


    public string GetDescWithCurrentLevel()
    {
        if (UsesEndlessGoldenSandpaperRules)
            return EndlessGoldenSandpaperDescription(GetRelicLevel());
        if (UsesEndlessIronBlockRules)
            return EndlessIronBlockDescription(GetRelicLevel());
        string desc = "";

        desc = "";

        string n = LocalizationManager.Instance.Get(relicName);
        desc += n;
        desc += "\n";

        // Shows the current level value in black, without the base-value prefix that GetDesc adds.
        desc += string.Format(LocalizationManager.Instance.Get(relicName + "Desc"), GetCurrentLevelValueString());

        return desc;
    }

    public string GetDescWithNextLevel()
    {
        // Endless relics preview one level up with the same built-in formulas.
        if (UsesEndlessGoldenSandpaperRules)
            return EndlessGoldenSandpaperDescription(GetRelicLevel()+1);
        if (UsesEndlessIronBlockRules)
            return EndlessIronBlockDescription(GetRelicLevel()+1);
        string desc = "";

        desc = "";

        string n = LocalizationManager.Instance.Get(relicName);
        desc += n;
        desc += "\n";

        desc += string.Format(LocalizationManager.Instance.Get(relicName + "Desc"), GetNextLevelValueString());

        return desc;
    }


    public string GetBasicValueString()
    {
        // Reads valueList[0] directly, so this needs at least one entry.
        string value = valueList[0].ToString();

        if (percentMode)
        {
            value = (valueList[0] * 100).ToString()+"%";
        }

        value = "(" + value + ")";
        value = "<color=black>" + value + "</color>";

        return value;
    }

    public string GetValueString()
    {
        string value = GetValue().ToString("0.##");

        if (percentMode)
        {
            // Percent mode keeps three decimals where plain values keep two: 0.1234 shows as
            // 12.34%, while plain 1.234 shows as 1.23.
            value = (GetValue() * 100).ToString("0.###") + "%";
        }

        value = "<color=yellow>" + value + "</color>";
        value = "<size=30>" + value + "</size>";
        value = " " + value + " ";

        // At level 0 the base value would repeat the shown one, so it is prefixed only from level
        // 1 on. For example, values 0.1 and 0.2 in percent mode at level 1 show (10%) before the
        // yellow 20%.
        if (GetRelicLevel() > 0)
        {
            value = GetBasicValueString() + value;
        }
        return value;
    }

    public float GetValue()
    {
        int level = GetRelicLevel();

        return GetValueWithLevel(level);
    }

    public float GetNextLevelValue()
    {
        int level = GetRelicLevel();

        level++;

        // An empty valueList returns 0 here before GetValueWithLevel runs, including for the two
        // endless relics.
        if (valueList.Count <= 0)
        {
            return 0;
        }
        

        return GetValueWithLevel(level);
    }

    public float GetValueWithLevel(int _level)
    {
        if (UsesEndlessGoldenSandpaperRules)
            return 0.0001f + 0.00002f * Mathf.Clamp(_level, 0, maxLevel);
        if (UsesEndlessIronBlockRules)
            return 0.010f + 0.002f * Mathf.Clamp(_level, 0, maxLevel);
        if (valueList.Count <= 0)
        {
            return 0;
        }

        if (_level < valueList.Count)
        {
            return valueList[_level];
        }
        else
        {
            // Past the list, the last step continues linearly. For values 1, 2, 4, level 4 gives 4
            // + 2×2 = 8. A single-entry list keeps its one value.
            return valueList[valueList.Count - 1] + (valueList[valueList.Count - 1] - valueList[Mathf.Max(0, valueList.Count - 2)]) * (_level - valueList.Count + 1);
        }
    }

    public int GetTrophyUpgradePrice()
    {
        int rarityFactor;
        switch (thisStuffRarity)
        {
            case StuffRarity.rare: rarityFactor = 2; break;
            case StuffRarity.advanced: rarityFactor = 3; break;
            case StuffRarity.myth: rarityFactor = 4; break;
            case StuffRarity.legend: rarityFactor = 5; break;
            default: rarityFactor = 1; break; // normal
        }

        // Negative levels count as 0; a myth relic at level 2 costs 3 × 4 = 12.
        return (Mathf.Max(0, GetRelicLevel()) + 1) * rarityFactor;
    }
    public int maxCount = 999;
    /// <summary>
    /// GetMaxLevelString shows 999 as ∞, and this value also bounds the level clamp in the endless
    /// formulas.
    /// </summary>
    public int maxLevel = 999;

    [Header("Modular triggers (event -> all conditions -> effects)")]
    public System.Collections.Generic.List<RelicTriggerData> triggers = new System.Collections.Generic.List<RelicTriggerData>();

    public int GetRelicLevel()
    {
        // maxLevel of 0 or below means the relic never levels, so RelicManager is not consulted.
        if (maxLevel <= 0)
        {
            return 0;
        }

        int level = 0;

        // Scans every entry, so if the name appears more than once the last one wins; no entry
        // means level 0.
        foreach (var i in RelicManager.instance.relicLevelDataList)
        {
            if (i.relicName == relicName)
            {
                level = i.relicLevel;
            }
        }

        return level;
    }

    public string GetCurrentLevelValueString()
    {
        string value = GetValue().ToString("0.##");

        if (percentMode)
        {
            value = (GetValue() * 100).ToString("0.###") + "%";
        }

        value = "<color=black>" + value + "</color>";
        return value;
    }

    public string GetNextLevelValueString()
    {
        string value = GetNextLevelValue().ToString("0.##");

        if (percentMode)
        {
            value = (GetNextLevelValue() * 100).ToString("0.###") + "%";
        }

        value = "<color=yellow>" + value + "</color>";

        return value;
    }

    public string GetMaxLevelString()
    {
        // Only exactly 999 prints as infinity; any other value prints as a number.
        if (maxLevel == 999)
            return "∞";

        return maxLevel.ToString();
    }


    public bool unlockedByDefault;
    public string relicName;
    public string relicNameCH;
    public string relicDesc;
    /// <summary>
    /// Entry i is the value at level i; GetValueWithLevel extends the list past its end.
    /// </summary>
    public List<float> valueList;
    public Sprite relicIcon;
    /// <summary>
    /// Makes the value strings multiply by 100 and append %.
    /// </summary>
    public bool percentMode;
    [Space(30f)]
    public int appearTimeInGame;
    [Space(30f)]
    [Header("-------")]
    public List<Bullet.BulletType> affectedBulletTypeList;
    public bool affectAllWeapon;

    public StuffRarity thisStuffRarity;
}
