using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Suspected slips, each mended in the game code: a test runs the slip's path on the shipped world and asserts the intended result.</summary>
// A levelled single-value relic (RelicDataSO.GetValueWithLevel) is upgraded by MetaJobsTests.TheLibraryFiltersByRarityBansARelicAndUpgradesOneWithTrophies.
public class SlipTests : World
{
    static GameManager Gm => GameManager.instance;
    static GameFile Save => GameFileManager.instance.currentGameFile;
    static List<Monster> Monsters => MonsterManager.instance.monsterList;
    static T Load<T>(string path) where T : Object => Resources.Load<T>(path);

    /// <summary>The title on the save, the functions menu opened and one of its buttons clicked.</summary>
    void Title(Action<GameFile> save, Action<TitleCanvas> button)
    {
        Start(save);
        TitleCanvas.instance.StartButtonClick();
        button(TitleCanvas.instance);
        Frames(2);
    }

    /// <summary>The shipped weapon added as the debug picker adds it, then no weapon firing on its own (the test fires it).</summary>
    static WeaponBase Silenced(string weapon)
    {
        var data = Load<WeaponDataSO>("WeaponDataSOs/" + weapon);
        UpgradeManager.instance.AddWeapon(data);
        Gm.AddWeapon();
        foreach (var w in WeaponManager.instance.weaponsList) w.attackSpeed = 0;
        return WeaponManager.instance.weaponsList.Single(w => w.currentWeaponType == data.thisWeaponType);
    }

    /// <summary>Go clicked on the planet (1 unless told), a mining device chosen (then chosen called a frame later) and the first weapon offered taken.</summary>
    void Run(Action<GameFile> save = null, int planet = 1, int device = 0, Action chosen = null)
    {
        Start(s => { s.currentChooseLevelIndex = planet; save?.Invoke(s); });
        Gm.titleCanvas.GoButtonClick();
        if (planet == 1)
        {
            Until(() => MiningDeviceChoosePanel.instance);
            MiningDeviceChoosePanel.instance.containerList[device].OnClickDown();
            Frames(1);
            chosen?.Invoke();
        }
        Until(() => WeaponChoosePanel.instance);
        WeaponChoosePanel.instance.containerList[0].OnClickDown();
    }

