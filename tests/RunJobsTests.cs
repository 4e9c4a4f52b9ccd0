using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Jobs of a planet run (20-27, 31-34), on a scene built the way the game's scene and prefabs hold it.</summary>
public class RunJobsTests : World
{
    // ---- the scene, data and prefabs a run reads ----
    /// <summary>
    /// An object with T, as the scene or a prefab holds it: empty fields of engine types (and the named own-typed
    /// ones, or all with "*") get a child object of that type.
    /// </summary>
    static T Obj<T>(Transform parent = null, params string[] own) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        if (parent) go.transform.SetParent(parent, false);
        return (T)Fill(go.GetComponent<T>() ?? go.AddComponent<T>(), own);
    }

    static Component Fill(Component c, params string[] own)
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (f.GetValue(c) is object v && !(v is UnityEngine.Object o && !o)) continue;
            bool engine = t.Namespace?.StartsWith("UnityEngine") == true;
            if (t != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(t) && (engine || own.Contains(f.Name) || own.Contains("*")))) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(c.transform, false);
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(t)) child.AddComponent<UnityEngine.UI.Image>();
            f.SetValue(c, t == typeof(GameObject) ? child : engine ? child.GetComponent(t) ?? child.AddComponent(t) : Fill(child.AddComponent(t)));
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

    static UpgradeBranch Branch(string type, params float[] values) =>
        new UpgradeBranch { typeString = type, priceList = new List<int> { 10, 20 }, valueList = values.ToList() };

    static Sprite Sprite() => UnityEngine.Sprite.Create(null, new Rect(0, 0, 100, 100), new Vector2(.5f, .5f));

    /// <summary>A lab research of the given effect, researched to level 1 in the save.</summary>
    List<UpgradeTreeData> research = new List<UpgradeTreeData>();
    void Lab(string name, LabUpgradaDataSO.UpgradeDataType type, float value)
    {
        var lab = Asset<LabUpgradaDataSO>("LabUpgradeDataSOs", name);
        lab.thisUpgradeDataType = type; lab.valueBase = value;
        research.Add(new UpgradeTreeData { upgradeTreeName = name, upgradeTreeLevel = 1 });
    }

    WeaponDataSO gunData;
    UpgradeBranchDataSO gunBranch;
    GameManager gm;

    /// <summary>The game scene with its managers and canvases, the data assets and prefabs a run loads.</summary>
    void Scene(params string[] waves)
    {
        prefabRoot = new GameObject("prefabs");
        prefabRoot.SetActive(false);
        foreach (OreDataSO.OreType t in new[] { OreDataSO.OreType.Gold, OreDataSO.OreType.Diamond, OreDataSO.OreType.Red })
        {
            var ore = Asset<OreDataSO>("OreDataSOs", t.ToString());
            ore.thisOreType = t; ore.oreIndex = (int)t; ore.oreIcon = Sprite();
        }
        var planet = Asset<LevelDataSO>("levelDataSOs", "planet0");
        planet.miningDeviceDataSOs = new List<MiningDeviceDataSO> { Asset<MiningDeviceDataSO>(null, "robot"), Asset<MiningDeviceDataSO>(null, "goldRush") };
        planet.miningDeviceDataSOs[0].deviceKey = "robot"; planet.miningDeviceDataSOs[1].deviceKey = "goldRush";
        planet.unlockLevelDataSOList = new List<LevelDataSO>();
        planet.oreWithChanceList = new List<OreWithChance> { new OreWithChance { oreDataSO = Resources.Load<OreDataSO>("OreDataSOs/Red"), chance = 1 } };
        planet.currentPlanetWavesDataSO = Asset<PlanetWavesDataSO>(null, "waves");
        planet.currentPlanetWavesDataSO.waveDatas = waves.Length > 0 ? waves.ToList() : new List<string> { "walker_0_2", "walker_1_1" };
        for (int i = 0; i < 5; i++)
        {
            var r = Asset<RelicDataSO>("RelicDataSOs", "relic" + i);
            r.relicName = r.name; r.valueList = new List<float> { 1 }; r.appearTimeInGame = i; r.maxCount = 2;
        }
        foreach (var f in typeof(RelicManager).GetFields().Where(f => f.FieldType == typeof(float)))
        {
            var r = Asset<RelicDataSO>("RelicDataSOs", f.Name);
            r.relicName = f.Name; r.valueList = new List<float> { 0 }; r.appearTimeInGame = 100;
        }
        gunData = Asset<WeaponDataSO>("WeaponDataSOs", "gun");
        planet.customUnlockWeaponDataSOList.Add(gunData);
        gunBranch = Asset<UpgradeBranchDataSO>("UpgradeBranchs", "gunBranch");
        gunBranch.thisWeaponType = WeaponType.Gun; gunBranch.thisUpgradeBranchType = UpgradeBranchType.Weapon; gunBranch.currentWeaponDataSO = gunData;
        gunBranch.upgradeBranches = new[] { Branch("damage", 5, 6), Branch("attackSpeed", 2, 3), Branch("count", 1, 2) };
        var mining = Asset<UpgradeBranchDataSO>("UpgradeBranchs", "miningBranch");
        mining.thisWeaponType = WeaponType.Mining; mining.thisUpgradeBranchType = UpgradeBranchType.MiningDevice;
        mining.upgradeBranches = new[] { Branch("goldRobotCount", 1, 2), Branch("walkingSpeed", 5, 6), Branch("miningSpeed", 2, 3), Branch("miningValue", 7, 8) };
        var rush = Asset<UpgradeBranchDataSO>("UpgradeBranchs", "goldRushBranch");
        rush.thisWeaponType = WeaponType.GoldRush; rush.thisUpgradeBranchType = UpgradeBranchType.MiningDevice;
        rush.upgradeBranches = new[] { Branch("drawSpeed", 2, 3), Branch("washSpeed", 1, 2), Branch("packSpeed", 1, 2), Branch("drawCount", 5, 6), Branch("goldQuality", 3, 4), Branch("tankCapacity", 50, 60) };
        var baseBranch = Asset<UpgradeBranchDataSO>("UpgradeBranchs", "baseBranch");
        baseBranch.upgradeBranches = new[] { Branch("lifeMax", 20, 30, 40), Branch("restore", 1, 2), Branch("repair", 3, 3) };
        Prefab<Gun>("Prefab/weapon/gun");
        var monster = Prefab<MonsterWalker>("Prefab/monster/walker");
        monster.gameObject.AddComponent<CircleCollider2D>().radius = .3f;
        monster.gameObject.AddComponent<Animator>();
        monster.levelDatas = Enumerable.Range(1, 3).Select(l => new MonsterLevelData { life = 10 * l, moveSpeed = 5, attackDamage = l, sprite = Sprite() }).ToList();
        Prefab<MonsterLifeSlider>("Prefab/ui/stuff/monsterLifeSlider");
        Prefab<MonsterCorpse>("Prefab/effect/monsterCorpse");
        Prefab<MonsterDropOre>("Prefab/monsterDropOre");
        Prefab<GetGoldEffect>("Prefab/getGoldEffect");
        Prefab<Transform>("Prefab/effect/baseExplosionEffect");
        Prefab<MiningDeviceChoosePanel>("Prefab/ui/miningDeviceChoosePanel", "containerPrefab");
        Prefab<WeaponChoosePanel>("Prefab/ui/WeaponChoosePanel", "containerPrefab");
        Prefab<RelicChoosePanel>("Prefab/ui/RelicChoosePanel", "containerPrefab");
        Prefab<PausePanel>("Prefab/ui/pausePanel");
        Prefab<UnityEngine.UI.Image>("Prefab/ui/effect/newStuffEffect");
        Prefab<UpgradePanel>("Prefab/ui/UpgradePanel", "pageMarkPrefab", "containerPrefab");
        Prefab<Bullet>("Prefab/bullet/bullet").gameObject.AddComponent<PoolObject>();
        Prefab<CoinFlyEffect>("Prefab/ui/stuff/coinFlyEffect").gameObject.AddComponent<PoolObject>();
        Prefab<MiningRobotProgressSlider>("Prefab/ui/effect/miningRobotProgressSlider");
        StandInLoop.LoadScene(() =>
        {
            foreach (var t in new[] { typeof(DebugManager), typeof(GameFileManager), typeof(LocalizationManager), typeof(PassSceneTempDataManager),
                typeof(BgManager), typeof(BgmManager), typeof(SceneChangeCanvas), typeof(AudioManager), typeof(MaterialsManager), typeof(SpriteManager),
                typeof(SteamManagerFixed), typeof(BottomEffectCanvas), typeof(CommanderLevelManager), typeof(TempDataManager), typeof(MoneyManager),
                typeof(DataManager), typeof(MonsterManager), typeof(WeaponManager), typeof(RelicManager), typeof(UpgradeManager) })
                Fill(new GameObject(t.Name, typeof(RectTransform)).AddComponent(t));
            Obj<GameObjectPoolManager>().enabled = false;
            Obj<ColorManager>().monsterLifeSliderColorList = Enumerable.Repeat(Color.red, 12).ToList();
            Obj<EffectCanvas>();
            new GameObject("MainCam", typeof(Camera), typeof(MainCam)).tag = "MainCamera";
            gm = Obj<GameManager>();
            gm.thisGameState = GameManager.GameState.Title;
            gm.titleCanvas = Obj<TitleCanvas>(null, "functionsPanel", "labPanel");
            gm.titleCanvas.levelChoosePanel = Obj<LevelChoosePanel>(gm.titleCanvas.transform, "containerPrefab");
            gm.gameCanvas = Obj<GameCanvas>();
            gm.gameCanvas.gameObject.AddComponent<Canvas>();
            var hud = gm.gameCanvas.transform;
            gm.gameCanvas.waveTimerPanel = Obj<WaveTimerPanel>(hud);
            gm.planetRoot = new GameObject("PlanetRoot");
            var theBase = Obj<TheBase>(gm.planetRoot.transform);
            theBase.baseSpriteRenderer.sprite = Sprite();
            theBase.transform.position = UnityEngine.Object.FindObjectOfType<WeaponManager>().transform.position = new Vector3(0, -3.5f, 0);
            Obj<MoneyPanel>(hud, "oreCountContainerPrefab");
            Obj<BuffsPanel>(hud);
            Obj<BaseLifeSliderPanel>().gameObject.AddComponent<Canvas>(); Obj<MiningRobotSliderPanel>(hud); Obj<WeaponDisplayPanel>(hud, "containerPrefab");
            Obj<UpgradePanel>(hud, "pageMarkPrefab", "containerPrefab");
            Obj<RelicDisplayPanel>(hud, "containerPrefab");
            var md = Obj<MiningDeviceManager>(gm.planetRoot.transform, "*");
            md.robotManager.robotPrefab = Obj<MiningRobot>(md.robotManager.transform);
            var rush = md.goldRushController;
            rush.sandCubePrefab.AddComponent<MovingCube>();
            rush.goldMovingCubePrefab = Obj<MovingCube>(prefabRoot.transform).gameObject;
            rush.goldMovingCubePrefab.GetComponent<MovingCube>().thisCubeType = MovingCube.CubeType.GoldBox;
            rush.movingPathPoints.AddRange(new[] { new GameObject("path0"), new GameObject("path1") });
            rush.movingPathPoints[1].transform.position = Vector3.right;
            foreach (var device in new Component[] { md.robotManager, rush, md.missileDroneMiningController }) device.gameObject.SetActive(false);
            Obj<OreSpawnerManager>(gm.planetRoot.transform, "*");
            Obj<OreRainDropManager>(gm.planetRoot.transform);
            Obj<Mine>(gm.planetRoot.transform).transform.position = new Vector3(3, -3.5f, 0);
        });
        GameFileManager.instance.currentGameFile.showStory = true;
        GameFileManager.instance.currentGameFile.upgradeDataList.AddRange(research);
    }

    /// <summary>Starts the run from the title screen and plays the landing out.</summary>
    void Land(params string[] waves)
    {
        Scene(waves);
        Frames(2);
        gm.titleCanvas.GoButtonClick();
        Frames(330);
    }

    /// <summary>Landed and a mining device chosen (0 robot, 1 gold rush): the opening weapon supply is delivered and its panel open.</summary>
    WeaponChoosePanel WeaponOffer(int device, params string[] waves)
    {
        Land(waves);
        MiningDeviceChoosePanel.instance.ChooseContainer(MiningDeviceChoosePanel.instance.containerList[device]);
        Frames(160);
        return WeaponChoosePanel.instance;
    }

    /// <summary>The opening weapon skipped: the first mining phase runs.</summary>
    void Mine(params string[] waves)
    {
        WeaponOffer(0, waves).CloseButtonClick();
        Frames(2);
    }

    static void Until(Func<bool> done) { for (int i = 0; i < 900 && !done(); i++) Frames(1); Assert.True(done()); }

    static List<Monster> Monsters => MonsterManager.instance.monsterList;

    // ---- job 20: start a planet run ----
    [Fact]
    public void GoButtonLandsOnThePlanetAndOpensTheOpeningSuppliesOneAtATime()
    {
        Scene();
        Frames(2);
        gm.titleCanvas.GoButtonClick();
        Frames(20);
        Assert.False(gm.titleCanvas.gameObject.activeSelf);
        Assert.True(gm.gameCanvas.gameObject.activeSelf);
        Assert.Equal(GameManager.GameState.Mining, gm.thisGameState);
        Assert.Equal("0/2", gm.gameCanvas.waveTimerPanel.waveIndexText.text);
        Assert.Equal(0f, Time.timeScale); // the landing holds the world
        Frames(310);
        Assert.Equal(new[] { ToDoEventType.miningDeviceChoose, ToDoEventType.weaponChoose }, gm.toDoEventList);
        Assert.Equal(2, MiningDeviceChoosePanel.instance.containerList.Count);
        Assert.False(WeaponChoosePanel.instance);
        Assert.True(gm.paused);
    }

    // ---- job 21: wave loop ----
    [Fact]
    public void MiningTimerStartsAWaveAndClearingItReturnsToMining()
    {
        Mine("walker_0_1", "walker_0_1");
        Assert.Equal(GameManager.GameState.Mining, gm.thisGameState);
        Until(() => gm.thisGameState == GameManager.GameState.Fighting);
        Assert.Equal("1/2", gm.gameCanvas.waveTimerPanel.waveIndexText.text);
        Frames(5);
        Assert.NotEmpty(Monsters);
        foreach (var m in Monsters.ToArray()) m.Hitted(1000);
        Frames(30);
        Assert.Equal(GameManager.GameState.Mining, gm.thisGameState);
        Assert.False(gm.fightning);
        Assert.Equal(1, WaveReportFlow.LastCompletedWave);
        Assert.Equal(9.8f, gm.miningTimeInterval, 3);
    }

    [Fact]
    public void EscapePausesAndResumesAtTheChosenSpeed()
    {
        Mine();
        gm.GameSpeedUp();
        Assert.Equal(2f, Time.timeScale);
        Input.Press(KeyCode.Escape);
        Frames(1);
        Input.Release(KeyCode.Escape);
        Assert.True(PausePanel.instance && gm.paused);
        Assert.Equal(0f, Time.timeScale);
        Input.Press(KeyCode.Escape);
        Frames(1);
        Input.Release(KeyCode.Escape);
        Assert.False(gm.paused);
        Assert.Equal(2f, Time.timeScale);
    }

    [Fact]
    public void DirectRelicSupplyIsQueuedRightAfterTheCurrentEvent()
    {
        Scene();
        gm.toDoEventList.AddRange(new[] { ToDoEventType.weaponChoose, ToDoEventType.relicChoose });
        gm.AddToDoEvent(ToDoEventType.relicChooseDirect);
        gm.AddToDoEvent(ToDoEventType.relicTripleChoice);
        Assert.Equal(new[] { ToDoEventType.weaponChoose, ToDoEventType.relicChooseDirect, ToDoEventType.relicTripleChoice, ToDoEventType.relicChoose }, gm.toDoEventList);
    }

    // ---- job 22: monster waves ----
    [Fact]
    public void SpawnMonstersMakesTheMonstersOfTheWaveLines()
    {
        Mine("walker_0_2\nwalker_2_1\nbroken row\nghost_0_1");
        MonsterManager.instance.SpawnMonsters();
        Assert.Equal(2, MonsterManager.instance.spawnMonsterLogicList.Count);
        Frames(150);
        Assert.Equal(new[] { 0, 0, 2 }, Monsters.Select(m => m.level).OrderBy(l => l));
        Assert.Equal(new[] { 10f, 10f, 30f }, Monsters.Select(m => m.lifeMax).OrderBy(l => l));
        Assert.False(MonsterManager.instance.spawning);
    }

    [Fact]
    public void WavesPastTheTableRepeatWithMoreMonsters()
    {
        Mine("walker_0_1");
        gm.waveIndex = 2;
        MonsterManager.instance.SpawnMonsters();
        Frames(120);
        Assert.Equal(3, Monsters.Count);
    }

    // ---- job 23: monsters move, attack, take damage, die, drop ore ----
    [Fact]
    public void MonsterWalksToTheBaseHitsItAndDiesDroppingOre()
    {
        Lab("dropChance", LabUpgradaDataSO.UpgradeDataType.monsterDropOreChanceAdditionalMultiplier, 3); // always drops
        Mine("walker_0_1");
        MonsterManager.instance.SpawnMonsters();
        Frames(2);
        var monster = Monsters[0];
        Assert.True(Mathf.Abs(monster.transform.position.x) > 9.5f);
        Frames(150);
        Assert.Equal(Monster.MonsterState.Attacking, monster.thisMonsterState);
        float life = TheBase.instance.lifeCurrent;
        monster.AttackPoint(); // the attack clip's event
        Assert.Equal(life - 1, TheBase.instance.lifeCurrent);
        monster.Hitted(4);
        Assert.Equal(6f, monster.lifeCurrent);
        monster.Hitted(6);
        Assert.True(monster.dead);
        Assert.Empty(Monsters);
        Frames(1);
        Assert.False(monster);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<MonsterCorpse>());
        Frames(30); // the dropped ore lands and is collected outside a fight
        Assert.Equal(1, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red));
    }

    // ---- job 24: base health ----
    [Fact]
    public void BaseLosesHealthIsRepairedAndItsDestructionEndsTheRun()
    {
        Mine();
        var b = TheBase.instance;
        float max = b.lifeMax;
        Assert.Equal(20, max);
        b.Hitted(5);
        Assert.Equal(max - 5, b.lifeCurrent);
        b.Repair();
        Assert.Equal(max - 2, b.lifeCurrent);
        b.WaveOver(); // the wave's automatic repair by the restore value
        Assert.Equal(max - 1, b.lifeCurrent);
        b.Hitted(max);
        Assert.Equal(0f, b.lifeCurrent);
        Assert.Equal(GameManager.GamePlayingState.GameOver, gm.thisGamePlayingState);
    }

    // ---- job 25: weapons and bullets ----
    [Fact]
    public void GunShootsTheMonsterAndCountsItsDamageAndKill()
    {
        Mine("walker_0_1", "walker_0_1");
        var pool = GameObjectPoolManager.instance;
        pool.bulletPool = pool.InitPool(Resources.Load<GameObject>("Prefab/bullet/bullet"), 4, "bulletPool");
        UpgradeManager.instance.AddWeapon(gunData);
        var gun = Assert.Single(WeaponManager.instance.weaponsList);
        gm.EnterFighting();
        Frames(240);
        Assert.Empty(Monsters);
        Assert.Equal(10, gun.damageThisWave, 3);
        Assert.Equal(1, gun.killMonstersCount);
        Assert.Equal(GameManager.GameState.Mining, gm.thisGameState);
    }

    // ---- job 26: weapon supply ----
    [Fact]
    public void ChosenWeaponSupplyAddsTheWeapon()
    {
        var panel = WeaponOffer(0);
        var card = Assert.Single(panel.containerList);
        Assert.Equal(gunData, card.currentWeaponDataSO);
        card.OnClickDown();
        Frames(2);
        Assert.False(panel);
        Assert.Equal(gunData, Assert.Single(WeaponManager.instance.weaponsList).weaponDataSO);
        Assert.Contains(gunBranch, UpgradeManager.instance.currentGotBranchDataSOsList);
        Assert.Empty(gm.toDoEventList);
        Assert.False(gm.paused);
    }

    [Fact]
    public void OneFreeRerollAndSkippingAddsNoWeapon()
    {
        var panel = WeaponOffer(0);
        panel.RefreshButtonClick();
        Assert.Equal(0, panel.canRefreshTime);
        Assert.Equal(1, TempDataManager.instance.refreshRelicTime);
        panel.RefreshButtonClick();
        Assert.Equal(1, TempDataManager.instance.refreshRelicTime);
        panel.CloseButtonClick();
        Frames(2);
        Assert.Empty(WeaponManager.instance.weaponsList);
        Assert.Empty(gm.toDoEventList);
    }

    // ---- job 27: relic supply ----
    [Fact]
    public void TripleRelicSupplyOffersUnlockedUnbannedRelicsAndAddsTheChosenOne()
    {
        Mine();
        GameFileManager.instance.currentGameFile.banRelicList.Add("relic1");
        gm.AddToDoEvent(ToDoEventType.relicTripleChoice);
        gm.CheckEvent();
        Frames(1);
        var panel = RelicChoosePanel.instnace;
        Assert.Equal(new[] { "relic0", "relic2", "relic3" }, panel.contianerList.Select(c => c.currentRelicDataSO.name).OrderBy(n => n));
        var chosen = panel.contianerList[0].currentRelicDataSO;
        panel.ChooseContainer(panel.contianerList[0]);
        Frames(2);
        Assert.False(panel);
        Assert.Equal(1, RelicManager.instance.GetRelicCount(chosen.relicName));
        Assert.Empty(gm.toDoEventList);
        gm.AddToDoEvent(ToDoEventType.duplicateRelic);
        gm.CheckEvent();
        Frames(2);
        Assert.Equal(2, RelicManager.instance.GetRelicCount(chosen.relicName));
        Assert.Empty(gm.toDoEventList);
    }

    [Fact]
    public void DirectRelicSupplyArrivesByDeliveryAndSkippingAddsNothing()
    {
        Mine();
        gm.AddToDoEvent(ToDoEventType.relicChooseDirect);
        gm.CheckEvent();
        Frames(140);
        var panel = RelicChoosePanel.instnace;
        Assert.Equal(2, panel.contianerList.Count);
        panel.CloseButtonClick();
        Frames(2);
        Assert.Empty(RelicManager.instance.relicWithCountList);
        Assert.Empty(gm.toDoEventList);
    }

    [Fact]
    public void ARunBanTakesTheRelicOutOfTheOffersAndTheRun()
    {
        Mine();
        var forbidden = Asset<RelicDataSO>("RelicDataSOs", "forbiddenIndex");
        forbidden.relicName = forbidden.name; forbidden.valueList = new List<float> { 1 }; forbidden.appearTimeInGame = 100;
        var ban = ScriptableObject.CreateInstance<Outpost4.Relics.RelicDExpansionEffect>();
        ban.kind = Outpost4.Relics.RelicDExpansionEffect.Kind.ForbiddenIndex;
        forbidden.triggers.Add(new Outpost4.Relics.RelicTriggerData { effects = { ban } });
        RelicManager.instance.AddRelicDataSO(forbidden, false);
        gm.AddToDoEvent(ToDoEventType.relicTripleChoice);
        gm.CheckEvent();
        Frames(1);
        var panel = RelicChoosePanel.instnace;
        var banned = panel.contianerList.First(c => c.currentRelicDataSO != forbidden).currentRelicDataSO;
        panel.BanCandidate(banned);
        Assert.Equal(3, panel.contianerList.Count);
        Assert.DoesNotContain(banned, panel.contianerList.Select(c => c.currentRelicDataSO));
        Assert.False(panel.CanBanCandidate);
        RelicManager.instance.AddRelicDataSO(banned, false);
        Assert.Equal(0, RelicManager.instance.GetRelicCount(banned.relicName));
    }

    // ---- job 31: in-run upgrade shop ----
    [Fact]
    public void BuyingAnUpgradeSpendsGoldAndRaisesItsLevel()
    {
        Mine();
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Gold, 25);
        float lifeMax = TheBase.instance.lifeMax;
        gm.gameCanvas.SpawnUpgradePanel();
        Frames(2);
        var card = UpgradePanel.instance.containerList.First(c => c.upgradeNameString == "baseLifeMax");
        int gold = MoneyManager.instance.goldCount;
        card.OnClickDown();
        Assert.Equal(gold - 10, MoneyManager.instance.goldCount);
        Assert.Equal(1, DataManager.instance.baseLifeMax);
        Assert.Equal(lifeMax + 10, TheBase.instance.lifeMax);
    }

    // ---- job 32: mining devices ----
    [Fact]
    public void ChosenRobotMinesAndDeliversGold()
    {
        Mine(); // the robot card is chosen
        Assert.Equal(MiningDeviceManager.DeviceType.robot, MiningDeviceManager.instance.thisDeviceType);
        var robot = Assert.Single(RobotManager.instance.robotList);
        Until(() => robot.gotMine);
        int gold = MoneyManager.instance.goldCount;
        Until(() => !robot.gotMine);
        Frames(60);
        Assert.Equal(gold + 7, MoneyManager.instance.goldCount);
    }

    [Fact]
    public void GoldRushWashesDrawnSandIntoGoldBoxes()
    {
        Lab("goldRush", LabUpgradaDataSO.UpgradeDataType.goldRushDeviceActive, 1);
        WeaponOffer(1).CloseButtonClick();
        var rush = GoldRushController.instance;
        Assert.True(rush && rush.isActiveAndEnabled);
        Until(() => UnityEngine.Object.FindObjectsOfType<GetGoldEffect>().Any(g => g.goldCount == 3 && g.fromMining));
    }

    // ---- job 33: ore rain and ore spawners ----
    [Fact]
    public void PickedMeteorPaysItsOre()
    {
        Lab("rainSpeed", LabUpgradaDataSO.UpgradeDataType.oreRainSpawnSpeedAdditionalMultiplier, 19);
        Mine();
        Until(() => UnityEngine.Object.FindObjectOfType<OreRainDropSingle>());
        var meteor = UnityEngine.Object.FindObjectOfType<OreRainDropSingle>();
        meteor.Picked();
        Frames(120);
        Assert.InRange(MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red), 3, 8);
        Assert.False(meteor);
    }

    [Fact]
    public void LabOreSpawnerPaysItsOreEveryTenSeconds()
    {
        Lab("redSpawner", LabUpgradaDataSO.UpgradeDataType.redOreAutoSpawner, 2);
        Mine();
        Assert.True(OreSpawnerManager.instance.redOreSpawner.gameObject.activeSelf);
        Assert.False(OreSpawnerManager.instance.diamondOreSpawner.gameObject.activeSelf);
        Until(() => MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red) > 0);
        Frames(10);
        Assert.Equal(2, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red));
    }

    // ---- job 34: run economy ----
    [Fact]
    public void CoinsFlyIntoTheRunLedgerAndLevelEndSavesTheOre()
    {
        Mine();
        var pool = GameObjectPoolManager.instance;
        pool.coinFlyEffectPool = pool.InitPool(Resources.Load<GameObject>("Prefab/ui/stuff/coinFlyEffect"), 8, EffectCanvas.instance.coinFlyEffectRoot);
        GetGoldEffect.NewGetGoldEffect(Vector3.zero, 12).thisOreType = OreDataSO.OreType.Diamond;
        GetGoldEffect.NewGetGoldEffect(Vector3.zero, 5).thisOreType = OreDataSO.OreType.Red;
        Frames(120);
        Assert.Equal(12, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Diamond));
        Assert.Equal(5, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red));
        var file = GameFileManager.instance.currentGameFile;
        int diamonds = file.diamondCount, red = file.redCount;
        MoneyManager.instance.LevelEnd();
        MoneyManager.instance.LevelEnd(); // a run settles once
        Assert.Equal(diamonds + 12, file.diamondCount);
        Assert.Contains("\"redCount\": " + (red + 5), System.IO.File.ReadAllText(System.IO.Path.Combine(dataPath, "save3.json")));
    }

    [Fact]
    public void LoanSharkLendsTheShortfallAndLaterGoldRepaysIt()
    {
        var shark = Asset<RelicDataSO>("RelicDataSOs", "loanShark");
        shark.relicName = "loanShark"; shark.valueList = new List<float> { 1 };
        Mine();
        var money = MoneyManager.instance;
        money.AddOreTemp(OreDataSO.OreType.Gold, 80 - money.goldCount);
        Assert.False(money.TrySpendUpgradeGold(200));
        Assert.Equal(80, money.goldCount);
        RelicManager.instance.AddRelicDataSO(shark, false);
        Assert.True(money.TrySpendUpgradeGold(200));
        Assert.Equal(0, money.goldCount);
        Assert.Equal(120, TempDataManager.instance.loanDebt);
        Assert.False(money.TrySpendUpgradeGold(MoneyManager.LoanLimit - 119));
        money.AddOreTemp(OreDataSO.OreType.Gold, 150);
        Assert.Equal(30, money.goldCount);
        Assert.Equal(0, TempDataManager.instance.loanDebt);
    }
}
