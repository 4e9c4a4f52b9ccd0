/*
 * Drives whole runs on planet 1 through the game's own buttons and frame steps, and checks each
 * stage: the landing, the opening supplies, waves, monsters, the base, weapons, supplies, the
 * shop, mining and the settled save. Each test starts the game from a save, then Land or Mine
 * bring it to the first mining phase. Run and Wave then step frames, answering any relic or weapon
 * supply that opens, until a condition holds. The static accessors read the game's singletons
 * again on every use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs of a planet run, played from the title screen on the shipped planet "01 fire".</summary>
public class RunJobsTests : World
{
    /// <summary>
    /// Expression-bodied, so each read follows the current instance; the base test's second game is
    /// reached through the same accessors.
    /// </summary>
    static GameManager Gm => GameManager.instance;
    static MoneyManager Money => MoneyManager.instance;
    static List<Monster> Monsters => MonsterManager.instance.monsterList;

    /// <summary>The program started on a save that chose planet 1 (and what save adds), Go clicked, the landing played out.</summary>
    void Land(Action<GameFile> save = null)
    {
        // The planet index is set before the caller's edits, so a save action could still change
        // it.
        Start(s => { s.currentChooseLevelIndex = 1; save?.Invoke(s); });
        TitleCanvas.instance.GoButtonClick();
        // 330 frames play the landing out; the first test finds both opening supplies queued at 20
        // + 310 frames.
        Frames(330);
    }

    /// <summary>Landed, a mining device chosen (0 robot, 1 gold rush, 2 missile drone) and the opening weapon supply answered: the weapon (the gun unless told) taken, or skipped.</summary>
    void Mine(bool gun = true, int device = 0, Action<GameFile> save = null, string weapon = "a 00 gun")
    {
        Land(save);
        // The index picks the card in the order the first test asserts: robot, gold rush, missile
        // drone.
        MiningDeviceChoosePanel.instance.containerList[device].OnClickDown();
        // The weapon supply is queued behind the device choice and opens only after these frames.
        Frames(160);
        // Closing the panel leaves the run with no weapon, which the base test needs so that
        // walkers reach the base.
        if (gun) Card(weapon).OnClickDown(); else WeaponChoosePanel.instance.CloseButtonClick();
        // Two frames let the click take effect before the caller asserts.
        Frames(2);
    }

    /// <summary>A save holding the shipped lab research of these names at level 1.</summary>
    static Action<GameFile> Research(params string[] names) =>
        s => s.upgradeDataList.AddRange(names.Select(n => new UpgradeTreeData { upgradeTreeName = n, upgradeTreeLevel = 1 }));

    /// <summary>
    /// Single throws unless exactly one offered card has this name, so a weapon that was not
    /// offered fails the test here.
    /// </summary>
    static WeaponChooseContainer Card(string weapon) => WeaponChoosePanel.instance.containerList.Single(c => c.currentWeaponDataSO.name == weapon);

    /// <summary>Plays until done, choosing the first relic each relic supply offers and passing each later weapon supply.</summary>
    static void Run(Func<bool> done)
    {
        // At most 20 rounds, each ended by the wait below, so a goal that is never reached stops
        // the loop and the final assert reports it.
        for (int i = 0; i < 20 && !done(); i++)
        {
            Until(() => RelicChoosePanel.instnace || WeaponChoosePanel.instance || done());
            // A relic supply is always answered with its first offer. A weapon supply is closed
            // only while the goal is still unmet, so a goal of seeing the weapon panel finds it
            // open.
            if (RelicChoosePanel.instnace) { RelicChoosePanel.instnace.contianerList[0].OnClickDown(); Frames(2); }
            else if (WeaponChoosePanel.instance && !done()) { WeaponChoosePanel.instance.CloseButtonClick(); Frames(2); }
        }
        // Fails when 20 rounds passed without the goal.
        Assert.True(done());
    }

    /// <summary>Plays the next wave through, the monsters it brought as show writes them.</summary>
    static string[] Wave(Func<Monster, string> show)
    {
        // Keyed by monster, so each one is described once, on the first frame it is seen.
        var seen = new Dictionary<Monster, string>();
        // Plays up to the start of the next fight, answering supplies on the way.
        Run(() => Gm.fightning);
        // Newcomers are recorded on every frame because killed monsters leave the list; the wait
        // ends once the fight is over.
        Until(() => { foreach (var m in Monsters) if (!seen.ContainsKey(m)) seen[m] = show(m); return !Gm.fightning; });
        // Sorted, so spawn order does not matter; equal descriptions are kept, because they come
        // from different monsters.
        return seen.Values.OrderBy(s => s).ToArray();
    }


    // ---- start a planet run ----
    [Fact]
    public void GoButtonLandsOnThePlanetAndOpensTheOpeningSuppliesOneAtATime()
    {
        Start(s => s.currentChooseLevelIndex = 1);
        TitleCanvas.instance.GoButtonClick();
        Frames(20);
        Assert.False(Gm.titleCanvas.gameObject.activeSelf);
        Assert.True(Gm.gameCanvas.gameObject.activeSelf);
        Assert.Equal("01 fire", Gm.currentPlanetDataSO.name);
        Assert.Equal(GameManager.GameState.Mining, Gm.thisGameState);
        // No wave started yet of the planet's three.
        Assert.Equal("0/3", Gm.gameCanvas.waveTimerPanel.waveIndexText.text);
        Assert.Equal(0f, Time.timeScale); // the landing holds the world
        Frames(310);
        // The device choice is queued ahead of the weapon choice, so only the device panel is open
        // yet.
        Assert.Equal(new[] { ToDoEventType.miningDeviceChoose, ToDoEventType.weaponChoose }, Gm.toDoEventList);
        Assert.Equal(new[] { "robot", "goldRush", "missileDrone" }, MiningDeviceChoosePanel.instance.containerList.Select(c => c.miningDeviceDataSO.deviceKey));
        var card = MiningDeviceChoosePanel.instance.containerList[1];
        Assert.Equal(("Gold rush", "Sand is drawn and washed; the gold is packed into boxes."), (card.titleText.text, card.descText.text));
        Assert.False(WeaponChoosePanel.instance);
        // The run stays paused while the device panel waits.
        Assert.True(Gm.paused);
    }

    // ---- wave loop ----
    [Fact]
    public void MiningTimerStartsAWaveClearingItReturnsToMiningAndEscapePauses()
    {
        Mine();
        // Doubles the time scale to 2.
        Gm.GameSpeedUp();
        Assert.Equal(2f, Time.timeScale);
        // The first Escape pauses and sets the time scale to 0; the second restores the doubled
        // speed, not 1.
        Press(KeyCode.Escape);
        Assert.True(PausePanel.instance && Gm.paused);
        Assert.Equal(0f, Time.timeScale);
        Press(KeyCode.Escape);
        Assert.False(Gm.paused);
        Assert.Equal(2f, Time.timeScale);
        Until(() => Gm.thisGameState == GameManager.GameState.Fighting);
        Assert.Equal("1/3", Gm.gameCanvas.waveTimerPanel.waveIndexText.text);
        // A cleared wave brings the run back to mining.
        Until(() => Gm.thisGameState == GameManager.GameState.Mining);
        Assert.Equal(1, WaveReportFlow.LastCompletedWave);
        Assert.Equal(new[] { ToDoEventType.relicChoose }, Gm.toDoEventList); // the supply after wave 1
        // The relic panel opens after the wave ends, and the run pauses while it waits.
        Until(() => RelicChoosePanel.instnace);
        Assert.True(Gm.paused);
    }

    // ---- monster waves ----
    [Fact]
    public void EachWaveSpawnsTheMonstersItsLinesName()
    {
        Mine();
        // Wave 1 brings two walkers with 10 life each.
        Assert.Equal(new[] { "zombie(Clone)/Walker/10", "zombie(Clone)/Walker/10" }, Wave(m => m.name + "/" + m.thisMonsterType + "/" + m.lifeMax)); // "zombie_0_2"
        // Wave 2 brings a boss walker and a flying wing.
        Assert.Equal(new[] { "boss(Clone)/Walker/200", "wing(Clone)/Flying/6" }, Wave(m => m.name + "/" + m.thisMonsterType + "/" + m.lifeMax));
        // The zombie at level 1 has 20 life, against 10 in wave 1.
        Assert.Equal(new[] { "boss(Clone)/0/200", "zombie(Clone)/1/20", "zombie(Clone)/1/20" }, Wave(m => m.name + "/" + m.level + "/" + m.lifeMax));
    }

    // ---- monsters move, attack, take damage, die, drop ore ----
    [Fact]
    public void MonstersWalkInAreShotDownAndLeaveCorpsesAndOre()
    {
        Mine();
        Until(() => Monsters.Count > 0);
        var monster = Monsters[0];
        float x = Mathf.Abs(monster.transform.position.x);
        // Monsters spawn beyond 9.5 on either side, hence the absolute value.
        Assert.True(x > 9.5f);
        Until(() => monster.lifeCurrent < monster.lifeMax);
        Assert.True(Mathf.Abs(monster.transform.position.x) < x); // walked in before the first hit
        // The gun's damage of 5 takes the first hit from 10 to 5.
        Assert.Equal(5f, monster.lifeCurrent);
        Assert.True(monster.thisMonsterLifeSlider);
        // The destroyed object compares as false, but the reference is kept, so its dead flag can
        // still be read below.
        Until(() => !monster);
        Assert.True(monster.dead);
        Assert.DoesNotContain(monster, Monsters);
        Assert.NotEmpty(Object.FindObjectsOfType<MonsterCorpse>());
        Until(() => !Gm.fightning);
        // Both of wave 1's zombies were killed.
        Assert.Equal(2, TempDataManager.instance.levelKillMonsterCount);
        MonsterDropOre ore = null;
        // The lambda stores the drop, so the loop ends holding the first one found.
        Run(() => ore = Object.FindObjectOfType<MonsterDropOre>()); // a third of the kills drop ore
        var type = ore.thisOreType;
        // Read while the drop still exists; it is destroyed once collected.
        int before = Money.GetOreCountTemp(type), count = ore.count;
        Until(() => !ore); // it lands and is collected once the fight is over
        // At least, not exactly, because other ore may arrive in the meantime.
        Until(() => Money.GetOreCountTemp(type) >= before + count);
    }

    // ---- base health ----
    [Fact]
    public void BaseLosesHealthToAttacksIsRepairedRestoredAfterTheWaveAndItsDestructionEndsTheRun()
    {
        Mine();
        var b = TheBase.instance;
        // The base starts with 20 life.
        Assert.Equal(20f, b.lifeMax);
        Monster boss = null;
        // Both the boss and its state are needed; the lambda keeps the boss found.
        Run(() => (boss = Monsters.FirstOrDefault(m => m.name == "boss(Clone)")) && boss.thisMonsterState == Monster.MonsterState.Attacking); // wave 2's boss outlasts the gun
        Until(() => b.lifeCurrent < 20); // its blow, struck at its attack clip's event
        // From 20 to 15, so the blow took 5.
        Assert.Equal(15f, b.lifeCurrent);
        Gm.gameCanvas.SpawnUpgradePanel();
        Frames(2);
        // The repair adds 3: from 15 to 18.
        UpgradePanel.instance.containerList.Single(c => c.upgradeNameString == "baseRepair").OnClickDown();
        Assert.Equal(18f, b.lifeCurrent);
        UpgradePanel.instance.CloseButtonClick();
        Until(() => !Gm.fightning);
        // The end of the wave took it from 18 to 19.
        Assert.Equal(19f, b.lifeCurrent); // the wave's restore
        StandInLoop.Clear();
        Mine(gun: false); // the game started again, no weapon taken: wave 1's walkers strike until the base falls
        Until(() => Gm.thisGamePlayingState == GameManager.GamePlayingState.GameOver, 4000);
        // The base ends at 0 life when the run is lost.
        Assert.Equal(0f, TheBase.instance.lifeCurrent);
        // The panel appears some frames after the state changes.
        Until(() => Object.FindObjectOfType<GameOverPanel>());
    }

    // ---- weapons and bullets ----
    [Fact]
    public void TheGunShootsTheWaveDownAndCountsItsDamageAndKills()
    {
        Mine();
        var gun = Assert.Single(WeaponManager.instance.weaponsList);
        // Damage 5, speed 2 and count 1 per attack for the gun at level 0.
        Assert.Equal((5f, 2f, 1f), (gun.attackDamage, gun.attackSpeed, gun.attackCount));
        Until(() => Gm.fightning);
        Until(() => Object.FindObjectsOfType<Bullet>().Length > 0);
        Until(() => !Gm.fightning);
        // Compared to three decimal places.
        Assert.Equal(20, gun.damageThisWave, 3); // two zombies of 10
        Assert.Equal(2, gun.killMonstersCount);
    }

    /// <summary>
    /// Runs once for each weapon name; the save unlocks that weapon, so that Card finds it among
    /// the opening offers.
    /// </summary>
    [Theory]
    [InlineData("c 00 gear")]
    [InlineData("d 00 flameThrower")]
    [InlineData("e 00 missile")]
    public void AWeaponOfEachOtherBulletTypeTakenFromTheSupplyDamagesTheWave(string weapon)
    {
        // The gun (bullet) and the laser (energy) have their tests above and below; these are the mechanical, biochemical
        // and explosive weapons of level 0, unlocked in the save.
        Mine(save: s => s.unlockedWeaponList.Add(weapon), weapon: weapon);
        // Only one weapon is held, because the gun was not taken.
        var taken = Assert.Single(WeaponManager.instance.weaponsList);
        Wave(m => m.name);
        Assert.Equal(20, taken.damageThisWave, 3); // two zombies of 10
        Assert.Equal(2, taken.killMonstersCount);
    }

    // ---- weapon supply ----
    [Fact]
    public void WeaponSupplyOffersTheUnlockedWeaponsRerollsOnceAndAddsTheChosenOne()
    {
        Land();
        // Mine is not used, because the panel is inspected before any choice.
        MiningDeviceChoosePanel.instance.containerList[0].OnClickDown();
        Frames(160);
        var panel = WeaponChoosePanel.instance;
        // Sorted, since the order of the offers is not fixed.
        Assert.Equal(new[] { "a 00 gun", "b 00 laser" }, panel.containerList.Select(c => c.currentWeaponDataSO.name).OrderBy(n => n));
        panel.RefreshButtonClick();
        // The one reroll is spent, and only two weapons are unlocked, so two cards remain.
        Assert.Equal(0, panel.canRefreshTime);
        Assert.Equal(2, panel.containerList.Count);
        Card("b 00 laser").OnClickDown();
        Frames(2);
        // The panel is destroyed once a weapon is chosen.
        Assert.False(panel);
        var laser = Assert.Single(WeaponManager.instance.weaponsList);
        Assert.Equal(WeaponType.Laser, laser.currentWeaponType);
        Assert.Contains(UpgradeManager.instance.currentGotBranchDataSOsList, b => b.name == "b 00 laser");
        // Nothing is left queued, and the run resumes.
        Assert.Empty(Gm.toDoEventList);
        Assert.False(Gm.paused);
        Wave(m => m.name);
        Assert.Equal((20d, 2), (laser.damageThisWave, laser.killMonstersCount)); // its beam kills each zombie of 10 with one hit of 10
    }

    [Fact]
    public void TheSupplyAfterWave2OffersThePlanetsLevel1Weapons()
    {
        Mine();
        // The goal is the weapon panel being open, so Run leaves it open rather than closing it.
        Run(() => WeaponChoosePanel.instance);
        // The panel that opened is the supply after wave 2.
        Assert.Equal(2, Gm.waveIndex);
        var offered = WeaponChoosePanel.instance.containerList.Select(c => c.currentWeaponDataSO).ToList();
        Assert.Equal(3, offered.Count);
        Assert.All(offered, w => Assert.True(w.weaponLevel == 1 && Gm.currentPlanetDataSO.customUnlockWeaponDataSOList.Contains(w)));
        WeaponChoosePanel.instance.containerList[0].OnClickDown();
        Frames(2);
        // The gun plus the weapon just chosen.
        Assert.Equal(2, WeaponManager.instance.weaponsList.Count);
    }

    // ---- relic supply ----
    [Fact]
    public void RelicSupplyOffersTheUnlockedUnbannedRelicsAndAddsTheChosenOne()
    {
        Mine(save: s => s.banRelicList.AddRange(new[] { "radiation", "redEnvelope" })); // of the four relics unlocked at first
        Until(() => RelicChoosePanel.instnace); // the supply after wave 1
        var panel = RelicChoosePanel.instnace;
        // Two banned of four leaves these two.
        Assert.Equal(new[] { "adhesive", "preheat" }, panel.contianerList.Select(c => c.currentRelicDataSO.name).OrderBy(n => n));
        // Captured before the click, because the panel goes away with it.
        var chosen = panel.contianerList[1].currentRelicDataSO;
        panel.contianerList[1].OnClickDown();
        Frames(2);
        Assert.False(panel);
        Assert.Equal(1, RelicManager.instance.GetRelicCount(chosen.relicName));
        Assert.Empty(Gm.toDoEventList);
        Assert.False(Gm.paused);
    }

    // ---- in-run upgrade shop ----
    [Fact]
    public void BuyingAnUpgradeSpendsGoldAndRaisesItsLevel()
    {
        Mine();
        // 10 gold is the upgrade's price.
        Until(() => Money.goldCount >= 10);
        Gm.gameCanvas.SpawnUpgradePanel();
        Frames(2);
        int gold = Money.goldCount;
        UpgradePanel.instance.containerList.Single(c => c.upgradeNameString == "baseLifeMax").OnClickDown();
        Assert.Equal(gold - 10, Money.goldCount);
        Assert.Equal(1, DataManager.instance.baseLifeMax);
        // Level 1 raises the base from 20 to 30 life.
        Assert.Equal(30f, TheBase.instance.lifeMax);
        UpgradePanel.instance.CloseButtonClick();
        // Read after the purchase, so the later check sees only gold earned afterwards.
        int counted = TempDataManager.instance.levelGoldCount;
        // Plays to wave 3; the win panel follows when it ends.
        Run(() => Gm.waveIndex == 3);
        Until(() => Object.FindObjectOfType<GameWinPanel>());
        Assert.True(TempDataManager.instance.levelGoldCount > counted);
    }

    [Fact]
    public void LoanSharkLendsTheShortfallAndLaterGoldRepaysIt()
    {
        Mine();
        Gm.gameCanvas.SpawnUpgradePanel();
        Frames(2);
        var card = UpgradePanel.instance.containerList.Single(c => c.upgradeNameString == "baseLifeMax");
        int gold = Money.goldCount;
        // Below the price of 10, so the first click buys nothing.
        Assert.InRange(gold, 0, 9);
        card.OnClickDown();
        Assert.Equal(0, DataManager.instance.baseLifeMax);
        // Adds the relic directly, without a supply.
        RelicManager.instance.AddRelicDataSO(Resources.Load<RelicDataSO>("RelicDataSOs/loanShark"), false);
        card.OnClickDown();
        // With 4 gold, for example, the purchase leaves gold at 0, level 1 and a debt of 6.
        Assert.Equal((1, 0, 10 - gold), (DataManager.instance.baseLifeMax, Money.goldCount, TempDataManager.instance.loanDebt));
        UpgradePanel.instance.CloseButtonClick();
        Until(() => Money.goldCount > 0);
        // Gold shows above 0 only after the whole debt was repaid out of it.
        Assert.Equal(0, TempDataManager.instance.loanDebt);
    }

    // ---- mining devices ----
    [Fact]
    public void TheChosenDeviceWorksWithoutItsResearch()
    {
        Mine(device: 1);
        // Only the chosen gold rush runs; the missile drone stays off.
        Assert.False(MiningDeviceManager.instance.missileDroneMiningController.isActiveAndEnabled);
        // A rising box value shows that gold was washed.
        Until(() => MiningDeviceManager.instance.goldRushController.boxValue > 0);
    }

    [Fact]
    public void RobotGoldRushAndMissileDronesDeliverGold()
    {
        // Two researches plus the drone choice run all three devices at once.
        Mine(device: 2, save: Research("01 gold rush", "04 missile drone"));
        Assert.Equal(MiningDeviceManager.DeviceType.missileDrone, MiningDeviceManager.instance.thisDeviceType);
        Assert.Single(RobotManager.instance.robotList);
        Assert.True(GoldRushController.instance.isActiveAndEnabled);
        Assert.Single(MissileDroneMiningController.instance.droneList);
        var paid = new Dictionary<GetGoldEffect, int>(); // each mined delivery's gold
        // Returns true so that it can lead each condition. It records every mined gold effect
        // once, with its amount, before the effect disappears.
        bool Watch() { foreach (var g in Object.FindObjectsOfType<GetGoldEffect>()) if (g.fromMining && !paid.ContainsKey(g)) paid[g] = g.goldCount; return true; }
        Until(() => Watch() && paid.ContainsValue(7) && paid.ContainsValue(3) && paid.ContainsValue(50)); // the robot's mining value, a gold box of the rush's quality, a drone's piece
        // The ledger ends equal to the sum of every recorded delivery.
        Until(() => Watch() && Money.goldCount == paid.Values.Sum()); // all of it delivered into the ledger
    }

    // ---- ore rain and ore spawners ----
    [Fact]
    public void ClickedMeteorAndTheRedOreSpawnerPayTheirOre()
    {
        Mine(save: Research("02 red ore spawner", "03 ore rain"));
        Assert.True(OreSpawnerManager.instance.redOreSpawner.gameObject.activeSelf);
        // The diamond spawner stays off without its research.
        Assert.False(OreSpawnerManager.instance.diamondOreSpawner.gameObject.activeSelf);
        Until(() => Money.GetOreCountTemp(OreDataSO.OreType.Red) > 0);
        // Ten more frames, so the check below also shows that no second ore came at once.
        Frames(10);
        Assert.Equal(1, Money.GetOreCountTemp(OreDataSO.OreType.Red)); // one ore of the research's level 1
        OreRainDropSingle meteor = null;
        // Needs a meteor that has fallen to y -3.5 or below while no fight is on.
        Run(() => (meteor = Object.FindObjectOfType<OreRainDropSingle>()) && meteor.transform.position.y <= -3.5f && !Gm.fightning); // landed in a mining phase
        int red = Money.GetOreCountTemp(OreDataSO.OreType.Red), diamond = Money.GetOreCountTemp(OreDataSO.OreType.Diamond);
        // Aims the click at the meteor's screen point.
        Input.mousePosition = Camera.main.WorldToScreenPoint(meteor.transform.position);
        Press(KeyCode.Mouse0);
        // The clicked meteor is destroyed at once.
        Assert.False(meteor);
        Frames(120);
        // Red and diamond ore gained together come to 3 to 8.
        Assert.InRange(Money.GetOreCountTemp(OreDataSO.OreType.Red) - red + Money.GetOreCountTemp(OreDataSO.OreType.Diamond) - diamond, 3, 8);
    }

    // ---- run economy ----
    [Fact]
    public void MinedOreFliesIntoTheLedgerAndQuittingSettlesTheRun()
    {
        Mine(save: Research("02 red ore spawner"));
        Until(() => Object.FindObjectsOfType<CoinFlyEffect>().Any(c => c.transform.parent == EffectCanvas.instance.coinFlyEffectRoot.transform)); // pooled coins fly
        // The red spawner's ore and at least 7 gold arrive.
        Until(() => Money.GetOreCountTemp(OreDataSO.OreType.Red) >= 1 && Money.goldCount >= 7);
        int red = Money.GetOreCountTemp(OreDataSO.OreType.Red);
        // Escape opens the pause panel, whose quit button ends the level.
        Press(KeyCode.Escape);
        PausePanel.instance.QuitLevelButtonClick();
        Frames(1);
        Assert.Equal(GameManager.GamePlayingState.GameOver, Gm.thisGamePlayingState);
        // The held red ore is settled into the save.
        Assert.Equal(red, GameFileManager.instance.currentGameFile.redCount);
        // The same count is written to the save file on disk.
        Assert.Contains("\"redCount\": " + red, File.ReadAllText(Path.Combine(dataPath, "save3.json")));
    }
}