    [Fact]
    public void LabGoldForDamageTimeIsLoadedWithTheOtherLabValues()
    {
        // SetData left goldForDamageTime out, so the researched level never doubled the in-run upgrade prices.
        Start(s => s.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "01 gold for damage time", upgradeTreeLevel = 2 }));
        Assert.Equal(2f, GameFileManager.instance.goldForDamageTime);
    }

    [Fact]
    public void ClaimedRoundKeepsEveryOreType()
    {
        // CollectOre had no case for star ore and the kinds after it. The shipped planet drops red and diamond only,
        // so the rounds' planet is made to drop star ore for its first kind.
        Load<LevelDataSO>("levelDataSOs/formalLevels/01 fire").oreWithChanceList[0].oreDataSO = Load<OreDataSO>("OreDataSOs/08 star");
        Title(null, t => t.GameRoundButtonClick());
        var row = TitleCanvas.instance.gameRoundPanel.gameRoundContainerList[1];
        int star = row.oreWithCountList.Where(o => o.oreDataSO.thisOreType == OreDataSO.OreType.Star).Sum(o => o.oreCount);
        row.GetOreButtonClick();
        Assert.True(star > 0);
        Assert.Equal((star, star), (Save.starCount, MoneyManager.instance.GetOreCount(OreDataSO.OreType.Star)));
    }

    [Fact]
    public void DebugAddGoldPutsItsCountIntoTheRunLedger()
    {
        // AddGold put 1 gold into the ledger and counted the sum twice for the level.
        Run();
        int gold = MoneyManager.instance.goldCount, level = TempDataManager.instance.levelGoldCount;
        Object.FindObjectOfType<DebugPanel>(true).AddGold();
        Assert.Equal((gold + 1000, level + 1000), (MoneyManager.instance.goldCount, TempDataManager.instance.levelGoldCount));
    }

    [Fact]
    public void EndlessLifeMultiplierPastAShortWaveTable()
    {
        // The late-phase cycle was indexed by (wave - 41) % 5, negative below wave 41, so a life table ending before it
        // threw as the wave's monsters loaded. The shipped endless planet has no table; it gets a one-entry one.
        Load<LevelDataSO>("levelDataSOs/formalLevels/endless level 01").monsterLifeMultiplierAfterWaveIndexList.Add(new MonsterLifeMultiplierAfterWaveIndex { lifeMultiplier = 1 });
        Run(planet: 2);
        Until(() => Monsters.Count > 0);
        Frames(1);
        Assert.All(Monsters, m => Assert.True(m.lifeCurrent > 0));
    }

    [Fact]
    public void LabNodesRefreshAfterBuyingAPlanetAndAReset()
    {
        // The unlocked planet kept its locked grey number, and a reset research's price stayed hidden.
        Title(s =>
        {
            s.purpleCount = 10;
            foreach (var r in new[] { "01 iron", "03 titanium", "05 wooden" }) s.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = r, upgradeTreeLevel = r == "01 iron" ? 3 : 1 });
        }, t => t.LevelButtonClick());
        var planet = LevelChoosePanel.instance.containerList.Single(c => c.levelDataSO.endlessLevel);
        Assert.Equal(Color.gray, planet.levelIndexText.color);
        TitleCanvas.instance.LabButtonClick();
        Frames(2);
        LabUpgradeContainer Node(string name) => TitleCanvas.instance.labPanel.GetComponentsInChildren<LabUpgradeContainer>().Single(n => n.name == name);
        Node("Endless mode unlock").TryBuy();
        Assert.Equal(Color.white, planet.levelIndexText.color);
        var node = Node("01 iron");
        Assert.False(node.priceContainerRemind.priceText.gameObject.activeSelf);
        foreach (var b in new[] { "Reset research", "Confirm reset" }) Object.FindObjectsOfType<UnityEngine.UI.Button>().Single(x => x.name == b).onClick.Invoke();
        Assert.True(node.priceContainerRemind.priceText.gameObject.activeSelf);
    }

    [Fact]
    public void ConfirmedUnlockCardLeavesThePanel()
    {
        // The confirmed card stayed under the next one. The shipped planet unlocks none, so it is made to unlock two.
        Load<LevelDataSO>("levelDataSOs/formalLevels/01 fire").unlockLevelDataSOList.AddRange(new[] { Load<LevelDataSO>("levelDataSOs/00 landing"), Load<LevelDataSO>("levelDataSOs/formalLevels/01 fire") });
        Run(s => s.unlockedLevelList.Clear());
        Gm.GamwWin();
        Until(() => UnlockNewStuffPanel.instance && UnlockNewStuffPanel.instance.GetComponentInChildren<UnlockNewStuffContainer>());
        UnlockNewStuffPanel.instance.GetComponentInChildren<UnlockNewStuffContainer>().ConfirmButtonClick();
        Frames(1);
        Assert.Equal(new[] { "01 fire" }, UnlockNewStuffPanel.instance.GetComponentsInChildren<UnlockNewStuffContainer>().Select(c => c.levelDataSO.name));
    }

    [Fact]
    public void GoButtonTransitionShowsClouds()
    {
        // CloudIn was empty, so no cloud crossed the screen on the way to the planet.
        Start();
        Gm.titleCanvas.GoButtonClick();
        Frames(6);
        Assert.NotEmpty(SceneChangeCanvas.instance.cloudList);
    }

    [Fact]
    public void GoldRushShowsItsTankCapacityAndWashesGoldIntoTheBox()
    {
        // LoadData took the tank capacity's level for its value, and washing packed a gold box at once instead of
        // dropping gold into the box.
        Run(s => s.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "01 gold rush", upgradeTreeLevel = 1 }), device: 1,
            chosen: () => Assert.Equal("0/50", GoldRushController.instance.tankValueTextMesh.text));
        Until(() => GoldRushController.instance.boxValue > 0);
    }

    [Fact]
    public void HealthBarTierFollowsMaximumLife()
    {
        // Past 1e12 the tier was read from the current life. No shipped monster is that strong: the wave's are made so.
        Run();
        Until(() => Monsters.Count > 0);
        Frames(1);
        foreach (var m in Monsters) { m.lifeMax = 5e13f; m.lifeCurrent = 5e12f; }
        Until(() => Monsters.Any(m => m.thisMonsterLifeSlider));
        var bar = Monsters.First(m => m.thisMonsterLifeSlider).thisMonsterLifeSlider;
        Assert.Equal(5, bar.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf && t.name.StartsWith(bar.segPrefab.name)));
    }

    [Fact]
    public void RelicHeadingCountsOwnedItems()
    {
        // The heading summed a count field nothing sets instead of the relics' counts.
        Run();
        foreach (var r in new[] { "cola", "cola", "adhesive" }) RelicManager.instance.AddRelicDataSO(Load<RelicDataSO>("RelicDataSOs/" + r), false);
        Frames(1);
        Assert.StartsWith("RELICS: 2 types / 3 items", Object.FindObjectsOfType<UnityEngine.UI.Text>().Single(t => t.name == "Owned relic count").text);
    }

    [Fact]
    public void SludgeFirstBulletKeepsTheMainTarget()
    {
        // Every sludge bullet took a random monster in range, the first one too. A shot fires two, its first bullet the first
        // one it takes from the pool.
        Run();
        var weapon = Silenced("d 02 sludge");
        Until(() => { weapon.GetTargetMonster(); return weapon.targetMonster && MonsterManager.instance.GetMonstersInCircle(weapon.transform.position, weapon.attackRange).Count > 1; });
        var pool = GameObjectPoolManager.instance.sludgeBulletPool;
        var shot = new List<Monster>();
        for (int i = 0; i < 8; i++)
        {
            var flying = pool.Where(b => b.activeSelf).ToList();
            weapon.Fire();
            shot.Add(pool.First(b => b.activeSelf && !flying.Contains(b)).GetComponent<Bullet>().targetMonster);
        }
        Assert.Equal(Enumerable.Repeat(weapon.targetMonster, 8), shot);
    }

    [Fact]
    public void ShotgunVolleyIsDrawn()
    {
        // Its pellets were hidden and skipped in the batch, and its muzzle burst, which draws them, was never emitted.
        Run();
        var weapon = Silenced("a 02 shotGun");
        Until(() => { weapon.GetTargetMonster(); return weapon.targetMonster; });
        weapon.Fire();
        Frames(1);
        Assert.NotEmpty(Object.FindObjectOfType<BallisticVfx>().GetComponent<MeshFilter>().sharedMesh.vertices);
    }

    [Fact]
    public void GroundedJavelinPulsesFourTimesASecond()
    {
        // Below the ground line the landing ran again on every physics step, each time adding a pulse every 0.25 s.
        // The wave's monsters last.
        Run();
        var weapon = Silenced("b 02 electricJavalin");
        Until(() => Monsters.Any(m => m.transform.position.x < 3));
        foreach (var m in Monsters) m.lifeMax = m.lifeCurrent = 1e9f;
        var hits = Monsters.ToDictionary(m => m, m => m.hittedTime);
        weapon.Fire();
        var javelin = Object.FindObjectOfType<BulletElectrifieldJavelin>();
        Until(() => javelin.hitGround);
        Assert.True(javelin.transform.position.y < -4.2f);
        Frames(59);
        Assert.InRange(hits.Max(h => h.Key.hittedTime - h.Value), 4, 5);
    }

    [Fact]
    public void WaveEndInterestPaysDiamonds()
    {
        // The interest was computed and never paid. No shipped research gives it, so the loaded lab value is set.
        Run();
        GameFileManager.instance.goldPercentInterestDiamond = 100;
        Until(() => Gm.thisGameState == GameManager.GameState.Fighting);
        int gold = 0, diamond = 0;
        Until(() => // the wave is played out; gold and diamonds as held on its last frame
        {
            if (!Gm.fightning) return true;
            (gold, diamond) = (MoneyManager.instance.goldCount, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Diamond));
            return false;
        });
        Assert.True(gold > 0);
        Assert.Equal(diamond + gold, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Diamond));
    }

    [Fact]
    public void FinishedRunIsReportedOnceWithItsOutcome()
    {
        // Leaving the planet after a defeat reported the run again as abandoned.
        Run();
        var ends = new List<string>();
        Action<string, LogType> log = (text, type) => { if (text.Contains("planet_end")) ends.Add(text); };
        Debug.Logged += log;
        try
        {
            Gm.GameOver();
            Until(() => Object.FindObjectOfType<GameOverPanel>());
            Object.FindObjectOfType<GameOverPanel>().RestartButtonClick();
            Frames(30);
        }
        finally { Debug.Logged -= log; }
        Assert.Contains("outcome=defeat", Assert.Single(ends));
    }
}
