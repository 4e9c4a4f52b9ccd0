/*
 * Keeps a serializable level record for one relic, whose upgrade cost is recomputed from its
 * level, and pairs a relic asset with a count. Call Init before reading the cost field. LevelUp
 * raises the level, recomputes the cost, calls RelicManager.RebuildModularRelics, copies
 * RelicManager's list into the game file and saves it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class RelicLevelData
{
    public string relicName;
    public int relicLevel;//圣遗物等级
    public int relicExperiencePoint;//当前经验
    public int relicExperienceUpgradeNeedValue;//升级所需经验值
    //初始化一个圣遗物
    public void Init()
    {
        GetUpgradeNeedValue();
    }
    public void GetRelic()
    {

    }
    
    //升级圣遗物
    public void LevelUp()
    {
        relicLevel += 1;
        GetUpgradeNeedValue();
        RelicManager.instance.RebuildModularRelics();
        GameFileManager.instance.currentGameFile.relicLevelDataList = RelicManager.instance.relicLevelDataList;
        GameFileManager.instance.SaveGameFile();
    }

    //计算下次升级所需经验
    private void GetUpgradeNeedValue()
    {
        // Cost grows linearly with the level: level 0 needs 3, level 2 needs 9.
        relicExperienceUpgradeNeedValue = 3 * (relicLevel + 1);
    }
}

[System.Serializable]
public class RelicWithCount
{
    public RelicDataSO relicDataSO;
    public int relicDataSOCount;
}
