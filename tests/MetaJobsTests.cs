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
    static readonly Dictionary<OreDataSO.OreType, OreDataSO> ores = new Dictionary<OreDataSO.OreType, OreDataSO>();
    Canvas canvas;

    /// <summary>Fills owner as its prefab would: empty engine-typed references (and the named own-typed ones) get child
    /// objects holding that type, serialized data and lists start empty.</summary>
    static T Refs<T>(T owner, params string[] own) where T : Component
    {
        foreach (var f in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(owner) is object v && !(v is UnityEngine.Object o && !o)) continue;
            if (!typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null &&
                (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || Attribute.IsDefined(t, typeof(SerializableAttribute))))
                f.SetValue(owner, Activator.CreateInstance(t));
            else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && (t.Namespace?.StartsWith("UnityEngine") == true || own.Contains(f.Name)))
            {
                var child = new GameObject(f.Name, typeof(RectTransform));
                child.transform.SetParent(owner.transform, false);
                f.SetValue(owner, t == typeof(GameObject) ? child : (object)(child.GetComponent(t) ?? Refs(child.AddComponent(t))));
            }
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
        Resources.Add(folder + "/" + name, so);
        return so;
    }

    /// <summary>The title screen's managers, canvas and the shared effect prefab; extra builds more in the same scene load.</summary>
    void Scene(Action extra = null)
    {
        ores.Clear();
        foreach (OreDataSO.OreType type in Enum.GetValues(typeof(OreDataSO.OreType)))
        {
            var ore = ores[type] = Asset<OreDataSO>("OreDataSOs", ((int)type + 1).ToString("00") + " " + type.ToString().ToLower());
            ore.thisOreType = type; ore.oreName = type.ToString().ToLower(); ore.oreIndex = (int)type;
        }
        Prefab<EventTextEffect>("Prefab/ui/effect/eventTextEffect");
        StandInLoop.LoadScene(() =>
        {
            Make<DebugManager>(); Make<GameFileManager>(); Make<LocalizationManager>(); Make<AudioManager>(); Make<SpriteManager>();
            Make<MoneyManager>(); Make<CommanderLevelManager>(); Make<PassSceneTempDataManager>();
            var game = Make<GameManager>();
            game.thisGameState = GameManager.GameState.Title;
            game.gameCanvas = Make<GameCanvas>();
            canvas = Make<Canvas>();
            game.titleCanvas = Panel<TitleCanvas>("labPanel");
            Panel<MoneyPanel>("oreCountContainerPrefab");
            Refs(Make<EffectCanvas>(), "effectPanel");
            foreach (var c in UnityEngine.Object.FindObjectsOfType<Component>()) Refs(c);
            extra?.Invoke();
        });
        Save.showStory = true;
    }

    static string Shown() => string.Join("|", UnityEngine.Object.FindObjectsOfType<EventTextEffect>().Select(e => e.contentText.text));

    // ---------------------------------------------------------------- job 4: planet and difficulty
    static LevelDataSO Planet(int index, string name)
    {
        var planet = Asset<LevelDataSO>("levelDataSOs/formalLevels", name);
        planet.levelIndex = index; planet.levelNameKey = name; planet.oreWithChanceList = new List<OreWithChance>();
        planet.currentPlanetWavesDataSO = ScriptableObject.CreateInstance<PlanetWavesDataSO>();
        return planet;
    }

    LevelChoosePanel PlanetPanel()
    {
        var panel = Panel<LevelChoosePanel>("containerPrefab", "oreDropChanceContainerPrefab", "levelDifficultyContainerPrefab");
        Frames(1);
        return panel;
    }

    [Fact]
    public void Job4_ChoosingAPlanetAndADifficultySavesTheChoice()
    {
        Planet(1, "01 fire"); var ice = Planet(2, "02 ice");
        Scene();
        Save.unlockedLevelList.Add("02 ice");
        Save.unlockedLevelDifficultyDataList.Add(new LevelDifficultyData { levelName = "02 ice", unlockedLevelDifficultyList = { 0, 1 } });
        var panel = PlanetPanel();

        panel.containerList.Single(c => c.levelDataSO == ice).OnClickDown();
        panel.levelDifficultyContainerList[1].OnClickDown();

        Assert.Equal(2, Disk.currentChooseLevelIndex);
        Assert.Same(ice, GameManager.instance.currentPlanetDataSO);
        Assert.Equal(1, Save.unlockedLevelDifficultyDataList[0].currentChooseDifficultyIndex);
        Assert.Contains("150%", panel.levelDifficultyText.text);
    }
}
