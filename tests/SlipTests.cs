using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Suspected slips (issue 7): each test runs the slip's code path and asserts the intended result.</summary>
public class SlipTests : World
{
    static void Meta() { Make<DebugManager>(); Make<GameFileManager>(); Make<LocalizationManager>(); }

    static OreDataSO Ore(OreDataSO.OreType type)
    {
        var so = ScriptableObject.CreateInstance<OreDataSO>();
        so.name = type.ToString(); so.thisOreType = type; so.oreIndex = (int)type;
        Resources.Add("OreDataSOs/" + so.name, so);
        return so;
    }

    /// <summary>A run in progress: managers, a planet, and an empty run ledger.</summary>
    static GameManager Run()
    {
        Meta();
        foreach (OreDataSO.OreType t in System.Enum.GetValues(typeof(OreDataSO.OreType))) Ore(t);
        Make<AudioManager>(); Make<SteamManagerFixed>(); Make<TempDataManager>(); Make<PassSceneTempDataManager>();
        var game = Make<GameManager>();
        game.currentPlanetDataSO = ScriptableObject.CreateInstance<LevelDataSO>();
        game.thisGamePlayingState = GameManager.GamePlayingState.GameWin;
        Make<MoneyManager>().LevelStart();
        return game;
    }

    [Fact]
    public void LabGoldForDamageTimeIsLoadedWithTheOtherLabValues()
    {
        Meta();
        var lab = ScriptableObject.CreateInstance<LabUpgradaDataSO>();
        lab.name = "goldTime"; lab.thisUpgradeDataType = LabUpgradaDataSO.UpgradeDataType.goldForDamageTime;
        Resources.Add("LabUpgradeDataSOs/goldTime", lab);
        GameFileManager.instance.UpgradeTree("goldTime");
        GameFileManager.instance.UpgradeTree("goldTime");
        Assert.Equal(2f, GameFileManager.instance.goldForDamageTime);
    }

    [Fact]
    public void CollectOreKeepsEveryOreType()
    {
        Run();
        GameFileManager.instance.CollectOre(new List<OreWithCount> {
            new OreWithCount { oreDataSO = Ore(OreDataSO.OreType.Red), oreCount = 2 },
            new OreWithCount { oreDataSO = Ore(OreDataSO.OreType.Star), oreCount = 3 },
            new OreWithCount { oreDataSO = Ore(OreDataSO.OreType.Medal), oreCount = 4 } });
        var file = GameFileManager.instance.currentGameFile;
        Assert.Equal((2, 3, 4), (file.redCount, file.starCount, file.medalCount));
        Assert.Equal(3, MoneyManager.instance.GetOreCount(OreDataSO.OreType.Star));
    }

    [Fact]
    public void DebugAddGoldAndAddDiamondPutTheirCountIntoTheRunLedger()
    {
        Run();
        Make<DebugPanel>().AddGold();
        MoneyManager.instance.AddDiamond(7);
        Assert.Equal(1000, MoneyManager.instance.goldCount);
        Assert.Equal(7, MoneyManager.instance.GetOreCountTemp(OreDataSO.OreType.Diamond));
        Assert.Equal((1000, 7), (TempDataManager.instance.levelGoldCount, TempDataManager.instance.levelDiamondCount));
    }

    [Fact]
    public void SingleValueRelicKeepsItsValueWhenLevelled()
    {
        var relic = ScriptableObject.CreateInstance<RelicDataSO>();
        relic.valueList = new List<float> { 5f };
        Assert.Equal(5f, relic.GetValueWithLevel(2));
    }

    [Fact]
    public void EndlessLifeMultiplierPastAShortWaveTable()
    {
        var level = ScriptableObject.CreateInstance<LevelDataSO>();
        level.endlessLevel = true;
        level.monsterLifeMultiplierAfterWaveIndexList = new List<MonsterLifeMultiplierAfterWaveIndex> {
            new() { waveIndex = 0, lifeMultiplier = 1 }, new() { waveIndex = 26, lifeMultiplier = 2 } };
        // Wave 27 shares the phase of wave 42 (factor 1.00), wave 26 that of wave 41 (0.90); both are in the 2.1 stage.
        Assert.Equal(2f * 1.00f / 0.90f * 2.1f, level.GetLifeMultiplierWithWaveIndex(27), 3);
    }

    [Fact]
    public void LabPriceShownAgainAfterBeingHidden()
    {
        var price = Make<LabUpgradeContainerPriceContainer>();
        price.priceText = Make<Text>();
        price.HideText();
        price.ShowText("12", Color.green);
        Assert.True(price.priceText.gameObject.activeSelf);
    }

    [Fact]
    public void UnlockedLevelContainerDropsTheLockedGrey()
    {
        Meta();
        var level = ScriptableObject.CreateInstance<LevelDataSO>();
        level.name = "planet2";
        var c = new GameObject("c").AddComponent<LevelDataContainer>();
        c.levelIndexText = Make<Text>(); c.iconImage = Make<Image>(); c.recordText = Make<Text>();
        c.containerImage = Make<Image>(); c.notAvailableInDemoText = Make<Text>();
        c.SetLevelDataSO(level);
        Assert.Equal(Color.gray, c.levelIndexText.color);
        GameFileManager.instance.UnlockNewLevel(level);
        c.ShowContainer();
        Assert.Equal(Color.white, c.levelIndexText.color);
    }
}
