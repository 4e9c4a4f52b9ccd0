/*
 * Holds the player's persistent save and options in memory, loads them in Awake, and writes them
 * back after each change. It also caches the summed lab upgrade bonuses as public floats for other
 * code to read. Loading uses one of two stores: a PlayerPrefs-only store when the debug flag is
 * on, or otherwise a pretty-printed JSON file on disk, its ".bak" copy and a PlayerPrefs mirror
 * tried in that order; if none loads, a fresh GameFile is created and saved. The unlock, ore, win,
 * ban and log methods each edit currentGameFile and then call SaveGameFile. Lab bonuses flow from
 * saved tree levels through GetUpgradeTreeValue and GetSavedUpgradeTypeValue into SetData, which
 * runs in Start and after each UpgradeTree; GetValueWithUpgradeDataType and the reflection lookups
 * by name then read the cached fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class GameFileManager : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key that holds the whole GameFile JSON when DebugManager.useLocalSaveFile is on.
    /// It is a different key from "gameFile3", so the two modes never read each other's saves.
    /// </summary>
    public static string localFileSaveString="localFileSaveString";
    /// <summary>
    /// Assigned in Awake with no check for an existing instance, so if two managers exist, the one
    /// whose Awake runs later wins.
    /// </summary>
    public static GameFileManager instance;
    /// <summary>
    /// LoadGameFile and SetBasicFile replace this object rather than changing it, so a reference to
    /// the old GameFile kept elsewhere stops following the save after a load or reset.
    /// </summary>
    public GameFile currentGameFile;
    /// <summary>
    /// Read from the PlayerPrefs key "optionsFile" on load. SaveGameFile writes it back only in its
    /// disk branch, after the game file.
    /// </summary>
    public OptionsFile currentOptionsFile;

    /// <summary>
    /// Each float below holds the lab bonus for one UpgradeDataType, summed over every matching lab
    /// asset by SetData. Until Start calls SetData, they hold their serialized values. Because they
    /// are public, GetValueWithString, GetLevelByString and SetValueByKey can reach them by their
    /// exact field names.
    /// </summary>
    [Header("--- value ---")]
    public float baseAdditionalLifeMax;
    public float baseLifeRestore;
    public float baseHitDropGold;
    public float goldPercentInterestDiamond;
    public float baseAdditionalReduceDamage;
    public float slowDownChance;
    public float upgradeGetDiamondCount;
    public float allTypeDamageMultiplier;
    public float bulletTypeDamageMultiplier;
    public float energyTypeDamageMultiplier;
    public float mechanicalTypeDamageMultiplier;
    public float biochamicalTypeDamageMultiplier;
    public float explosiveTypeDamageMultiplier;
    public float miningRobotAdditionalMoveSpeed;
    public float miningRobotAdditionalMiningSpeed;
    public float beginGoldCount;
    public float goldCountAdditionalMultiplier;
    public float goldRushAdditionalSpeed;
    public float missileMiningAdditionalSpeed;
    public float relicSupplyActive;
    public float relicSupplyWaveReduce;
    public float relicSupplyRefreshTime;
    public float relicSupplyAdditionalChooseCount;
    public float allWeaponAdditionalAttackSpeed;
    public float secondWeapon;
    public float thirdWeapon;
    public float fourthWeapon;
    public float fivethWeapon;
    public float weaponSupplyReduceWave;
    public float goldRushDeviceActive;
    public float missileMiningDeviceActive;
    public float miningRobotSpeedUpInFirstWave;
    public float monsterDropOreChanceAdditionalMultiplier;
    public float miningRobotAdditionalCount;
    public float diamondCountAdditionalMultiplier;
    public float diamondAutoSpawner;
    public float diamondAutoSpawnerSpeed;
    public float redOreCountAdditionalMultiplier;
    public float redOreAutoSpawner;
    public float redOreAutoSpawnerSpeed;
    public float yellowOreCountAdditionalMultiplier;
    public float yellowOreAutoSpawner;
    public float yellowOreAutoSpawnerSpeed;
    public float greenOreCountAdditionalMultiplier;
    public float greenOreAutoSpawner;
    public float greenOreAutoSpawnerSpeed;
    public float purpleOreCountAdditionalMultiplier;
    public float purpleOreAutoSpawner;
    public float purpleOreAutoSpawnerSpeed;
    public float pinkOreCountAdditionalMulriplier;
    public float starOreCountAdditionalMultiplier;
    public float meatOreCountAdditionalMultiplier;
    public float earOreCountAdditionalMultiplier;
    public float pyramindOreCountAdditionalMultiplier;
    public float pinkOreAutoSpawner;
    public float pinkOreAutoSpawnerSpeed;
    public float relicDisplayFunction;
    public float weaponDisplayFunction;
    public float miningRobotCollectOtherOreChance;
    public float miningRobotCollectOtherOrePercent;
    public float oreRainSpawnSpeedAdditionalMultiplier;
    public float oreRainOreCountAdditionalMultiplier;
    /// <summary>
    /// Filled from the enum member oreRainOreAutoPick, so the field name and the enum name differ
    /// here; GetValueWithUpgradeDataType maps the two.
    /// </summary>
    public float oreRainAutoPick;
    public float battleOverGoldTurnToOtherOrePercent;
    public float monsterDropAdditionalOreCountMultiplier;
    public float miningDeviceBeginLevel;
    public float weaponBeginLevel;
    public float levelUpReducePricePercent;
    public float additionalMaxLevel;
    /// <summary>
    /// Filled from the enum member levelUpAdditionalLevelCount; lookups by field name must use this
    /// field's spelling.
    /// </summary>
    public float levelUpAddAdditionalLevelCount;

    /// <summary>
    /// These fields are filled and read exactly like the ones above; each has a matching case in
    /// SetData and in GetValueWithUpgradeDataType, and a new field needs both.
    /// </summary>
    public float normalWeaponAdditionalDamageMultiplier;
    public float rareWeaponAdditionalDamageMultiplier;
    public float advancedWeaponAdditionalDamageMultiplier;
    public float topWeaponAdditionalDamageMultiplier;
    public float mythWeaponAdditionalDamageMultiplier;
    public float allOreSpawnerAdditionalSpeedMultiplier;
    public float robotAccelerateAdditionalSpeedMultiplier;
    public float baseRepairAdditionalValue;
    public float speedForDamageTime;
    public float goldForDamageTime;

    private void Awake()
    {
        // Unity runs every Awake in the scene before any Start, so objects that read the instance
        // or currentGameFile in their own Start find both already set.
        instance = this;
        LoadGameFile();
    }

    private void Start()
    {
        // Runs in Start, after all Awake calls. GetAllUpgradeTypeValue reads GameManager.instance
        // and its current planet at this moment, so every value is 0 if that planet is an endless
        // or no-lab level.
        SetData();
    }

    /// <summary>
    /// Tries the stored saves in a fixed order and returns at the first one that gives a GameFile.
    /// Only when nothing is found does it build a default file and save it at once, so the next
    /// launch finds a stored copy.
    /// </summary>
    [ContextMenu("load file")]
    public void LoadGameFile()
    {
        // Options load on their own: an empty or missing string gives a default OptionsFile,
        // whichever game-file branch follows.
        string options = PlayerPrefs.GetString("optionsFile");
        if (!string.IsNullOrEmpty(options))
        {
            currentOptionsFile = JsonUtility.FromJson<OptionsFile>(options);
        }
        else
        {
            currentOptionsFile = new OptionsFile(); //初始化所有存档信息
        }


        string file;
        // Debug switch: this branch uses only the PlayerPrefs key above, with no disk file, no
        // ".bak" and no newer-flag check.
        if (DebugManager.useLocalSaveFile)
        {
            file = PlayerPrefs.GetString(localFileSaveString);
            if (!string.IsNullOrEmpty(file))
            {
                currentGameFile = JsonUtility.FromJson<GameFile>(file);
                return;
            }
            currentGameFile =new GameFile();//初始化所有存档信息
            SetBasicFile();
            // Saving the fresh default file here means the next launch takes the early return
            // above instead of rebuilding it.
            SaveGameFile();
        }
        else
        {
            // The JSON file is tried first, then its ".bak" copy; a missing file, an empty file, a
            // null parse or a read exception moves on to the next candidate, and only a non-null
            // parse is taken. Both are skipped while "gameFile3Newer" is set: the last disk write
            // failed after "gameFile3" took the save, so the disk copies are older.
            bool diskBehind = PlayerPrefs.GetInt("gameFile3Newer") == 1;
            // Disk order: main file first, then the backup path, which is the same path with
            // ".bak" appended.
            string[] diskCandidates = { JsonSavePath(), JsonSavePath() + ".bak" };
            foreach (var pth in diskCandidates)
            {
                // When diskBehind is true, both candidates are skipped, so control falls through
                // to the "gameFile3" copy below.
                if (diskBehind || !System.IO.File.Exists(pth)) continue;
                try
                {
                    string json = System.IO.File.ReadAllText(pth);
                    if (string.IsNullOrEmpty(json)) continue;
                    // A parse that gives null falls through to the next candidate, as the
                    // empty-string check above does.
                    var loaded = JsonUtility.FromJson<GameFile>(json);
                    if (loaded != null)
                    {
                        currentGameFile = loaded;
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Only a warning is logged; the loop goes on to the ".bak" path, and after
                    // that to the PlayerPrefs mirror.
                    Debug.LogWarning("Save could not load; trying backup: " + e.Message);
                }
            }

            // Reached when both disk copies were skipped, missing, empty or failed to parse.
            // SaveGameFile writes this PlayerPrefs copy first on every save.
            file = PlayerPrefs.GetString("gameFile3");
            if (!string.IsNullOrEmpty(file))
            {
                currentGameFile = JsonUtility.FromJson<GameFile>(file);
                return;
            }

            // No store held a save: a default file is built and then written to PlayerPrefs and to
            // disk, unless TrainingRange.IsActive stops the save.
            currentGameFile = new GameFile();//初始化所有存档信息
            SetBasicFile();
            SaveGameFile();
        }
    }

    [ContextMenu("save file")]
    public void SaveGameFile()
    {
        // While the training range is active nothing is written, but changes stay in
        // currentGameFile. The next SaveGameFile made outside the range therefore writes them too.
        if (TrainingRange.IsActive) return;
        if (DebugManager.useLocalSaveFile)
        {
            string file = JsonUtility.ToJson(currentGameFile);
            PlayerPrefs.SetString(localFileSaveString, file);
            // Flushes PlayerPrefs to storage right away, so the debug save does not wait for
            // Unity's own write on quit.
            PlayerPrefs.Save();
        }
        else
        {
            // PlayerPrefs is written before the disk file, so if the disk write fails the
            // "gameFile3" copy still holds this state, and "gameFile3Newer" stays set for
            // LoadGameFile to take that copy.
            string file = JsonUtility.ToJson(currentGameFile);
            PlayerPrefs.SetString("gameFile3", file);
            // Set and flushed together with the string above, before the disk write starts.
            PlayerPrefs.SetInt("gameFile3Newer", 1);
            PlayerPrefs.Save();

            // The disk copy is pretty-printed (second argument true), while the PlayerPrefs copy
            // above is compact; LoadGameFile parses both forms the same way.
            string diskJson = JsonUtility.ToJson(currentGameFile, true);
            RunRecoveryStore.WriteAtomic(JsonSavePath(), diskJson, true);
            // Cleared only after WriteAtomic returns, so a stored 1 at the next load means this
            // save did not reach the disk.
            PlayerPrefs.SetInt("gameFile3Newer", 0);

            // Options are written in this branch only, after the game file.
            string options = JsonUtility.ToJson(currentOptionsFile);
            PlayerPrefs.SetString("optionsFile", options);
        }
    }

    //===================================== 存档管理 =================================================================
    public string JsonSavePath()
    {
        // Main save path under Application.persistentDataPath; LoadGameFile also tries this path
        // with ".bak" appended.
        return System.IO.Path.Combine(Application.persistentDataPath, "save3.json");
    }

    /// <summary>
    /// Ends the run recovery first, then replaces the file with defaults and stores it before
    /// GameManager.instance.RestartGame runs. A reset made while TrainingRange.IsActive replaces
    /// the file in memory but is not written.
    /// </summary>
    [ContextMenu("reset file")]
    public void ResetGameFile()
    {
        RunRecovery.EndRun();
        SetBasicFile();
        SaveGameFile();
        GameManager.instance.RestartGame();
    }

    private void OnDestroy()
    {
    }

    //初始化save File，用于第一次打开游戏，所有的参数初始化
    public void SetBasicFile()
    {
        // Defaults come from GameFile's own constructor and field initializers; every list and
        // count in the old file is dropped.
        currentGameFile = new GameFile();
    }
    //结算相关
    public void AddLevelRecord(int levelIndex, bool win)
    {
    }

    /// <summary>
    /// Records a win on the current planet in three steps, each saving only when it changes
    /// something. First, reachLevel is raised to planet index + 1, never lowered: a win on index 2
    /// makes it at least 3. Second, the next difficulty is unlocked, up to index 2. Third, the
    /// chosen difficulty is marked as passed. A first win on a new difficulty can save up to three
    /// times.
    /// </summary>
    public void LevelWin()
    {
        if (currentGameFile.reachLevel < GameManager.instance.currentPlanetIndex + 1)
        {
            currentGameFile.reachLevel = GameManager.instance.currentPlanetIndex + 1;
            SaveGameFile();
        }
        LevelDifficultyData levelDifficultyData = null;
        // The loop has no break, so if several records share the level name key, the last one is
        // used.
        foreach (var data in currentGameFile.unlockedLevelDifficultyDataList)
        {
            if (data.levelName == GameManager.instance.currentPlanetDataSO.levelNameKey)
            {
                levelDifficultyData = data;
            }
        }
        if (levelDifficultyData == null)
        {
            // A level with no record yet starts with difficulty 0 unlocked and chosen. Because 1
            // is not in this list, the step below then unlocks difficulty 1.
            levelDifficultyData = new LevelDifficultyData
            {
                 levelName = GameManager.instance.currentPlanetDataSO.levelNameKey,
                  unlockedLevelDifficultyList= new List<int> { 0 },
                currentChooseDifficultyIndex=0                
            };
            currentGameFile.unlockedLevelDifficultyDataList.Add(levelDifficultyData);
        }

        if (levelDifficultyData != null)
        {
            // Example: a win with difficulty 1 chosen unlocks 2. A win with 2 chosen gives
            // unlockIndex 3, which is over the cap, so nothing new is unlocked.
            int unlockIndex = levelDifficultyData.currentChooseDifficultyIndex + 1;
            if (unlockIndex <= 2 && !levelDifficultyData.unlockedLevelDifficultyList.Contains(unlockIndex))
            {
                levelDifficultyData.unlockedLevelDifficultyList.Add(unlockIndex);

                        SaveGameFile();
            }

            // The chosen difficulty is added to the passed list only once, however many times it
            // is won.
            int winIndex = levelDifficultyData.currentChooseDifficultyIndex;
            if (!levelDifficultyData.passedLevelDifficultyList.Contains(winIndex))
            {
                levelDifficultyData.passedLevelDifficultyList.Add(winIndex);
                SaveGameFile();
            }
        }
    }

    /// <summary>
    /// Adds with no range check, so a negative value lowers the count. The file is saved on every
    /// call.
    /// </summary>
    public void AddDiamond(int _value)
    {
        currentGameFile.diamondCount += _value;
        SaveGameFile();
    }

    /// <summary>
    /// Keyed by the asset's name. On the first unlock the name also goes into remindUnlockedBases;
    /// repeat calls add nothing and do not save.
    /// </summary>
    public void UnlockBase(BaseDataSO baseDataSO)
    {
        if (!currentGameFile.unlockedBaseList.Contains(baseDataSO.name))
        {
            currentGameFile.unlockedBaseList.Add(baseDataSO.name);
            currentGameFile.remindUnlockedBases.Add(baseDataSO.name);
            SaveGameFile();
        }
    }

    /// <summary>
    /// Exact, case-sensitive field-name match. The game file is searched first, so a field there
    /// hides a same-named manager field. The matched value is unboxed with an int cast, so it must
    /// hold an int. Returns 0 when no field has that name.
    /// </summary>
    public int GetLevelByString(string _string)
    {
        // find in gameFile
        FieldInfo[] fields = currentGameFile.GetType().GetFields();
        foreach (var field in fields)
        {
            if (field.Name == _string)
            {
                return (int)field.GetValue(currentGameFile);
            }
        }
        // find in Manager
        FieldInfo[] thisFields = GetType().GetFields();
        foreach (var field in thisFields)
        {
            if (field.Name == _string)
            {
                return (int)field.GetValue(this);
            }
        }

        // No field of either object matched.
        return 0;
    }

    /// <summary>
    /// Raises an int level of the game file, found by exact field name as GetLevelByString finds
    /// it, and saves. An unknown name changes nothing but still saves.
    /// </summary>
    public void LevelUpWithString(String _string)
    {
        FieldInfo[] fields = currentGameFile.GetType().GetFields();
        foreach (var field in fields)
        {
            if (field.Name == _string)
            {
                // Same precondition as GetLevelByString: the field must hold an int. The new value
                // is boxed back into the game file, and the save after the loop writes it.
                int value = (int)field.GetValue(currentGameFile);
                field.SetValue(currentGameFile, value + 1);
            }
        }
        SaveGameFile();
    }

    string DataSONameToValueName(string _string)
    {
        // Digits are stripped before splitting on spaces. For example, "Gold Rush 2" becomes "Gold
        // Rush ", which splits into "Gold", "Rush" and an empty piece that the check below drops.
        // Each remaining piece goes through GameEngine.FirstCharacterUp and is appended; the
        // joined string then goes through GameEngine.FirstCharacterLow.
        string[] substrings = Regex.Replace(_string, @"\d", "").Split(" ");
        string valueName = "";
        foreach (string s in substrings)
        {
            if (s != "" && s != " ")
                valueName += GameEngine.FirstCharacterUp(s);
        }

        valueName = GameEngine.FirstCharacterLow(valueName);
        return valueName;
    }

    /// <summary>
    /// Sets a field of this manager by exact name; an unknown name does nothing. SetData reassigns
    /// every cached value, so a value set here lasts only until the next SetData call.
    /// </summary>
    void SetValueByKey(string _valueName, float value)
    {
        FieldInfo[] fields = GetType().GetFields();
        foreach (var field in fields)
        {
            if (field.Name == _valueName)
            {
                field.SetValue(this, value);
            }
        }
    }

    /// <summary>
    /// Keyed by the weapon asset's name. The first unlock also queues it in remindUnlockedWeapons;
    /// repeat calls neither add nor save.
    /// </summary>
    public void UnlockedWeapon(WeaponDataSO weaponDataSO)
    {
        if (!currentGameFile.unlockedWeaponList.Contains(weaponDataSO.name))
        {
            currentGameFile.unlockedWeaponList.Add(weaponDataSO.name);
            currentGameFile.remindUnlockedWeapons.Add(weaponDataSO.name);
            SaveGameFile();
        }
    }

    /// <summary>
    /// On the first unlock only, the asset name goes into three lists. A level-0 RelicLevelData is
    /// also added, but it is keyed by relicDataSO.relicName, not by the asset name used in the
    /// lists.
    /// </summary>
    public void UnlockedRelic(RelicDataSO relicDataSO)
    {
        if (!currentGameFile.unlockedRelicList.Contains(relicDataSO.name))
        {
            currentGameFile.unlockedRelicList.Add(relicDataSO.name);
            currentGameFile.remindUnlockedRelics.Add(relicDataSO.name);
            RelicLevelData data = new RelicLevelData();
            data.relicName = relicDataSO.relicName;
            data.relicLevel = 0;
            currentGameFile.relicLevelDataList.Add(data);
            currentGameFile.neverUsedRelicList.Add(relicDataSO.name);
            SaveGameFile();
        }
    }

    /// <summary>
    /// Trees get a record only on their first upgrade, so a tree that was never upgraded reads as
    /// level 0. If several records share a name, the first one is used.
    /// </summary>
    public int GetUpgradeTreeLevel(string _string)
    {
        foreach (var data in currentGameFile.upgradeDataList)
        {
            if (data.upgradeTreeName == _string)
            {
                return data.upgradeTreeLevel;
            }
        }
        return 0;
    }

    /// <summary>
    /// Raises the level by one on every call; callers must enforce any maximum. After saving,
    /// SetData runs so the cached bonuses reflect the new level at once.
    /// </summary>
    public void UpgradeTree(string _string)
    {
        foreach (var data in currentGameFile.upgradeDataList)
        {
            if (data.upgradeTreeName == _string)
            {
                data.upgradeTreeLevel++;
                SaveGameFile();
                SetData();
                return;
            }
        }
        // First upgrade of this tree: a record is created directly at level 1.
        UpgradeTreeData upgradeTreeData = new UpgradeTreeData();
        upgradeTreeData.upgradeTreeName = _string;
        upgradeTreeData.upgradeTreeLevel = 1;
        currentGameFile.upgradeDataList.Add(upgradeTreeData);
        SaveGameFile();
        SetData();
    }

    /// <summary>
    /// The asset name is checked and stored in unlockedFunctionList, but the reminder list receives
    /// the enum name from thisFunctionType instead.
    /// </summary>
    public void UnlockNewFunction(FunctionDataSO functionDataSO)
    {
        if (!currentGameFile.unlockedFunctionList.Contains(functionDataSO.name))
        {
            currentGameFile.unlockedFunctionList.Add(functionDataSO.name);
            currentGameFile.remindUnlockedFunctions.Add(functionDataSO.thisFunctionType.ToString());
            SaveGameFile();
        }
    }

    /// <summary>
    /// Keyed by the level asset's name; like the other unlocks, it saves only when the name is new.
    /// </summary>
    public void UnlockNewLevel(LevelDataSO levelDataSO)
    {
        if (!currentGameFile.unlockedLevelList.Contains(levelDataSO.name))
        {
            currentGameFile.unlockedLevelList.Add(levelDataSO.name);
            currentGameFile.remindUnlockedLevels.Add(levelDataSO.name);
            SaveGameFile();
        }
    }

    /// <summary>
    /// Recomputes every cached lab value from saved tree levels.
    /// </summary>
    public void SetData()
    {
        // Each line performs a Resources.LoadAll of the lab assets, plus one more for each
        // matching asset inside GetUpgradeTreeValue. The level check in GetAllUpgradeTypeValue
        // applies to every field, so on an endless or no-lab planet all of them become 0.
        baseAdditionalLifeMax = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.baseAdditionalLifeMax);
        baseLifeRestore = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.baseLifeRestore);
        baseHitDropGold = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.baseHitDropGold);
        goldPercentInterestDiamond = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.goldPercentInterestDiamond);
        baseAdditionalReduceDamage = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.baseAdditionalReduceDamage);
        slowDownChance = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.slowDownChance);
        upgradeGetDiamondCount = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.upgradeGetDiamondCount);
        allTypeDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.allTypeDamageMultiplier);
        bulletTypeDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.bulletTypeDamageMultiplier);
        energyTypeDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.energyTypeDamageMultiplier);
        mechanicalTypeDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.mechanicalTypeDamageMultiplier);
        biochamicalTypeDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.biochamicalTypeDamageMultiplier);
        explosiveTypeDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.explosiveTypeDamageMultiplier);
        miningRobotAdditionalMoveSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.miningRobotAdditionalMoveSpeed);
        miningRobotAdditionalMiningSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.miningRobotAdditionalMiningSpeed);
        beginGoldCount = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.beginGoldCount);
        goldCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.goldCountAdditionalMultiplier);
        goldRushAdditionalSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.goldRushAdditionalSpeed);
        missileMiningAdditionalSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.missileMiningAdditionalSpeed);
        relicSupplyActive = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.relicSupplyActive);
        relicSupplyWaveReduce = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.relicSupplyWaveReduce);
        relicSupplyRefreshTime = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.relicSupplyRefreshTime);
        relicSupplyAdditionalChooseCount = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.relicSupplyAdditionalChooseCount);
        allWeaponAdditionalAttackSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.allWeaponAdditionalAttackSpeed);
        secondWeapon = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.secondWeapon);
        thirdWeapon = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.thirdWeapon);
        fourthWeapon = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.fourthWeapon);
        fivethWeapon = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.fivethWeapon);
        weaponSupplyReduceWave = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.weaponSupplyReduceWave);
        goldRushDeviceActive = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.goldRushDeviceActive);
        missileMiningDeviceActive = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.missileMiningDeviceActive);
        miningRobotSpeedUpInFirstWave = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.miningRobotSpeedUpInFirstWave);
        monsterDropOreChanceAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.monsterDropOreChanceAdditionalMultiplier);
        miningRobotAdditionalCount = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.miningRobotAdditionalCount);
        diamondCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.diamondCountAdditionalMultiplier);
        diamondAutoSpawner = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.diamondAutoSpawner);
        diamondAutoSpawnerSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.diamondAutoSpawnerSpeed);
        redOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.redOreCountAdditionalMultiplier);
        redOreAutoSpawner = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.redOreAutoSpawner);
        redOreAutoSpawnerSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.redOreAutoSpawnerSpeed);
        yellowOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.yellowOreCountAdditionalMultiplier);
        yellowOreAutoSpawner = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.yellowOreAutoSpawner);
        yellowOreAutoSpawnerSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.yellowOreAutoSpawnerSpeed);
        greenOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.greenOreCountAdditionalMultiplier);
        greenOreAutoSpawner = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.greenOreAutoSpawner);
        greenOreAutoSpawnerSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.greenOreAutoSpawnerSpeed);
        purpleOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.purpleOreCountAdditionalMultiplier);
        purpleOreAutoSpawner = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.purpleOreAutoSpawner);
        purpleOreAutoSpawnerSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.purpleOreAutoSpawnerSpeed);
        // The field keeps the spelling pinkOreCountAdditionalMulriplier while the enum member ends
        // in Multiplier; lookups by field name must use the field's spelling.
        pinkOreCountAdditionalMulriplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.pinkOreCountAdditionalMultiplier);
        starOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.starOreCountAdditionalMultiplier);
        meatOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.meatOreCountAdditionalMultiplier);
        earOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.earOreCountAdditionalMultiplier);
        pyramindOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.pyramindOreCountAdditionalMultiplier);
        pinkOreAutoSpawner = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.pinkOreAutoSpawner);
        pinkOreAutoSpawnerSpeed = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.pinkOreAutoSpawnerSpeed);
        relicDisplayFunction = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.relicDisplayFunction);
        weaponDisplayFunction = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.weaponDisplayFunction);
        miningRobotCollectOtherOreChance = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.miningRobotCollectOtherOreChance);
        miningRobotCollectOtherOrePercent = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.miningRobotCollectOtherOrePercent);
        oreRainSpawnSpeedAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.oreRainSpawnSpeedAdditionalMultiplier);
        oreRainOreCountAdditionalMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.oreRainOreCountAdditionalMultiplier);
        oreRainAutoPick = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.oreRainOreAutoPick);
        battleOverGoldTurnToOtherOrePercent = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.battleOverGoldTurnToOtherOrePercent);
        monsterDropAdditionalOreCountMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.monsterDropAdditionalOreCountMultiplier);
        miningDeviceBeginLevel = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.miningDeviceBeginLevel);
        weaponBeginLevel = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.weaponBeginLevel);
        levelUpReducePricePercent = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.levelUpReducePricePercent);
        additionalMaxLevel = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.additionalMaxLevel);
        levelUpAddAdditionalLevelCount = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.levelUpAdditionalLevelCount);
        normalWeaponAdditionalDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.normalWeaponAdditionalDamageMultiplier);
        rareWeaponAdditionalDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.rareWeaponAdditionalDamageMultiplier);
        advancedWeaponAdditionalDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.advancedWeaponAdditionalDamageMultiplier);
        topWeaponAdditionalDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.topWeaponAdditionalDamageMultiplier);
        mythWeaponAdditionalDamageMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.mythWeaponAdditionalDamageMultiplier);
        allOreSpawnerAdditionalSpeedMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.allOreSpawnerAdditionalSpeedMultiplier);
        robotAccelerateAdditionalSpeedMultiplier = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.robotAccelerateAdditionalSpeedMultiplier);
        baseRepairAdditionalValue = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.baseRepairAdditionalValue);
        speedForDamageTime = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.speedForDamageTime);
        goldForDamageTime = GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType.goldForDamageTime);
    }
    /// <summary>
    /// 通过UpgradeTreeDataSO名字，获取对应的最大实验室升级等级的数值
    /// </summary>
    /// <param name="_string"></param>
    /// <returns></returns>
    public float GetUpgradeTreeValue(string _string)
    {
        // The value is linear in level. For example, valueBase 0.05 at level 3 gives 0.15. Level
        // 0, or no asset with this name, gives 0. All lab assets are reloaded on each call, and
        // the first name match is used.
        LabUpgradaDataSO[] datas = Resources.LoadAll<LabUpgradaDataSO>("LabUpgradeDataSOs");
        foreach (var data in datas)
        {
            if (data.name == _string)
            {
                float _valueBase = data.valueBase;
                int _level = GetUpgradeTreeLevel(_string);
                return _valueBase * _level;
            }
        }
        return 0f;
    }

    /// <summary>
    /// 获取总和Upgrade数值
    /// </summary>
    /// <param name="targetUpgradeDataType"></param>
    /// <returns></returns>
    public float GetAllUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType targetUpgradeDataType)
    {
        // The Unity object checks treat a missing or destroyed GameManager, or a null planet, as
        // false. The saved lab values are then used with no level check.
        LevelDataSO lvl = GameManager.instance ? GameManager.instance.currentPlanetDataSO : null;
        if (lvl) {
            // Endless levels and levels marked noLabAddition turn every lab bonus off, whatever
            // the saved tree levels are.
            if (lvl.endlessLevel || lvl.noLabAddition) return 0f;
        }
        return GetSavedUpgradeTypeValue(targetUpgradeDataType);
    }

    public float GetSavedUpgradeTypeValue(LabUpgradaDataSO.UpgradeDataType targetUpgradeDataType)
    {
        // Sums across every asset of the target type. For example, two allTypeDamageMultiplier
        // trees, one with valueBase 0.1 at level 2 and one with 0.05 at level 4, give 0.2 + 0.2 =
        // 0.4.
        float value = 0;
        LabUpgradaDataSO[] datas = Resources.LoadAll<LabUpgradaDataSO>("LabUpgradeDataSOs");
        foreach (var data in datas)
        {
            if (data.thisUpgradeDataType == targetUpgradeDataType)
            {
                value += GetUpgradeTreeValue(data.name);
            }
        }
        return value;
    }

    /// <summary>
    /// 通过升级数据类型，获取对应的数值
    /// </summary>
    /// <param name="targetUpgradeDataType"></param>
    /// <returns></returns>
    public float GetValueWithUpgradeDataType(LabUpgradaDataSO.UpgradeDataType targetUpgradeDataType)
    {
        // Returns the values cached by the last SetData call and does not recompute them. A change
        // of GameManager's current planet therefore shows here only after SetData runs again.
        switch (targetUpgradeDataType)
        {
            case LabUpgradaDataSO.UpgradeDataType.baseAdditionalLifeMax:
                return baseAdditionalLifeMax;
            case LabUpgradaDataSO.UpgradeDataType.baseLifeRestore:
                return baseLifeRestore;
            case LabUpgradaDataSO.UpgradeDataType.baseHitDropGold:
                return baseHitDropGold;
            case LabUpgradaDataSO.UpgradeDataType.goldPercentInterestDiamond:
                return goldPercentInterestDiamond;
            case LabUpgradaDataSO.UpgradeDataType.baseAdditionalReduceDamage:
                return baseAdditionalReduceDamage;
            case LabUpgradaDataSO.UpgradeDataType.slowDownChance:
                return slowDownChance;
            case LabUpgradaDataSO.UpgradeDataType.upgradeGetDiamondCount:
                return upgradeGetDiamondCount;
            case LabUpgradaDataSO.UpgradeDataType.allTypeDamageMultiplier:
                return allTypeDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.bulletTypeDamageMultiplier:
                return bulletTypeDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.energyTypeDamageMultiplier:
                return energyTypeDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.mechanicalTypeDamageMultiplier:
                return mechanicalTypeDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.biochamicalTypeDamageMultiplier:
                return biochamicalTypeDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.explosiveTypeDamageMultiplier:
                return explosiveTypeDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.miningRobotAdditionalMoveSpeed:
                return miningRobotAdditionalMoveSpeed;
            case LabUpgradaDataSO.UpgradeDataType.miningRobotAdditionalMiningSpeed:
                return miningRobotAdditionalMiningSpeed;
            case LabUpgradaDataSO.UpgradeDataType.beginGoldCount:
                return beginGoldCount;
            case LabUpgradaDataSO.UpgradeDataType.goldCountAdditionalMultiplier:
                return goldCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.goldRushAdditionalSpeed:
                return goldRushAdditionalSpeed;
            case LabUpgradaDataSO.UpgradeDataType.missileMiningAdditionalSpeed:
                return missileMiningAdditionalSpeed;
            case LabUpgradaDataSO.UpgradeDataType.relicSupplyActive:
                return relicSupplyActive;
            case LabUpgradaDataSO.UpgradeDataType.relicSupplyWaveReduce:
                return relicSupplyWaveReduce;
            case LabUpgradaDataSO.UpgradeDataType.relicSupplyRefreshTime:
                return relicSupplyRefreshTime;
            case LabUpgradaDataSO.UpgradeDataType.relicSupplyAdditionalChooseCount:
                return relicSupplyAdditionalChooseCount;
            case LabUpgradaDataSO.UpgradeDataType.allWeaponAdditionalAttackSpeed:
                return allWeaponAdditionalAttackSpeed;
            case LabUpgradaDataSO.UpgradeDataType.secondWeapon:
                return secondWeapon;
            case LabUpgradaDataSO.UpgradeDataType.thirdWeapon:
                return thirdWeapon;
            case LabUpgradaDataSO.UpgradeDataType.fourthWeapon:
                return fourthWeapon;
            case LabUpgradaDataSO.UpgradeDataType.fivethWeapon:
                return fivethWeapon;
            case LabUpgradaDataSO.UpgradeDataType.weaponSupplyReduceWave:
                return weaponSupplyReduceWave;
            case LabUpgradaDataSO.UpgradeDataType.goldRushDeviceActive:
                return goldRushDeviceActive;
            case LabUpgradaDataSO.UpgradeDataType.missileMiningDeviceActive:
                return missileMiningDeviceActive;
            case LabUpgradaDataSO.UpgradeDataType.miningRobotSpeedUpInFirstWave:
                return miningRobotSpeedUpInFirstWave;
            case LabUpgradaDataSO.UpgradeDataType.monsterDropOreChanceAdditionalMultiplier:
                return monsterDropOreChanceAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.miningRobotAdditionalCount:
                return miningRobotAdditionalCount;
            case LabUpgradaDataSO.UpgradeDataType.diamondCountAdditionalMultiplier:
                return diamondCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.diamondAutoSpawner:
                return diamondAutoSpawner;
            case LabUpgradaDataSO.UpgradeDataType.diamondAutoSpawnerSpeed:
                return diamondAutoSpawnerSpeed;
            case LabUpgradaDataSO.UpgradeDataType.redOreCountAdditionalMultiplier:
                return redOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.redOreAutoSpawner:
                return redOreAutoSpawner;
            case LabUpgradaDataSO.UpgradeDataType.redOreAutoSpawnerSpeed:
                return redOreAutoSpawnerSpeed;
            case LabUpgradaDataSO.UpgradeDataType.yellowOreCountAdditionalMultiplier:
                return yellowOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.yellowOreAutoSpawner:
                return yellowOreAutoSpawner;
            case LabUpgradaDataSO.UpgradeDataType.yellowOreAutoSpawnerSpeed:
                return yellowOreAutoSpawnerSpeed;
            case LabUpgradaDataSO.UpgradeDataType.greenOreCountAdditionalMultiplier:
                return greenOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.greenOreAutoSpawner:
                return greenOreAutoSpawner;
            case LabUpgradaDataSO.UpgradeDataType.greenOreAutoSpawnerSpeed:
                return greenOreAutoSpawnerSpeed;
            case LabUpgradaDataSO.UpgradeDataType.purpleOreCountAdditionalMultiplier:
                return purpleOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.purpleOreAutoSpawner:
                return purpleOreAutoSpawner;
            case LabUpgradaDataSO.UpgradeDataType.purpleOreAutoSpawnerSpeed:
                return purpleOreAutoSpawnerSpeed;
            case LabUpgradaDataSO.UpgradeDataType.pinkOreCountAdditionalMultiplier:
                return pinkOreCountAdditionalMulriplier;
            case LabUpgradaDataSO.UpgradeDataType.starOreCountAdditionalMultiplier:
                return starOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.meatOreCountAdditionalMultiplier:
                return meatOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.earOreCountAdditionalMultiplier:
                return earOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.pyramindOreCountAdditionalMultiplier:
                return pyramindOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.pinkOreAutoSpawner:
                return pinkOreAutoSpawner;
            case LabUpgradaDataSO.UpgradeDataType.pinkOreAutoSpawnerSpeed:
                return pinkOreAutoSpawnerSpeed;
            case LabUpgradaDataSO.UpgradeDataType.relicDisplayFunction:
                return relicDisplayFunction;
            case LabUpgradaDataSO.UpgradeDataType.weaponDisplayFunction:
                return weaponDisplayFunction;
            case LabUpgradaDataSO.UpgradeDataType.miningRobotCollectOtherOreChance:
                return miningRobotCollectOtherOreChance;
            case LabUpgradaDataSO.UpgradeDataType.miningRobotCollectOtherOrePercent:
                return miningRobotCollectOtherOrePercent;
            case LabUpgradaDataSO.UpgradeDataType.oreRainSpawnSpeedAdditionalMultiplier:
                return oreRainSpawnSpeedAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.oreRainOreCountAdditionalMultiplier:
                return oreRainOreCountAdditionalMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.oreRainOreAutoPick:
                return oreRainAutoPick;
            case LabUpgradaDataSO.UpgradeDataType.battleOverGoldTurnToOtherOrePercent:
                return battleOverGoldTurnToOtherOrePercent;
            case LabUpgradaDataSO.UpgradeDataType.monsterDropAdditionalOreCountMultiplier:
                return monsterDropAdditionalOreCountMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.miningDeviceBeginLevel:
                return miningDeviceBeginLevel;
            case LabUpgradaDataSO.UpgradeDataType.weaponBeginLevel:
                return weaponBeginLevel;
            case LabUpgradaDataSO.UpgradeDataType.levelUpReducePricePercent:
                return levelUpReducePricePercent;
            case LabUpgradaDataSO.UpgradeDataType.additionalMaxLevel:
                return additionalMaxLevel;
            case LabUpgradaDataSO.UpgradeDataType.levelUpAdditionalLevelCount:
                return levelUpAddAdditionalLevelCount;
            case LabUpgradaDataSO.UpgradeDataType.normalWeaponAdditionalDamageMultiplier:
                return normalWeaponAdditionalDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.rareWeaponAdditionalDamageMultiplier:
                return rareWeaponAdditionalDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.advancedWeaponAdditionalDamageMultiplier:
                return advancedWeaponAdditionalDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.topWeaponAdditionalDamageMultiplier:
                return topWeaponAdditionalDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.mythWeaponAdditionalDamageMultiplier:
                return mythWeaponAdditionalDamageMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.allOreSpawnerAdditionalSpeedMultiplier:
                return allOreSpawnerAdditionalSpeedMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.robotAccelerateAdditionalSpeedMultiplier:
                return robotAccelerateAdditionalSpeedMultiplier;
            case LabUpgradaDataSO.UpgradeDataType.baseRepairAdditionalValue:
                return baseRepairAdditionalValue;
            case LabUpgradaDataSO.UpgradeDataType.speedForDamageTime:
                return speedForDamageTime;
            case LabUpgradaDataSO.UpgradeDataType.goldForDamageTime:
                return goldForDamageTime;
        }
        // An enum member with no case here returns 0, even if lab assets of that type exist.
        return 0f;
    }

    /// <summary>
    /// Exact field-name lookup on this manager. The matched field is unboxed as a float, so it must
    /// hold one. Returns 0 when no field matches.
    /// </summary>
    public float GetValueWithString(string _string)
    {
        FieldInfo[] thisFields = GetType().GetFields();
        foreach (var field in thisFields)
        {
            if (field.Name == _string)
            {
                return (float)field.GetValue(this);
            }
        }
        return 0f;
    }

    /// <summary>
    /// Adds each ore count to the matching saved total. Gold is skipped here. The file is saved
    /// once after the whole list, and then MoneyManager reloads so its shown totals match the save.
    /// </summary>
    public void CollectOre(List<OreWithCount> oreWithCounts)
    {
        // An empty list still saves and reloads. Gold, and any ore type without a case, leaves the
        // file unchanged.
        foreach (var oreWithCount in oreWithCounts)
        {
            switch (oreWithCount.oreDataSO.thisOreType)
            {
                case OreDataSO.OreType.Diamond:currentGameFile.diamondCount+= oreWithCount.oreCount;
                    break;
                case OreDataSO.OreType.Red:currentGameFile.redCount+= oreWithCount.oreCount;
                    break;
                case OreDataSO.OreType.Yellow:currentGameFile.yellowCount+= oreWithCount.oreCount;
                    break;
                case OreDataSO.OreType.Green:currentGameFile.greenCount+= oreWithCount.oreCount;
                    break;
                case OreDataSO.OreType.Purple:currentGameFile.purpleCount+= oreWithCount.oreCount;
                    break;
                case OreDataSO.OreType.Pink:currentGameFile.pinkCount+= oreWithCount.oreCount;
                    break;
                case OreDataSO.OreType.Star:currentGameFile.starCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Meat:currentGameFile.meatCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Ear:currentGameFile.earCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Pyramind:currentGameFile.pyramindCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Heart:currentGameFile.heartCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Orange:currentGameFile.orangeCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.UShape:currentGameFile.uShapeCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Dark:currentGameFile.darkCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.MetalMaterial:currentGameFile.metalMaterialCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Cup:currentGameFile.cupCount+= oreWithCount.oreCount; break;
                case OreDataSO.OreType.Medal:currentGameFile.medalCount+= oreWithCount.oreCount; break;
                   
                case OreDataSO.OreType.Gold:
                    break;
            }
        }
        SaveGameFile();

        // MoneyManager.instance must exist here; its reload runs after the save, so it reads the
        // updated counts.
        MoneyManager.instance.LoadData();
    }

    /// <summary>
    /// Appends with no limit, so the log list grows with every call, and the whole list is written
    /// on each save.
    /// </summary>
    public void AddLog(GameRoundLogData logData)
    {
        currentGameFile.logDataList.Add(logData);
        SaveGameFile();
    }

    /// <summary>
    /// Idempotent: a name already banned changes nothing and does not save.
    /// </summary>
    public void TryBanRelic(string relicName)
    {
        if (!currentGameFile.banRelicList.Contains(relicName))
        {
            currentGameFile.banRelicList.Add(relicName);
            SaveGameFile();
        }
    }
    /// <summary>
    /// Remove takes out one occurrence; TryBanRelic never adds a second copy of the same name.
    /// </summary>
    public void TryCancelBanRelic(string relicName)
    {
        if (currentGameFile.banRelicList.Contains(relicName))
        {
            currentGameFile.banRelicList.Remove(relicName);
            SaveGameFile();
        }
    }
}
