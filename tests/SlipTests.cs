using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Suspected slips (issue 7): each test runs the slip's code path and asserts the intended result.</summary>
public class SlipTests : World
{
    // The engine's time scale is global and a test that pauses the game leaves it at 0.
    public SlipTests() { Time.timeScale = 1; }

    /// <summary>A singleton on an inactive object: its instance is set, but it gets no engine callbacks.</summary>
    static T Held<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name); go.SetActive(false);
        var c = go.AddComponent<T>();
        typeof(T).GetField("instance")?.SetValue(null, c);
        return c;
    }

    static void Meta() { Make<DebugManager>(); Make<GameFileManager>(); Make<LocalizationManager>(); }

    static OreDataSO Ore(OreDataSO.OreType type)
    {
        var so = ScriptableObject.CreateInstance<OreDataSO>();
        so.name = type.ToString(); so.thisOreType = type; so.oreIndex = (int)type;
        Resources.Add("OreDataSOs/" + so.name, so);
        return so;
    }

    /// <summary>A run in progress: managers, a planet, and an empty run ledger.</summary>
    static GameManager Run()
    {
        Meta();
        foreach (OreDataSO.OreType t in System.Enum.GetValues(typeof(OreDataSO.OreType))) Ore(t);
        Make<AudioManager>(); Make<SteamManagerFixed>(); Make<TempDataManager>(); Make<PassSceneTempDataManager>();
        var game = Held<GameManager>();
        game.currentPlanetDataSO = ScriptableObject.CreateInstance<LevelDataSO>();
        game.thisGamePlayingState = GameManager.GamePlayingState.GameWin;
        var money = Make<MoneyManager>();
        money.LoadData(); money.LevelStart();
        return game;
    }

    [Fact]
    public void LabGoldForDamageTimeIsLoadedWithTheOtherLabValues()
    {
        Meta();
        var lab = ScriptableObject.CreateInstance<LabUpgradaDataSO>();
        lab.name = "goldTime"; lab.thisUpgradeDataType = LabUpgradaDataSO.UpgradeDataType.goldForDamageTime;
        Resources.Add("LabUpgradeDataSOs/goldTime", lab);
        GameFileManager.instance.UpgradeTree("goldTime");
        GameFileManager.instance.UpgradeTree("goldTime");
        Assert.Equal(2f, GameFileManager.instance.goldForDamageTime);
    }

    [Fact]
    public void CollectOreKeepsEveryOreType()
    {
        Run();
        GameFileManager.instance.CollectOre(new List<OreWithCount> {
            new OreWithCount { oreDataSO = Ore(OreDataSO.OreType.Red), oreCount = 2 },
            new OreWithCount { oreDataSO = Ore(OreDataSO.OreType.Star), oreCount = 3 },
            new OreWithCount { oreDataSO = Ore(OreDataSO.OreType.Medal), oreCount = 4 } });
        var file = GameFileManager.instance.currentGameFile;
        Assert.Equal((2, 3, 4), (file.redCount, file.starCount, file.medalCount));
        Assert.Equal(3, MoneyManager.instance.GetOreCount(OreDataSO.OreType.Star));
    }

    [Fact]
    public void DebugAddGoldAndAddDiamondPutTheirCountIntoTheRunLedger()
    {
        Run();
        Make<DebugPanel>().AddGold();
        MoneyManager.instance.AddDiamond(7);
        Assert.Equal(1000, MoneyManager.instance.goldCount);
        Assert.Equal(7, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Diamond));
        Assert.Equal((1000, 7), (TempDataManager.instance.levelGoldCount, TempDataManager.instance.levelDiamondCount));
    }

    [Fact]
    public void SingleValueRelicKeepsItsValueWhenLevelled()
    {
        var relic = ScriptableObject.CreateInstance<RelicDataSO>();
        relic.valueList = new List<float> { 5f };
        Assert.Equal(5f, relic.GetValueWithLevel(2));
    }

    [Fact]
    public void EndlessLifeMultiplierPastAShortWaveTable()
    {
        var level = ScriptableObject.CreateInstance<LevelDataSO>();
        level.endlessLevel = true;
        level.monsterLifeMultiplierAfterWaveIndexList = new List<MonsterLifeMultiplierAfterWaveIndex> {
            new() { waveIndex = 0, lifeMultiplier = 1 }, new() { waveIndex = 26, lifeMultiplier = 2 } };
        // Wave 27 shares the phase of wave 42 (factor 1.00), wave 26 that of wave 41 (0.90); both are in the 2.1 stage.
        Assert.Equal(2f * 1.00f / 0.90f * 2.1f, level.GetLifeMultiplierWithWaveIndex(27), 3);
    }

    [Fact]
    public void LabPriceShownAgainAfterBeingHidden()
    {
        var price = Make<LabUpgradeContainerPriceContainer>();
        price.priceText = Make<Text>();
        price.HideText();
        price.ShowText("12", Color.green);
        Assert.True(price.priceText.gameObject.activeSelf);
    }

    [Fact]
    public void UnlockedLevelContainerDropsTheLockedGrey()
    {
        Meta();
        var level = ScriptableObject.CreateInstance<LevelDataSO>();
        level.name = "planet2";
        var c = new GameObject("c").AddComponent<LevelDataContainer>();
        c.levelIndexText = Make<Text>(); c.iconImage = Make<Image>(); c.recordText = Make<Text>();
        c.containerImage = Make<Image>(); c.notAvailableInDemoText = Make<Text>();
        c.SetLevelDataSO(level);
        Assert.Equal(Color.gray, c.levelIndexText.color);
        GameFileManager.instance.UnlockNewLevel(level);
        c.ShowContainer();
        Assert.Equal(Color.white, c.levelIndexText.color);
    }

    [Fact]
    public void ConfirmedUnlockCardLeavesThePanel()
    {
        Meta(); Make<AudioManager>();
        LevelDataSO a = ScriptableObject.CreateInstance<LevelDataSO>(), b = ScriptableObject.CreateInstance<LevelDataSO>();
        a.name = "a"; b.name = "b"; a.endlessLevel = b.endlessLevel = true;
        var panel = UnlockNewStuffPanel.instance = Make<UnlockNewStuffPanel>();
        var card = panel.unlockNewStuffContainerPrefab = new GameObject("card").AddComponent<UnlockNewStuffContainer>();
        card.transform.SetParent(panel.transform);
        card.iconImage = Make<Image>(); card.contentText = Make<Text>();
        panel.AddLevelDataSO(a); panel.AddLevelDataSO(b);
        Frames(1);
        panel.GetComponentsInChildren<UnlockNewStuffContainer>().Single().ConfirmButtonClick();
        Frames(1);
        Assert.Equal(new[] { b }, panel.GetComponentsInChildren<UnlockNewStuffContainer>().Select(c => c.levelDataSO));
    }

    [Fact]
    public void GoButtonTransitionShowsClouds()
    {
        Meta(); Held<GameManager>();
        var title = Held<TitleCanvas>();
        title.levelChoosePanel = Held<LevelChoosePanel>();
        var clouds = Make<SceneChangeCanvas>();
        clouds.cloudPrefab = Make<Image>(); clouds.cloudPrefab.transform.SetParent(clouds.transform);
        clouds.cloudSprites = new Sprite[1]; clouds.mask = Make<Image>();
        clouds.curve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        Frames(1);
        title.GoButtonClick();
        Frames(6);
        Assert.NotEmpty(clouds.cloudList);
    }

    static GoldRushController GoldRush()
    {
        Meta(); Make<DataManager>();
        var game = Held<GameManager>();
        game.thisGameState = GameManager.GameState.Fighting;
        var gr = Make<GoldRushController>();
        GameObject Cube(MovingCube.CubeType type)
        {
            var cube = Make<MovingCube>(type.ToString());
            cube.thisCubeType = type; cube.transform.SetParent(gr.transform); cube.transform.localPosition = Vector3.up;
            return cube.gameObject;
        }
        gr.sandCubePrefab = Cube(MovingCube.CubeType.Sand);
        gr.goldDropCubePrefab = Cube(MovingCube.CubeType.DropingGold);
        gr.goldMovingCubePrefab = Cube(MovingCube.CubeType.GoldBox);
        gr.goldDropCubePrefab.SetActive(false); gr.goldMovingCubePrefab.SetActive(false);
        gr.movingPathPoints = new List<GameObject> { new GameObject("p0"), new GameObject("p1") };
        gr.tankValueTextMesh = Make<TextMesh>(); gr.boxValueTextMesh = Make<TextMesh>(); gr.waterLevel = new GameObject("water");
        DataManager.instance.goldRushTankCapacity = 3;
        DataManager.instance.goldRushTankCapacityValue = 40;
        DataManager.instance.goldRushDrawCountValue = 1;
        return gr;
    }

    [Fact]
    public void GoldRushTankShowsItsCapacityAfterAnUpgrade()
    {
        var gr = GoldRush();
        Frames(1);
        gr.LoadData();
        gr.AddTankValue();
        Assert.Equal("1/40", gr.tankValueTextMesh.text);
    }

    [Fact]
    public void GoldRushWashDropsGoldIntoTheBox()
    {
        var gr = GoldRush();
        Frames(1);
        gr.tankValue = 5; gr.washSpeed = 1000; gr.packSpeed = 0; gr.boxAddValue = 0.2f;
        Frames(2);
        var cubes = gr.GetComponentsInChildren<MovingCube>().Select(c => c.thisCubeType).ToList();
        Assert.DoesNotContain(MovingCube.CubeType.GoldBox, cubes);
        Assert.Contains(MovingCube.CubeType.DropingGold, cubes);
        Frames(120);
        Assert.Equal(0.2f, gr.boxValue, 3);
    }

    [Fact]
    public void HealthBarTierFollowsMaximumLife()
    {
        var colors = Make<ColorManager>();
        colors.monsterLifeSliderColorList = Enumerable.Range(0, 17).Select(i => new Color(i / 16f, 0, 0)).ToList();
        Make<Camera>().tag = "MainCamera";
        var bar = Make<MonsterLifeSlider>();
        bar.sliderValueImage = Make<Image>();
        bar.segPrefab = Make<Image>(); bar.segPrefab.transform.SetParent(bar.transform);
        var monster = Make<Monster>();
        monster.lifeMax = 5e13f; monster.lifeCurrent = 5e12f;
        bar.SetMonster(monster);
        Assert.Equal(colors.monsterLifeSliderColorList[12], bar.sliderValueImage.color);
        Assert.Equal(5, bar.transform.childCount - 1);
    }

    [Fact]
    public void RelicHeadingCountsOwnedItems()
    {
        Meta();
        Held<GameManager>().titleCanvas = Held<TitleCanvas>();
        GameManager.instance.titleCanvas.versionText = Make<Text>();
        var relics = Held<RelicManager>(); Held<SpriteManager>();
        foreach (var n in new[] { 2, 3 })
            relics.relicWithCountList.Add(new RelicWithCount { relicDataSO = ScriptableObject.CreateInstance<RelicDataSO>(), relicDataSOCount = n });
        var canvas = new GameObject("canvas", typeof(RectTransform));
        var go = new GameObject("relics", typeof(RectTransform));
        go.transform.SetParent(canvas.transform);
        var prefab = new GameObject("relic", typeof(RectTransform), typeof(Image)).AddComponent<RelicDisplayContainer>();
        prefab.thisContainerType = RelicDisplayContainer.ContainerType.InBattleRelicDisplayPanel;
        prefab.iconImage = Make<Image>(); prefab.countText = Make<Text>();
        var panel = go.AddComponent<RelicDisplayPanel>();
        panel.containerPrefab = prefab;
        Frames(1);
        Assert.StartsWith("RELICS: 2 types / 5 items", canvas.transform.Find("Owned relic count").GetComponent<Text>().text);
    }

    static Monster Foe(Vector3 at)
    {
        var m = Held<Monster>();
        m.transform.position = at; m.lifeMax = m.lifeCurrent = 1e9f; m.thisMonsterLifeSlider = Held<MonsterLifeSlider>();
        m.monsterStateLogic = m.gameObject.AddComponent<MonsterStateLogic>();
        m.monsterStateLogic.monsterSpriteRenderer = m.gameObject.AddComponent<SpriteRenderer>();
        MonsterManager.instance.monsterList.Add(m);
        return m;
    }

    /// <summary>A fight scene: base at the origin, monster registry and grid, and a weapon of the type.</summary>
    static WeaponBase Fight(WeaponType type)
    {
        Run();
        Held<TheBase>(); Held<MonsterManager>(); Make<MonsterHashGrid>();
        Held<MaterialsManager>(); Held<GameObjectPoolManager>();
        var weapon = Held<WeaponBase>();
        weapon.weaponDataSO = ScriptableObject.CreateInstance<WeaponDataSO>();
        weapon.weaponDataSO.thisWeaponType = weapon.currentWeaponType = type;
        weapon.currentWeaponDataContext.lastTime = 5;
        return weapon;
    }

    [Fact]
    public void SludgeFirstBulletKeepsTheMainTarget()
    {
        var weapon = Fight(WeaponType.Sludge);
        GameObjectPoolManager.instance.sludgeBulletPool = Enumerable.Range(0, 3).Select(i => Held<BulletSludge>().gameObject).ToList();
        weapon.targetMonster = Foe(new Vector3(2, 0));
        for (int i = 0; i < 9; i++) Foe(new Vector3(-1, i * 0.1f));
        weapon.attackCount = 3; weapon.attackRange = 5;
        Frames(2);
        Random.InitState(7);
        var first = weapon.SpawnNewBullet("bulletSludge");
        Assert.Same(weapon.targetMonster, first.targetMonster);
        Assert.Equal((weapon.targetMonster.MonsterCenterPos() - first.transform.position).normalized, first.moveDir);
    }

    [Fact]
    public void GroundedJavelinPulsesFourTimesASecond()
    {
        var weapon = Fight(WeaponType.ElectricJavalin);
        weapon.radius = 2;
        Foe(new Vector3(0, -4.5f));
        var javelin = Make<BulletElectrifieldJavelin>();
        javelin.fromWeapon = weapon; javelin.attackDamage = 1; javelin.moveDir = Vector3.down;
        javelin.transform.position = new Vector3(0, -4.3f);
        Frames(55);
        Assert.InRange(weapon.damageThisWave, 4, 5);
    }

    [Fact]
    public void WaveEndInterestPaysDiamonds()
    {
        var game = Run();
        GameFileManager.instance.goldPercentInterestDiamond = 10;
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Gold, 500);
        Held<EffectCanvas>().monsterSlidersRoot = new GameObject("sliders");
        Held<MiningRobotSliderPanel>(); Held<BgmManager>(); Held<WeaponManager>(); Held<TheBase>();
        Held<BuffsPanel>();
        game.thisGamePlayingState = GameManager.GamePlayingState.Playing;
        game.waveTotal = 10;
        UpgradePanel.instance = null; RobotManager.instance = null;
        typeof(GameManager).GetMethod("FinishFightingOver", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(game, null);
        Assert.Equal(50, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Diamond));
    }

    [Fact]
    public void FinishedRunIsReportedOnceWithItsOutcome()
    {
        var game = Run();
        Held<MiningRobotSliderPanel>(); Held<EffectCanvas>().monsterSlidersRoot = new GameObject("sliders");
        Make<SceneChangeCanvas>().mask = Make<Image>();
        game.thisGamePlayingState = GameManager.GamePlayingState.Playing;
        var ends = new List<string>();
        System.Action<string, LogType> log = (text, type) => { if (text.Contains("planet_end")) ends.Add(text); };
        Debug.Logged += log;
        try
        {
            OutpostAnalytics.BeginPlanet(game.currentPlanetDataSO, 0);
            game.GameOver();
            Make<GameOverPanel>().RestartButtonClick();
        }
        finally { Debug.Logged -= log; }
        Assert.Contains("outcome=defeat", Assert.Single(ends));
    }
}
