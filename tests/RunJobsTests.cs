using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>Jobs of a planet run (20-27, 31-34), on a scene built the way the game's scene and prefabs hold it.</summary>
public class RunJobsTests : World
{
    readonly ITestOutputHelper log;
    public RunJobsTests(ITestOutputHelper o) { log = o; Debug.Logged += (t, k) => { if (k != LogType.Log) log.WriteLine(k + ": " + t); }; }

    // ---- scene ----
    /// <summary>An object with T; its empty engine-typed fields (and the named own-typed ones) get child objects, lists start empty.</summary>
    static T Obj<T>(Transform parent = null, params string[] own) where T : Component => (T)Fill(new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent(typeof(T)), parent, own);

    static Component Fill(Component c, Transform parent, string[] own)
    {
        if (parent) c.transform.SetParent(parent, false);
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object o && !o)) continue;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || t.IsClass && t.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            { f.SetValue(c, Activator.CreateInstance(t)); continue; }
            bool engine = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
            if (!(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && (engine || own.Contains(f.Name) || own.Contains("*")))) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(c.transform, false);
            f.SetValue(c, t == typeof(GameObject) ? child : engine ? child.GetComponent(t) ?? child.AddComponent(t) : Fill(child.AddComponent(t), null, new string[0]));
        }
        return c;
    }

    GameObject prefabRoot;
    /// <summary>A prefab the build ships under Resources/path.</summary>
    T Prefab<T>(string path, params string[] own) where T : Component
    {
        var c = Obj<T>(prefabRoot.transform, own);
        Resources.Add(path, c.gameObject);
        return c;
    }

    static T Asset<T>(string folder, string name) where T : ScriptableObject
    {
        var so = ScriptableObject.CreateInstance<T>();
        so.name = name;
        if (folder != null) Resources.Add(folder + "/" + name, so);
        return so;
    }

    static Sprite Sprite() => UnityEngine.Sprite.Create(null, new Rect(0, 0, 100, 100), new Vector2(.5f, .5f));

    LevelDataSO planet;
    WeaponDataSO gunData;
    UpgradeBranchDataSO gunBranch;
    GameManager gm;

    /// <summary>The game scene with its managers and canvases, the data assets and prefabs a run loads.</summary>
    void Scene(params string[] waves)
    {
        prefabRoot = new GameObject("prefabs");
        prefabRoot.SetActive(false);
        foreach (OreDataSO.OreType t in new[] { OreDataSO.OreType.Gold, OreDataSO.OreType.Diamond, OreDataSO.OreType.Red, OreDataSO.OreType.Medal })
        {
            var ore = Asset<OreDataSO>("OreDataSOs", t.ToString());
            ore.thisOreType = t; ore.oreIndex = (int)t; ore.oreIcon = Sprite();
        }
        planet = Asset<LevelDataSO>("levelDataSOs", "planet0");
        planet.miningDeviceDataSOs = new List<MiningDeviceDataSO> { Asset<MiningDeviceDataSO>(null, "robot"), Asset<MiningDeviceDataSO>(null, "goldRush") };
        planet.miningDeviceDataSOs[0].deviceKey = "robot"; planet.miningDeviceDataSOs[1].deviceKey = "goldRush";
        planet.unlockLevelDataSOList = new List<LevelDataSO>();
        planet.oreWithChanceList = new List<OreWithChance> { new OreWithChance { oreDataSO = Resources.Load<OreDataSO>("OreDataSOs/Red"), chance = 1 } };
        planet.currentPlanetWavesDataSO = Asset<PlanetWavesDataSO>(null, "waves");
        planet.currentPlanetWavesDataSO.waveDatas = waves.Length > 0 ? waves.ToList() : new List<string> { "walker_0_2", "walker_1_1" };
        for (int i = 0; i < 5; i++)
        {
            var r = Asset<RelicDataSO>("RelicDataSOs", "relic" + i);
            r.relicName = r.name; r.valueList = new List<float> { 1 }; r.appearTimeInGame = i; r.maxCount = 1;
        }
        gunData = Asset<WeaponDataSO>("WeaponDataSOs", "gun");
        planet.customUnlockWeaponDataSOList.Add(gunData);
        gunBranch = Asset<UpgradeBranchDataSO>("UpgradeBranchs", "gunBranch");
        gunBranch.thisWeaponType = WeaponType.Gun; gunBranch.thisUpgradeBranchType = UpgradeBranchType.Weapon; gunBranch.currentWeaponDataSO = gunData;
        gunBranch.upgradeBranches = new[] { new UpgradeBranch { typeString = "damage", priceList = new List<int> { 10, 20 }, valueList = new List<float> { 1, 2, 3 } } };
        Prefab<Gun>("Prefab/weapon/gun");
        var monster = Prefab<MonsterWalker>("Prefab/monster/walker", "monsterSprite");
        monster.gameObject.AddComponent<CircleCollider2D>().radius = .3f;
        monster.gameObject.AddComponent<Animator>();
        monster.levelDatas = Enumerable.Range(1, 3).Select(l => new MonsterLevelData { life = 10 * l, moveSpeed = 1, attackDamage = l, sprite = Sprite() }).ToList();
        Prefab<MonsterLifeSlider>("Prefab/ui/stuff/monsterLifeSlider");
        Prefab<MonsterCorpse>("Prefab/effect/monsterCorpse");
        Prefab<MonsterDropOre>("Prefab/monsterDropOre");
        Prefab<GetGoldEffect>("Prefab/getGoldEffect");
        StandInLoop.LoadScene(() =>
        {
            foreach (var t in new[] { typeof(DebugManager), typeof(GameFileManager), typeof(LocalizationManager), typeof(PassSceneTempDataManager),
                typeof(BgManager), typeof(BgmManager), typeof(SceneChangeCanvas), typeof(AudioManager), typeof(MaterialsManager), typeof(SpriteManager),
                typeof(SteamManagerFixed), typeof(BottomEffectCanvas), typeof(CommanderLevelManager), typeof(TempDataManager), typeof(MoneyManager),
                typeof(DataManager), typeof(MonsterManager), typeof(WeaponManager), typeof(RelicManager), typeof(UpgradeManager), typeof(MonsterHashGrid) })
                Fill(new GameObject(t.Name, typeof(RectTransform)).AddComponent(t), null, new string[0]);
            Obj<GameObjectPoolManager>().enabled = false;
            Obj<EffectCanvas>();
            new GameObject("MainCam", typeof(Camera), typeof(MainCam)).tag = "MainCamera";
            gm = Obj<GameManager>();
            gm.thisGameState = GameManager.GameState.Title;
            gm.titleCanvas = Obj<TitleCanvas>(null, "functionsPanel", "labPanel");
            gm.titleCanvas.levelChoosePanel = Obj<LevelChoosePanel>(gm.titleCanvas.transform, "containerPrefab");
            gm.gameCanvas = Obj<GameCanvas>();
            foreach (var canvas in new Component[] { gm.gameCanvas, gm.titleCanvas, UnityEngine.Object.FindObjectOfType<EffectCanvas>(), UnityEngine.Object.FindObjectOfType<BottomEffectCanvas>() }) canvas.gameObject.AddComponent<Canvas>();
            var hud = gm.gameCanvas.transform;
            gm.gameCanvas.waveTimerPanel = Obj<WaveTimerPanel>(hud);
            gm.planetRoot = new GameObject("PlanetRoot");
            Obj<TheBase>(gm.planetRoot.transform).baseSpriteRenderer.sprite = Sprite();
            Obj<MoneyPanel>(hud, "oreCountContainerPrefab");
            Obj<BuffsPanel>(hud); Obj<MiningRobotSliderPanel>(hud); Obj<WeaponDisplayPanel>(hud, "containerPrefab");
            Obj<UpgradePanel>(hud, "pageMarkPrefab", "containerPrefab");
            var md = Obj<MiningDeviceManager>(gm.planetRoot.transform, "*");
            md.robotManager.robotPrefab = Obj<MiningRobot>(md.robotManager.transform);
            Obj<OreSpawnerManager>(gm.planetRoot.transform, "*");
            Obj<OreRainDropManager>(gm.planetRoot.transform);
        });
        GameFileManager.instance.currentGameFile.showStory = true;
    }

    /// <summary>Starts the run from the title screen and plays the landing out.</summary>
    void Land(params string[] waves)
    {
        Scene(waves);
        Frames(2);
        gm.titleCanvas.GoButtonClick();
        Frames(330);
    }

    // ---- job 20: start a planet run ----
    [Fact]
    public void GoButtonLandsOnThePlanetWithTheOpeningSuppliesQueued()
    {
        Scene();
        Frames(2);
        gm.titleCanvas.GoButtonClick();
        Frames(20);
        log.WriteLine(gm.ProgressDiagnostic());
        Assert.False(gm.titleCanvas.gameObject.activeSelf);
        Assert.True(gm.gameCanvas.gameObject.activeSelf);
        Assert.Equal(GameManager.GameState.Mining, gm.thisGameState);
        Assert.Equal("0/2", gm.gameCanvas.waveTimerPanel.waveIndexText.text);
        Assert.Equal(new[] { ToDoEventType.miningDeviceChoose, ToDoEventType.weaponChoose }, gm.toDoEventList);
        Assert.Equal(0f, Time.timeScale);
        Frames(300);
        log.WriteLine(gm.ProgressDiagnostic());
        Assert.Equal(1f, Time.timeScale);
    }
}
