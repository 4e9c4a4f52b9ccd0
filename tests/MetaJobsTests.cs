// Jobs 4-12 of shared/jobs.md (the title screen's meta game) through the project's own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MetaJobsTests : World
{
    static GameFile Save => GameFileManager.instance.currentGameFile;
    static GameFile Disk => JsonUtility.FromJson<GameFile>(File.ReadAllText(GameFileManager.instance.JsonSavePath()));
    readonly Dictionary<OreDataSO.OreType, OreDataSO> ores = new Dictionary<OreDataSO.OreType, OreDataSO>();
    Canvas canvas;

    public MetaJobsTests()
    {
        foreach (OreDataSO.OreType type in Enum.GetValues(typeof(OreDataSO.OreType)))
        {
            var ore = ores[type] = Asset<OreDataSO>("OreDataSOs", ((int)type + 1).ToString("00") + " " + type.ToString().ToLower());
            ore.thisOreType = type; ore.oreName = type.ToString().ToLower(); ore.oreIndex = (int)type;
        }
        Prefab<EventTextEffect>("Prefab/ui/effect/eventTextEffect");
    }

    /// <summary>Serialized data in obj (lists, [Serializable] classes) starts empty, as the engine's loader leaves it.</summary>
    static void Data(object obj)
    {
        foreach (var f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(obj) == null && !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null &&
                (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || Attribute.IsDefined(t, typeof(SerializableAttribute))))
                f.SetValue(obj, Activator.CreateInstance(t));
        }
    }

    /// <summary>Fills owner as its prefab would: empty engine-typed references (and the named own-typed ones, with an
    /// Image as UI objects have) get child objects holding that type; serialized data starts empty.</summary>
    static T Refs<T>(T owner, params string[] own) where T : Component
    {
        Data(owner);
        foreach (var f in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            bool mine = own.Contains(f.Name);
            if (f.GetValue(owner) is UnityEngine.Object o && o || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) &&
                !t.IsAbstract && (mine || t.Namespace?.StartsWith("UnityEngine") == true))) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(owner.transform, false);
            if (mine || t == typeof(Button)) child.AddComponent<Image>();
            f.SetValue(owner, t == typeof(GameObject) ? child : mine ? Refs(child.AddComponent(t), own) : child.GetComponent(t) ?? child.AddComponent(t));
        }
        return owner;
    }

    /// <summary>A panel object under the canvas, its references made, as the scene holds it.</summary>
    T Panel<T>(params string[] fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(canvas.transform, false);
        return Refs(go.AddComponent<T>(), fields);
    }

    /// <summary>A prefab at a Resources path, kept on an inactive shelf so only its copies wake.</summary>
    static T Prefab<T>(string path, params string[] fields) where T : Component
    {
        var shelf = new GameObject("Prefab shelf");
        shelf.SetActive(false);
        var go = new GameObject(path, typeof(RectTransform));
        go.transform.SetParent(shelf.transform, false);
        var prefab = Refs(go.AddComponent<T>(), fields);
        Resources.Add(path, prefab);
        return prefab;
    }

    static T Asset<T>(string folder, string name) where T : ScriptableObject
    {
        var so = ScriptableObject.CreateInstance<T>();
        so.name = name;
        Data(so);
        Resources.Add(folder + "/" + name, so);
        return so;
    }

    /// <summary>The title screen with a saved game the test writes: managers, canvas, money panel and the shared effect
    /// prefab; build adds the panels under test in the same scene load.</summary>
    void Scene(Action<GameFile> save, Action build = null)
    {
        var file = new GameFile { showStory = true };
        save(file);
        Directory.CreateDirectory(dataPath);
        File.WriteAllText(Path.Combine(dataPath, "save3.json"), JsonUtility.ToJson(file));
        StandInLoop.LoadScene(() =>
        {
            Make<DebugManager>(); Make<GameFileManager>(); Make<LocalizationManager>(); Make<AudioManager>(); Make<SpriteManager>();
            Data(Make<MoneyManager>()); Make<CommanderLevelManager>(); Make<PassSceneTempDataManager>();
            var game = Make<GameManager>();
            game.thisGameState = GameManager.GameState.Title; // the scene's value: code sets it only on a first launch
            game.gameCanvas = Make<GameCanvas>();
            canvas = Make<Canvas>();
            game.titleCanvas = Panel<TitleCanvas>("labPanel", "functionsPanel");
            Panel<MoneyPanel>("oreCountContainerPrefab");
            Refs(Make<EffectCanvas>());
            build?.Invoke();
        });
    }

    static string Shown() => string.Join("|", UnityEngine.Object.FindObjectsOfType<EventTextEffect>().Select(e => e.contentText.text));

    // ---------------------------------------------------------------- job 4: planet and difficulty
    static LevelDataSO Planet(int index, string name)
    {
        var planet = Asset<LevelDataSO>("levelDataSOs/formalLevels", name);
        planet.levelIndex = index; planet.levelNameKey = name;
        Data(planet.currentPlanetWavesDataSO = ScriptableObject.CreateInstance<PlanetWavesDataSO>());
        return planet;
    }

    LevelChoosePanel PlanetScene(Action<GameFile> save)
    {
        LevelChoosePanel panel = null;
        Scene(save, () => panel = Panel<LevelChoosePanel>("containerPrefab", "oreDropChanceContainerPrefab", "levelDifficultyContainerPrefab"));
        Frames(1);
        return panel;
    }

    [Fact]
    public void Job4_ChoosingAPlanetAndADifficultySavesTheChoice()
    {
        Planet(1, "01 fire"); var ice = Planet(2, "02 ice");
        var panel = PlanetScene(save =>
        {
            save.unlockedLevelList.Add("02 ice");
            save.unlockedLevelDifficultyDataList.Add(new LevelDifficultyData { levelName = "02 ice", unlockedLevelDifficultyList = { 0, 1 } });
        });

        var iceNode = panel.containerList.Single(c => c.levelDataSO == ice);
        iceNode.OnClickDown();
        panel.levelDifficultyContainerList[1].OnClickDown();

        Assert.Equal(2, Disk.currentChooseLevelIndex);
        Assert.True(panel.GetComponentInChildren<StarChartNavigation>().IsSelected(panel.containerList.IndexOf(iceNode)));
        Assert.Same(ice, GameManager.instance.currentPlanetDataSO);
        Assert.Equal(1, Save.unlockedLevelDifficultyDataList[0].currentChooseDifficultyIndex);
        Assert.Contains("150%", panel.levelDifficultyText.text);
    }

    [Fact]
    public void Job4_LockedPlanetsAndDifficultiesIgnoreClicks()
    {
        Planet(1, "01 fire"); var ice = Planet(2, "02 ice");
        var panel = PlanetScene(save => save.unlockedLevelDifficultyDataList.Add(new LevelDifficultyData { levelName = "01 fire", unlockedLevelDifficultyList = { 0 } }));

        panel.containerList.Single(c => c.levelDataSO == ice).OnClickDown();
        panel.levelDifficultyContainerList[2].OnClickDown();

        Assert.Equal(1, GameManager.instance.currentPlanetIndex);
        Assert.Equal(0, Save.unlockedLevelDifficultyDataList[0].currentChooseDifficultyIndex);
        Assert.Equal("?", panel.levelDifficultyContainerList[2].difficultyIndexText.text);
    }

    [Fact]
    public void Job4_ASavedPlanetNoLongerUnlockedFallsBackToTheLowestUnlockedOne()
    {
        var fire = Planet(1, "01 fire"); Planet(2, "02 ice"); Planet(3, "03 dark");
        var panel = PlanetScene(save => { save.unlockedLevelList = new List<string> { "03 dark", "01 fire" }; save.currentChooseLevelIndex = 2; });

        Assert.Same(fire, panel.currentLevelData);
        Assert.Equal(1, Disk.currentChooseLevelIndex);
    }

    // ---------------------------------------------------------------- job 5: lab research and base model
    LabUpgradaDataSO Research(string name, int redPrice, LabUpgradaDataSO.TreeDataType type = default)
    {
        var research = Asset<LabUpgradaDataSO>("LabUpgradeDataSOs", name);
        research.thisTreeDataType = type; research.levelMax = 3;
        research.orePriceList.Add(new OreWithCount { oreDataSO = ores[OreDataSO.OreType.Red], oreCount = redPrice });
        return research;
    }

    readonly List<LabUpgradeContainer> nodes = new List<LabUpgradeContainer>();

    /// <summary>The lab panel as the title canvas holds it: its tree with one node per research, each needing the one before.</summary>
    LabPanel LabScene(Action<GameFile> save, params LabUpgradaDataSO[] research)
    {
        Prefab<LabUpgradeContainerOutline>("Prefab/ui/labUpgradeContainerOutline");
        Prefab<LabUpgradeContainerPriceContainer>("Prefab/ui/labUpgradeContainerPrice");
        Asset<BaseDataSO>("BaseDataSOs", "00 iron");
        LabPanel lab = null;
        Scene(save, () =>
        {
            lab = Panel<LabPanel>("baseChooseContainerPrefab", "buyPanel");
            var priceRow = new GameObject("Price row", typeof(RectTransform)).transform;
            priceRow.SetParent(lab.buyPanel.transform, false);
            Refs(lab.buyPanel, "oreCountContainerPrefab").oreCountContainerPrefab.transform.SetParent(priceRow, false);
            lab.upgradeTreeRoot.transform.SetParent(lab.deviceUpgradeRoot.transform, false);
            var branch = new GameObject("Branch", typeof(RectTransform)).transform;
            branch.SetParent(lab.upgradeTreeRoot.transform, false);
            foreach (var data in research)
            {
                var node = Refs(new GameObject(data.name, typeof(RectTransform), typeof(Image)).AddComponent<LabUpgradeContainer>());
                node.transform.SetParent(branch, false);
                node.labUpgradeDataSO = data; node.rootContainer = nodes.LastOrDefault();
                nodes.Add(node);
            }
        });
        Frames(1);
        return lab;
    }

    [Fact]
    public void Job5_ResearchSpendsOreRaisesTheLevelAndSavesUnlocksAndTheBaseChoice()
    {
        var rocket = Asset<WeaponDataSO>("WeaponDataSOs", "c 00 rocket");
        var unlock = Research("01 rocket", 5, LabUpgradaDataSO.TreeDataType.WeaponData);
        unlock.weaponDataSO = rocket;
        Asset<BaseDataSO>("BaseDataSOs", "01 steel").baseIndex = 1;
        var lab = LabScene(save => { save.redCount = 30; save.unlockedBaseList.AddRange(new[] { "00 iron", "01 steel" }); },
            Research("00 damage", 10), unlock);

        lab.ShowUpgradeBuyPanel(nodes[0]);
        lab.buyPanel.TryBuy();
        nodes[1].TryBuy();
        lab.baseChooseContainerList[1].OnClickDown();

        var disk = Disk;
        Assert.StartsWith("1 / 3", lab.buyPanel.contentText.text);
        Assert.Equal(15, disk.redCount);
        Assert.Equal(new[] { 1, 1 }, disk.upgradeDataList.Select(r => r.upgradeTreeLevel));
        Assert.Contains("c 00 rocket", disk.unlockedWeaponList);
        Assert.Equal(1, disk.currentChooseBaseIndex);
    }

    [Fact]
    public void Job5_ResearchIsRefusedWhileItsPrerequisiteIsUnboughtOrTheOreIsShort()
    {
        LabScene(save => save.redCount = 9, Research("00 damage", 10), Research("01 armor", 5));

        nodes[1].TryBuy();
        nodes[0].TryBuy();

        Assert.Equal(9, Disk.redCount);
        Assert.Empty(Save.upgradeDataList);
        Assert.True(nodes[1].hide);
        Assert.Equal(LocalizationManager.Instance.Get("notEnoughMoney") + "~", Shown());
    }

    [Fact]
    public void Job5_ResearchCostGrowsWithTheLevelAndStopsAtTheMaximum()
    {
        LabScene(save => { save.redCount = 40; save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "00 damage", upgradeTreeLevel = 2 }); },
            Research("00 damage", 10));

        nodes[0].TryBuy();
        nodes[0].TryBuy();

        Assert.Equal(10, Disk.redCount);
        Assert.Equal(3, Disk.upgradeDataList[0].upgradeTreeLevel);
        Assert.True(nodes[0].sellOut);
    }

    [Fact]
    public void Job5_PurchaseAvailabilityFollowsPrerequisiteBanLevelCapAndPrice()
    {
        var damage = Research("00 damage", 10); var armor = Research("01 armor", 10);
        var weapon = Research("02 laser", 1, LabUpgradaDataSO.TreeDataType.WeaponData);
        var banned = Research("03 banned", 1); banned.ban = true;
        Scene(save =>
        {
            save.redCount = 20;
            save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "00 damage", upgradeTreeLevel = 1 });
            save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "02 laser", upgradeTreeLevel = 1 });
        });
        Frames(1);

        Assert.True(LabUpgradeAvailability.CanPurchase(damage));
        Assert.True(LabUpgradeAvailability.CanPurchase(armor, damage));
        Assert.False(LabUpgradeAvailability.CanPurchase(damage, armor));
        Assert.False(LabUpgradeAvailability.CanPurchase(weapon));
        Assert.False(LabUpgradeAvailability.CanPurchase(banned));
        Save.upgradeDataList[0].upgradeTreeLevel = 2;
        Assert.False(LabUpgradeAvailability.CanPurchase(damage));
    }

    // ---------------------------------------------------------------- job 6: research reset with refund
    static void Click(string name) => UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.name == name).onClick.Invoke();

    [Fact]
    public void Job6_ResetRefundsThePaidOreClearsLevelsAndKeepsABackup()
    {
        LabScene(save => save.redCount = 30, Research("00 damage", 10), Research("01 armor", 5));
        nodes[0].TryBuy(); nodes[1].TryBuy();

        Click("Reset research");
        Click("Confirm reset");

        var disk = Disk;
        Assert.Equal(30, disk.redCount);
        Assert.Equal(30, MoneyManager.instance.GetOreCount(OreDataSO.OreType.Red));
        Assert.Equal(new[] { 0, 0 }, disk.upgradeDataList.Select(r => r.upgradeTreeLevel));
        Assert.Equal(15, JsonUtility.FromJson<GameFile>(PlayerPrefs.GetString("labResetBackup")).redCount);
        Assert.False(LabResetPanel.IsOpen);
    }

    [Fact]
    public void Job6_LegacyLevelsAreRefundedAtCurrentPricesAndResearchUnlocksRelocked()
    {
        var laser = Asset<WeaponDataSO>("WeaponDataSOs", "c 00 laser");
        Research("00 damage", 10);
        var unlock = Research("01 laser", 4, LabUpgradaDataSO.TreeDataType.WeaponData);
        unlock.unlockWeaponDataSOs.Add(laser); unlock.unlockWeaponDataSOs.Add(Asset<WeaponDataSO>("WeaponDataSOs", "a 00 gun"));
        Scene(save =>
        {
            save.redCount = 1; save.unlockedWeaponList.Add("c 00 laser");
            save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "00 damage", upgradeTreeLevel = 3 });
            save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "01 laser", upgradeTreeLevel = 1 });
        });
        Frames(1);

        var plan = LabResearchReset.Prepare();

        Assert.Equal(64, plan.refund[OreDataSO.OreType.Red]);
        Assert.Equal(65, plan.result.redCount);
        Assert.Equal(4, plan.levels);
        Assert.True(plan.legacyPrices);
        Assert.Equal(new[] { "a 00 gun", "b 00 laser" }, plan.result.unlockedWeaponList);
        Assert.Equal(3, Save.upgradeDataList[0].upgradeTreeLevel);
    }

    [Fact]
    public void Job6_AResetOverResearchThatNoLongerExistsChangesNothing()
    {
        Scene(save => save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "99 removed", upgradeTreeLevel = 1 }));
        Frames(1);

        Assert.Throws<InvalidOperationException>(LabResearchReset.Apply);

        Assert.Equal(1, Disk.upgradeDataList[0].upgradeTreeLevel);
        Assert.False(PlayerPrefs.HasKey("labResetBackup"));
    }

    [Fact]
    public void Job6_RebuyingResearchAfterAResetEarnsNoSecondCommanderExperience()
    {
        LabScene(save => save.redCount = 20, Research("00 damage", 10));
        nodes[0].TryBuy();
        Assert.Equal(1, Disk.commanderExperiencePoint);

        LabResearchReset.Apply();
        nodes[0].TryBuy();

        Assert.Equal(1, Disk.upgradeDataList[0].upgradeTreeLevel);
        Assert.Equal(1, Disk.commanderExperiencePoint);
    }

    // ---------------------------------------------------------------- job 7: relic library, bans and trophy upgrade
    List<RelicDataSO> Relics(int count) => Enumerable.Range(0, count).Select(i =>
    {
        var relic = Asset<RelicDataSO>("RelicDataSOs", i.ToString("00") + " relic");
        relic.relicName = "relic" + i; relic.appearTimeInGame = i; relic.maxLevel = 1;
        relic.thisStuffRarity = i % 3 == 0 ? StuffRarity.rare : StuffRarity.normal;
        return relic;
    }).ToList();

    LibraryPanel LibraryScene(List<RelicDataSO> relics, Action<GameFile> save)
    {
        LibraryPanel library = null;
        Scene(file => { file.unlockedRelicList.AddRange(relics.Select(r => r.name)); save(file); }, () =>
        {
            Data(Make<RelicManager>());
            library = Panel<LibraryPanel>("containerPrefab");
            var scroll = Refs(new GameObject("Relic scroll", typeof(RectTransform)).AddComponent<ScrollRect>());
            scroll.transform.SetParent(library.transform, false);
            library.containerPrefab.transform.SetParent(scroll.content, false);
            Prefab<UpgradeRelicPanel>("Prefab/ui/upgradeRelicPanel", "relicDisplayContainerCurrentLevel", "relicDisplayContainerNextLevel");
        });
        Frames(1);
        return library;
    }

    [Fact]
    public void Job7_TheLibraryFiltersByRarityBansARelicAndUpgradesOneWithTrophies()
    {
        var relics = Relics(12);
        var library = LibraryScene(relics, save => save.cupCount = 5);

        library.GetComponentsInChildren<Button>().Where(b => b.name == "Catalog filter").ElementAt(2).onClick.Invoke();
        var shown = library.containerList.Where(c => c.gameObject.activeSelf).Select(c => c.currentRelicDataSO);
        Assert.Equal(relics.Where(r => r.thisStuffRarity == StuffRarity.rare), shown);

        library.containerList[3].BanRelicButtonClick();
        library.containerList[6].UpgradeButtonClick();
        UnityEngine.Object.FindObjectOfType<UpgradeRelicPanel>().ConfirmButtonClick();

        var disk = Disk;
        Assert.Equal(new[] { relics[3].name }, disk.banRelicList);
        Assert.Equal(3, disk.cupCount);
        Assert.Equal(1, disk.relicLevelDataList.Single(r => r.relicName == relics[6].relicName).relicLevel);
        Assert.Contains("1/1", library.banRelicCountText.text);
    }

    [Fact]
    public void Job7_BansStopAtTheLimitWhileLiftingABanIsAlwaysAllowed()
    {
        var relics = Relics(12);
        var library = LibraryScene(relics, save => save.banRelicList.Add(relics[0].name));

        library.containerList[1].BanRelicButtonClick();
        Assert.Equal(LocalizationManager.Instance.Get("notEnoughRelicBanSlots"), Shown());
        library.containerList[0].BanRelicButtonClick();

        Assert.Empty(Disk.banRelicList);
    }

    [Fact]
    public void Job7_TrophyUpgradesAreRefusedWhenShortOfTrophiesOrAtTheMaximumLevel()
    {
        var relics = Relics(12);
        relics[3].thisStuffRarity = StuffRarity.myth; relics[3].maxLevel = 5;
        var library = LibraryScene(relics, save =>
        {
            save.cupCount = 11;
            save.relicLevelDataList.Add(new RelicLevelData { relicName = "relic3", relicLevel = 2 });
            save.relicLevelDataList.Add(new RelicLevelData { relicName = "relic1", relicLevel = 1 });
        });

        library.containerList[3].UpgradeButtonClick();
        var panel = UnityEngine.Object.FindObjectOfType<UpgradeRelicPanel>();
        panel.ConfirmButtonClick();
        Assert.Equal(12, panel.price);
        panel.SetRelicDataSO(relics[1]);
        panel.ConfirmButtonClick();

        Assert.False(panel.confirmButton.gameObject.activeSelf);
        Assert.Equal(11, Save.cupCount);
        Assert.Equal(new[] { 2, 1 }, Save.relicLevelDataList.Where(r => r.relicName == "relic3" || r.relicName == "relic1").Select(r => r.relicLevel));
    }

    // ---------------------------------------------------------------- job 8: weapon library
    [Fact]
    public void Job8_TheWeaponLibraryListsWeaponsAndFiltersThemByBulletType()
    {
        var types = new[] { Bullet.BulletType.Energy, Bullet.BulletType.Bullet, Bullet.BulletType.Energy };
        var weapons = types.Select((t, i) =>
        {
            var weapon = Asset<WeaponDataSO>("WeaponDataSOs", "w" + i);
            weapon.thisBulletType = t; weapon.weaponLevel = 2 - i;
            return weapon;
        }).ToList();
        WeaponPanel panel = null;
        Scene(save => save.unlockedWeaponList.Add("w1"), () =>
        {
            panel = Panel<WeaponPanel>("containerPrefab");
            var filters = Refs(new GameObject("Bullet types", typeof(RectTransform)).AddComponent<BulletTypeDisplayPanel>(), "bulletTypeDisplayContainerPrefab");
            filters.transform.SetParent(panel.transform, false);
        });
        Frames(1);

        Assert.Equal(new[] { weapons[2], weapons[1], weapons[0] }, panel.containerList.Select(c => c.weaponDataSO));
        Assert.Equal(new[] { false, true, false }, panel.containerList.Select(c => c.unlocked));
        panel.GetComponentsInChildren<Button>().Where(b => b.name == "Catalog filter").ElementAt(2).onClick.Invoke();
        Assert.Equal(new[] { weapons[2], weapons[0] }, panel.containerList.Where(c => c.gameObject.activeSelf).Select(c => c.weaponDataSO));
    }

    // ---------------------------------------------------------------- job 9: past-round rewards
    [Fact]
    public void Job9_ClaimingAPastRoundAddsItsOreAndMarksItClaimed()
    {
        var planet = Planet(1, "01 fire");
        planet.oreWithChanceList.Add(new OreWithChance { oreDataSO = ores[OreDataSO.OreType.Red], chance = 1 });
        planet.currentPlanetWavesDataSO.waveDatas.Add("slime_0_10\nslime_1_5");
        Prefab<Monster>("Prefab/monster/slime").splitCount = 1;
        var round = Asset<GameRoundDataSO>("GameRoundDataSOs", "round 1");
        round.planetLevelDataSO = planet;
        GameRoundPanel panel = null;
        Scene(save => save.redCount = 2, () => panel = Panel<GameRoundPanel>("gameRoundContainerPrefab", "oreCountContainerPrefab"));
        Frames(1);
        var row = panel.gameRoundContainerList.Single();

        row.GetOreButtonClick();

        Assert.Equal(2 + 10, Disk.redCount);
        Assert.Equal(new[] { "round 1" }, Disk.gameRoundPassedList);
        Assert.False(row.getOreButton.enabled);
    }

    // ---------------------------------------------------------------- job 10: black market
    BlackMarketTradeContainer MarketScene(Action<GameFile> save)
    {
        var trade = Asset<OreTradeDataSO>("OreTradeDataSOs", "red for yellow");
        trade.needOreWithCount = new OreWithCount { oreDataSO = ores[OreDataSO.OreType.Red], oreCount = 5 };
        trade.getOreWithCount = new OreWithCount { oreDataSO = ores[OreDataSO.OreType.Yellow], oreCount = 1 };
        Prefab<OreWithCountContainer>("Prefab/ui/stuff/oreWithCountContainer");
        Prefab<MoneyPanel>("Prefab/ui/moneyPanel", "oreCountContainerPrefab");
        BlackMarketPanel market = null;
        Scene(save, () => market = Panel<BlackMarketPanel>("tradeContainerPrefab"));
        Frames(1);
        return market.containerList.Single();
    }

    [Fact]
    public void Job10_TradingAllExchangesEveryWholeTradeAndSavesIt()
    {
        var trade = MarketScene(save => save.redCount = 12);

        trade.TradeAllButtonClick();

        Assert.Equal((2, 2), (Disk.redCount, Disk.yellowCount));
        Assert.Equal(LocalizationManager.Instance.Get("blackMarketTradeSuccess", 2, LocalizationManager.Instance.Get("yellow")), Shown());
    }

    [Fact]
    public void Job10_TradesThatCannotBePaidInFullChangeNothing()
    {
        var trade = MarketScene(save => save.redCount = 4);

        trade.TradeTenTimesButtonClick();
        trade.TradeAllButtonClick();

        Assert.Equal((4, 0), (MoneyManager.instance.GetOreCount(OreDataSO.OreType.Red), MoneyManager.instance.GetOreCount(OreDataSO.OreType.Yellow)));
        Assert.Equal(4, Disk.redCount);
        Assert.False(trade.moneyEnough);
        Assert.Equal(string.Join("|", Enumerable.Repeat(LocalizationManager.Instance.Get("blackMarketTradeFailed"), 2)), Shown());
    }

    // ---------------------------------------------------------------- job 11: voyage diary
    [Fact]
    public void Job11_TheDiaryListsPastRunLogsTwoToASpread()
    {
        Planet(1, "01 fire");
        RoundLogsPanel diary = null;
        Scene(save =>
        {
            for (int i = 1; i <= 3; i++)
                save.logDataList.Add(new GameRoundLogData { logIndex = i, planetIndex = 1, waveIndex = 10 * i, oreWithCountList = { new OreStringWithCount { oreNameString = "red", oreCount = i } } });
        }, () => diary = Panel<RoundLogsPanel>("containerPrefab"));
        Frames(1);
        string Page(int side) => diary.GetComponentsInChildren<Text>().Where(t => t.name == "Entry heading" || t.name == "Entry body").Select(t => t.text).Skip(side * 2).Take(2).Aggregate((a, b) => a + "\n" + b);

        Assert.EndsWith("  3", Page(0).Split('\n')[0]);
        Assert.Contains("30", Page(0));
        Assert.Contains(LocalizationManager.Instance.Get("diaryEnd"), Page(1));
        Assert.Equal("2 / 2", diary.pageIndexText.text);

        diary.LastPageButtonClick();
        Frames(30);

        Assert.Contains(LocalizationManager.Instance.Get("01 fire"), Page(0));
        Assert.Contains("20", Page(1));
        Assert.Equal("1 / 2", diary.pageIndexText.text);
    }

    // ---------------------------------------------------------------- job 12: commander level
    CommanderLevelUpRewardPanel RewardPanelPrefab()
    {
        var panel = Prefab<CommanderLevelUpRewardPanel>("Prefab/ui/commanderLevelUpRewardPanel", "unlockRelicContainerPrefab");
        var surface = new GameObject("Surface", typeof(RectTransform)).transform;
        surface.SetParent(panel.transform, false);
        var cards = new GameObject("Cards", typeof(RectTransform)).transform;
        cards.SetParent(surface, false);
        panel.titleText.transform.SetParent(surface, false);
        panel.unlockRelicContainerPrefab.transform.SetParent(cards, false);
        new GameObject("Confirm", typeof(RectTransform), typeof(Image), typeof(Button)).transform.SetParent(surface, false);
        return panel;
    }

    void CommanderScene(Action<GameFile> save) => Scene(save, () => { Data(Make<RelicManager>()); Make<SteamManagerFixed>(); });

    [Fact]
    public void Job12_ALevelUpUnlocksRewardRelicsAndSavesLevelAndExperience()
    {
        var relics = Relics(12);
        RewardPanelPrefab();
        CommanderScene(save => { });
        Frames(1);

        CommanderLevelManager.instance.AddSettlementExperience(7);
        Assert.Equal(7, Disk.commanderExperiencePoint);
        Frames(2);
        var reward = CommanderLevelUpRewardPanel.instance;
        Assert.Equal(1, Disk.commanderLevel);
        Assert.Equal(relics.GetRange(4, 4).Select(r => r.name), Disk.unlockedRelicList.Intersect(relics.Skip(4).Select(r => r.name)));

        Frames(300);
        Assert.Equal(relics.GetRange(4, 4), reward.unlockRelicContainerList.Select(c => c.currentRelicDataSO));
        reward.ConfirmButtonClick();
        Frames(300);

        Assert.False(CommanderLevelUpRewardPanel.instance);
        Assert.Equal((1, 1), (Disk.commanderLevel, Disk.commanderExperiencePoint));
    }

    [Fact]
    public void Job12_ExperienceBankedPastALevelIsReplayedOnLoad()
    {
        Relics(12);
        RewardPanelPrefab();
        CommanderScene(save => save.commanderExperiencePoint = 8);
        Frames(3);

        Assert.Equal(0, CommanderLevelManager.instance.commanderExperiencePoint);
        Assert.Equal(1, Disk.commanderLevel);
        Assert.Equal(2, Disk.commanderExperiencePoint);
    }
}
