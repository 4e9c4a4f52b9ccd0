// The game's scene as the host builds it: one object for each root component that the start path reads,
// and the references those components read (each an empty object of the field's type under its owner).
using System;
using UnityEngine;

public static class MainScene
{
    static T Root<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    /// <summary>Sets each named field of owner to a new child object holding the field's type.</summary>
    static void Refs(Component owner, params string[] fields)
    {
        foreach (var name in fields)
        {
            var field = owner.GetType().GetField(name);
            var type = field.FieldType;
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(owner.transform, false);
            field.SetValue(owner, type == typeof(GameObject) ? child : (object)child.AddComponent(type));
        }
    }

    /// <summary>Every empty GameObject field of owner.</summary>
    static string[] ObjectFields(Component owner) => Array.ConvertAll(Array.FindAll(owner.GetType().GetFields(),
        f => f.FieldType == typeof(GameObject)), f => f.Name);

    public static void Build()
    {
        Root<DebugManager>("DebugManager");
        Root<GameFileManager>("GameFileManager");
        Root<LocalizationManager>("LocalizationManager");
        Root<PassSceneTempDataManager>("PassSceneTempDataManager");
        var bg = Root<BgManager>("BgManager");
        Refs(bg, ObjectFields(bg));
        Root<AudioManager>("AudioManager");
        Refs(Root<BgmManager>("BgmManager"), "bgmPlayer");
        Refs(Root<SceneChangeCanvas>("SceneChangeCanvas"), "mask");
        Refs(Root<EffectCanvas>("EffectCanvas"), "monsterSlidersRoot", "effectPanel", "coinFlyEffectRoot");
        Root<MiningRobotSliderPanel>("MiningRobotSliderPanel");
        Root<MoneyManager>("MoneyManager");
        var game = Root<GameManager>("GameManager");
        game.thisGameState = GameManager.GameState.Title;
        game.titleCanvas = Root<TitleCanvas>("TitleCanvas");
        game.gameCanvas = Root<GameCanvas>("GameCanvas");
        game.planetRoot = new GameObject("PlanetRoot");
        Refs(game.titleCanvas, "basePanel", "labPanel", "titleEN", "titleZH", "demoText", "versionText", "functionsPanel",
            "addWishlistButton", "levelChoosePanel");
        game.titleCanvas.levelChoosePanel.gameObject.SetActive(false);
        game.titleCanvas.functionsPanel.gameObject.SetActive(false);
    }
}
