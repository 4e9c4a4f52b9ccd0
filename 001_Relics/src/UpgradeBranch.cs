/*
 * Describes one upgrade line, with per-level value and price tables edited in the inspector. Its
 * helpers look up, extrapolate and format those values for the upgrade panel. Lookups use level
 * offsets and a damage multiplier from UpgradePanel.instance's current branch data and
 * GameFileManager.instance, so both must exist. SetData rebuilds both tables from their first
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Events;

[Serializable]
public struct UpgradeBranch
{
    public string typeString;
    public string typeStringCH;
    public bool unlimited;


    [Space(30)]
    public DataUpgradeType priceDataUpgradeType;
    public List<int> priceList;

    [Space(30)]
    public DataUpgradeType valueDataUpgradeType;
    public List<float> valueList;

    public bool hide;

    public Sprite upgradeBranchIcon;

    public string FormatUpgradeValue(float value)
    {
        if( typeString == "crit" )
        {
            return GameEngine.floatToPercentString(value);
        }
        else
        {
            return GameEngine.FloatToString(value);
        }
    }

    public string GetUpgradeString(int level)
    {
        // lifeMax shows the base's live maximum and that plus the next step: levels 3 and 4 worth
        // 100 and 120, with a current 150, show 150 and 170. Other types cap at valueList.Count
        // plus the saved extra levels and then show the value with the max label.
        if( typeString == "lifeMax")
        {
            float currentValue = TheBase.instance.lifeMax;
            float nextValue = TheBase.instance.lifeMax + (GetValue(level+1) - GetValue(level));

            return "  " + GameEngine.FloatToString(currentValue) + "---><color=yellow>" + GameEngine.FloatToString(nextValue) + "</color>";
        }
        else
        {
            int maxLevel = valueList.Count;
            maxLevel += (int)GameFileManager.instance.additionalMaxLevel;

            if (level >= maxLevel)
            {
                return "  <color=yellow>" + FormatUpgradeValue(GetValue(level)) + "</color>  " + LocalizationManager.Instance.Get("max");
            }
            else
            {
                return "  " + FormatUpgradeValue(GetValue(level)) + "---><color=yellow>" + FormatUpgradeValue(GetValue(level + 1)) + "</color>";
            }
        }
    }

    public float GetValue(int level)
    {
        // Mining-device value stats and weapon damage stats are shifted by saved starting levels
        // before the table lookup. The multiplier then applies only when typeString contains
        // lowercase "damage".
        if (UpgradePanel.instance.currentUpgradeBranchDataSO.thisUpgradeBranchType == UpgradeBranchType.MiningDevice)
        {
            if (typeString.Contains("value") || typeString.Contains("Value"))
            {
                level += (int)GameFileManager.instance.miningDeviceBeginLevel;
            }
        }
        else if (UpgradePanel.instance.currentUpgradeBranchDataSO.thisUpgradeBranchType == UpgradeBranchType.Weapon)
        {
            if (typeString.Contains("damage") || typeString.Contains("Damage"))
            {
                level += (int)GameFileManager.instance.weaponBeginLevel;
            }
        }

        if (typeString.Contains("damage"))
        {
            return (GetValueInValueList(level)) * UpgradePanel.instance.currentUpgradeBranchDataSO.damageMultiplier;
        }
        else
        {
            return GetValueInValueList(level);
        }
    }


    public float GetValueInValueList(int level)
    {
        // Past the table, it carries on with the last step: {2, 4, 6} at level 5 gives 6 + 2×3 =
        // 12. This needs at least two entries.
        if ( level <= valueList.Count-1 )
        {
            return valueList[level];
        }
        else
        {
            float anotherValue = (valueList[valueList.Count-1] - valueList[valueList.Count-2]) * (level-(valueList.Count-1));

            return valueList[valueList.Count-1] + anotherValue;
        }
    }

    public int GetPrice(int level)
    {
        // Levels past the table reuse the last price.
        if (level >= priceList.Count)
        {
            return priceList[priceList.Count - 1];
        }
        else
        {
            return priceList[level];
        }
    }

    /// <summary>
    /// Inspector action that overwrites both tables. Normal scales a fixed curve so that entry 0
    /// keeps its value, and AddOne adds 0, 1, 2… to the first value. Each curve limits the table
    /// length to 12 or 13 entries.
    /// </summary>
    [ContextMenu("set data")]
    public void SetData()
    {
        //value
        float valueFirst = valueList[0];

        switch (valueDataUpgradeType)
        {
            case DataUpgradeType.Normal:
                List<float> valueCurveList = new List<float> { 2, 3, 4, 5, 6, 8, 10, 12, 14, 16, 18, 20 };

                for (int i = 0; i < valueList.Count; i++)
                {
                    // A first value of 3 gives 3, 4.5, 6, 7.5 and so on.
                    valueList[i] = valueCurveList[i] / valueCurveList[0] * valueFirst;
                }
                break;

            case DataUpgradeType.AddOne:
                List<float> valueAdd = new List<float> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
                for (int i = 0; i < valueList.Count; i++)
                {
                    valueList[i] = valueAdd[i] + valueFirst;
                }
                break;
        }

        //price 
        int priceFirst = priceList[0];
        switch (priceDataUpgradeType)
        {
            case DataUpgradeType.Normal:
                List<float> priceCurveList = new List<float> { 2, 4, 10, 18, 36, 80, 160, 320, 640, 1500, 3000, 5000, 10000 };

                for (int i = 0; i < priceList.Count; i++)
                {
                    // A first price of 5 gives 5, 10, 25, 45 and so on, rounded to whole numbers.
                    priceList[i] = Mathf.RoundToInt(priceCurveList[i] / priceCurveList[0] * priceFirst);
                }
                break;

            case DataUpgradeType.AddOne:
                List<float> priceAdd = new List<float> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
                for (int i = 0; i < priceList.Count; i++)
                {
                    // The offsets start at 0, so a first price of 10 becomes 10, 11, 12, and so
                    // on.
                    priceList[i] = (int)priceAdd[i] + priceFirst;
                }
                break;
        }

    }

    public string GetDesc()
    {
        return LocalizationManager.Instance.Get(typeString);
    }
}
