/*
 * Reads saved research levels and decides whether a lab upgrade can be bought now from its saved
 * level, its prerequisite and the player's ore.
 */
using UnityEngine;

public static class LabUpgradeAvailability {
    public static int SavedLevel(LabUpgradaDataSO data) {
        if (!data || !GameFileManager.instance || GameFileManager.instance.currentGameFile == null) return 0;
        int level = GameFileManager.instance.GetUpgradeTreeLevel(data.name);
        // Level entries for an endless level that is already unlocked count as at least level 1.
        if (data.thisTreeDataType == LabUpgradaDataSO.TreeDataType.LevelData && data.levelDataSO &&
            data.levelDataSO.endlessLevel &&
            GameFileManager.instance.currentGameFile.unlockedLevelList.Contains(data.levelDataSO.name))
            level = Mathf.Max(1, level);
        return level;
    }

    public static bool CanPurchase(LabUpgradaDataSO data, LabUpgradaDataSO prerequisite = null) {
        if (data && data.thisUpgradeDataType == LabUpgradaDataSO.UpgradeDataType.unlockBaseRetrofit) {
            if (!BaseRetrofit.ChannelEnabled) return false;
            // Base retrofit unlocks need the retrofit channel enabled and use their own
            // prerequisite instead of the one passed in.
            prerequisite = BaseRetrofitResearch.PrerequisiteFor(data);
        }
        if (!data || data.ban || !GameFileManager.instance ||
            GameFileManager.instance.currentGameFile == null || !MoneyManager.instance) return false;
        if (prerequisite && SavedLevel(prerequisite) == 0 &&
            (!DebugManager.instance || !DebugManager.instance.showAllLabUpgradeContainer))
            return false;
        int level = SavedLevel(data);
        // Only the default tree data type can rise past level 1.
        int max = data.thisTreeDataType == default(LabUpgradaDataSO.TreeDataType) ? data.levelMax : 1;
        if (level >= max || level >= data.levelMax) return false;
        foreach (OreWithCount price in data.orePriceList)
            if (price.oreDataSO && MoneyManager.instance.GetOreCount(price.oreDataSO) <
                (long)price.oreCount * (level + 1)) return false;
        return true;
    }
}
