// Jobs 16, 17 and 37-49 of shared/jobs.md: ad gift (and the ad bridge, 49), firing range, end of run, run recovery,
// the endless extras (checkpoints, recycling, leaderboard, commander settlement, export), auto-play, debug tools,
// Steam stats, analytics and one presentation check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirivio.Ad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class EndlessJobsTests : World
{
    static GameFile Save => GameFileManager.instance.currentGameFile;
    string SavePath => Path.Combine(dataPath, "save3.json");

    static void Click(Button b)
    {
        Assert.True(b.IsActive() && b.IsInteractable(), b.name + " is not clickable");
        b.OnPointerClick(new PointerEventData(null));
    }

    /// <summary>The button under root whose label reads text.</summary>
    static Button ButtonOf(Component root, string text) =>
        root.GetComponentsInChildren<Button>(true).First(b => b.GetComponentsInChildren<Text>(true).Any(t => t.text == text));

    static T Asset<T>(string folder, string name) where T : ScriptableObject
    {
        var so = ScriptableObject.CreateInstance<T>();
        so.name = name;
        if (folder != null) Resources.Add(folder + "/" + name, so);
        return so;
    }

    static void Ores()
    {
        foreach (OreDataSO.OreType t in Enum.GetValues(typeof(OreDataSO.OreType)))
        {
            var ore = Asset<OreDataSO>("OreDataSOs", t.ToString());
            ore.thisOreType = t; ore.oreIndex = (int)t; ore.oreName = t.ToString().ToLower();
        }
    }

    /// <summary>The host's title scene (a returning player) with the ore wallet the real scene holds.</summary>
    static void Title()
    {
        Ores();
        PlayerPrefs.SetString("gameFile3", JsonUtility.ToJson(new GameFile { showStory = true }));
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        StandInLoop.LoadScene(() => { MainScene.Build(); new GameObject("MoneyManager").AddComponent<MoneyManager>(); });
        Frames(3);
    }

    // ---------------------------------------------------------------- the game scene of a run
    /// <summary>T on an object; its empty engine-typed fields (and the named own-typed ones) get child objects, lists start empty.</summary>
    static T Obj<T>(Transform parent = null, params string[] own) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (T)Fill(go.AddComponent(typeof(T)), own);
    }

    static Component Fill(Component c, string[] own)
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) is object v && !(v is Object o && !o)) continue;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || t.IsClass && Attribute.IsDefined(t, typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            { f.SetValue(c, Activator.CreateInstance(t)); continue; }
            bool engine = t.Namespace?.StartsWith("UnityEngine") == true;
            if (!(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (engine || own.Contains(f.Name) || own.Contains("*")))) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(c.transform, false);
            if (typeof(Selectable).IsAssignableFrom(t)) child.AddComponent<Image>();
            f.SetValue(c, t == typeof(GameObject) ? child : engine ? child.GetComponent(t) ?? child.AddComponent(t) : Fill(child.AddComponent(t), new string[0]));
        }
        return c;
    }

    static GameObject shelf;
    /// <summary>A prefab the build ships under Resources/path, kept on an inactive shelf.</summary>
    static T Prefab<T>(string path, params string[] own) where T : Component
    {
        var c = Obj<T>(shelf.transform, own);
        Resources.Add(path, c.gameObject);
        return c;
    }

    /// <summary>A weapon's data, its upgrade line and its prefab.</summary>
    static WeaponDataSO Weapon(WeaponType type)
    {
        var data = Asset<WeaponDataSO>("WeaponDataSOs", type.ToString());
        data.thisWeaponType = type;
        var branch = Asset<UpgradeBranchDataSO>("UpgradeBranchs", type + "Branch");
        branch.thisWeaponType = type; branch.thisUpgradeBranchType = UpgradeBranchType.Weapon; branch.currentWeaponDataSO = data;
        branch.upgradeBranches = new[] { new UpgradeBranch { typeString = "damage", priceList = new List<int> { 10 }, valueList = new List<float> { 1, 2 } } };
        Prefab<Gun>("Prefab/weapon/" + type).currentWeaponType = type;
        return data;
    }

    LevelDataSO planet;
    WeaponDataSO gun, gun2, gun3;
    GameManager gm;

    /// <summary>The game's scene (title and planet) with the data assets and prefabs a run loads; the planet is endless unless told otherwise.</summary>
    void Scene(bool endless = true)
    {
        Ores();
        shelf = new GameObject("prefabs");
        shelf.SetActive(false);
        Object.DontDestroyOnLoad(shelf); // assets outlive scene loads
        planet = Asset<LevelDataSO>("levelDataSOs", "endless");
        planet.levelIndex = 7; planet.endlessLevel = endless;
        planet.miningDeviceDataSOs = new List<MiningDeviceDataSO> { Asset<MiningDeviceDataSO>(null, "robot") };
        planet.miningDeviceDataSOs[0].deviceKey = "robot";
        planet.unlockLevelDataSOList = new List<LevelDataSO>();
        planet.oreWithChanceList = new List<OreWithChance> { new OreWithChance { oreDataSO = Resources.Load<OreDataSO>("OreDataSOs/Red"), chance = 1 } };
        planet.currentPlanetWavesDataSO = Asset<PlanetWavesDataSO>(null, "waves");
        planet.currentPlanetWavesDataSO.waveDatas = Enumerable.Repeat("walker_0_1", 6).ToList();
        foreach (var f in typeof(RelicManager).GetFields().Where(f => f.FieldType == typeof(float))) // the relics whose values the manager mirrors
        {
            var r = Asset<RelicDataSO>("RelicDataSOs", f.Name);
            r.relicName = r.name; r.valueList = new List<float> { 1 }; r.maxCount = 3;
        }
        gun = Weapon(WeaponType.Gun);
        gun2 = Weapon(WeaponType.Sniper);
        gun3 = Weapon(WeaponType.ShotGun);
        planet.customUnlockWeaponDataSOList.AddRange(new[] { gun, gun2 });
        Asset<UpgradeBranchDataSO>("UpgradeBranchs", "baseBranch").upgradeBranches = new UpgradeBranch[0];
        var walker = Prefab<MonsterWalker>("Prefab/monster/walker", "monsterSprite");
        walker.gameObject.AddComponent<CircleCollider2D>();
        walker.gameObject.AddComponent<Animator>();
        walker.levelDatas = Enumerable.Range(1, 3).Select(l => new MonsterLevelData { life = 10 * l, moveSpeed = 1, attackDamage = l, sprite = Sprite.Create(null, new Rect(0, 0, 100, 100), Vector2.zero) }).ToList();
        Prefab<MonsterLifeSlider>("Prefab/ui/stuff/monsterLifeSlider");
        Prefab<MonsterCorpse>("Prefab/effect/monsterCorpse");
        Prefab<MonsterDropOre>("Prefab/monsterDropOre");
        Prefab<GetGoldEffect>("Prefab/getGoldEffect");
        Prefab<LevelStatisticsPanel>("Prefab/ui/levelStatisticsPanel", "containerPrefab", "oreCountContainerPrefab");
        var title = Obj<Text>(Prefab<GameOverPanel>("Prefab/ui/gameOverPanel").transform);
        title.name = "titleText";
        title.gameObject.AddComponent<LocalizeText>().SetKey("gameOver");
        Prefab<GameWinPanel>("Prefab/ui/gameWinPanel");
        var reward = Prefab<CommanderLevelUpRewardPanel>("Prefab/ui/commanderLevelUpRewardPanel");
        var surface = Obj<Image>(reward.transform).transform;
        reward.titleText = Obj<Text>(surface); reward.upgradeDataText = Obj<Text>(surface);
        reward.unlockRelicContainerPrefab = Obj<RelicDisplayContainer>(Obj<Image>(surface).transform);
        Prefab<WeaponChoosePanel>("Prefab/ui/WeaponChoosePanel", "containerPrefab");
        Prefab<DebugAddWeaponPanel>("Prefab/ui/debugAddWeaponPanel", "containerPrefab");
        var relics = Prefab<DebugAddRelicPanel>("Prefab/ui/debugAddRelicPanel");
        var grid = new GameObject("Content", typeof(RectTransform), typeof(GridLayoutGroup));
        grid.transform.SetParent(relics.transform, false);
        relics.relicChooseContainerPrefab = Obj<RelicChooseContainer>(grid.transform);
        PlayerPrefs.SetString("gameFile3", JsonUtility.ToJson(new GameFile { showStory = true, currentChooseLevelIndex = 7 }));
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        StandInLoop.LoadScene(Build);
        Frames(2);
    }

    /// <summary>The scene's objects, as a (re)load builds them.</summary>
    void Build()
    {
        foreach (var t in new[] { typeof(DebugManager), typeof(GameFileManager), typeof(LocalizationManager), typeof(PassSceneTempDataManager),
            typeof(BgManager), typeof(BgmManager), typeof(SceneChangeCanvas), typeof(AudioManager), typeof(MaterialsManager), typeof(SpriteManager), typeof(SteamManagerFixed),
            typeof(CommanderLevelManager), typeof(TempDataManager), typeof(MoneyManager), typeof(DataManager), typeof(MonsterManager),
            typeof(WeaponManager), typeof(RelicManager), typeof(UpgradeManager), typeof(MonsterHashGrid), typeof(EffectCanvas), typeof(BottomEffectCanvas) })
            Fill(new GameObject(t.Name, typeof(RectTransform)).AddComponent(t), new string[0]);
        Obj<GameObjectPoolManager>().enabled = false;
        new GameObject("MainCam", typeof(Camera), typeof(MainCam)).tag = "MainCamera";
        Obj<ColorManager>().monsterLifeSliderColorList = Enumerable.Repeat(Color.red, 12).ToList();
        gm = Obj<GameManager>();
        gm.thisGameState = GameManager.GameState.Title;
        gm.titleCanvas = Obj<TitleCanvas>(null, "functionsPanel", "labPanel");
        gm.titleCanvas.levelChoosePanel = Obj<LevelChoosePanel>(gm.titleCanvas.transform, "containerPrefab");
        gm.gameCanvas = Obj<GameCanvas>();
        foreach (var c in new Component[] { gm.gameCanvas, gm.titleCanvas, Object.FindObjectOfType<EffectCanvas>(), Object.FindObjectOfType<BottomEffectCanvas>() }) c.gameObject.AddComponent<Canvas>();
        var hud = gm.gameCanvas.transform;
        gm.gameCanvas.waveTimerPanel = Obj<WaveTimerPanel>(hud);
        gm.planetRoot = new GameObject("PlanetRoot");
        Obj<TheBase>(gm.planetRoot.transform);
        Obj<MoneyPanel>(hud, "oreCountContainerPrefab");
        Obj<BuffsPanel>(hud); Obj<MiningRobotSliderPanel>(hud); Obj<WeaponDisplayPanel>(hud, "containerPrefab"); Obj<RelicDisplayPanel>(hud, "containerPrefab");
        Obj<UpgradePanel>(hud, "pageMarkPrefab", "containerPrefab");
        var md = Obj<MiningDeviceManager>(gm.planetRoot.transform, "robotManager");
        md.robotManager.robotPrefab = Obj<MiningRobot>(md.robotManager.transform);
        md.robotManager.gameObject.SetActive(false);
        Obj<OreSpawnerManager>(gm.planetRoot.transform, "*");
        Obj<OreRainDropManager>(gm.planetRoot.transform);
    }

    /// <summary>The wave's monsters are all killed as they come, until the wave is settled.</summary>
    void Clear()
    {
        for (int i = 0; i < 900 && gm.fightning; i++)
        {
            foreach (var m in MonsterManager.instance.monsterList.ToArray()) m.Hitted(1e9f);
            Frames(1);
        }
        Assert.False(gm.fightning);
    }

    /// <summary>Wave n begins through the game's EnterFighting, as the mining timer starts it.</summary>
    void Wave(int n)
    {
        gm.waveIndex = n - 1; gm.fightning = false;
        gm.EnterFighting();
    }

    /// <summary>The run as GoButtonClick starts it, the opening choices put aside: the first mining phase.</summary>
    void Run(bool endless = true)
    {
        Scene(endless);
        gm.titleCanvas.GoButtonClick();
        Frames(12);
        Assert.Equal(GameManager.GameState.Mining, gm.thisGameState);
        gm.toDoEventList.Clear(); // the opening weapon supply is put aside
        Frames(20);
        UpgradeManager.instance.AddWeapon(gun);
        UpgradeManager.instance.AddWeapon(gun2);
    }

    // ---------------------------------------------------------------- job 16 (and 49): ad gift
    [Fact]
    public void AdGiftEntryOpensThePanelAndAWatchedVideoSavesHundredOfEachOre()
    {
        Title();
        var entry = TitleCanvas.instance.basePanel.transform.Find("Ad gift entry").GetComponent<Button>();
        Click(entry);
        var panel = Object.FindObjectOfType<AdGiftPanel>();
        Frames(1);
        Click(ButtonOf(panel, "WATCH & CLAIM"));
        var disk = JsonUtility.FromJson<GameFile>(File.ReadAllText(SavePath));
        Assert.Equal(new[] { 100, 100, 100 }, new[] { disk.redCount, disk.yellowCount, disk.greenCount });
        Assert.Contains(panel.GetComponentsInChildren<Text>(), t => t.text == "Claimed! +100 red, yellow and green ore");
    }

    [Fact]
    public void AFailedAdLoadShowsTheErrorAndGrantsNothing()
    {
        Title();
        MirivioAdNetwork.FailLoads = new MirivioError { Code = 3, Message = "No fill" };
        try
        {
            StandInLoop.Step(11f); // past any earlier cooldown, so this open loads afresh
            var panel = AdGiftPanel.Open(TitleCanvas.instance);
            Frames(1);
            Assert.Contains(panel.GetComponentsInChildren<Text>(), t => t.text == "Ad error 3: No fill");
            Assert.False(ButtonOf(panel, "RETRY IN 10s").interactable);
            Assert.Equal(0, Save.redCount + Save.yellowCount + Save.greenCount);
        }
        finally { MirivioAdNetwork.FailLoads = null; StandInLoop.Step(11f); }
    }

    // ---------------------------------------------------------------- job 17: firing range
    [Fact]
    public void FiringRangeEntryFollowsItsSwitchAndOpensAWeaponSandboxOnACopyOfTheSave()
    {
        Scene();
        var entry = gm.titleCanvas.levelChoosePanel.transform.Find("Report theme training entry");
        Assert.False(entry.gameObject.activeSelf);
        TrainingRange.Open(gm.titleCanvas);
        Assert.False(TrainingRange.IsActive);

        DebugManager.instance.SetValue("enableTrainingRange", true);
        Assert.True(entry.gameObject.activeSelf);
        var real = Save;
        Click(entry.GetComponent<Button>());
        Frames(2);
        var range = TrainingRange.Instance;
        Assert.True(range.Ready);
        range.ToggleWeapon(gun);
        Assert.Equal(WeaponType.Gun, Assert.Single(WeaponManager.instance.weaponsList).currentWeaponType);
        Assert.NotEmpty(MonsterManager.instance.monsterList);
        Assert.NotSame(real, Save);
        range.Exit();
        Assert.Same(real, Save);
    }

    // ---------------------------------------------------------------- job 37: end of run
    [Fact]
    public void DefeatShowsTheResultSavesTheRoundLogAndRestartReloadsTheScene()
    {
        Run();
        gm.waveIndex = 2;
        gm.GameOver();
        Frames(130);
        var over = Object.FindObjectOfType<GameOverPanel>();
        Assert.Contains("Waves:2/6", over.GetComponentInChildren<LevelStatisticsPanel>().dataText.text);
        var disk = JsonUtility.FromJson<GameFile>(File.ReadAllText(SavePath));
        Assert.Equal(2, Assert.Single(disk.logDataList).waveIndex);
        over.RestartButtonClick();
        Frames(30);
        Assert.False(gm);
    }

    [Fact]
    public void RetiringAnEndlessRunShowsTheRetiredResultAtOnceAndEndsTheRunOnlyOnce()
    {
        Run();
        gm.RetireEndlessRun();
        Frames(1);
        var over = Object.FindObjectOfType<GameOverPanel>();
        Assert.Equal("#endlessRetiredTitle", over.transform.Find("titleText").GetComponent<Text>().text);
        gm.GameOver();
        Frames(130);
        Assert.Single(Object.FindObjectsOfType<GameOverPanel>());
        Assert.Single(Save.logDataList);
    }

    [Fact]
    public void WinningANormalRunShowsTheWinPanelAndRecordsTheReachedPlanet()
    {
        Run(false);
        gm.GamwWin();
        Frames(200);
        Assert.NotNull(Object.FindObjectOfType<GameWinPanel>());
        Assert.Equal(8, Save.reachLevel);
        Assert.Equal(GameManager.GamePlayingState.GameWin, gm.thisGamePlayingState);
    }

    // ---------------------------------------------------------------- job 38: run recovery and Moonlight rewind
    [Fact]
    public void AnInterruptedRunIsOfferedOnTheTitleAndResumesAtTheWaveItReached()
    {
        Run();
        Wave(3);
        StandInLoop.Clear(); // the game closes mid-wave
        Scene();
        Frames(20);
        Click(gm.titleCanvas.transform.Find("Continue unfinished exploration").GetComponent<Button>());
        Click(ButtonOf(gm.titleCanvas, "CONTINUE"));
        Frames(15);
        Assert.Equal(3, gm.waveIndex);
        Assert.Equal(GameManager.GameState.Fighting, gm.thisGameState);
        Assert.Equal(new[] { WeaponType.Gun, WeaponType.Sniper }, WeaponManager.instance.weaponsList.Select(w => w.currentWeaponType));
    }

    [Fact]
    public void RecoveryReadsTheBackupWhenTheRecordIsTamperedAndOffersNothingOnceTheRunEnds()
    {
        Run();
        Wave(3);
        Wave(4);
        var path = Path.Combine(dataPath, "RunRecovery", Save.recoveryProfileId + "-release.json");
        var record = JsonUtility.FromJson<RunRecovery.Record>(File.ReadAllText(path));
        record.payload = record.payload.Replace("\"wave\":4", "\"wave\":9");
        File.WriteAllText(path, JsonUtility.ToJson(record));
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration); // a new start reads the files
        RunRecovery.Load();
        Assert.Equal(3, RunRecovery.Available.wave);
        Assert.True(RunRecovery.UsedBackup);

        gm.GameOver();
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        RunRecovery.Load();
        Assert.Null(RunRecovery.Available);
    }

    [Fact]
    public void MoonlightRewindGoesBackOnceToOneOfTheLastThreeWaves()
    {
        Run();
        var moon = Asset<RelicDataSO>("RelicDataSOs", "moon");
        moon.relicName = "moonlightBox"; moon.valueList = new List<float> { 1 }; moon.maxCount = 1;
        RelicManager.instance.AddRelicDataSO(moon);
        for (int w = 1; w <= 6; w++) Wave(w);
        SceneManager.SceneBuilder = _ => Build();
        try
        {
            Assert.True(MoonlightRewind.Use());
            Frames(40);
        }
        finally { SceneManager.SceneBuilder = null; }
        Assert.InRange(gm.waveIndex, 3, 5);
        Assert.True(MoonlightRewind.Used);
        Assert.False(MoonlightRewind.CanUse);
    }

    // ---------------------------------------------------------------- job 39: endless checkpoints
    [Fact]
    public void AMilestoneWaveSavesACheckpointThatTheLevelScreenEntryResumes()
    {
        Run();
        Wave(5);
        Assert.True(File.Exists(EndlessCheckpoint.PathFor(5)));
        gm.GameOver();
        StandInLoop.Clear();
        Scene();
        DebugManager.instance.SetValue("enableEndlessCheckpointEntry", true);
        Frames(2);
        var entry = gm.titleCanvas.levelChoosePanel.transform.Find("Endless checkpoint resume").GetComponent<Button>();
        Assert.StartsWith("TEST: RESUME WAVE 5", entry.GetComponentInChildren<Text>().text);
        Click(entry);
        Frames(15);
        Assert.Equal(5, gm.waveIndex);
        Assert.True(EndlessCheckpoint.TestResumedRun);
        Assert.False(File.Exists(EndlessCheckpoint.PathFor(5) + ".bak")); // the resumed wave is not captured again
    }

    [Fact]
    public void CheckpointsAreTakenOnlyBeforeMilestoneWavesOfAnEndlessPlanet()
    {
        Run(false);
        Wave(5);
        Assert.False(Directory.Exists(Path.Combine(dataPath, "EndlessReports")));
        gm.GameOver();
        StandInLoop.Clear();
        Run();
        for (int w = 4; w <= 6; w++) Wave(w);
        Assert.Equal(new[] { "checkpoint-wave5.json" }, Directory.GetFiles(Path.Combine(dataPath, "EndlessReports")).Select(Path.GetFileName));
    }

    [Fact]
    public void CheckpointResumeIsRefusedWhileTheEntryIsOffOrAnotherPlanetIsChosen()
    {
        Run();
        Wave(5);
        Assert.False(EndlessCheckpoint.RequestResume(5));
        DebugManager.instance.SetValue("enableEndlessCheckpointEntry", true);
        gm.currentPlanetIndex = 3;
        Assert.False(EndlessCheckpoint.RequestResume(5));
        Assert.Equal("Select the checkpoint's endless planet first", EndlessCheckpoint.LastError);
    }

    // ---------------------------------------------------------------- job 40: endless recycling
    [Fact]
    public void AfterWaveTenAWeaponCanBeRecycledForDoubleDamageShownOnTheHud()
    {
        Run();
        Wave(10);
        Clear();
        Frames(30);
        Click(ButtonOf(GameCanvas.instance, "ACKNOWLEDGE"));
        var ui = Object.FindObjectOfType<EndlessRecycleUI>();
        Click(ui.GetComponentsInChildren<Button>().First(b => b.name != "SKIP RECYCLING"));
        Click(ButtonOf(GameCanvas.instance, "CONFIRM"));
        Frames(2);
        Assert.Single(WeaponManager.instance.weaponsList);
        Assert.Equal(1, TempDataManager.instance.recycleDamageBonus);
        Assert.Equal("RECYCLING  DMG +100%  ORE +0%", GameCanvas.instance.transform.Find("Recycling bonus").GetComponent<Text>().text);
    }

    [Fact]
    public void RecyclingComesEveryTenthWaveForWeaponsAndFiveWavesLaterForRelics()
    {
        var waves = Enumerable.Range(0, 31).ToArray();
        Assert.Equal(new[] { 10, 20, 30 }, waves.Where(EndlessRecycleUI.IsWeaponWave));
        Assert.Equal(new[] { 15, 25 }, waves.Where(EndlessRecycleUI.IsRelicWave));
    }

    [Fact]
    public void RelicRecyclingSpendsAStackForDoubleOreAndTheLastWeaponIsKept()
    {
        Run();
        var relic = Resources.LoadAll<RelicDataSO>("RelicDataSOs")[0];
        RelicManager.instance.AddRelicDataSO(relic); RelicManager.instance.AddRelicDataSO(relic);
        EndlessRecycleUI.Open(false);
        Click(Object.FindObjectOfType<EndlessRecycleUI>().GetComponentsInChildren<Button>().First(b => b.name != "SKIP RECYCLING"));
        Assert.Equal(1, RelicManager.instance.GetRelicCount(relic.relicName));
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Red, 5);
        Assert.Equal(10, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red));

        Click(ButtonOf(GameCanvas.instance, "CONFIRM"));
        WeaponManager.instance.DestroyWeaponPermanently(WeaponManager.instance.weaponsList[1]);
        EndlessRecycleUI.Open(true);
        var ui = Object.FindObjectOfType<EndlessRecycleUI>();
        Assert.Contains(ui.GetComponentsInChildren<Text>(), t => t.text == "You need to keep at least one weapon.");
        Click(ButtonOf(ui, "SKIP RECYCLING"));
        Assert.Equal(0, TempDataManager.instance.recycleDamageBonus);
        Assert.False(EndlessRecycleUI.IsOpen);
    }

    // ---------------------------------------------------------------- job 41: endless leaderboard
    [Fact]
    public void ACompletedWaveIsUploadedToSteamAndTheResultScreenShowsItsRank()
    {
        SteamManager.Initialized = true;
        try
        {
            Run();
            Wave(3);
            Clear();
            Frames(5);
            gm.GameOver();
            Frames(130);
            var board = Object.FindObjectOfType<EndlessReportLeaderboard>();
            Assert.Contains(board.GetComponentsInChildren<Text>(), t => t.text == "#1   ·   3 WAVES");
        }
        finally { SteamManager.Initialized = false; }
    }

    [Fact]
    public void OnlyAHigherWaveOfACleanEndlessRunIsQueuedForUpload()
    {
        SteamManager.Initialized = true;
        try
        {
            Run();
            string key = EndlessLeaderboard.BoardName + ".pending." + Steamworks.SteamUser.GetSteamID().m_SteamID;
            EndlessLeaderboard.RecordCompletedWave(4);
            EndlessLeaderboard.RecordCompletedWave(2);
            Assert.Equal(4, PlayerPrefs.GetInt(key));
            DebugManager.instance.SetValue("skipMiningTime", true);
            EndlessLeaderboard.RecordCompletedWave(6);
            Assert.Equal(4, PlayerPrefs.GetInt(key));
        }
        finally { SteamManager.Initialized = false; }
    }

    [Fact]
    public void TheLevelScreenBoardIsOfferedForEndlessPlanetsAndSaysWhenSteamIsOffline()
    {
        Scene();
        var entry = gm.titleCanvas.levelChoosePanel.transform.Find("Wave leaderboard").GetComponent<Button>();
        Click(entry);
        Assert.Contains(gm.titleCanvas.GetComponentsInChildren<Text>(), t => t.text == "Steam is offline. Sign in and refresh.");
        planet.endlessLevel = false;
        Frames(1);
        Assert.False(entry.gameObject.activeSelf);
    }

    // ---------------------------------------------------------------- job 42: endless commander settlement
    [Fact]
    public void TheResultScreenOfAnEndlessRunPaysCommanderXpForTheOreCollected()
    {
        Run();
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Red, 999);
        gm.GameOver();
        Frames(130);
        // a quarter of the 6-point level cost per tenfold of ore: 6 * 0.25 * log10(1000) = 4
        Assert.Equal(4, Save.commanderExperiencePoint);
        Assert.Contains(TempDataManager.instance.endlessCommanderRunId, Save.endlessCommanderRewardRuns);
        Assert.Contains(Object.FindObjectOfType<GameOverPanel>().GetComponentsInChildren<Text>(), t => t.text == "COMMANDER XP +4  (ore collected: 999)");
    }

    [Fact]
    public void CommanderSettlementPaysOncePerRunAndNeverForANormalPlanet()
    {
        Run();
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Red, 999);
        EndlessCommanderSettlement.Open();
        EndlessCommanderSettlement.Open();
        Assert.Equal(4, Save.commanderExperiencePoint);
        StandInLoop.Clear();
        Run(false);
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Red, 999);
        Assert.False(EndlessCommanderSettlement.Eligible);
    }

    // ---------------------------------------------------------------- job 43: endless run export
    [Fact]
    public void AnEndedEndlessRunIsExportedWithItsWavesAndOutcome()
    {
        Run();
        Wave(1);
        Clear();
        gm.GameOver();
        var file = Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "EndlessReports"), "endless-*.json"));
        var run = JsonUtility.FromJson<EndlessRunExport.Run>(File.ReadAllText(file));
        Assert.Equal("defeat", run.outcome);
        Assert.Equal(7, run.planetIndex);
        Assert.Equal("cleared", Assert.Single(run.waves).outcome);
        Assert.Equal(2, run.waves[0].weaponsAtStart.Count);
    }

    [Fact]
    public void ExportNeedsARecordedWaveAndKeepsTheFirstSettlementOfEachWave()
    {
        Run();
        Assert.Throws<InvalidOperationException>(() => EndlessRunExport.Save());
        Wave(1);
        EndlessRunExport.FinishWave(1, new double[] { 5, 0, 0, 0 }, 0, "cleared");
        EndlessRunExport.FinishWave(1, new double[] { 9, 0, 0, 0 }, 0, "defeat");
        var run = JsonUtility.FromJson<EndlessRunExport.Run>(File.ReadAllText(EndlessRunExport.Save()));
        Assert.Equal(5, Assert.Single(run.waves).goldCollected);
    }

    // ---------------------------------------------------------------- job 44: auto-play
    [Fact]
    public void AutoPlayMakesTheOpenChoiceOnlyWhenItsSwitchIsOnAndThePlayerEnablesIt()
    {
        Run();
        EndlessRecycleUI.Open(true);
        Frames(120);
        Assert.True(EndlessRecycleUI.IsOpen);
        Assert.DoesNotContain(Object.FindObjectsOfType<Button>(), b => b.name == "Toggle auto play");
        DebugManager.instance.SetValue("enableAutoPlay", true);
        Frames(1);
        Click(Object.FindObjectsOfType<Button>().Single(b => b.name == "Toggle auto play"));
        Frames(70);
        Assert.False(EndlessRecycleUI.IsOpen);
        var run = JsonUtility.FromJson<EndlessRunExport.Run>(File.ReadAllText(EndlessRunExport.Save()));
        Assert.True(run.decisions.Single(d => d.kind == "weapon_recycle_skip").automatic);
    }

    // ---------------------------------------------------------------- job 45: debug tools
    [Fact]
    public void HotkeyGOpensTheWeaponPickerOnlyWithTheTestingPageAndAddsThePickedWeapon()
    {
        Run();
        Wave(1);
        Press(KeyCode.G);
        Assert.Null(Object.FindObjectOfType<DebugAddWeaponPanel>());
        GameFileManager.instance.currentOptionsFile.showDebugPage = true;
        Press(KeyCode.G);
        var picker = Object.FindObjectOfType<DebugAddWeaponPanel>();
        Frames(1);
        picker.ChooseContainer(picker.containerList.Single(c => c.currentWeaponDataSO == gun3));
        Assert.Contains(WeaponManager.instance.weaponsList, w => w.currentWeaponType == WeaponType.ShotGun);
    }

    static void Press(KeyCode key) { Input.Press(key); Frames(1); Input.Release(key); }

    [Fact]
    public void DebugPanelTogglesAndTheRelicPickerChangeTheRunAndTheSavedSwitches()
    {
        Run();
        Wave(1);
        var gold = MoneyManager.instance.goldCount;
        Make<DebugPanel>().AddGold();
        Assert.Equal(gold + 1000, MoneyManager.instance.goldCount);

        var holder = new GameObject("Debug page");
        holder.SetActive(false);
        var toggle = Obj<DebugToggleContainer>(holder.transform);
        toggle.debugContent = "baseInvincible";
        holder.SetActive(true);
        toggle.currentToggle.isOn = true;
        Assert.True(DebugManager.instance.baseInvincible);
        Assert.Equal(1, PlayerPrefs.GetInt("baseInvincible"));

        GameFileManager.instance.currentOptionsFile.showDebugPage = true;
        Press(KeyCode.H);
        var picker = Object.FindObjectOfType<DebugAddRelicPanel>();
        Frames(1);
        picker.ChooseContainer(picker.containerList[0]);
        Assert.Equal(1, RelicManager.instance.GetRelicCount(picker.containerList[0].currentRelicDataSO.relicName));
    }

    // ---------------------------------------------------------------- job 46: Steam stats
    [Fact]
    public void KillsAndCommanderLevelsReachSteamStatsOnlyWhileSteamRuns()
    {
        Run();
        Wave(1);
        static int Stat(string name) { SteamManager.Initialized = true; Steamworks.SteamUserStats.GetStat(name, out int v); SteamManager.Initialized = false; return v; }
        int kills = Stat("killMonster"), level = Stat("reachCommanderLevel");
        CommanderLevelManager.instance.LevelUp(); // Steam is not running: nothing is stored
        Assert.Equal(level, Stat("reachCommanderLevel"));
        SteamManager.Initialized = true;
        try
        {
            Clear();
            CommanderLevelManager.instance.LevelUp();
        }
        finally { SteamManager.Initialized = false; }
        Assert.Equal(TempDataManager.instance.levelKillMonsterCount, Stat("killMonster") - kills);
        Assert.Equal(2, Stat("reachCommanderLevel"));
    }

    // ---------------------------------------------------------------- job 47: analytics
    [Fact]
    public void ARunLogsItsBeginTheWeaponPickedAndItsEnd()
    {
        var lines = new List<string>();
        string offered, chosen;
        Action<string, LogType> log = (text, type) => { if (text.StartsWith("[Analytics]")) lines.Add(text); };
        Debug.Logged += log;
        try
        {
            Scene();
            gm.titleCanvas.GoButtonClick();
            Frames(200);
            var panel = WeaponChoosePanel.instance;
            offered = string.Join(",", panel.containerList.Select(c => c.currentWeaponDataSO.thisWeaponType + ":0"));
            chosen = panel.containerList[0].currentWeaponDataSO.thisWeaponType + ":0";
            panel.ChooseContainer(panel.containerList[0]);
            gm.GameOver();
        }
        finally { Debug.Logged -= log; }
        Assert.Equal("[Analytics] planet_begin planet=endless difficulty=0", lines[0]);
        Assert.Equal("[Analytics] weapon_choice planet=endless chosen=" + chosen + " offered=" + offered, lines[1]);
        Assert.StartsWith("[Analytics] planet_end planet=endless difficulty=0 outcome=defeat wave=0", lines[2]);
        Assert.Equal(3, lines.Count);
    }

    [Fact]
    public void RestartAfterADefeatDoesNotReportTheRunAgain()
    {
        Run();
        var ends = new List<string>();
        Action<string, LogType> log = (text, type) => { if (text.Contains("planet_end")) ends.Add(text); };
        Debug.Logged += log;
        try
        {
            gm.GameOver();
            gm.RestartGame();
        }
        finally { Debug.Logged -= log; }
        Assert.Contains("outcome=defeat", Assert.Single(ends));
    }

    // ---------------------------------------------------------------- job 48: presentation
    [Fact]
    public void FloatingTextComesFromItsPoolAtThePlaceAskedAndGoesBackAfterItsLife()
    {
        var asset = new GameObject("textEffect");
        asset.SetActive(false);
        asset.AddComponent<PoolObject>().lastTime = .5f;
        asset.AddComponent<MeshRenderer>();
        var prefab = asset.AddComponent<TextEffect>();
        prefab.textMesh = asset.AddComponent<TextMesh>();
        prefab.sizeCurve = new AnimationCurve(new Keyframe(0, 1));
        var pools = Make<GameObjectPoolManager>();
        pools.enabled = false;
        pools.textEffectPool = pools.InitPool(asset, 2, "textEffectRoot");
        var text = TextEffect.SpawnText("+25", new Vector3(1, 2, 0));
        Assert.Equal("+25", text.textMesh.text);
        Assert.Equal(new Vector3(1, 2, 0), text.transform.position);
        Frames(40);
        Assert.False(text.gameObject.activeSelf);
    }
}
