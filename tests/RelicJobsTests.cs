using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RelicJobsTests : World
{
    /// <summary>A scene object with T, holding what its prefab holds: a child object for each unset engine-typed field and for each named own
    /// field (filled the same way); lists are empty, as the serializer leaves them.</summary>
    static T Obj<T>(params string[] own) where T : Component => (T)Fill(new GameObject(typeof(T).Name, typeof(RectTransform)), typeof(T), own);

    static Component Fill(GameObject go, Type type, string[] own)
    {
        go.SetActive(false);
        var c = go.GetComponent(type) ?? go.AddComponent(type);
        foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null) f.SetValue(c, Activator.CreateInstance(t));
            if (f.GetValue(c) as UnityEngine.Object || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && (own.Contains(f.Name) || t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.UI"))) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(go.transform, false);
            if (t == typeof(Button)) child.AddComponent<Image>();
            f.SetValue(c, t == typeof(GameObject) ? child : own.Contains(f.Name) ? Fill(child, t, new string[0]) : child.GetComponent(t) ?? child.AddComponent(t));
        }
        go.SetActive(true);
        return c;
    }

    static void Prefab(string path, Component c) { c.gameObject.SetActive(false); Resources.Add(path, c.gameObject); }

    static T So<T>(Action<T> set = null) where T : ScriptableObject { var so = ScriptableObject.CreateInstance<T>(); set?.Invoke(so); return so; }

    static readonly Sprite Icon = Sprite.Create(null, new Rect(0, 0, 100, 100), new Vector2(.5f, .5f));

    /// <summary>A relic asset with one trigger; its relicName is the asset name's last word, and it is held at most once unless a test says otherwise.</summary>
    static RelicDataSO Relic(string name, float value, RelicEventType on, RelicCondition[] when, params RelicEffect[] then)
    {
        var r = So<RelicDataSO>(d => { d.name = name; d.relicName = name.Split(' ').Last(); d.valueList = new List<float> { value }; d.relicIcon = Icon; d.maxCount = 1; });
        r.triggers.Add(new RelicTriggerData { eventType = on, conditions = when.ToList(), effects = then.ToList() });
        Resources.Add("RelicDataSOs/" + name, r);
        return r;
    }

    /// <summary>The run scene: boots the managers the scene holds, then starts a run on one planet the way GameManager.LevelStart does, in combat.</summary>
    void Run()
    {
        Resources.Add("levelDataSOs/planet", So<LevelDataSO>(p => { p.name = "planet"; p.oreWithChanceList = new List<OreWithChance>(); p.miningDeviceDataSOs = new List<MiningDeviceDataSO>(); }));
        Resources.Add("UpgradeBranchs/base", So<UpgradeBranchDataSO>(b => { b.thisWeaponType = WeaponType.Base; b.upgradeBranches = new[] { new UpgradeBranch { typeString = "lifeMax", valueList = new List<float> { 100 } } }; }));
        foreach (OreDataSO.OreType t in Enum.GetValues(typeof(OreDataSO.OreType))) Resources.Add("OreDataSOs/" + t, So<OreDataSO>(o => { o.name = t.ToString(); o.thisOreType = t; o.oreIndex = (int)t; }));
        // RelicManager mirrors every relic of the game in a float field named after it, so each has its asset.
        foreach (var f in typeof(RelicManager).GetFields()) if (f.FieldType == typeof(float) && Resources.Load<RelicDataSO>("RelicDataSOs/" + f.Name) == null) Relic(f.Name, 0, RelicEventType.PlayerShopping, Always).maxCount = 999;
        Obj<DebugManager>(); Obj<GameFileManager>(); Obj<LocalizationManager>(); Obj<PassSceneTempDataManager>();
        GameFileManager.instance.currentGameFile.showStory = true;
        var canvas = Obj<GameManager>("gameCanvas", "titleCanvas").gameCanvas;
        canvas.gameObject.AddComponent<Canvas>();
        canvas.waveTimerPanel = Obj<WaveTimerPanel>(); canvas.waveTimerPanel.transform.SetParent(canvas.transform, false);
        Obj<TempDataManager>(); Obj<MoneyManager>(); Obj<DataManager>(); Obj<MonsterManager>(); Obj<MonsterHashGrid>(); Obj<WeaponManager>();
        Obj<RelicManager>(); Obj<TheBase>(); Obj<EffectCanvas>(); Obj<MiningRobotSliderPanel>(); Obj<BuffsPanel>(); Obj<RelicDisplayPanel>("containerPrefab").containerPrefab.thisContainerType = RelicDisplayContainer.ContainerType.InBattleRelicDisplayPanel;
        Obj<BaseLifeSliderPanel>(); Obj<MaterialsManager>(); Obj<GameObjectPoolManager>(); Obj<SpriteManager>().circleBgSprite = Icon; Obj<CommanderLevelManager>(); Obj<UpgradeManager>();
        Obj<RobotManager>("robotPrefab"); Obj<SteamManagerFixed>(); Obj<BgmManager>(); Obj<MoneyPanel>("oreCountContainerPrefab").transform.SetParent(canvas.transform); Obj<UpgradePanel>(); Obj<WeaponDisplayPanel>();
        new GameObject("MainCam", typeof(Camera), typeof(MainCam));
        Obj<ColorManager>().monsterLifeSliderColorList = Enumerable.Repeat(Color.red, 17).ToList();
        Prefab("Prefab/ui/stuff/monsterLifeSlider", Obj<MonsterLifeSlider>("segPrefab"));
        Prefab("Prefab/effect/monsterCorpse", Obj<MonsterCorpse>());
        Prefab("Prefab/effect/damageRangeDisplayer", Obj<DamageRangeDisplayer>());
        Prefab("Prefab/ui/effect/newStuffEffect", Obj<Image>());
        var notice = Obj<EventTextEffect>(); notice.sizeCurve = new AnimationCurve(); Prefab("Prefab/ui/effect/eventTextEffect", notice);
        Frames(1);
        var gm = GameManager.instance;
        gm.titleCanvas.gameObject.SetActive(false); gm.gameCanvas.gameObject.SetActive(true);
        gm.thisGameState = GameManager.GameState.Fighting; gm.waveTotal = 10;
        GameFileManager.instance.SetData(); TempDataManager.instance.LevelStart(); MoneyManager.instance.LevelStart(); WaveReportFlow.ResetRun(); DataManager.instance.LevelStart();
        Frames(10);
    }

    /// <summary>A still monster at x on the ground, registered as a spawned one.</summary>
    static Monster Foe(float x, float life, float speed = 0, float damage = 10)
    {
        var m = Obj<Monster>();
        m.gameObject.AddComponent<CircleCollider2D>().radius = .3f; m.gameObject.AddComponent<Animator>();
        m.levelDatas = Enumerable.Repeat(new MonsterLevelData { life = life, sprite = Icon, moveSpeed = speed, attackDamage = damage }, 3).ToList();
        m.transform.position = new Vector3(x, -3.5f, 0);
        m.onGround = true;
        MonsterManager.instance.MonsterSpawn(m);
        return m;
    }

    /// <summary>The strongest weapon the run holds, for relics scaled by it (inactive, so it does not fire by itself).</summary>
    static void Weapon(float damage)
    {
        var w = (WeaponBase)Fill(new GameObject("weapon"), typeof(WeaponBase), new[] { "weaponDisplayContainer" });
        w.gameObject.SetActive(false); w.attackDamage = damage;
        WeaponManager.instance.weaponsList.Add(w);
    }

    static RelicContext Raise(RelicEventType type, RelicContext c) { GameEvents.Raise(type, ref c); return c; }
    static RelicContext Raise(RelicEventType type) => Raise(type, RelicContext.Capture());

    /// <summary>Research bought in the lab, as the save holds it.</summary>
    static void Researched(params string[] nodes)
    {
        foreach (var n in nodes) GameFileManager.instance.currentGameFile.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = n, upgradeTreeLevel = 1 });
    }

    static void Click(string name) => UnityEngine.Object.FindObjectsOfType<Button>().Last(b => b.name == name).onClick.Invoke();
    static bool Shown(string text) => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == text);

    static readonly RelicCondition[] Always = new RelicCondition[0];

    /// <summary>Exactly these relics are owned, count copies each, bound the way RelicManager binds them.</summary>
    static RelicInstance Hold(int count, params RelicDataSO[] relics)
    {
        var m = RelicManager.instance;
        m.relicWithCountList = relics.Select(r => new RelicWithCount { relicDataSO = r, relicDataSOCount = count }).ToList();
        m.RebuildModularRelics();
        return m.GetModularRelic(relics[0]);
    }

    static int Owned() => RelicManager.instance.relicWithCountList.Sum(r => r.relicDataSOCount);
    static RelicContext Now(int wave) { var c = RelicContext.Capture(); c.waveIndex = wave; return c; }
    static RelicContext Hit(float damage) { var c = RelicContext.Capture(); c.damage = damage; return c; }
    /// <summary>The relics a supply hands over, one after another (the choose panel's add).</summary>
    static void Gain(params RelicDataSO[] relics) { foreach (var r in relics) RelicManager.instance.AddRelicDataSO(r, false); }

    /// <summary>Ends the current wave as the monster manager does when the last monster falls, and lets the report and supplies settle.</summary>
    static void EndWave(int wave)
    {
        var gm = GameManager.instance;
        gm.thisGameState = GameManager.GameState.Fighting; gm.fightning = true; gm.waveIndex = wave;
        gm.FightingOver();
        Frames(3);
    }

    /// <summary>Binds the relic's first effect to one more event too.</summary>
    static RelicDataSO Also(RelicDataSO r, RelicEventType on) { r.triggers.Add(new RelicTriggerData { eventType = on, effects = { r.triggers[0].effects[0] } }); return r; }

    [Fact]
    public void Job28_AnOwnedRelicFiresItsEffectWhenItsEventComesAndItsConditionsHold()
    {
        var powder = Relic("gunpowder", .5f, RelicEventType.BeforeWeaponDamage, new[] { So<BulletTypeCondition>(c => c.bulletType = Bullet.BulletType.Explosive) }, So<ModifyDamageEffect>());
        Run();
        Gain(powder);
        Assert.Equal(15f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10, bulletType = Bullet.BulletType.Explosive }).damage);
        Assert.Equal(10f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10, bulletType = Bullet.BulletType.Energy }).damage);
        Assert.Equal(10f, Raise(RelicEventType.CalculateAttackSpeed, new RelicContext { damage = 10, bulletType = Bullet.BulletType.Explosive }).damage);
    }

    [Fact]
    public void Job29_TheIronCurtainButtonShieldsTheBaseAndStartsItsWaveCooldown()
    {
        var curtain = Relic("ironCurtain", 5, RelicEventType.BeforeBaseDamage, Always, So<RelicTacticalEffect>(e => e.kind = RelicTacticalEffect.Kind.IronCurtain));
        Run();
        Gain(curtain);
        GameManager.instance.waveIndex = 2;
        Frames(2);
        var button = GameCanvas.instance.transform.Find("ironCurtain").GetComponent<Button>();
        Assert.True(button.interactable);
        button.onClick.Invoke();
        float life = TheBase.instance.lifeCurrent;
        TheBase.instance.Hitted(30);
        Assert.Equal(life, TheBase.instance.lifeCurrent);
        Assert.Equal(5, RelicManager.instance.GetModularRelic(curtain).GetCounter("tacticalReadyWave"));
    }

    [Fact]
    public void Job30_NutWallsStopWalkersAndTakeTheirBlowsInsteadOfTheBase()
    {
        var nuts = Relic("Expansion nutWall", .5f, RelicEventType.RelicAcquired, Always, So<RelicExpansionEffect>(e => e.kind = RelicExpansionEffect.Kind.NutWall));
        Run();
        Gain(nuts);
        var foe = Foe(5, 100, speed: 2);
        Frames(150);
        var wall = UnityEngine.Object.FindObjectsOfType<NutWall>().Single(w => w.transform.position.x > 0);
        Assert.True(foe.attackingNut);
        Assert.InRange(foe.transform.position.x, 2f, 3.2f);
        foe.AttackPoint();
        Assert.Equal(40f, wall.health);
        Assert.Equal(100f, TheBase.instance.lifeCurrent);
    }

    [Fact]
    public void Job35_ARetrofitOfferedAfterWaveOneIsChosenAndItsStyleApplied()
    {
        Run();
        Researched(BaseRetrofitResearch.Feature, "Retrofit 05 unlock", "Retrofit 07 unlock", "Retrofit 08 unlock");
        GameManager.instance.waveIndex = 1;
        BaseRetrofit.QueueAfterWave();
        Assert.Equal(new[] { 5, 7, 8 }, TempDataManager.instance.retrofitOffers.OrderBy(i => i));
        GameManager.instance.CheckEvent();
        Frames(150);
        BaseRetrofitPanel.Instance.Choices.Single(b => b.name == "Choose retrofit 5").onClick.Invoke();
        Frames(300);
        Assert.Equal(5, TempDataManager.instance.retrofitId);
        Assert.Equal(130f, TheBase.instance.lifeMax);
        Assert.Equal(130f, TheBase.instance.lifeCurrent);
        Assert.NotNull(TheBase.instance.GetComponent<BaseRetrofitView>());
        Assert.False(BaseRetrofitPanel.IsOpen);
        Assert.DoesNotContain(ToDoEventType.baseRetrofit, GameManager.instance.toDoEventList);
    }

    [Fact]
    public void Job36_TheWaveReportListsEachRelicsFiguresForTheWaveAndTheRun()
    {
        var jar = Relic("tipJar", 0, RelicEventType.WaveCombatCompleted, Always, So<ImmediateGoldEffect>(e => e.amount = 20));
        Run();
        Gain(jar);
        EndWave(1);
        WaveReportFlow.OpenLatestReport();
        Click("Relic details button");
        Assert.True(Shown("Rewards 1 / 1   Gold generated +20 / 20   Ore +0 / 0"));
    }

    [Fact]
    public void Conditions_PassOnTheirContextAndFailJustOutsideIt()
    {
        Make<RelicManager>();
        var cases = new (RelicCondition check, RelicContext pass, RelicContext fail)[]
        {
            (So<BaseHealthBelowCondition>(), new RelicContext { baseHealth = 29, baseMaxHealth = 100 }, new RelicContext { baseHealth = 0, baseMaxHealth = 100 }),
            (So<BaseFullHealthCondition>(), new RelicContext { baseHealth = 100, baseMaxHealth = 100 }, new RelicContext()),
            (So<HealthCrossedCondition>(), new RelicContext { damage = 1, previousBaseHealth = 51, baseHealth = 50, baseMaxHealth = 100 }, new RelicContext { damage = 1, previousBaseHealth = 50, baseHealth = 40, baseMaxHealth = 100 }),
            (So<TargetHealthBelowCondition>(), new RelicContext { targetHealth = 25, targetMaxHealth = 100 }, new RelicContext { targetHealth = 26, targetMaxHealth = 100 }),
            (So<CombatTimeCondition>(c => c.fromInclusive = 5), new RelicContext { combatElapsed = 500 }, new RelicContext { combatElapsed = 4.9f }),
            (So<WaveMultipleCondition>(), new RelicContext { waveIndex = 8 }, new RelicContext { waveIndex = 0 }),
            (So<BossWaveCondition>(), new RelicContext { waveIndex = 10, waveTotal = 10 }, new RelicContext()),
            (So<TargetsHitCondition>(), new RelicContext { weaponId = 7, targetsHit = 5 }, new RelicContext { targetsHit = 9 }),
            (So<DamageBelowCondition>(), new RelicContext { damage = .05f }, new RelicContext()),
            (So<RicochetAboveCondition>(), new RelicContext { ricochets = 2 }, new RelicContext { ricochets = 1 }),
            (So<GoldBelowCondition>(), new RelicContext { gold = 9 }, new RelicContext { gold = 10 }),
            (So<OreAboveCondition>(), new RelicContext { oreAmount = 11 }, new RelicContext { oreAmount = 10 }),
            (So<WeaponWaveKillsCondition>(), new RelicContext { weaponWaveKills = 15 }, new RelicContext { weaponWaveKills = 14 }),
            (So<RewardGoldEligibleCondition>(), new RelicContext { goldAmount = 5 }, new RelicContext { goldAmount = 5, suppressGoldRewards = true }),
            (So<NonMiningGoldCondition>(), new RelicContext { goldAmount = 5, suppressGoldRewards = true }, new RelicContext { goldAmount = 5, fromMining = true }),
            (So<RobotQuotaCondition>(), new RelicContext { targetId = 3 }, new RelicContext()),
            (So<BulletTypeCondition>(c => { c.bulletType = Bullet.BulletType.Energy; c.exclude = true; }), new RelicContext { bulletType = Bullet.BulletType.Bullet }, new RelicContext { bulletType = Bullet.BulletType.Energy }),
            (So<BulletTypesCondition>(c => { c.first = Bullet.BulletType.Energy; c.second = Bullet.BulletType.Explosive; }), new RelicContext { bulletType = Bullet.BulletType.Explosive }, new RelicContext { bulletType = Bullet.BulletType.Bullet }),
        };
        foreach (var (check, pass, fail) in cases)
        {
            var relic = Hold(1, Relic(check.GetType().Name, .1f, RelicEventType.AfterWeaponHit, new[] { check }, So<IncrementCounterEffect>(e => e.counterKey = "fired")));
            Raise(RelicEventType.AfterWeaponHit, pass);
            Raise(RelicEventType.AfterWeaponHit, fail);
            Assert.True(relic.GetCounter("fired") == 1, check.GetType().Name);
        }
    }

    [Fact]
    public void CountingConditions_FireOnTheirPeriodAndKeepTheirOwnCounts()
    {
        Make<RelicManager>();
        var fired = So<IncrementCounterEffect>(e => e.counterKey = "fired");
        var every = Relic("everyThird", 3, RelicEventType.AfterWeaponHit, new[] { So<EveryNthCondition>(c => c.perTarget = true) }, fired);
        var timed = Relic("everyTen", 1, RelicEventType.GameplayTick, new[] { So<EverySecondsCondition>() }, fired);
        var limited = Relic("twice", 2, RelicEventType.SupplyRerolled, new[] { So<CounterBelowCondition>(c => { c.counterKey = "fired"; c.useRelicTotal = true; }) }, fired);
        Hold(1, every, timed, limited);
        foreach (int target in new[] { 1, 1, 2, 1, 2, 1, 0, 0, 0 }) Raise(RelicEventType.AfterWeaponHit, new RelicContext { targetId = target });
        Assert.Equal(1, RelicManager.instance.GetModularRelic(every).GetCounter("fired"));
        foreach (float dt in new[] { 6f, float.NaN, 6f, 7f, 1f }) Raise(RelicEventType.GameplayTick, new RelicContext { deltaTime = dt });
        Assert.Equal(2, RelicManager.instance.GetModularRelic(timed).GetCounter("fired"));
        for (int i = 0; i < 4; i++) Raise(RelicEventType.SupplyRerolled, new RelicContext());
        Assert.Equal(2, RelicManager.instance.GetModularRelic(limited).GetCounter("fired"));
    }

    [Fact]
    public void Effects_ChangeTheEventContextByTheirRules()
    {
        Make<RelicManager>();
        Hold(1,
            Relic("capped", .5f, RelicEventType.BeforeWeaponDamage, Always, So<ModifyDamageEffect>(e => { e.capped = true; e.maximum = .3f; }), So<MultiplyDamageEffect>()),
            Relic("heavy", .1f, RelicEventType.AfterWeaponHit, Always, So<AddTargetHealthDamageEffect>()),
            Relic("repair", .5f, RelicEventType.BeforeBaseRepair, Always, So<IncreaseRepairEffect>()),
            Relic("goldHull", 1, RelicEventType.CalculateBaseStats, Always, So<GoldHealthEffect>()),
            Relic("sandbag", 1.2f, RelicEventType.BeforeBaseHealthDamage, Always, So<ReduceIncomingDamageEffect>()),
            Relic("quickLoad", 0, RelicEventType.AfterWeaponFire, Always, So<ReduceCooldownEffect>()),
            Relic("steps", 0, RelicEventType.AfterBaseHealthDamage, Always, So<AccumulateDamageStepsEffect>()),
            Also(Relic("trade", 3, RelicEventType.CalculateSupplyRefresh, Always, So<EscalatingTradeEffect>(e => e.useRelicValue = true)), RelicEventType.SupplyRerolled));
        Assert.Equal(6.5f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10 }).damage, 3);
        Assert.Equal(30f, Raise(RelicEventType.AfterWeaponHit, new RelicContext { damage = 10, targetMaxHealth = 200 }).damage, 3);
        Assert.Equal(5f, Raise(RelicEventType.BeforeBaseRepair, new RelicContext { repairAmount = 3 }).repairAmount);
        Assert.Equal(120f, Raise(RelicEventType.CalculateBaseStats, new RelicContext { baseMaxHealth = 100, gold = 1000 }).baseMaxHealth);
        Assert.Equal(20f, Raise(RelicEventType.BeforeBaseHealthDamage, new RelicContext { damage = 100 }).damage, 3);
        Assert.Equal(.6f, Raise(RelicEventType.AfterWeaponFire, new RelicContext { cooldownProgress = .2f }).cooldownProgress, 3);
        Assert.Equal(2, Raise(RelicEventType.AfterBaseHealthDamage, new RelicContext { damage = 5 }).rewardSteps);
        Assert.Equal(1, Raise(RelicEventType.AfterBaseHealthDamage, new RelicContext { damage = 1 }).rewardSteps);
        Raise(RelicEventType.SupplyRerolled, new RelicContext()); Raise(RelicEventType.SupplyRerolled, new RelicContext());
        var supply = Raise(RelicEventType.CalculateSupplyRefresh, new RelicContext { supplyType = ToDoEventType.relicChoose });
        Assert.Equal((18, int.MaxValue), (supply.refreshPrice, supply.paidRefreshes));
        Assert.Equal(0, Raise(RelicEventType.CalculateSupplyRefresh, new RelicContext { supplyType = ToDoEventType.weaponChoose }).paidRefreshes);
    }

    [Fact]
    public void RelicValues_ScaleAnEffectByTheirSource()
    {
        Make<RelicManager>();
        var cases = new (RelicValueSource source, float constant, RelicContext c, float damage)[]
        {
            (RelicValueSource.ProximityScaled, 0, new RelicContext { targetDistance = 2 }, 12.5f),
            (RelicValueSource.HealthGroupsScaled, 100, new RelicContext { baseHealth = 250 }, 20),
            (RelicValueSource.WaveScaled, 0, new RelicContext { waveIndex = 3 }, 25),
            (RelicValueSource.GoldScaledCapped, .01f, new RelicContext { gold = 20 }, 12),
            (RelicValueSource.GoldScaledCapped, .01f, new RelicContext { gold = 900 }, 15),
            (RelicValueSource.RelicTotalPlusConstant, .5f, new RelicContext(), 20),
            (RelicValueSource.OwnedRelicTypesTimesRelicValue, 0, new RelicContext(), 15),
        };
        foreach (var (source, constant, c, damage) in cases)
        {
            Hold(1, Relic("scaled", .5f, RelicEventType.BeforeWeaponDamage, Always, So<ModifyDamageEffect>(e => e.increase = new RelicValue { source = source, constant = constant })));
            var hit = c; hit.damage = 10;
            Assert.True(Math.Abs(Raise(RelicEventType.BeforeWeaponDamage, hit).damage - damage) < .001f, source + " " + constant);
        }
    }

    [Fact]
    public void Runtime_KeepsStateAcrossRebindsAndAmplifiesDamageBonuses()
    {
        Make<RelicManager>();
        var counted = Relic("counted", 1, RelicEventType.WaveCleared, Always, So<IncrementCounterEffect>());
        var powder = Relic("powder", .4f, RelicEventType.BeforeWeaponDamage, Always, So<ModifyDamageEffect>());
        var amp = Relic("antiquityAmplifier", 0, RelicEventType.WaveStarted, Always, So<AmplifyRelicDamageEffect>(e => e.extra = .5f));
        Hold(1, counted);
        Raise(RelicEventType.WaveCleared, new RelicContext());
        var kept = Hold(2, counted, powder);
        Assert.Equal((1, 2f), (kept.GetCounter("wavesCleared"), kept.TotalValue));
        Assert.Equal(18f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10 }).damage, 3);
        Hold(1, powder, amp);
        Assert.Null(RelicManager.instance.GetModularRelic(counted));
        Assert.Equal(16f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10 }).damage, 3);
        Assert.Equal(2, RelicManager.instance.OwnedRelicTypes);
    }

    [Fact]
    public void WorldEffects_GrantGoldOreRefreshesUpgradesAndSuppliesAndHurtOrShieldTheBase()
    {
        var relics = new[]
        {
            Relic("tipJar", 0, RelicEventType.WaveStarted, Always, So<ImmediateGoldEffect>(e => e.amount = 20)),
            Relic("shieldGenerator", .2f, RelicEventType.WaveStarted, Always, So<SetBaseShieldEffect>()),
            Relic("refinery", 0, RelicEventType.WaveCleared, Always, So<GoldToRandomOreEffect>(e => e.fraction = .5f), So<QueueSupplyEffect>(e => e.supplyType = ToDoEventType.weaponChoose)),
            Relic("doomBond", 0, RelicEventType.WaveCleared, Always, So<DamageBaseEffect>(e => { e.damage = 5; e.healthFloor = 88; })),
            Relic("goldenTicket", 2, RelicEventType.SupplyReceived, Always, So<GrantBankedRefreshEffect>()),
            Relic("giftBag", 0, RelicEventType.AfterUpgradePurchased, Always, So<GrantFreeUpgradeEffect>()),
        };
        Run();
        GameManager.instance.currentPlanetDataSO.oreWithChanceList.Add(new OreWithChance { oreDataSO = Resources.Load<OreDataSO>("OreDataSOs/Red"), chance = 1 });
        Gain(relics);
        var temp = TempDataManager.instance;
        Assert.Equal(4, temp.canUseRefreshTime);
        Raise(RelicEventType.WaveStarted);
        TheBase.instance.Hitted(30);
        Assert.Equal((20, 90f), (MoneyManager.instance.goldCount, TheBase.instance.lifeCurrent));
        temp.WavePass();
        temp.WavePass();
        Assert.Equal((20, 85f), (MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Red), TheBase.instance.lifeCurrent));
        Assert.Equal(2, GameManager.instance.toDoEventList.Count(e => e == ToDoEventType.weaponChoose));
        temp.GotNewUpgrade("gunDamage");
        Assert.Contains("gunDamage", temp.freeUpgradeList);
    }

    [Fact]
    public void Echo_RepeatsAnActivationAtMostOncePerCooldown()
    {
        var relics = new[]
        {
            Relic("titaniumAlloy", 0, RelicEventType.WaveStarted, Always, So<RepairBaseEffect>()),
            Relic("echoCasket", 0, RelicEventType.AfterRelicTriggered, Always, So<EchoRelicEffect>(e => { e.chance = 1; e.cooldown = 3; })),
        };
        Run();
        Gain(relics);
        TheBase.instance.Hitted(20);
        Raise(RelicEventType.WaveStarted);
        Assert.Equal(84f, TheBase.instance.lifeCurrent);
        Raise(RelicEventType.WaveStarted);
        Assert.Equal(86f, TheBase.instance.lifeCurrent);
        Frames(190);
        Raise(RelicEventType.WaveStarted);
        Assert.Equal(90f, TheBase.instance.lifeCurrent);
    }

    [Fact]
    public void ForbiddenIndex_BansOneOfferedRelicForTheRestOfTheRun()
    {
        var index = Relic("forbiddenIndex", 1, RelicEventType.PlayerShopping, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.ForbiddenIndex));
        Run();
        Gain(index);
        var panel = Obj<RelicChoosePanel>("containerPrefab");
        panel.transform.SetParent(GameCanvas.instance.transform, false);
        Frames(2);
        var offered = panel.contianerList.Select(c => c.currentRelicDataSO).ToList();
        Click("Ban for this run");
        var banned = offered.Single(r => RelicD3135.IsBanned(r));
        Assert.DoesNotContain(banned, panel.contianerList.Select(c => c.currentRelicDataSO));
        Assert.False(panel.CanBanCandidate);
        Gain(banned);
        Assert.Equal(0, RelicManager.instance.GetRelicCount(banned.relicName));
    }

    [Fact]
    public void WaveEndRelics_HatchAfterThreeWavesAndDreamOnlyOfWavesTheBaseWasHit()
    {
        var egg = Relic("hatchingEgg", 2, RelicEventType.WaveCombatCompleted, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.HatchingEgg));
        var dream = Relic("dreamcatcher", 1, RelicEventType.WaveCombatCompleted, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.Dreamcatcher));
        Run();
        Gain(egg, dream);
        foreach (int wave in new[] { 1, 1, 2 }) { TempDataManager.instance.baseDamagedThisWave = wave == 2; Raise(RelicEventType.WaveCombatCompleted, Now(wave)); Frames(1); }
        Assert.Equal((1, 3), (RelicManager.instance.GetRelicCount("hatchingEgg"), Owned()));
        TempDataManager.instance.baseDamagedThisWave = false;
        Raise(RelicEventType.WaveCombatCompleted, Now(3));
        Frames(1);
        Assert.Equal((0, 4), (RelicManager.instance.GetRelicCount("hatchingEgg"), Owned()));
    }

    [Fact]
    public void CombatRelics_HouseOfCardsStandsUntilTheBaseIsHitAndTheCartridgeRebootsACooldown()
    {
        var cards = Relic("houseOfCards", .1f, RelicEventType.BeforeWeaponDamage, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.HouseOfCards));
        cards.maxCount = 3;
        var cartridge = Relic("nintendoCartridge", 1, RelicEventType.WaveStarted, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.NintendoCartridge));
        var curtain = Relic("ironCurtain", 5, RelicEventType.BeforeBaseDamage, Always, So<RelicTacticalEffect>(e => e.kind = RelicTacticalEffect.Kind.IronCurtain));
        Run();
        Gain(cards, cards, cards, cartridge, curtain);
        Assert.Equal(13f, Raise(RelicEventType.BeforeWeaponDamage, Hit(10)).damage, 3);
        TheBase.instance.Hitted(1);
        Assert.Equal(10f, Raise(RelicEventType.BeforeWeaponDamage, Hit(10)).damage, 3);
        var tactical = RelicManager.instance.GetModularRelic(curtain);
        tactical.SetCounter("tacticalReadyWave", 9);
        Assert.Single(RelicManager.instance.CooldownRelics(3));
        Raise(RelicEventType.WaveStarted, Now(3));
        Assert.Equal(3, tactical.GetCounter("tacticalReadyWave"));
        Assert.Empty(RelicManager.instance.CooldownRelics(3));
    }

    [Fact]
    public void SupplyRelics_IouBorrowsScheduledSuppliesAndTheGreedyPotPaysOncePerRun()
    {
        var iou = Relic("iou", 2, RelicEventType.RelicAcquired, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.IOU));
        var pot = Relic("greedyPot", 2, RelicEventType.RelicAcquired, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.GreedyPot));
        pot.maxCount = 2;
        Run();
        var gm = GameManager.instance; gm.currentPlanetDataSO.useCustomRelicWaveIndexList = true;
        TempDataManager.instance.relicSupplyWaveList = new List<int> { 2, 4, 6, 8 };
        gm.waveIndex = 1;
        Gain(iou, pot, pot);
        Assert.Equal(4, gm.toDoEventList.Count(e => e == ToDoEventType.relicChooseDirect));
        var panel = Obj<RelicChoosePanel>("containerPrefab");
        panel.transform.SetParent(GameCanvas.instance.transform, false);
        Frames(1);
        Assert.EndsWith(" 6  8  ", panel.relicAppearWaveText.text);
        UnityEngine.Object.Destroy(panel.gameObject);
        Frames(1);
        foreach (int wave in new[] { 2, 4 }) { gm.toDoEventList.Clear(); EndWave(wave); Assert.DoesNotContain(ToDoEventType.relicChoose, gm.toDoEventList); }
        gm.toDoEventList.Clear(); EndWave(6);
        Assert.Contains(ToDoEventType.relicChoose, gm.toDoEventList);
    }

    [Fact]
    public void ShotRelics_SplitMuzzleLotteryAndStickyBombFollowTheirRules()
    {
        var split = Relic("splitMuzzle", 1, RelicEventType.WeaponAttackStarted, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.SplitMuzzle));
        var lottery = Relic("lottery", 1, RelicEventType.PlayerShopping, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.Lottery));
        var sticky = Relic("stickyBomb", 1.5f, RelicEventType.GameplayTick, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.StickyBomb));
        Run();
        Gain(split, lottery, sticky);
        var shot = Raise(RelicEventType.WeaponAttackStarted, new RelicContext());
        Assert.Equal((1, 1), (shot.extraProjectiles, shot.splitProjectiles));
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Gold, 10);
        MoneyManager.instance.SpentGold(5);
        Frames(1);
        Assert.Equal(4, Owned());
        Weapon(20);
        var foe = Foe(3, 100);
        Frames(2);
        Assert.True(RelicD2630.AttachStickyBomb(foe));
        Assert.False(RelicD2630.AttachStickyBomb(foe));
        Frames(185);
        Assert.Equal(70f, foe.lifeCurrent);
        Frames(740);
        Assert.True(RelicD2630.AttachStickyBomb(foe));
    }

    [Fact]
    public void UtilityAndSpecialButtons_GodTrialDoublesDamageThenTakesItsRelicAndPandoraTradesItselfForRewards()
    {
        var god = Relic("godTrial", 0, RelicEventType.GameplayTick, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.GodTrial));
        var box = Relic("pandoraBox", 2, RelicEventType.PlayerShopping, Always, So<RelicSpecialEffect>(e => e.kind = RelicSpecialEffect.Kind.PandoraBox));
        Run();
        Gain(god, box);
        Frames(12);
        Click("Utility relic 7");
        Assert.Equal(20f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10 }).damage);
        Click("pandoraBox ability");
        Assert.Equal((0, 3), (RelicManager.instance.GetRelicCount("pandoraBox"), Owned()));
        Frames(620);
        Assert.Equal((0, 2), (RelicManager.instance.GetRelicCount("godTrial"), Owned()));
        Assert.Equal(10f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10 }).damage);
    }

    [Fact]
    public void InfinityGauntlet_ChargesWithSixAdvancedRelicsAndSnapsAwayHalfTheMonsters()
    {
        var gauntlet = Relic("infinityGauntlet", .1f, RelicEventType.RelicAcquired, Always, So<RelicExpansionEffect>(e => e.kind = RelicExpansionEffect.Kind.InfinityGauntlet));
        var stones = Enumerable.Range(0, 6).Select(i => Relic("stone" + i, 0, RelicEventType.PlayerShopping, Always)).ToList();
        stones.ForEach(r => r.thisStuffRarity = StuffRarity.advanced);
        Run();
        GameManager.instance.currentPlanetDataSO.monsterDontDropOre = true;
        Gain(gauntlet);
        Gain(stones.ToArray());
        var foes = new[] { Foe(2, 50), Foe(3, 50), Foe(-2, 50) };
        Frames(2);
        Click("Infinity gauntlet snap");
        Assert.Equal(2, foes.Count(m => m.dead));
        Assert.True(InfinityGauntletRules.Spent(RelicManager.instance.GetModularRelic(gauntlet)));
    }

    [Fact]
    public void Blockers_TheBarrierAbsorbsHitsUntilItBreaksAndTheScarecrowDrawsWalkersUntilItFalls()
    {
        var barrier = Also(Relic("energyBarrier", .3f, RelicEventType.RelicAcquired, Always, So<RelicUtilityEffect>(e => e.kind = RelicUtilityEffect.Kind.EnergyBarrier)), RelicEventType.WaveStarted);
        var crow = Also(Relic("scarecrow", .2f, RelicEventType.RelicAcquired, Always, So<RelicTacticalEffect>(e => e.kind = RelicTacticalEffect.Kind.Scarecrow)), RelicEventType.WaveStarted);
        Run();
        Gain(barrier);
        var life = new List<float>();
        foreach (var hit in new[] { 20f, 20f, 20f }) { TheBase.instance.Hitted(hit); life.Add(TheBase.instance.lifeCurrent); }
        Raise(RelicEventType.WaveStarted);
        TheBase.instance.Hitted(5);
        Assert.Equal(new[] { 100f, 100f, 80f, 75f }, life.Append(TheBase.instance.lifeCurrent));
        Gain(crow);
        var foe = Foe(5, 100, speed: 2);
        Frames(150);
        Assert.True(foe.attackingScarecrow);
        foe.AttackPoint(); foe.AttackPoint();
        Frames(1);
        Raise(RelicEventType.WaveStarted);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ScarecrowDecoy>());
        Assert.Equal(75f, TheBase.instance.lifeCurrent);
    }

    [Fact]
    public void Aftermath_ACorpseExplodesOnItsNeighboursAndAnExpiredMuleSpeedsUpTheOtherRobots()
    {
        var corpses = Relic("corpseExplosion", .5f, RelicEventType.PlayerShopping, Always);
        var mule = Also(Relic("miningMule", 2, RelicEventType.RelicAcquired, Always, So<RelicExpansionEffect>(e => e.kind = RelicExpansionEffect.Kind.MiningMule)), RelicEventType.WaveCombatCompleted);
        var afterLoss = Relic("afterLoss", .5f, RelicEventType.PlayerShopping, Always, So<RelicDExpansionEffect>(e => e.kind = RelicDExpansionEffect.Kind.AfterLoss));
        Run();
        GameManager.instance.currentPlanetDataSO.monsterDontDropOre = true;
        Gain(corpses);
        var (near, far, victim) = (Foe(4, 60), Foe(9, 60), Foe(3, 100));
        Frames(2);
        victim.Hitted(100);
        ExplodableCorpse.HitArea(victim.transform.position, .5f);
        Assert.Equal((10f, 60f), (near.lifeCurrent, far.lifeCurrent));
        GameManager.instance.thisGameState = GameManager.GameState.Mining; GameManager.instance.waveIndex = 1;
        Gain(afterLoss, mule);
        Assert.Single(RobotManager.instance.GetComponentsInChildren<MiningMuleAgent>());
        Assert.Equal(1f, RelicD3135.MiningMultiplier());
        GameManager.instance.thisGameState = GameManager.GameState.Fighting;
        foreach (int wave in new[] { 1, 2, 3 }) Raise(RelicEventType.WaveCombatCompleted, Now(wave));
        Frames(1);
        Assert.Single(RobotManager.instance.GetComponentsInChildren<MiningMuleAgent>());
        Raise(RelicEventType.WaveCombatCompleted, Now(4));
        Frames(1);
        Assert.Empty(RobotManager.instance.GetComponentsInChildren<MiningMuleAgent>(true));
        Assert.Equal(1.5f, RelicD3135.MiningMultiplier());
    }

    [Fact]
    public void RetrofitRules_OffersFavourOwnedWeaponsAndStylesScaleByWaveAndTime()
    {
        Run();
        Assert.Equal(new List<int> { 6, 4 }, BaseRetrofit.RollOffers(new HashSet<int> { 1 }, new HashSet<int> { 0, 1 }, new HashSet<int> { 4, 6 }));
        Researched(BaseRetrofitResearch.Feature, "Retrofit 07 unlock");
        var gm = GameManager.instance; gm.waveIndex = 1;
        BaseRetrofit.QueueAfterWave();
        Assert.True(BaseRetrofit.TryChoose(7));
        foreach (int wave in new[] { 1, 2, 2, 3 }) Raise(RelicEventType.WaveRewardsSettled, Now(wave));
        Assert.Equal(10.4f, Raise(RelicEventType.BeforeWeaponDamage, new RelicContext { damage = 10 }).damage, 3);
        BaseRetrofit.ResetRun(TempDataManager.instance);
        gm.toDoEventList.Add(ToDoEventType.baseRetrofit);
        TempDataManager.instance.retrofitOffers = new List<int> { 4, 6 }; TempDataManager.instance.retrofitOffered = true;
        Assert.True(BaseRetrofit.TryChoose(4));
        RelicContext Speed(float elapsed) => Raise(RelicEventType.CalculateAttackSpeed, new RelicContext { attackSpeed = 1, bulletType = Bullet.BulletType.Bullet, isFighting = true, combatElapsed = elapsed });
        Assert.Equal((1.15f, 1f), (Speed(7).attackSpeed, Speed(8).attackSpeed));
        Assert.Equal(12f, Raise(RelicEventType.CalculateWeaponStats, new RelicContext { damage = 10, bulletType = Bullet.BulletType.Bullet }).damage, 3);
        Assert.Equal(10f, Raise(RelicEventType.CalculateWeaponStats, new RelicContext { damage = 10, bulletType = Bullet.BulletType.Energy }).damage, 3);
    }

    [Fact]
    public void Telemetry_StartsEachWaveAfreshKeepsTheRunTotalAndLeavesOutStatRefreshes()
    {
        var jar = Relic("tipJar", 0, RelicEventType.WaveCombatCompleted, Always, So<ImmediateGoldEffect>(e => e.amount = 20));
        var plating = Also(Relic("steelPlate", 5, RelicEventType.CalculateBaseStats, Always, So<AddBaseHealthEffect>()), RelicEventType.WaveStarted);
        Run();
        Gain(jar, plating);
        Raise(RelicEventType.WaveStarted);
        Raise(RelicEventType.WaveStarted);
        EndWave(1);
        Raise(RelicEventType.WaveStarted);
        TheBase.instance.LoadData();
        EndWave(2);
        WaveReportFlow.OpenLatestReport();
        Click("Relic details button");
        Assert.True(Shown("Rewards 1 / 2   Gold generated +20 / 40   Ore +0 / 0"));
        Assert.True(Shown("Event conditions passed 1 / 3 (passive stat refreshes excluded)"));
    }
}
