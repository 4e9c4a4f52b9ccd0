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
    static void Log(string t, LogType k) { if (k != LogType.Log) System.IO.File.AppendAllText("/tmp/relicwork/log.txt", k + ": " + t + "\n"); }

    /// <summary>A scene object with T; its unset engine-typed fields (and the named own ones) get child objects, as the prefab holds them.</summary>
    static T Obj<T>(params string[] own) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.SetActive(false);
        var c = go.AddComponent<T>();
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) as UnityEngine.Object || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && (own.Contains(f.Name) || t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.UI"))) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(go.transform, false);
            f.SetValue(c, t == typeof(GameObject) ? child : (object)(child.GetComponent(t) ?? child.AddComponent(t)));
        }
        go.SetActive(true);
        return c;
    }

    static T So<T>(Action<T> set = null) where T : ScriptableObject { var so = ScriptableObject.CreateInstance<T>(); set?.Invoke(so); return so; }

    static RelicDataSO Relic(string name, float value, RelicEventType on, RelicCondition[] when, params RelicEffect[] then)
    {
        var r = So<RelicDataSO>(d => { d.name = d.relicName = name; d.valueList = new List<float> { value }; });
        r.triggers.Add(new RelicTriggerData { eventType = on, conditions = when.ToList(), effects = then.ToList() });
        Resources.Add("RelicDataSOs/" + name, r);
        return r;
    }

    void Run()
    {
        var planet = So<LevelDataSO>(p => { p.name = "planet"; p.waveTotal = 10; p.oreWithChanceList = new List<OreWithChance>(); p.miningDeviceDataSOs = new List<MiningDeviceDataSO>(); });
        Obj<DebugManager>(); Obj<GameFileManager>(); Obj<LocalizationManager>(); Obj<PassSceneTempDataManager>();
        var gm = Obj<GameManager>("gameCanvas", "titleCanvas");
        gm.currentPlanetDataSO = planet; gm.thisGameState = GameManager.GameState.Fighting; gm.fightning = true;
        Obj<TempDataManager>(); Obj<MoneyManager>(); Obj<DataManager>(); Obj<MonsterManager>(); Obj<MonsterHashGrid>(); Obj<WeaponManager>();
        Obj<RelicManager>(); Obj<TheBase>(); Obj<EffectCanvas>(); Obj<MiningRobotSliderPanel>(); Obj<BuffsPanel>(); Obj<RelicDisplayPanel>();
        Obj<BaseLifeSliderPanel>(); Obj<MaterialsManager>(); Obj<GameObjectPoolManager>(); Obj<SpriteManager>(); Obj<CommanderLevelManager>(); Obj<UpgradeManager>();
        var rm = Obj<RobotManager>("robotPrefab");
        new GameObject("MainCam", typeof(Camera), typeof(MainCam));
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
