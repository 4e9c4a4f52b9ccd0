// The game's scene as the host builds it (the engine would load it from the build): the managers, the title canvas
// (TitleScene), the run's HUD and the planet with its base, mining devices and ore sources. Each object's empty
// references are filled as the scene holds them (StandInAssets.Fill); prefabs and data come from Resources.
using System;
using System.Linq;
using UnityEngine;

public static class MainScene
{
    /// <summary>A scene object holding T under parent; its empty engine-typed references (and the named own-typed ones) filled.</summary>
    public static T Obj<T>(Transform parent = null, params string[] own) where T : Component
    {
        // The object carries a RectTransform so UI components can lay out under it, and it takes
        // the component type's name, so Obj<GameManager>() yields an object named "GameManager".
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        if (parent) go.transform.SetParent(parent, false);
        // GetComponent comes first because T may be the RectTransform the constructor already
        // added; otherwise T is added. Fill then gives each empty engine-typed field, and each
        // field named in own, a child object of that type.
        return (T)StandInAssets.Fill(go.GetComponent<T>() ?? go.AddComponent<T>(), own);
    }

    /// <summary>
    /// The managers are created first, because the lines below look some of them up with
    /// FindObjectOfType.
    /// </summary>
    public static void Build()
    {
        // Each manager gets its own root object named after its type and is filled like Obj does,
        // but with no own-typed fields named.
        foreach (var t in new[] { typeof(DebugManager), typeof(GameFileManager), typeof(LocalizationManager), typeof(PassSceneTempDataManager),
            typeof(BgManager), typeof(BgmManager), typeof(SceneChangeCanvas), typeof(AudioManager), typeof(MaterialsManager), typeof(SpriteManager),
            typeof(SteamManagerFixed), typeof(CommanderLevelManager), typeof(TempDataManager), typeof(MoneyManager), typeof(DataManager),
            typeof(MonsterManager), typeof(WeaponManager), typeof(RelicManager), typeof(UpgradeManager), typeof(MonsterHashGrid),
            typeof(GameObjectPoolManager) })
            StandInAssets.Fill(new GameObject(t.Name, typeof(RectTransform)).AddComponent(t));
        // The scene-change canvas gets a flat curve, 1 at both ends, and a single sprite from the
        // Resources path "Art/blank".
        var clouds = UnityEngine.Object.FindObjectOfType<SceneChangeCanvas>();
        (clouds.curve, clouds.cloudSprites) = (new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)), new[] { Resources.Load<Sprite>("Art/blank") });
        // Each effect canvas gets a Canvas added beside its own component.
        foreach (var c in new Component[] { Obj<EffectCanvas>(), Obj<BottomEffectCanvas>() }) c.gameObject.AddComponent<Canvas>();
        Obj<ColorManager>().monsterLifeSliderColorList = Enumerable.Repeat(Color.red, 17).ToList();
        UnityEngine.Object.FindObjectOfType<SpriteManager>().circleBgSprite = Resources.Load<Sprite>("Art/blank");
        // The tag "MainCamera" is what Camera.main searches for.
        new GameObject("MainCam", typeof(Camera), typeof(MainCam)).tag = "MainCamera";

        var game = Obj<GameManager>();
        // The game state is set to Title before either canvas is built.
        game.thisGameState = GameManager.GameState.Title;
        game.titleCanvas = TitleScene.Build();
        game.gameCanvas = Obj<GameCanvas>();
        game.gameCanvas.gameObject.AddComponent<Canvas>();
        var hud = game.gameCanvas.transform;
        game.gameCanvas.waveTimerPanel = Obj<WaveTimerPanel>(hud);
        // The money panel sits at the scene root with its own Canvas, and its
        // oreCountContainerPrefab is filled as an own-typed child.
        Obj<MoneyPanel>(null, "oreCountContainerPrefab").gameObject.AddComponent<Canvas>(); // shown on the title too (lab, trades)
        Obj<BuffsPanel>(hud);
        Obj<MiningRobotSliderPanel>(); // awake from the start: the title's save reset resumes its sliders
        Obj<WeaponDisplayPanel>(hud, "containerPrefab");
        Obj<UpgradePanel>(hud, "pageMarkPrefab", "containerPrefab");
        // The relic panel's filled container prefab is switched to the in-battle container kind.
        Obj<RelicDisplayPanel>(hud, "containerPrefab").containerPrefab.thisContainerType = RelicDisplayContainer.ContainerType.InBattleRelicDisplayPanel;
        Obj<DebugPanel>(hud);
        Obj<BaseLifeSliderPanel>().gameObject.AddComponent<Canvas>();

        game.planetRoot = new GameObject("PlanetRoot");
        var planet = game.planetRoot.transform;
        var theBase = Obj<TheBase>(planet);
        theBase.baseSpriteRenderer.sprite = Resources.Load<Sprite>("Art/blank");
        // The chained assignment puts the base and the weapon manager at the same point, (0, -3.5,
        // 0).
        theBase.transform.position = UnityEngine.Object.FindObjectOfType<WeaponManager>().transform.position = new Vector3(0, -3.5f, 0);
        // The three named controllers are filled as own-typed children, so the lines below can use
        // them without null checks.
        var devices = Obj<MiningDeviceManager>(planet, "robotManager", "goldRushController", "missileDroneMiningController");
        devices.robotManager.robotPrefab = Obj<MiningRobot>(devices.robotManager.transform);
        var rush = devices.goldRushController;
        // These cube prefabs are GameObject fields that Fill created as children; each gets a
        // MovingCube here.
        rush.sandCubePrefab.AddComponent<MovingCube>();
        rush.goldDropCubePrefab.AddComponent<MovingCube>().thisCubeType = MovingCube.CubeType.DropingGold;
        rush.goldDropCubePrefab.SetActive(false);
        rush.goldMovingCubePrefab = Obj<MovingCube>(rush.transform).gameObject;
        rush.goldMovingCubePrefab.GetComponent<MovingCube>().thisCubeType = MovingCube.CubeType.GoldBox;
        rush.goldMovingCubePrefab.SetActive(false);
        // Two path points: the first at the origin, the second one unit to the right.
        rush.movingPathPoints.AddRange(new[] { new GameObject("path0"), new GameObject("path1") });
        rush.movingPathPoints[1].transform.position = Vector3.right;
        var drones = devices.missileDroneMiningController;
        (drones.dronePrefab, drones.missilePrefab, drones.piecePrefab) = (Obj<MiningDrone>(drones.transform), Obj<MissileToMine>(drones.transform), Obj<GoldMinePiece>(drones.transform));
        (drones.missilePrefab.flyingSpeed, drones.piecePrefab.gravity) = (3, 10); // pieces fall back by the mine
        foreach (var part in new Component[] { drones.dronePrefab, drones.missilePrefab, drones.piecePrefab }) part.gameObject.SetActive(false);
        // Every device controller starts inactive.
        foreach (var device in new Component[] { devices.robotManager, rush, devices.missileDroneMiningController }) device.gameObject.SetActive(false);
        // "*" fills every empty own-typed component field of the ore spawner manager, not just
        // listed ones.
        Obj<OreSpawnerManager>(planet, "*");
        Obj<OreRainDropManager>(planet);
        // The mine sits at the base's height, three units to its right.
        Obj<Mine>(planet).transform.position = new Vector3(3, -3.5f, 0);
    }
}
