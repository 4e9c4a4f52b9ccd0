/*
 * Drives the game through whole runs and checks relic behaviour by its effects. Run starts planet
 * 1 from the title and settles the device and weapon choices. Gain then adds relics through
 * RelicManager. The tests raise relic events through GameEvents with built or captured
 * RelicContext values, then assert the context fields, base life, gold, ore, counters and owned
 * counts that result. The helpers read the game's singletons afresh on each call, and every test
 * but the last calls Run first so that Gain, Raise and the asserts act on a live run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Relic jobs on the shipped world: a run on the first planet entered from the title, relics taken as a supply hands them over.</summary>
public class RelicJobsTests : World
{
    /// <summary>
    /// Read through the singleton on each use, so a helper sees the instance of the run that Start
    /// opened.
    /// </summary>
    static GameManager gm => GameManager.instance;
    static TheBase Base => TheBase.instance;

    /// <summary>The Go button on a save that chose the first planet; the robot and (armed) the first offered weapon taken: the first mining phase runs.</summary>
    void Run(Action<GameFile> save = null, bool armed = true)
    {
        // The caller's save action runs after the planet index is set to 1, so it may change that
        // index as well as add research.
        Start(f => { f.currentChooseLevelIndex = 1; save?.Invoke(f); });
        gm.titleCanvas.GoButtonClick();
        // Until polls until the Unity object tests true, which it does not for a null or destroyed
        // panel.
        Until(() => MiningDeviceChoosePanel.instance);
        MiningDeviceChoosePanel.instance.ChooseContainer(MiningDeviceChoosePanel.instance.containerList[0]);
        Until(() => WeaponChoosePanel.instance);
        if (armed) WeaponChoosePanel.instance.ChooseContainer(WeaponChoosePanel.instance.containerList[0]);
        else WeaponChoosePanel.instance.CloseButtonClick();
        // Waiting for the weapon panel to close and the to-do list to drain means no queued choice
        // is pending when the test body begins.
        Until(() => !WeaponChoosePanel.instance && gm.toDoEventList.Count == 0);
    }

    /// <summary>Plays on until the given wave is being fought.</summary>
    static void Fight(int wave) => Until(() => gm.waveIndex == wave && gm.thisGameState == GameManager.GameState.Fighting);
    /// <summary>
    /// Assets load by name from the Resources folder, so a name with no matching asset gives null.
    /// </summary>
    static RelicDataSO Data(string name) => Resources.Load<RelicDataSO>("RelicDataSOs/" + name);
    /// <summary>The relics a supply hands over, one after another (the choose panel's add).</summary>
    static void Gain(params string[] names) { foreach (var n in names) RelicManager.instance.AddRelicDataSO(Data(n), false); }
    /// <summary>
    /// Handlers receive the context by ref, and the helper hands it back as they left it, so
    /// callers read changed fields from the return value.
    /// </summary>
    static RelicContext Raise(RelicEventType type, RelicContext c) { GameEvents.Raise(type, ref c); return c; }
    /// <summary>
    /// Starts from RelicContext.Capture() rather than a blank context.
    /// </summary>
    static RelicContext Raise(RelicEventType type) => Raise(type, RelicContext.Capture());
    /// <summary>
    /// Damage is fixed at 10 before the raise, so a returned 15 means the held relics added half
    /// again, and 10 means none changed it.
    /// </summary>
    static float Hit(RelicContext c) { c.damage = 10; return Raise(RelicEventType.BeforeWeaponDamage, c).damage; }
    /// <summary>
    /// Last throws if no found button has the name, and takes the final match if several do.
    /// </summary>
    static void Click(string name) => UnityEngine.Object.FindObjectsOfType<Button>().Last(b => b.name == name).onClick.Invoke();
    /// <summary>
    /// Sums copies, not types: two copies of one relic count as 2.
    /// </summary>
    static int Owned() => RelicManager.instance.relicWithCountList.Sum(r => r.relicDataSOCount);
    /// <summary>
    /// Reads a named counter of the relic's modular form, and with no key it reads "triggers".
    /// </summary>
    static int Count(string relic, string key = "triggers") => RelicManager.instance.GetModularRelic(relic).GetCounter(key);
    /// <summary>
    /// A captured context with only the wave index replaced.
    /// </summary>
    static RelicContext Now(int wave) { var c = RelicContext.Capture(); c.waveIndex = wave; return c; }

    [Fact]
    public void AnOwnedRelicFiresItsEffectWhenItsEventComesAndItsConditionsHold()
    {
        Run();
        Gain("gunpowder");
        // With one gunpowder, an explosive hit goes from 10 to 15 while an energy hit stays at 10.
        Assert.Equal(15f, Hit(new RelicContext { bulletType = Bullet.BulletType.Explosive }));
        Assert.Equal(10f, Hit(new RelicContext { bulletType = Bullet.BulletType.Energy }));
        // The same explosive context raised as CalculateAttackSpeed keeps damage at 10, so the
        // effect is bound to its event as well as to its condition.
        Assert.Equal(10f, Raise(RelicEventType.CalculateAttackSpeed, new RelicContext { damage = 10, bulletType = Bullet.BulletType.Explosive }).damage);
    }

    [Fact]
    public void Conditions_PassOnTheirContextFailJustOutsideItAndCountTheirPeriods()
    {
        Run();
        // All six conditioned relics are held together, so each fail case must leave damage at
        // exactly 10, which also shows that no other held relic fires on it.
        Gain("unyielding", "healthAssessment", "bossProtocal", "preheat", "goldenDagger", "battery");
        // Each row pairs a context on its threshold with one just past it: base life 29 of 100
        // passes and 30 fails, full life passes and 99 fails, wave 3 of 3 passes and 2 fails, 10
        // seconds of combat pass and 9.9 fail, a target at 25 of 100 passes and 26 fails, energy
        // passes and mechanical fails.
        var cases = new (RelicContext pass, float damage, RelicContext fail)[]
        {
            (new RelicContext { baseHealth = 29, baseMaxHealth = 100 }, 15, new RelicContext { baseHealth = 30, baseMaxHealth = 100 }),
            (new RelicContext { baseHealth = 100, baseMaxHealth = 100 }, 12, new RelicContext { baseHealth = 99, baseMaxHealth = 100 }),
            (new RelicContext { waveIndex = 3, waveTotal = 3 }, 15, new RelicContext { waveIndex = 2, waveTotal = 3 }),
            (new RelicContext { combatElapsed = 10 }, 12, new RelicContext { combatElapsed = 9.9f }),
            (new RelicContext { targetHealth = 25, targetMaxHealth = 100 }, 11, new RelicContext { targetHealth = 26, targetMaxHealth = 100 }),
            (new RelicContext { bulletType = Bullet.BulletType.Energy }, 11, new RelicContext { bulletType = Bullet.BulletType.Mechanical }),
        };
        // Comparing one tuple shows both results in a single failure message.
        foreach (var (pass, damage, fail) in cases) Assert.Equal((damage, 10f), (Hit(pass), Hit(fail)));
        Gain("doubleStrike", "solarPanel", "electricShield");
        // Select is lazy, so these raises only happen when Assert.Equal enumerates hits, in list
        // order.
        var hits = new[] { 1, 1, 0, 1, 2, 1 }.Select(weapon => Raise(RelicEventType.CalculateHitCount, new RelicContext { weaponId = weapon, hitCount = 1 }).hitCount);
        // Only the fourth raise, which is the third for weapon 1, gets a second hit.
        Assert.Equal(new[] { 1, 1, 1, 2, 1, 1 }, hits);
        int gold = MoneyManager.instance.goldCount;
        // Apart from the NaN tick, which sits between valid ones, the ticks add up to 20 seconds,
        // and the expected result is exactly 10 gold.
        foreach (float dt in new[] { 6f, float.NaN, 6f, 7f, 1f }) Raise(RelicEventType.GameplayTick, new RelicContext { deltaTime = dt });
        Assert.Equal(gold + 10, MoneyManager.instance.goldCount);
        var life = new List<float>();
        // The first 5-damage hit leaves base life at 20, and the second lowers it to 15.
        for (int i = 0; i < 2; i++) { Base.Hitted(5); life.Add(Base.lifeCurrent); }
        Assert.Equal(new[] { 20f, 15f }, life);
        // Each relic gets one raise that passes and one just outside its rule, such as insurance
        // crossing from 51 down to 50 of 100 against one already at 50, so its counter must rise
        // by exactly one.
        var counted = new (string relic, RelicEventType on, RelicContext pass, RelicContext fail)[]
        {
            ("insurance", RelicEventType.AfterBaseHealthDamage, new RelicContext { damage = 1, previousBaseHealth = 51, baseHealth = 50, baseMaxHealth = 100 }, new RelicContext { damage = 1, previousBaseHealth = 50, baseHealth = 40, baseMaxHealth = 100 }),
            ("timeRing", RelicEventType.WaveStarted, new RelicContext { waveIndex = 8 }, new RelicContext { waveIndex = 0 }),
            ("bulletStorm", RelicEventType.AfterWeaponHit, new RelicContext { weaponId = 7, targetsHit = 5 }, new RelicContext { targetsHit = 9 }),
            ("scrapMetal", RelicEventType.BeforeBaseHealthDamage, new RelicContext { damage = .05f }, new RelicContext()),
            ("bouncyRounds", RelicEventType.AfterWeaponHit, new RelicContext { ricochets = 2 }, new RelicContext { ricochets = 1 }),
            ("cursedGold", RelicEventType.WaveStarted, new RelicContext { gold = 9 }, new RelicContext { gold = 10 }),
            ("crystalCollector", RelicEventType.RobotMined, new RelicContext { oreAmount = 11 }, new RelicContext { oreAmount = 10 }),
            ("overload", RelicEventType.WeaponWaveCleared, new RelicContext { weaponWaveKills = 15 }, new RelicContext { weaponWaveKills = 14 }),
            ("goldenWhistle", RelicEventType.GoldReceived, new RelicContext { goldAmount = 5 }, new RelicContext { goldAmount = 5, suppressGoldRewards = true }),
            ("goldenWrap", RelicEventType.GoldReceived, new RelicContext { goldAmount = 5, suppressGoldRewards = true }, new RelicContext { goldAmount = 5, fromMining = true }),
            ("luckyFind", RelicEventType.RobotMined, new RelicContext { targetId = 3 }, new RelicContext()),
            ("steelBead", RelicEventType.BeforeWeaponDamage, new RelicContext { bulletType = Bullet.BulletType.Bullet }, new RelicContext { bulletType = Bullet.BulletType.Energy }),
            ("detonator", RelicEventType.BeforeWeaponDamage, new RelicContext { bulletType = Bullet.BulletType.Explosive }, new RelicContext { bulletType = Bullet.BulletType.Bullet }),
        };
        // All thirteen relics are held together, so every raise reaches each of them, but each
        // check reads only its own relic's counter.
        Gain(counted.Select(c => c.relic).ToArray());
        foreach (var (relic, on, pass, fail) in counted)
        {
            int before = Count(relic);
            Raise(on, pass);
            Raise(on, fail);
            // The relic's name is the failure message, naming the row that broke.
            Assert.True(Count(relic) == before + 1, relic);
        }
    }

    [Fact]
    public void ActiveRelicButtonsSnapShieldTradeAndStartTheGodTrial()
    {
        Run(armed: false);
        Gain("infinityGauntlet", "ironCurtain", "pandoraBox", "godTrial", "gravitySwitch", "nuclearBomb", "stickyBomb");
        Fight(1);
        Until(() => MonsterManager.instance.monsterList.Count == 2);
        var foes = MonsterManager.instance.monsterList.ToList();
        // Clicking Utility relic 8, then pressing the left button over the first foe a frame
        // later, must leave a TimeBombRelic in the scene.
        Click("Utility relic 8");
        Frames(1);
        Input.mousePosition = Camera.main.WorldToScreenPoint(foes[0].MonsterCenterPos());
        Input.Press(KeyCode.Mouse0);
        Frames(1);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<TimeBombRelic>());
        // The snap must kill exactly one of the two foes and mark the gauntlet spent.
        Click("Infinity gauntlet snap");
        Assert.Equal(1, foes.Count(m => m.dead));
        Assert.True(InfinityGauntletRules.Spent(RelicManager.instance.GetModularRelic("infinityGauntlet")));
        Click("ironCurtain");
        // After the iron curtain button, a 5-damage hit leaves base life unchanged.
        float life = Base.lifeCurrent;
        Base.Hitted(5);
        Assert.Equal(life, Base.lifeCurrent);
        Click("pandoraBox ability");
        // Seven relics were gained; after the box's ability the box itself is gone and eight
        // relics are held.
        Assert.Equal((0, 8), (RelicManager.instance.GetRelicCount("pandoraBox"), Owned()));
        Assert.Equal(4, RelicManager.instance.GetModularRelic("ironCurtain").GetCounter("tacticalReadyWave"));
        // Utility relic 7 doubles a 10-damage hit to 20.
        Click("Utility relic 7");
        Assert.Equal(20f, Hit(new RelicContext()));
        // 620 frames later godTrial is no longer held, seven relics remain, the time bomb is gone
        // and hits are back to 10.
        Frames(620);
        Assert.Equal((0, 7), (RelicManager.instance.GetRelicCount("godTrial"), Owned()));
        Assert.Null(UnityEngine.Object.FindObjectOfType<TimeBombRelic>());
        Assert.Equal(10f, Hit(new RelicContext()));
    }

    [Fact]
    public void WallsAndTheDecoyTakeTheWalkersBlowsTheBarrierShieldsTheBaseAndACorpseBlasts()
    {
        Run(armed: false);
        // Holding miningMule must put exactly one MiningMuleAgent under the robot manager.
        Gain("Expansion nutWall", "miningMule");
        Assert.Single(RobotManager.instance.GetComponentsInChildren<MiningMuleAgent>());
        var walls = UnityEngine.Object.FindObjectsOfType<NutWall>();
        UnityEngine.Random.InitState(2); // a draw in which both walkers of wave 1 come from the same side, so the corpse has a neighbour
        Fight(1);
        var foes = MonsterManager.instance.monsterList;
        Until(() => foes.Count == 2 && foes.All(m => m.attackingNut));
        Until(() => walls.Sum(w => w.health) < 19); // their blows, struck at their attack clips' event
        // Each walker stands between 0.5 and 1.5 units along x from its nearest wall.
        Assert.All(foes, m => Assert.InRange(walls.Min(w => Mathf.Abs(m.transform.position.x - w.transform.position.x)), .5f, 1.5f));
        // The walkers' blows cost the walls 2 health in all, while the base stays at 20.
        Assert.Equal((18f, 20f), (walls.Sum(w => w.health), Base.lifeCurrent));
        Gain("scarecrow");
        var decoy = UnityEngine.Object.FindObjectOfType<ScarecrowDecoy>();
        // The decoy is read as soon as its health drops below 3; it must then be at 2 with the
        // base still at 20, and the test then waits for the decoy to be destroyed.
        Until(() => decoy.health < 3);
        Assert.Equal((2f, 20f), (decoy.health, Base.lifeCurrent));
        Until(() => !decoy);
        Gain("energyBarrier");
        var life = new List<float>();
        // Three 5-damage hits leave 20, 20 and 15, so the barrier stops two of them; after a
        // raised WaveStarted, one more hit lowers life to 10.
        for (int i = 0; i < 3; i++) { Base.Hitted(5); life.Add(Base.lifeCurrent); }
        Raise(RelicEventType.WaveStarted);
        Base.Hitted(5);
        Assert.Equal(new[] { 20f, 20f, 15f, 10f }, life.Append(Base.lifeCurrent));
        // The raised WaveStarted brings back no decoy.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ScarecrowDecoy>());
        Gain("corpseExplosion");
        var (foe, other) = (foes[0], foes[1]);
        // Dealing the foe's whole current life kills it, and two frames pass before the corpse is
        // found and HitArea strikes its spot with radius 0.5.
        foe.Hitted(foe.lifeCurrent);
        Frames(2);
        ExplodableCorpse.HitArea(UnityEngine.Object.FindObjectOfType<ExplodableCorpse>().transform.position, .5f);
        // The other walker, a neighbour by the seeded draw, is left with 5 life.
        Assert.Equal(5f, other.lifeCurrent);
        Gain("afterLoss");
        var mules = new List<int>();
        // A frame passes after each raise before the mules are counted; the mule stays through the
        // completions of waves 1 and 2 and is gone after wave 3.
        foreach (int wave in new[] { 1, 2, 3 }) { Raise(RelicEventType.WaveCombatCompleted, Now(wave)); Frames(1); mules.Add(RobotManager.instance.GetComponentsInChildren<MiningMuleAgent>().Length); }
        Assert.Equal(new[] { 1, 1, 0 }, mules);
        // RelicD3135.MiningMultiplier must read 1.5 at the end.
        Assert.Equal(1.5f, RelicD3135.MiningMultiplier());
    }

    [Fact]
    public void ARetrofitOfferedAfterWaveOneIsChosenAndItsStyleApplied()
    {
        // The save gets the retrofit research and retrofit 5's unlock, both at level 1.
        Run(f => f.upgradeDataList.AddRange(new[] { BaseRetrofitResearch.Feature, "Retrofit 05 unlock" }
            .Select(n => new UpgradeTreeData { upgradeTreeName = n, upgradeTreeLevel = 1 })));
        Until(() => BaseRetrofitPanel.IsOpen);
        // Offer order is not asserted, only that 4, 5 and 6 are offered.
        Assert.Equal(new[] { 4, 5, 6 }, TempDataManager.instance.retrofitOffers.OrderBy(i => i));
        BaseRetrofitPanel.Instance.Choices.Single(b => b.name == "Choose retrofit 5").onClick.Invoke();
        Until(() => !BaseRetrofitPanel.IsOpen);
        // Choosing retrofit 5 records it, sets base life maximum and current to 26, adds a
        // BaseRetrofitView and leaves no baseRetrofit entry queued.
        Assert.Equal((5, 26f, 26f), (TempDataManager.instance.retrofitId, Base.lifeMax, Base.lifeCurrent));
        Assert.NotNull(Base.GetComponent<BaseRetrofitView>());
        Assert.DoesNotContain(ToDoEventType.baseRetrofit, gm.toDoEventList);
    }

    [Fact]
    public void TheWaveReportListsEachRelicsFiguresForTheWaveAndTheRun()
    {
        Run();
        Gain("tipJar", "titaniumAlloy", "steelPlate");
        // The relic choice panel that opens is closed without a pick.
        Until(() => RelicChoosePanel.instnace);
        RelicChoosePanel.instnace.CloseButtonClick();
        // The report is opened in wave 2's mining phase, after wave 1's fight.
        Until(() => gm.waveIndex == 2 && gm.thisGameState == GameManager.GameState.Mining);
        WaveReportFlow.OpenLatestReport();
        Click("Relic details button");
        var lines = UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.text).ToList();
        // Each figure reads as wave / run; the two condition lines belong to different relics, one
        // with 1 of 2 conditions passed and one with none counted.
        Assert.Contains("Rewards 1 / 2   Gold generated +20 / 40   Ore +0 / 0", lines);
        Assert.Contains("Event conditions passed 1 / 2 (passive stat refreshes excluded)", lines);
        Assert.Contains("Event conditions passed 0 / 0 (passive stat refreshes excluded)", lines);
    }

    [Fact]
    public void SupplyRules_TheForbiddenIndexBansOneOfferedRelicForTheRunAndAChosenCardIsAdded()
    {
        Run();
        Gain("forbiddenIndex");
        // The wait also needs candidate cards, since the ban acts on them.
        Until(() => RelicChoosePanel.instnace && RelicChoosePanel.instnace.contianerList.Count > 0);
        var panel = RelicChoosePanel.instnace;
        var offered = panel.contianerList.Select(c => c.currentRelicDataSO).ToList();
        Click("Ban for this run");
        // Single requires the click to have banned exactly one of the offered relics.
        var banned = offered.Single(RelicD3135.IsBanned);
        Assert.DoesNotContain(banned, panel.contianerList.Select(c => c.currentRelicDataSO));
        // After one ban, the panel allows no other.
        Assert.False(panel.CanBanCandidate);
        var chosen = panel.contianerList[0].currentRelicDataSO;
        int owned = RelicManager.instance.GetRelicCount(chosen.relicName);
        panel.ChooseContainer(panel.contianerList[0]);
        // The banned relic is gained by its asset name after the pick, yet its count stays 0,
        // while the chosen card's count rises by one.
        Gain(banned.name);
        Assert.Equal((owned + 1, 0), (RelicManager.instance.GetRelicCount(chosen.relicName), RelicManager.instance.GetRelicCount(banned.relicName)));
    }

    [Fact]
    public void WorldEffects_ChangeTheBaseGoldOreAndSuppliesByTheirRules()
    {
        Run();
        Gain("steelPlate", "titaniumAlloy", "shieldGenerator", "refinery", "doomBond", "goldenTicket", "giftBag", "delayMachine");
        // Held together, these relics set base life maximum and current to 25 and refreshes to 3.
        Assert.Equal((25f, 25f, 3), (Base.lifeMax, Base.lifeCurrent, TempDataManager.instance.canUseRefreshTime));
        Base.Hitted(10);
        // From 15 after a 10-damage hit, a WaveStarted raise gives 17 life and a shield of 5.
        Raise(RelicEventType.WaveStarted);
        Assert.Equal((17f, 5f), (Base.lifeCurrent, Base.shieldValue));
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Gold, 100);
        Raise(RelicEventType.WaveCleared);
        Raise(RelicEventType.WaveCleared);
        // Two wave clears take 5 life and turn the 100 gold ore into 100 red and diamond ore
        // together.
        Assert.Equal((12f, 100), (Base.lifeCurrent, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red) + MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Diamond)));
        Raise(RelicEventType.WaveCleared);
        Raise(RelicEventType.WaveCleared);
        // Two more clears take life to 7 and leave four relic choices queued.
        Assert.Equal((7f, 4), (Base.lifeCurrent, gm.toDoEventList.Count(e => e == ToDoEventType.relicChoose)));
        Raise(RelicEventType.AfterUpgradePurchased, new RelicContext { upgradeName = "gunDamage" });
        // Buying gunDamage puts it on the free upgrade list, and a 10-damage hit then becomes 15.
        Assert.Contains("gunDamage", TempDataManager.instance.freeUpgradeList);
        Assert.Equal(15f, Hit(new RelicContext()));
    }

    [Fact]
    public void Effects_ChangeTheEventContextByTheirRules()
    {
        Run();
        Gain("springCoil", "ironNail", "venomFang", "handyRepair", "goldVault", "scar", "emergencyReload", "warCompensation", "bargaining");
        // The third argument compares to three decimal places; the nine relics turn a plain
        // 10-damage hit into 26.
        Assert.Equal(26f, Hit(new RelicContext()), 3);
        // After a hit, 10 damage on a 200-life target becomes 30; a repair of 3 becomes 6; 1000
        // gold lifts a 100 maximum to 120; 100 incoming damage drops to 80; a cooldown at 0.2
        // moves to 0.6.
        Assert.Equal(30f, Raise(RelicEventType.AfterWeaponHit, new RelicContext { damage = 10, targetMaxHealth = 200 }).damage, 3);
        Assert.Equal(6f, Raise(RelicEventType.BeforeBaseRepair, new RelicContext { repairAmount = 3 }).repairAmount);
        Assert.Equal(120f, Raise(RelicEventType.CalculateBaseStats, new RelicContext { baseMaxHealth = 100, gold = 1000 }).baseMaxHealth);
        Assert.Equal(80f, Raise(RelicEventType.BeforeBaseHealthDamage, new RelicContext { damage = 100 }).damage, 3);
        Assert.Equal(.6f, Raise(RelicEventType.AfterWeaponFire, new RelicContext { cooldownProgress = .2f }).cooldownProgress, 3);
        // 5 damage taken earns 2 reward steps, and 1 damage earns 1.
        Assert.Equal((2, 1), (Raise(RelicEventType.AfterBaseHealthDamage, new RelicContext { damage = 5 }).rewardSteps, Raise(RelicEventType.AfterBaseHealthDamage, new RelicContext { damage = 1 }).rewardSteps));
        Raise(RelicEventType.SupplyRerolled);
        Raise(RelicEventType.SupplyRerolled);
        // After two rerolls, the relic supply refresh costs 18 with paid refreshes at
        // int.MaxValue, while the weapon supply gets none.
        var supply = Raise(RelicEventType.CalculateSupplyRefresh, new RelicContext { supplyType = ToDoEventType.relicChoose });
        Assert.Equal((18, int.MaxValue), (supply.refreshPrice, supply.paidRefreshes));
        Assert.Equal(0, Raise(RelicEventType.CalculateSupplyRefresh, new RelicContext { supplyType = ToDoEventType.weaponChoose }).paidRefreshes);
    }

    [Fact]
    public void RelicValues_ScaleAnEffectByTheirSource()
    {
        Run();
        Gain("energyFocus", "vein", "replicator", "goldTooth", "collector");
        // Values before the collector's factor: 12.5 at distance 2, then at distance 3 with 250
        // base life, wave 3, 20 gold or 900 gold; for the first case Hit must return 43.75.
        var cases = new (RelicContext c, float damage)[]
        {
            (new RelicContext { targetDistance = 2 }, 12.5f),
            (new RelicContext { targetDistance = 3, baseHealth = 250 }, 20),
            (new RelicContext { targetDistance = 3, waveIndex = 3 }, 25),
            (new RelicContext { targetDistance = 3, gold = 20 }, 12),
            (new RelicContext { targetDistance = 3, gold = 900 }, 15),
        };
        // The collector adds its value for each relic type held (five) to every hit: x3.5.
        foreach (var (c, damage) in cases) Assert.Equal(damage * 3.5f, Hit(c), 3);
    }

    [Fact]
    public void SupplyRelics_TheIouBorrowsTheScheduledSupplyAndTheGreedyPotPaysOncePerRun()
    {
        Run();
        Gain("iou", "greedyPot", "greedyPot");
        // The iou and both pots queue three direct relic choices, and both pot copies stay held.
        Assert.Equal((3, 2), (gm.toDoEventList.Count(e => e == ToDoEventType.relicChooseDirect), RelicManager.instance.GetRelicCount("greedyPot")));
        for (int i = 0; i < 3; i++)
        {
            Until(() => RelicChoosePanel.instnace);
            // None of the three panels shows a wave text containing "1".
            Assert.DoesNotContain("1", RelicChoosePanel.instnace.relicAppearWaveText.text);
            RelicChoosePanel.instnace.CloseButtonClick();
            Until(() => !RelicChoosePanel.instnace);
        }
        Until(() => gm.waveIndex == 2 && gm.thisGameState == GameManager.GameState.Mining);
        Frames(60);
        // The cast uses Unity's object test; 60 frames into wave 2's mining, no panel is open and
        // the iou debt is 0.
        Assert.Equal((false, 0), ((bool)RelicChoosePanel.instnace, TempDataManager.instance.iouSupplyDebt));
    }

    [Fact]
    public void WaveEndRelics_TheEggHatchesAfterThreeWavesAndTheDreamcatcherPaysOnlyForWavesTheBaseWasHit()
    {
        Run();
        Gain("hatchingEgg", "dreamcatcher");
        var held = new List<(int, int)>();
        // Wave 1 is completed twice, and only wave 2 is marked as one in which the base was hit.
        foreach (int wave in new[] { 1, 1, 2, 3 })
        {
            var c = Now(wave);
            c.baseDamagedThisWave = wave == 2;
            Raise(RelicEventType.WaveCombatCompleted, c);
            Frames(1);
            held.Add((RelicManager.instance.GetRelicCount("hatchingEgg"), Owned()));
        }
        // Repeating wave 1 changes nothing, wave 2 adds one relic, and after wave 3 the egg is
        // gone and four relics are held.
        Assert.Equal(new[] { (1, 2), (1, 2), (1, 3), (0, 4) }, held);
    }

    [Fact]
    public void CombatRelics_TheHouseOfCardsStandsUntilTheBaseIsHitAndTheCartridgeRebootsACooldown()
    {
        Run();
        // Three houseOfCards turn a captured 10-damage hit into 13 until the base takes any hit,
        // then it is 10 again.
        Gain("houseOfCards", "houseOfCards", "houseOfCards", "nintendoCartridge", "ironCurtain");
        Fight(1);
        Assert.Equal(13f, Hit(RelicContext.Capture()), 3);
        Base.Hitted(1);
        Assert.Equal(10f, Hit(RelicContext.Capture()), 3);
        // Using the iron curtain leaves one relic cooling at wave 2, and raising wave 2's start
        // clears it.
        Click("ironCurtain");
        Assert.Single(RelicManager.instance.CooldownRelics(2));
        Raise(RelicEventType.WaveStarted, Now(2));
        Assert.Empty(RelicManager.instance.CooldownRelics(2));
    }

    [Fact]
    public void ShotRelics_TheMuzzleSplitsAShotTheLotteryPaysAPurchaseAndTheStickyBombCoolsDown()
    {
        Run(armed: false);
        Gain("splitMuzzle", "lottery", "stickyBomb");
        // One shot start gets one extra and one split projectile.
        var shot = Raise(RelicEventType.WeaponAttackStarted, new RelicContext());
        Assert.Equal((1, 1), (shot.extraProjectiles, shot.splitProjectiles));
        // One frame after 5 gold is spent, a fourth relic is held beside the three gained.
        MoneyManager.instance.SpentGold(5);
        Frames(1);
        Assert.Equal(4, Owned());
        Fight(1);
        Until(() => MonsterManager.instance.monsterList.Count > 0);
        var foe = MonsterManager.instance.monsterList[0];
        // A second bomb on the same foe is refused until a 15-second tick, after which it attaches
        // again.
        Assert.Equal((true, false), (RelicD2630.AttachStickyBomb(foe), RelicD2630.AttachStickyBomb(foe)));
        Raise(RelicEventType.GameplayTick, new RelicContext { deltaTime = 15 });
        Assert.True(RelicD2630.AttachStickyBomb(foe));
    }

    [Fact]
    public void Runtime_StacksCopiesAmplifiesDamageBonusesAndEchoesOncePerCooldown()
    {
        Run();
        Gain("electricShield", "gunpowder", "gunpowder");
        Base.Hitted(5);
        // Two gunpowder copies make an explosive 10 into 20, against 15 for one copy, and the
        // amplifier lifts it to 25.
        Assert.Equal(20f, Hit(new RelicContext { bulletType = Bullet.BulletType.Explosive }));
        Gain("antiquityAmplifier");
        Assert.Equal(25f, Hit(new RelicContext { bulletType = Bullet.BulletType.Explosive }));
        // Three types are held: electricShield, gunpowder and the amplifier.
        Assert.Equal(3, RelicManager.instance.OwnedRelicTypes);
        Gain("titaniumAlloy", "echoCasket");
        Base.Hitted(15);
        var life = new List<float>();
        // After a 15-damage hit, two WaveStarted raises give 9 and then 11; after 190 frames, a
        // third gives 15.
        Raise(RelicEventType.WaveStarted); life.Add(Base.lifeCurrent);
        Raise(RelicEventType.WaveStarted); life.Add(Base.lifeCurrent);
        Frames(190);
        Raise(RelicEventType.WaveStarted); life.Add(Base.lifeCurrent);
        Assert.Equal(new[] { 9f, 11f, 15f }, life);
        // electricShield's shieldUsed counter ends at 1 after all these hits.
        Assert.Equal(1, Count("electricShield", "shieldUsed"));
    }

    [Fact]
    public void RetrofitRules_OffersFavourOwnedWeaponsAndStylesScaleByWaveAndTime()
    {
        Start(f => f.upgradeDataList.AddRange(new[] { BaseRetrofitResearch.Feature, "Retrofit 07 unlock" }.Select(n => new UpgradeTreeData { upgradeTreeName = n, upgradeTreeLevel = 1 })));
        // With 0 in both sets and null as the third argument, the offers are 4 and 7.
        Assert.Equal(new List<int> { 4, 7 }, BaseRetrofit.RollOffers(new HashSet<int> { 0 }, new HashSet<int> { 0 }, null));
        // Growth is 1 for 0, 1.1 for 5, and 1.2 for both 10 and 11.
        Assert.Equal((1f, 1.1f, 1.2f, 1.2f), (BaseRetrofit.GrowthMultiplier(0), BaseRetrofit.GrowthMultiplier(5), BaseRetrofit.GrowthMultiplier(10), BaseRetrofit.GrowthMultiplier(11)));
        // Retrofit 4's speed factor is 1.15 for bullets with 7 as the fourth argument, 1 with 8,
        // and 1 for energy; its damage factor is 1.2 for bullets and 1 for energy.
        Assert.Equal((1.15f, 1f, 1f), (BaseRetrofit.SpeedMultiplier(4, Bullet.BulletType.Bullet, true, 7, 0), BaseRetrofit.SpeedMultiplier(4, Bullet.BulletType.Bullet, true, 8, 0), BaseRetrofit.SpeedMultiplier(4, Bullet.BulletType.Energy, true, 7, 0)));
        Assert.Equal((1.2f, 1f), (BaseRetrofit.DamageMultiplier(4, Bullet.BulletType.Bullet), BaseRetrofit.DamageMultiplier(4, Bullet.BulletType.Energy)));
    }
}
