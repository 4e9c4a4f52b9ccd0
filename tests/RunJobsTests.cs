using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class RunJobsTests : World
{
    readonly ITestOutputHelper log;
    public RunJobsTests(ITestOutputHelper o) { log = o; Debug.Logged += (t, k) => { if (k != LogType.Log) log.WriteLine(k + ": " + t); }; }

    static T Obj<T>(Transform parent = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        if (parent) go.transform.SetParent(parent, false);
        var c = go.AddComponent<T>();
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) as UnityEngine.Object || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(go.transform, false);
            f.SetValue(c, t == typeof(GameObject) ? child : (object)(child.GetComponent(t) ?? child.AddComponent(t)));
        }
        return c;
    }

    LevelDataSO planet;
    void Scene()
    {
        planet = ScriptableObject.CreateInstance<LevelDataSO>();
        planet.name = "planet0";
        planet.miningDeviceDataSOs = new List<MiningDeviceDataSO>();
        planet.unlockLevelDataSOList = new List<LevelDataSO>();
        planet.oreWithChanceList = new List<OreWithChance>();
        planet.currentPlanetWavesDataSO = ScriptableObject.CreateInstance<PlanetWavesDataSO>();
        planet.currentPlanetWavesDataSO.waveDatas = new List<string> { "walker_0_2", "walker_1_3" };
        Resources.Add("levelDataSOs/planet0", planet);
        StandInLoop.LoadScene(() =>
        {
            Obj<DebugManager>(); Obj<GameFileManager>(); Obj<LocalizationManager>(); Obj<PassSceneTempDataManager>();
            Obj<BgManager>(); Obj<BgmManager>(); Obj<SceneChangeCanvas>();
            var gm = Obj<GameManager>();
            gm.titleCanvas = Obj<TitleCanvas>();
            gm.gameCanvas = Obj<GameCanvas>();
            gm.gameCanvas.waveTimerPanel = Obj<WaveTimerPanel>(gm.gameCanvas.transform);
            gm.planetRoot = new GameObject("PlanetRoot");
            Obj<TempDataManager>(); Obj<MoneyManager>(); Obj<DataManager>(); Obj<MonsterManager>(); Obj<WeaponManager>();
            Obj<RelicManager>(); Obj<TheBase>(); Obj<EffectCanvas>(); Obj<MiningRobotSliderPanel>(); Obj<BuffsPanel>();
            Obj<UpgradeManager>(); var md = Obj<MiningDeviceManager>(); md.robotManager = Obj<RobotManager>(md.transform);
            Obj<OreSpawnerManager>(); Obj<MainCam>();
        });
    }

    [Fact]
    public void Probe()
    {
        Scene();
        Frames(2);
        GameManager.instance.LevelStart();
        Frames(10);
        log.WriteLine(GameManager.instance.ProgressDiagnostic());
    }
}
