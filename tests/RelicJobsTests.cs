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
    public RelicJobsTests() { Debug.Logged += Log; }
    static void Log(string t, LogType k) { var f = Environment.GetEnvironmentVariable("RELIC_LOG"); if (k != LogType.Log && f != null) System.IO.File.AppendAllText(f, k + ": " + t + "\n"); }

    /// <summary>A scene object with T, holding what its prefab holds: a child object for each unset engine-typed field and for each named own field (filled the same way).</summary>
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
            f.SetValue(c, t == typeof(GameObject) ? child : own.Contains(f.Name) ? Fill(child, t, new string[0]) : child.GetComponent(t) ?? child.AddComponent(t));
        }
        go.SetActive(true);
        return c;
    }

    static void Prefab(string path, Component c) { c.gameObject.SetActive(false); Resources.Add(path, c.gameObject); }

    static T So<T>(Action<T> set = null) where T : ScriptableObject { var so = ScriptableObject.CreateInstance<T>(); set?.Invoke(so); return so; }

    static RelicDataSO Relic(string name, float value, RelicEventType on, RelicCondition[] when, params RelicEffect[] then)
    {
        var r = So<RelicDataSO>(d => { d.name = d.relicName = name; d.valueList = new List<float> { value }; });
        r.triggers.Add(new RelicTriggerData { eventType = on, conditions = when.ToList(), effects = then.ToList() });
        Resources.Add("RelicDataSOs/" + name, r);
        return r;
    }

    /// <summary>The run scene: boots the managers the scene holds, then starts a run on one planet the way GameManager.LevelStart does, in combat.</summary>
    void Run()
    {
        Resources.Add("levelDataSOs/planet", So<LevelDataSO>(p => { p.name = "planet"; p.oreWithChanceList = new List<OreWithChance>(); p.miningDeviceDataSOs = new List<MiningDeviceDataSO>(); }));
        foreach (OreDataSO.OreType t in Enum.GetValues(typeof(OreDataSO.OreType))) Resources.Add("OreDataSOs/" + t, So<OreDataSO>(o => { o.name = t.ToString(); o.thisOreType = t; o.oreIndex = (int)t; }));
        // RelicManager mirrors every relic of the game in a float field named after it, so each has its asset.
        foreach (var f in typeof(RelicManager).GetFields()) if (f.FieldType == typeof(float) && Resources.Load<RelicDataSO>("RelicDataSOs/" + f.Name) == null) Relic(f.Name, 0, RelicEventType.PlayerShopping, new RelicCondition[0]);
        Obj<DebugManager>(); Obj<GameFileManager>(); Obj<LocalizationManager>(); Obj<PassSceneTempDataManager>();
        GameFileManager.instance.currentGameFile.showStory = true;
        Obj<GameManager>("gameCanvas", "titleCanvas");
        Obj<TempDataManager>(); Obj<MoneyManager>(); Obj<DataManager>(); Obj<MonsterManager>(); Obj<MonsterHashGrid>(); Obj<WeaponManager>();
        Obj<RelicManager>(); Obj<TheBase>(); Obj<EffectCanvas>(); Obj<MiningRobotSliderPanel>(); Obj<BuffsPanel>(); Obj<RelicDisplayPanel>("containerPrefab").containerPrefab.thisContainerType = RelicDisplayContainer.ContainerType.InBattleRelicDisplayPanel;
        Obj<BaseLifeSliderPanel>(); Obj<MaterialsManager>(); Obj<GameObjectPoolManager>(); Obj<SpriteManager>(); Obj<CommanderLevelManager>(); Obj<UpgradeManager>();
        Obj<RobotManager>("robotPrefab"); Obj<SteamManagerFixed>(); Obj<UpgradePanel>(); Obj<WeaponDisplayPanel>();
        new GameObject("MainCam", typeof(Camera), typeof(MainCam));
        Obj<ColorManager>().monsterLifeSliderColorList = Enumerable.Repeat(Color.red, 17).ToList();
        Prefab("Prefab/ui/stuff/monsterLifeSlider", Obj<MonsterLifeSlider>("segPrefab"));
        Prefab("Prefab/effect/monsterCorpse", Obj<MonsterCorpse>());
        Prefab("Prefab/effect/damageRangeDisplayer", Obj<DamageRangeDisplayer>());
        Frames(1);
        var gm = GameManager.instance;
        gm.thisGameState = GameManager.GameState.Fighting; gm.waveTotal = 10;
        GameFileManager.instance.SetData(); TempDataManager.instance.LevelStart(); MoneyManager.instance.LevelStart(); WaveReportFlow.ResetRun(); DataManager.instance.LevelStart();
        Frames(10);
    }

    /// <summary>A still monster at x on the ground, registered as a spawned one.</summary>
    static Monster Foe(float x, float life)
    {
        var sprite = Sprite.Create(null, new Rect(0, 0, 100, 100), new Vector2(.5f, .5f));
        var m = Obj<Monster>();
        m.gameObject.AddComponent<CircleCollider2D>().radius = .3f; m.gameObject.AddComponent<Animator>();
        m.levelDatas = Enumerable.Repeat(new MonsterLevelData { life = life, sprite = sprite }, 3).ToList();
        m.transform.position = new Vector3(x, -3.5f, 0);
        m.onGround = true;
        MonsterManager.instance.MonsterSpawn(m);
        return m;
    }

    /// <summary>The strongest weapon the run holds, for relics scaled by it.</summary>
    static void Weapon(float damage)
    {
        var w = (WeaponBase)Fill(new GameObject("weapon"), typeof(WeaponBase), new[] { "weaponDisplayContainer" });
        w.gameObject.SetActive(false); w.attackDamage = damage;
        WeaponManager.instance.weaponsList.Add(w);
    }

    [Fact]
    public void ProbeBomb()
    {
        var r = Relic("timeBomb", 2, RelicEventType.PlayerShopping, new RelicCondition[0]);
        Run();
        var m = Foe(2, 100);
        Weapon(20);
        Frames(3);
        TimeBombRelic.Spawn(m.transform.position, new RelicInstance(r, 1));
        Frames(200);
        Assert.Equal(60, m.lifeCurrent);
    }

    [Fact]
    public void Probe()
    {
        var amp = So<ModifyDamageEffect>();
        var r = Relic("gunpowder", .5f, RelicEventType.BeforeWeaponDamage, new RelicCondition[0], amp);
        Run();
        Frames(2);
        RelicManager.instance.AddRelicDataSO(r, false);
        var c = RelicContext.Capture(); c.damage = 10;
        GameEvents.Raise(RelicEventType.BeforeWeaponDamage, ref c);
        Assert.Equal(15f, c.damage);
    }
}
