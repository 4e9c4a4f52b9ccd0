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
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class EndlessJobsTests : World
{
    public EndlessJobsTests(Xunit.Abstractions.ITestOutputHelper o) { Debug.Logged += (t, k) => { if (k != LogType.Log) try { o.WriteLine(k + ": " + t); } catch { } }; }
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
    static T Obj<T>(Transform parent = null, params string[] own) where T : Component => (T)Fill(new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent(typeof(T)), parent, own);

    static Component Fill(Component c, Transform parent, string[] own)
    {
        if (parent) c.transform.SetParent(parent, false);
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
            f.SetValue(c, t == typeof(GameObject) ? child : engine ? child.GetComponent(t) ?? child.AddComponent(t) : Fill(child.AddComponent(t), null, new string[0]));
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

    LevelDataSO planet;
    WeaponDataSO gun, gun2;
    GameManager gm;

    /// <summary>The game's scene (title and planet) with the data assets and prefabs a run loads; the planet is endless unless told otherwise.</summary>
    void Scene(bool endless = true)
    {
        Ores();
        shelf = new GameObject("prefabs");
        shelf.SetActive(false);
        planet = Asset<LevelDataSO>("levelDataSOs", "endless");
        planet.levelIndex = 7; planet.endlessLevel = endless;
        planet.miningDeviceDataSOs = new List<MiningDeviceDataSO> { Asset<MiningDeviceDataSO>(null, "robot") };
        planet.miningDeviceDataSOs[0].deviceKey = "robot";
        planet.unlockLevelDataSOList = new List<LevelDataSO>();
        planet.oreWithChanceList = new List<OreWithChance> { new OreWithChance { oreDataSO = Resources.Load<OreDataSO>("OreDataSOs/Red"), chance = 1 } };
        planet.currentPlanetWavesDataSO = Asset<PlanetWavesDataSO>(null, "waves");
        planet.currentPlanetWavesDataSO.waveDatas = new List<string> { "walker_0_1", "walker_0_1" };
        for (int i = 0; i < 4; i++)
        {
            var r = Asset<RelicDataSO>("RelicDataSOs", "relic" + i);
            r.relicName = r.name; r.valueList = new List<float> { 1 }; r.maxCount = 3;
        }
        gun = Asset<WeaponDataSO>("WeaponDataSOs", "gun");
        gun2 = Asset<WeaponDataSO>("WeaponDataSOs", "gun2");
        gun2.thisWeaponType = WeaponType.Sniper;
        var branch = Asset<UpgradeBranchDataSO>("UpgradeBranchs", "gunBranch");
        branch.thisWeaponType = WeaponType.Gun; branch.thisUpgradeBranchType = UpgradeBranchType.Weapon; branch.currentWeaponDataSO = gun;
        branch.upgradeBranches = new[] { new UpgradeBranch { typeString = "damage", priceList = new List<int> { 10 }, valueList = new List<float> { 1, 2 } } };
        Asset<UpgradeBranchDataSO>("UpgradeBranchs", "baseBranch").upgradeBranches = new UpgradeBranch[0];
        Prefab<Gun>("Prefab/weapon/gun");
        Prefab<Gun>("Prefab/weapon/sniper").currentWeaponType = WeaponType.Sniper;
        var walker = Prefab<MonsterWalker>("Prefab/monster/walker", "monsterSprite");
        walker.gameObject.AddComponent<CircleCollider2D>();
        walker.gameObject.AddComponent<Animator>();
        walker.levelDatas = Enumerable.Range(1, 3).Select(l => new MonsterLevelData { life = 10 * l, moveSpeed = 1, attackDamage = l, sprite = Sprite.Create(null, new Rect(0, 0, 100, 100), Vector2.zero) }).ToList();
        Prefab<MonsterLifeSlider>("Prefab/ui/stuff/monsterLifeSlider");
        Prefab<LevelStatisticsPanel>("Prefab/ui/levelStatisticsPanel", "containerPrefab", "oreCountContainerPrefab");
        Prefab<GameOverPanel>("Prefab/ui/gameOverPanel");
        Prefab<GameWinPanel>("Prefab/ui/gameWinPanel");
        PlayerPrefs.SetString("gameFile3", JsonUtility.ToJson(new GameFile { showStory = true, currentChooseLevelIndex = 7 }));
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        StandInLoop.LoadScene(() =>
        {
            foreach (var t in new[] { typeof(DebugManager), typeof(GameFileManager), typeof(LocalizationManager), typeof(PassSceneTempDataManager),
                typeof(BgManager), typeof(BgmManager), typeof(SceneChangeCanvas), typeof(AudioManager), typeof(SpriteManager), typeof(SteamManagerFixed),
                typeof(CommanderLevelManager), typeof(TempDataManager), typeof(MoneyManager), typeof(DataManager), typeof(MonsterManager),
                typeof(WeaponManager), typeof(RelicManager), typeof(UpgradeManager), typeof(MonsterHashGrid), typeof(EffectCanvas), typeof(BottomEffectCanvas) })
                Fill(new GameObject(t.Name, typeof(RectTransform)).AddComponent(t), null, new string[0]);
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
        });
        Frames(2);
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
        Assert.Contains("Waves:2/2", over.GetComponentInChildren<LevelStatisticsPanel>().dataText.text);
        var disk = JsonUtility.FromJson<GameFile>(File.ReadAllText(SavePath));
        Assert.Equal(2, Assert.Single(disk.logDataList).waveIndex);
        over.RestartButtonClick();
        Frames(30);
        Assert.False(gm);
    }

    [Fact]
    public void Explore()
    {
        Run();
        gm.waveIndex = 4;
        gm.EnterFighting();
        Frames(3);
        Assert.True(File.Exists(EndlessCheckpoint.PathFor(5)), EndlessCheckpoint.LastError);
    }
}
