/*
 * Displays one round's log entry as a planet icon plus a line of localized labels and values,
 * followed by a line of ore counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoundLogContainer : ContainerBase
{
    public Text contentText;
    public GameRoundLogData logData;
    public LevelDataSO currentlevelDataSO;
    public Image planetIconImage;

    void Start()
    {
        FadeIn();
    }

    public void SetRoundLog(GameRoundLogData _gameRoundLogData)
    {
        logData = _gameRoundLogData;
        ShowContainer();
    }

    public void ShowContainer()
    {
        // Each value follows its localized label and a colon, with entries separated by three
        // spaces. The ore line lists each ore's localized name and count in list order.
        currentlevelDataSO = GetPlanetDataByIndex(logData.planetIndex);
        planetIconImage.sprite = currentlevelDataSO.levelIcon;
        GameEngine.FixImageWithSize(planetIconImage, 100f);
        string s = LocalizationManager.Instance.Get("round") + ":" + logData.logIndex.ToString();
        s += "   ";
        s += LocalizationManager.Instance.Get("planet") + ":" + LocalizationManager.Instance.Get(currentlevelDataSO.levelNameKey);
        s += "   ";
        s += LocalizationManager.Instance.Get("waves") + ":" + logData.waveIndex.ToString();
        s += "   ";
        s += LocalizationManager.Instance.Get("duration") + ":" + logData.time;
        s += "   ";
        s += LocalizationManager.Instance.Get("difficulty") + ":" + logData.levelDifficultyLevel.ToString();
        s += "\n";
        foreach (OreStringWithCount osc in logData.oreWithCountList)
        {
            s += LocalizationManager.Instance.Get(osc.oreNameString) + ":" + osc.oreCount.ToString();
            s += "   ";
        }
        contentText.text = s;
    }

    /// <summary>
    /// Loads every LevelDataSO under the levelDataSOs resources folder on each call and returns the
    /// first one with a matching levelIndex. An index with no match falls back to the first loaded
    /// asset.
    /// </summary>
    public LevelDataSO GetPlanetDataByIndex(int index)
    {
        LevelDataSO[] levelDataSOs = Resources.LoadAll<LevelDataSO>("levelDataSOs");
        foreach (LevelDataSO ld in levelDataSOs)
        {
            if (ld.levelIndex == index)
            {
                return ld;
            }
        }

        return levelDataSOs[0];
    }
}
