// The title side of the game's scene as the host builds it: the title canvas and the panels it holds (title page,
// commander level, functions menu, lab with its research tree, libraries, planet choice, past rounds, languages, voyage diary).
// Research, functions and the other data come from Resources; prefabs the panels spawn are loaded by the game.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static MainScene;

public static class TitleScene
{
    /// <summary>The research each node of the lab's tree hangs from (the others are roots; retrofit nodes the lab adds itself).</summary>
    static readonly Dictionary<string, string> After = new()
    {
        ["03 titanium"] = "01 iron", ["05 wooden"] = "03 titanium", ["Endless mode unlock"] = "05 wooden",
        ["02 relics"] = "01 weapons", ["03 round logs"] = "01 weapons", ["04 black market"] = "02 relics",
    };

    public static TitleCanvas Build()
    {
        var title = Obj<TitleCanvas>(null, "functionsPanel", "labPanel", "weaponPanel", "libraryPanel", "gameRoundPanel", "langButtonsPanel", "roundLogsPanel");
        title.gameObject.AddComponent<Canvas>();
        title.versionText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        Obj<MediaPanel>(title.basePanel.transform);
        Obj<CommanderLevelPanel>(title.transform); // the commander's level and XP bar, on every title page

        var menu = title.functionsPanel.transform;
        foreach (var function in Resources.LoadAll<FunctionDataSO>("FunctionDataSOs"))
        {
            var tile = Obj<FunctionContainer>(menu);
            tile.name = function.name;
            tile.gameObject.AddComponent<Image>();
            tile.functionDataSO = function;
            tile.gameObject.AddComponent<Button>().onClick.AddListener(function.thisFunctionType switch
            {
                FunctionType.labUpgrade => title.LabButtonClick, FunctionType.weaponDisplay => title.WeaponButtonClick,
                FunctionType.relicLibrary => title.LibraryButtonClick, FunctionType.roundLog => title.RoundLogButtonClick,
                _ => title.BlackMarketButtonClick,
            });
            Object.Destroy(tile.questionMarkEffectImage.gameObject); // the tile loads its own overlay
            tile.questionMarkEffectImage = null;
        }
        var planetButton = new GameObject("Planet button", typeof(RectTransform), typeof(Image), typeof(Button), typeof(RemindContainer));
        planetButton.transform.SetParent(menu, false);
        planetButton.GetComponent<Button>().onClick.AddListener(title.LevelButtonClick);

        Lab(title.labPanel);

        StandInAssets.Fill(title.weaponPanel, "containerPrefab");
        Obj<BulletTypeDisplayPanel>(title.weaponPanel.transform, "bulletTypeDisplayContainerPrefab");

        StandInAssets.Fill(title.libraryPanel, "containerPrefab");
        title.libraryPanel.containerPrefab.transform.SetParent(Obj<ScrollRect>(title.libraryPanel.transform).content, false);

        title.levelChoosePanel = Obj<LevelChoosePanel>(title.transform, "containerPrefab", "oreDropChanceContainerPrefab", "levelDifficultyContainerPrefab");
        StandInAssets.Fill(title.gameRoundPanel, "gameRoundContainerPrefab");
        StandInAssets.Fill(title.gameRoundPanel.gameRoundContainerPrefab, "oreCountContainerPrefab");
        StandInAssets.Fill(title.roundLogsPanel, "containerPrefab");

        foreach (var panel in new Component[] { title.functionsPanel, title.weaponPanel, title.libraryPanel, title.levelChoosePanel,
            title.gameRoundPanel, title.langButtonsPanel, title.roundLogsPanel })
            panel.gameObject.SetActive(false);
        return title;
    }

    /// <summary>The lab: base models to choose, the buy panel with its price row, and the research tree's nodes.</summary>
    static void Lab(LabPanel lab)
    {
        StandInAssets.Fill(lab, "baseChooseContainerPrefab", "buyPanel");
        lab.baseChooseContainerPrefab.gameObject.AddComponent<Image>();
        var priceRow = new GameObject("Price row", typeof(RectTransform)).transform;
        priceRow.SetParent(lab.buyPanel.transform, false);
        StandInAssets.Fill(lab.buyPanel, "oreCountContainerPrefab");
        lab.buyPanel.oreCountContainerPrefab.transform.SetParent(priceRow, false);
        lab.upgradeTreeRoot.transform.SetParent(lab.deviceUpgradeRoot.transform, false);
        var branch = new GameObject("Branch", typeof(RectTransform)).transform;
        branch.SetParent(lab.upgradeTreeRoot.transform, false);
        var nodes = Resources.LoadAll<LabUpgradaDataSO>("LabUpgradeDataSOs").Where(r => !r.name.StartsWith("Retrofit ")).ToDictionary(r => r.name, r =>
        {
            var node = Obj<LabUpgradeContainer>(branch);
            node.gameObject.AddComponent<Image>();
            node.name = r.name;
            node.labUpgradeDataSO = r;
            return node;
        });
        foreach (var (research, after) in After) nodes[research].rootContainer = nodes[after];
    }
}
