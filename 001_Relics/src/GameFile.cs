/*
 * Holds a player's saved progress and game options as serializable classes with public fields and
 * no behavior. GameFile is the root record, combining currency and ore counters, level and
 * selection indexes, and string lists of unlocked content and pending unlock reminders. It also
 * nests lists of UpgradeTreeData, GameRoundLogData and LevelDifficultyData records. OptionsFile is
 * a separate record of audio, display and effect settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable lets Unity serialize this class's public fields. The nested record types below
/// carry the same attribute, so they serialize along with it.
/// </summary>
[Serializable]
public class GameFile {
    public string recoveryProfileId;

    public int roundTime;

    /// <summary>
    /// A newly constructed GameFile starts with 10 diamonds, while every other counter starts at
    /// zero.
    /// </summary>
    public int diamondCount = 10;

    public int redCount;

    public int yellowCount;

    public int greenCount;

    public int purpleCount;

    public int pinkCount;

    public int starCount;

    public int meatCount;

    public int earCount;

    public int pyramindCount;

    public int heartCount;

    public int orangeCount;

    public int uShapeCount;

    public int darkCount;

    public int metalMaterialCount;

    public int cupCount;

    public int medalCount;

    public int reachLevel;

    public int currentChooseLevelIndex;

    public int currentChooseBaseIndex;

    /// <summary>
    /// Unlike the other lists, this one has no initializer, so it is null on a new GameFile until
    /// something assigns it.
    /// </summary>
    public List<LevelRecordData> levelRecordDatas;

    /// <summary>
    /// Space only adds a 30-pixel gap above this field in the Unity inspector and does not change
    /// the stored data.
    /// </summary>
    [Space(30f)]
    public List<UpgradeTreeData> upgradeDataList = new List<UpgradeTreeData>();

    /// <summary>
    /// A new file begins with one level, one function and two weapons already unlocked, while the
    /// relic and base lists start empty.
    /// </summary>
    public List<string> unlockedLevelList = new List<string> {
        "01 fire"
    };

    public List<string> unlockedFunctionList = new List<string> {
        "00 upgrade lab"
    };

    public List<string> unlockedWeaponList = new List<string> {
        "a 00 gun",
        "b 00 laser"
    };

    public List<string> unlockedRelicList = new List<string>();
    public List<string> unlockedBaseList = new List<string>();
    public List<string> remindUnlockedWeapons = new List<string>();
    public List<string> remindUnlockedLevels = new List<string>();
    public List<string> remindUnlockedRelics = new List<string>();
    public List<string> remindUnlockedBases = new List<string>();
    public List<string> remindUnlockedFunctions = new List<string>();
    public List<string> gameRoundPassedList = new List<string>();
    public List<string> completedTutorialTipList = new List<string>();

    public int commanderLevel;
    public int commanderExperiencePoint;
    public List<string> endlessCommanderRewardRuns = new List<string>();

    public List<RelicLevelData> relicLevelDataList = new List<RelicLevelData>();
    public bool showStory;
    public List<GameRoundLogData> logDataList = new List<GameRoundLogData>();
    public List<LevelDifficultyData> unlockedLevelDifficultyDataList = new List<LevelDifficultyData>();

    public List<string> neverUsedRelicList = new List<string>();
    public List<string> banRelicList = new List<string>();
}

[Serializable]
public class UpgradeTreeData {
    public string upgradeTreeName;

    public int upgradeTreeLevel;

    public int experienceHighWaterLevel;

    public bool refundTracked;

    public List<LabResearchCost> paidResearchCosts = new List<LabResearchCost>();
}

[Serializable]
public class GameRoundLogData {
    public int logIndex;

    public int planetIndex;

    public int waveIndex;

    /// <summary>
    /// The time is kept as a string rather than a numeric type, so any arithmetic on it needs
    /// parsing first.
    /// </summary>
    public string time;

    public int levelDifficultyLevel;

    public List<OreStringWithCount> oreWithCountList = new List<OreStringWithCount>();
}

[Serializable]
public class LevelDifficultyData {
    public string levelName;

    public int currentChooseDifficultyIndex;

    /// <summary>
    /// Difficulties are stored as int indexes, with unlocked and passed ones kept in two
    /// independent lists.
    /// </summary>
    public List<int> unlockedLevelDifficultyList = new List<int>();

    public List<int> passedLevelDifficultyList = new List<int>();
}

[Serializable]
public class OptionsFile {
    public bool noBgm;

    public bool noAudio;

    public bool noOreAudio;

    public bool hideMiningGoldFlight;

    public bool hideOreCollectionEffects;

    public bool hideMiningCriticalText;

    public bool hideWeaponTrajectories;

    public bool hideDamageNumbers;

    public bool fullScreen;

    public int resolutionIndex;

    public bool showDebugPage;

    /// <summary>
    /// Both volumes default to 1f, while every bool option defaults to false.
    /// </summary>
    public float bgmVolume = 1f;

    public float audioVolume = 1f;
}
