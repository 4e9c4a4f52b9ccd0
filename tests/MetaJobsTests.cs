// The title screen's meta game on the program's own scene and the shipped data.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Start, Frames and Until come from World. Each test starts from a save edited by a lambda, drives
/// the title screen by calling click handlers directly, then checks both the in-memory save and the
/// file as written.
/// </summary>
public class MetaJobsTests : World
{
    /// <summary>
    /// Save is the live in-memory game file, while Disk re-reads and parses the JSON save on every
    /// access. An assert on Disk therefore proves that the click really wrote the file. Tests that
    /// check several fields store one snapshot in a local so that it is parsed only once.
    /// </summary>
    static GameFile Save => GameFileManager.instance.currentGameFile;
    static GameFile Disk => JsonUtility.FromJson<GameFile>(File.ReadAllText(GameFileManager.instance.JsonSavePath()));
    static TitleCanvas Title => TitleCanvas.instance;
    /// <summary>
    /// Joins the text of every EventTextEffect in the scene with "|". An assert on it checks both
    /// the message and how many notices appeared: two identical refusals read "a|a", and a silent
    /// refusal adds nothing.
    /// </summary>
    static string Shown() => string.Join("|", Object.FindObjectsOfType<EventTextEffect>().Select(e => e.contentText.text));
    /// <summary>
    /// Single throws unless exactly one Button has this GameObject name, so any name a test clicks
    /// must be unique among the scene's buttons.
    /// </summary>
    static void Click(string name) => Object.FindObjectsOfType<Button>().Single(b => b.name == name).onClick.Invoke();

    /// <summary>The title on the saved game, the functions menu opened and one of its panels entered.</summary>
    T Open<T>(Action<GameFile> save, Action<TitleCanvas> button, Func<TitleCanvas, T> panel)
    {
        Start(save);
        Title.StartButtonClick();
        button(Title);
        // The panel is read only after two frames, so the test sees it after whatever the scene
        // does in the frames that follow the click.
        Frames(2);
        return panel(Title);
    }

    // ---------------------------------------------------------------- planet and difficulty
    LevelChoosePanel Planets(Action<GameFile> save) => Open(save, t => t.LevelButtonClick(), t => t.levelChoosePanel);

    [Fact]
    public void ChoosingAPlanetAndADifficultySavesTheChoice()
    {
        var panel = Planets(save =>
        {
            save.unlockedLevelList.Add("endless level 01");
            // Difficulties 0 and 1 are unlocked for planet1, so difficulty container 1 accepts the
            // click below, while 2 would not.
            save.unlockedLevelDifficultyDataList.Add(new LevelDifficultyData { levelName = "planet1", unlockedLevelDifficultyList = { 0, 1 } });
        });
        var endless = panel.containerList.Single(c => c.levelDataSO.name == "endless level 01");

        endless.OnClickDown();
        // The click alone writes the choice to file: the endless level is saved as index 2, while
        // "01 fire" is saved as 1 (see below).
        Assert.Equal(2, Disk.currentChooseLevelIndex);
        Assert.True(panel.GetComponentInChildren<StarChartNavigation>().IsSelected(panel.containerList.IndexOf(endless)));
        panel.containerList.Single(c => c.levelDataSO.name == "01 fire").OnClickDown();
        panel.levelDifficultyContainerList[1].OnClickDown();

        Assert.Equal(1, Disk.currentChooseLevelIndex);
        Assert.Equal("01 fire", GameManager.instance.currentPlanetDataSO.name);
        // Difficulty index 1 is stored on the planet1 entry of the live save, and the panel
        // describes it as 150%.
        Assert.Equal(1, Save.unlockedLevelDifficultyDataList[0].currentChooseDifficultyIndex);
        Assert.Contains("150%", panel.levelDifficultyText.text);
    }

    [Fact]
    public void LockedPlanetsAndDifficultiesIgnoreClicks()
    {
        // Nothing unlocks the endless level, and only difficulty 0 is unlocked, so both clicks
        // below hit locked entries.
        var panel = Planets(save => save.unlockedLevelDifficultyDataList.Add(new LevelDifficultyData { levelName = "planet1", unlockedLevelDifficultyList = { 0 } }));

        panel.containerList.Single(c => c.levelDataSO.name == "endless level 01").OnClickDown();
        panel.levelDifficultyContainerList[2].OnClickDown();

        // The planet stays at index 1 and the difficulty at 0, and the locked difficulty 2 keeps
        // its "?" label instead of a number.
        Assert.Equal(1, GameManager.instance.currentPlanetIndex);
        Assert.Equal(0, Save.unlockedLevelDifficultyDataList[0].currentChooseDifficultyIndex);
        Assert.Equal("?", panel.levelDifficultyContainerList[2].difficultyIndexText.text);
    }

    [Fact]
    public void ASavedPlanetNoLongerUnlockedFallsBackToTheLowestUnlockedOne()
    {
        // The save points at index 2, the endless level, which this save does not unlock. The
        // panel drops to "01 fire" and writes index 1 back to disk.
        var panel = Planets(save => save.currentChooseLevelIndex = 2);

        Assert.Equal("01 fire", panel.currentLevelData.name);
        Assert.Equal(1, Disk.currentChooseLevelIndex);
    }

    // ---------------------------------------------------------------- lab research and base model
    LabPanel Lab(Action<GameFile> save) => Open(save, t => t.LabButtonClick(), t => t.labPanel);
    /// <summary>
    /// Passing true to GetComponentsInChildren includes inactive nodes, so hidden research such as
    /// "03 titanium" can still be found by name.
    /// </summary>
    static LabUpgradeContainer Node(string name) => Title.labPanel.GetComponentsInChildren<LabUpgradeContainer>(true).Single(n => n.name == name);

    [Fact]
    public void ResearchSpendsOreRaisesTheLevelAndSavesUnlocksAndTheBaseChoice()
    {
        // Iron level 1 costs 10 red and weapons costs 5 (the refund test below gives the same
        // prices), so 30 − 10 − 5 = 15 is left. The first buy goes through the buy panel and the
        // second straight through the node.
        var lab = Lab(save => { save.redCount = 30; save.unlockedBaseList.AddRange(new[] { "00 base", "01 base" }); });

        lab.ShowUpgradeBuyPanel(Node("01 iron"));
        lab.buyPanel.TryBuy();
        Node("01 weapons").TryBuy();
        lab.baseChooseContainerList[1].OnClickDown();

        var disk = Disk;
        // "1 / 3" is iron at level 1 out of a maximum of 3, the level at which the cost test sees
        // it sell out.
        Assert.StartsWith("1 / 3", lab.buyPanel.contentText.text);
        Assert.Equal(15, disk.redCount);
        Assert.Equal(new[] { 1, 1 }, disk.upgradeDataList.Select(r => r.upgradeTreeLevel));
        Assert.Contains("01 weapons", disk.unlockedFunctionList);
        Assert.Equal(1, disk.currentChooseBaseIndex);
    }

    [Fact]
    public void ResearchIsRefusedWhileItsPrerequisiteIsUnboughtOrTheOreIsShort()
    {
        // Titanium is refused because its prerequisite is unbought, and iron because 9 red is
        // short of its 10. Shown holds a single notice, so only the ore shortage is announced.
        Lab(save => { save.redCount = 9; save.yellowCount = 50; });

        Node("03 titanium").TryBuy();
        Node("01 iron").TryBuy();

        Assert.Equal((9, 50), (Disk.redCount, Disk.yellowCount));
        Assert.Empty(Save.upgradeDataList);
        Assert.True(Node("03 titanium").hide);
        Assert.Equal("Not enough ore~", Shown());
    }

    [Fact]
    public void ResearchCostGrowsWithTheLevelAndStopsAtTheMaximum()
    {
        // From level 2 the next iron level costs 30, leaving 40 − 30 = 10. At level 3 the second
        // TryBuy spends nothing and the node reports sellOut.
        Lab(save => { save.redCount = 40; save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "01 iron", upgradeTreeLevel = 2 }); });

        Node("01 iron").TryBuy();
        Node("01 iron").TryBuy();

        Assert.Equal(10, Disk.redCount);
        Assert.Equal(3, Disk.upgradeDataList[0].upgradeTreeLevel);
        Assert.True(Node("01 iron").sellOut);
    }

    // ---------------------------------------------------------------- research reset with refund
    [Fact]
    public void ResetRefundsThePaidOreClearsLevelsAndKeepsABackup()
    {
        // Buying iron (10) and weapons (5) leaves 15 red. The reset needs both clicks, on the open
        // button and then on the confirm button.
        Lab(save => save.redCount = 30);
        Node("01 iron").TryBuy(); Node("01 weapons").TryBuy();

        Click("Reset research");
        Click("Confirm reset");

        var disk = Disk;
        // The 15 paid comes back, reaching 30 both in the file and in MoneyManager's live count.
        Assert.Equal(30, disk.redCount);
        Assert.Equal(30, MoneyManager.instance.GetOreCount(OreDataSO.OreType.Red));
        // The research records are kept at level 0 rather than removed, and the function that
        // weapons unlocked is taken away again.
        Assert.Equal(new[] { 0, 0 }, disk.upgradeDataList.Select(r => r.upgradeTreeLevel));
        Assert.DoesNotContain("01 weapons", disk.unlockedFunctionList);
        // The PlayerPrefs backup holds the save as it was before the reset, with 15 red.
        Assert.Equal(15, JsonUtility.FromJson<GameFile>(PlayerPrefs.GetString("labResetBackup")).redCount);
        Assert.False(LabResetPanel.IsOpen);
    }

    [Fact]
    public void LegacyLevelsAreRefundedAtCurrentPrices()
    {
        Lab(save =>
        {
            save.redCount = 1;
            save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "01 iron", upgradeTreeLevel = 3 });
            save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "01 weapons", upgradeTreeLevel = 1 });
        });

        Click("Reset research");
        Click("Confirm reset");

        // The refund is priced at today's costs whatever was once paid: iron levels 1 to 3 cost
        // 10, 20 and 30, so 10 × 6 = 60, plus 5 for weapons and the 1 red already held, giving 66.
        Assert.Equal(1 + 10 * 6 + 5, Disk.redCount);
        Assert.Equal(new[] { 0, 0 }, Disk.upgradeDataList.Select(r => r.upgradeTreeLevel));
    }

    [Fact]
    public void AResetOverResearchThatNoLongerExistsChangesNothing()
    {
        // The only record names research the lab does not have, so the reset refunds nothing,
        // keeps level 1 and writes no backup.
        Lab(save => save.upgradeDataList.Add(new UpgradeTreeData { upgradeTreeName = "99 removed", upgradeTreeLevel = 1 }));

        Click("Reset research");
        Click("Confirm reset");

        Assert.Equal(1, Disk.upgradeDataList[0].upgradeTreeLevel);
        Assert.False(PlayerPrefs.HasKey("labResetBackup"));
    }

    [Fact]
    public void RebuyingResearchAfterAResetEarnsNoSecondCommanderExperience()
    {
        // 20 red covers iron at 10. The first purchase grants 1 commander experience.
        Lab(save => save.redCount = 20);
        Node("01 iron").TryBuy();
        Assert.Equal(1, Disk.commanderExperiencePoint);
        Until(() => CommanderLevelPanel.instance.experienceSlider.value == 1); // the point flies into the title's XP bar

        Click("Reset research");
        Click("Confirm reset");
        Node("01 iron").TryBuy();

        Assert.Equal(1, Disk.upgradeDataList[0].upgradeTreeLevel);
        // Buying iron again after the refund restores level 1, but the experience stays at 1:
        // research earns experience only once.
        Assert.Equal(1, Disk.commanderExperiencePoint);
    }

    // ---------------------------------------------------------------- relic library, bans and trophy upgrade
    static string[] RelicNames => RelicManager.instance.GetRelicDataSOs().Select(r => r.name).ToArray();
    /// <summary>
    /// Every relic asset under Resources/RelicDataSOs is unlocked before the test's own edit runs,
    /// so a test can lock one again, as the next test does with godTrial.
    /// </summary>
    LibraryPanel Library(Action<GameFile> save) =>
        Open(file => { file.unlockedRelicList.AddRange(Resources.LoadAll<RelicDataSO>("RelicDataSOs").Select(r => r.name)); save(file); },
            t => t.LibraryButtonClick(), t => t.libraryPanel);

    [Fact]
    public void TheLibraryFiltersByRarityBansARelicAndUpgradesOneWithTrophies()
    {
        var library = Library(save => { save.cupCount = 5; save.unlockedRelicList.Remove("godTrial"); });
        var locked = library.containerList.Single(c => c.currentRelicDataSO.name == "godTrial");
        // A locked relic shows neither its ban nor its upgrade button, and masks its text as
        // "?????\n?????".
        Assert.Equal((false, false, "?????\n?????"), (locked.banRelicButton.gameObject.activeSelf, locked.upgradeButton.gameObject.activeSelf, locked.contentText.text));
        var filters = library.GetComponentsInChildren<Button>().Where(b => b.name == "Catalog filter").ToArray();

        // Filter 3 must show exactly the advanced-rarity relics, in list order, and at least one
        // of them. Filter 0 shows every card again.
        filters[3].onClick.Invoke();
        var shown = library.containerList.Where(c => c.gameObject.activeSelf).ToList();
        Assert.Equal(library.containerList.Where(c => c.currentRelicDataSO.thisStuffRarity == StuffRarity.advanced), shown);
        Assert.NotEmpty(shown);
        filters[0].onClick.Invoke();
        Assert.All(library.containerList, c => Assert.True(c.gameObject.activeSelf));

        library.containerList[3].BanRelicButtonClick();
        var adhesive = library.containerList.Single(c => c.currentRelicDataSO.relicName == "adhesive");
        // At level 0 the card shows the relic's plain description, and its button reads lv 0 of an
        // unbounded maximum (∞).
        Assert.Equal((adhesive.currentRelicDataSO.GetDesc(), "Upgrade(lv 0/∞)"), (adhesive.contentText.text, adhesive.upgradeButtonText.text));
        adhesive.UpgradeButtonClick();
        Object.FindObjectOfType<UpgradeRelicPanel>().ConfirmButtonClick();

        var disk = Disk;
        Assert.Equal(new[] { library.containerList[3].currentRelicDataSO.name }, disk.banRelicList);
        // The first upgrade costs 1 trophy (5 → 4) and raises adhesive to level 1. The ban count
        // text reflects the one ban.
        Assert.Equal(4, disk.cupCount);
        Assert.Equal(1, disk.relicLevelDataList.Single(r => r.relicName == "adhesive").relicLevel);
        Assert.Contains("1/" + library.banCountMax, library.banRelicCountText.text);
    }

    [Fact]
    public void BansStopAtTheLimitWhileLiftingABanIsAlwaysAllowed()
    {
        var library = Library(save => { });
        var cards = library.containerList;
        // Fills every ban slot, then tries one more ban, which is refused with a notice. Lifting
        // the first ban still works at the limit.
        foreach (var card in cards.Take(library.banCountMax)) card.BanRelicButtonClick();

        cards[library.banCountMax].BanRelicButtonClick();
        Assert.Equal("No ban slots left", Shown());
        cards[0].BanRelicButtonClick();

        // The saved ban list keeps the remaining bans in the order they were made, cards 1 to
        // banCountMax − 1.
        Assert.Equal(cards.Skip(1).Take(library.banCountMax - 1).Select(c => c.currentRelicDataSO.name), Disk.banRelicList);
    }

    [Fact]
    public void TrophyUpgradesAreRefusedWhenShortOfTrophies()
    {
        var library = Library(save => { save.cupCount = 2; save.relicLevelDataList.Add(new RelicLevelData { relicName = "adhesive", relicLevel = 2 }); });

        library.containerList.Single(c => c.currentRelicDataSO.relicName == "adhesive").UpgradeButtonClick();
        var panel = Object.FindObjectOfType<UpgradeRelicPanel>();
        panel.ConfirmButtonClick();

        // At level 2 the price is 3 trophies, against 1 at level 0. With only 2 trophies nothing
        // is spent and the level stays at 2.
        Assert.Equal(3, panel.price);
        Assert.Equal(2, Disk.cupCount);
        Assert.Equal(2, Save.relicLevelDataList.Single(r => r.relicName == "adhesive").relicLevel);
    }

    // ---------------------------------------------------------------- weapon library
    [Fact]
    public void TheWeaponLibraryListsWeaponsAndFiltersThemByBulletType()
    {
        // With the laser removed from the unlocked list, the gun is the only weapon shown as
        // unlocked. Locked weapons are still listed.
        var panel = Open(save => save.unlockedWeaponList.Remove("b 00 laser"), t => t.WeaponButtonClick(), t => t.weaponPanel);

        Assert.Equal(40, panel.containerList.Count); // every shipped weapon
        Assert.Equal(new[] { "a 00 gun" }, panel.containerList.Where(c => c.unlocked).Select(c => c.weaponDataSO.name));
        var filters = panel.GetComponentsInChildren<Button>().Where(b => b.name == "Catalog filter").ToList();
        var shown = new List<int>();
        for (int type = 0; type < 5; type++) // the filters after "all", one a bullet type
        {
            filters[type + 1].onClick.Invoke();
            var listed = panel.containerList.Where(c => c.gameObject.activeSelf).Select(c => c.weaponDataSO).ToList();
            // The loop index is cast straight to Bullet.BulletType, so filter k + 1 must match
            // bullet type k.
            Assert.All(listed, w => Assert.Equal((Bullet.BulletType)type, w.thisBulletType));
            shown.Add(listed.Count);
        }
        // 8 + 9 + 7 + 9 + 7 = 40, so every listed weapon falls under exactly one of the five type
        // filters.
        Assert.Equal(new[] { 8, 9, 7, 9, 7 }, shown);
    }

    // ---------------------------------------------------------------- past-round rewards
    [Fact]
    public void ClaimingAPastRoundAddsItsOreAndMarksItClaimed()
    {
        var panel = Open(save => save.redCount = 2, t => t.GameRoundButtonClick(), t => t.gameRoundPanel);
        var row = panel.gameRoundContainerList.Single(r => r.gameRoundDataSO.name == "round 2");
        // Adds up every red entry in the round's reward list. The later check that this sum is
        // above 0 keeps the ore assert from passing trivially.
        int red = row.oreWithCountList.Where(o => o.oreDataSO.thisOreType == OreDataSO.OreType.Red).Sum(o => o.oreCount);

        row.GetOreButtonClick();

        Assert.True(red > 0);
        Assert.Equal(2 + red, Disk.redCount);
        Assert.Equal(new[] { "round 2" }, Disk.gameRoundPassedList);
        // Claiming records the round as passed and disables its button, so the reward cannot be
        // claimed twice.
        Assert.False(row.getOreButton.enabled);
    }

    // ---------------------------------------------------------------- black market
    BlackMarketTradeContainer Market(Action<GameFile> save) =>
        Open(save, t => t.BlackMarketButtonClick(), t => t.blackMarketPanel).containerList.Single(c => c.oreTradeDataSO.name == "01 red for yellow");

    [Fact]
    public void TradingAllExchangesEveryWholeTradeAndSavesIt()
    {
        var trade = Market(save => save.redCount = 12);

        trade.TradeAllButtonClick();

        // 12 red becomes 2 red and 2 yellow, so each trade takes 5 red for 1 yellow. Trade-all
        // makes only whole trades and leaves the 2 remaining red.
        Assert.Equal((2, 2), (Disk.redCount, Disk.yellowCount));
        Assert.Equal("Got 2 Yellow ore", Shown());
    }

    [Fact]
    public void TradesThatCannotBePaidInFullChangeNothing()
    {
        // 4 red is below one trade's 5, so trading ten times (50 red) and trading all are both
        // refused. Neither refusal changes the live counts or the file, and each shows the same
        // notice.
        var trade = Market(save => save.redCount = 4);

        trade.TradeTenTimesButtonClick();
        trade.TradeAllButtonClick();

        Assert.Equal((4, 0), (MoneyManager.instance.GetOreCount(OreDataSO.OreType.Red), MoneyManager.instance.GetOreCount(OreDataSO.OreType.Yellow)));
        Assert.Equal(4, Disk.redCount);
        Assert.False(trade.moneyEnough);
        Assert.Equal("Not enough ore, no trade|Not enough ore, no trade", Shown());
    }

    // ---------------------------------------------------------------- voyage diary
    [Fact]
    public void TheDiaryListsPastRunLogsTwoToASpread()
    {
        var diary = Open(save =>
        {
            // Logs 1 to 3 all on planet 1, reaching wave 10 × i and holding i red ore, so every
            // page can be told apart by its index and wave.
            for (int i = 1; i <= 3; i++)
                save.logDataList.Add(new GameRoundLogData { logIndex = i, planetIndex = 1, waveIndex = 10 * i, oreWithCountList = { new OreStringWithCount { oreNameString = "red", oreCount = i } } });
        }, t => t.RoundLogButtonClick(), t => t.roundLogsPanel);
        // Gathers every heading and body text in child order, and side 0 or 1 picks the first or
        // the second heading–body pair, joined by a newline.
        string Page(int side) => diary.GetComponentsInChildren<Text>().Where(t => t.name == "Entry heading" || t.name == "Entry body").Select(t => t.text).Skip(side * 2).Take(2).Aggregate((a, b) => a + "\n" + b);

        // Three logs fill two spreads. The diary opens on the last one, with log 3 (wave 30) on
        // the left and the end-of-diary page on the right.
        Assert.EndsWith("  3", Page(0).Split('\n')[0]);
        Assert.Contains("30", Page(0));
        Assert.Contains("End of the diary", Page(1));
        Assert.Equal("2 / 2", diary.pageIndexText.text);

        Click("Previous pages");
        // Waits 30 frames after the page-turn click before the texts are read.
        Frames(30);

        // The first spread holds log 1, whose planet 1 reads as "Fire planet", and log 2 (wave
        // 20).
        Assert.Contains("Fire planet", Page(0));
        Assert.Contains("20", Page(1));
        Assert.Equal("1 / 2", diary.pageIndexText.text);
    }

    // ---------------------------------------------------------------- commander level
    [Fact]
    public void ALevelUpUnlocksRewardRelicsAndSavesLevelAndExperience()
    {
        Start();
        // The relics granted at level 1 are expected to be the fifth to eighth in RelicManager's
        // list.
        var rewards = RelicNames.Skip(4).Take(4).ToArray();

        // 7 experience is written to file at once, while the level-up itself appears only once the
        // reward panel does.
        CommanderLevelManager.instance.AddSettlementExperience(7);
        Assert.Equal(7, Disk.commanderExperiencePoint);
        Until(() => CommanderLevelUpRewardPanel.instance); // after the bar's absorb and the level-up notice
        var reward = CommanderLevelUpRewardPanel.instance;
        Assert.Equal(1, Disk.commanderLevel);
        // Intersect keeps the order of rewards, so this also checks that all four reward relics
        // are saved as unlocked.
        Assert.Equal(rewards, Disk.unlockedRelicList.Intersect(rewards));

        Frames(300);
        Assert.Equal(rewards, reward.unlockRelicContainerList.Select(c => c.currentRelicDataSO.name));
        reward.ConfirmButtonClick();
        Frames(300);

        Assert.False(CommanderLevelUpRewardPanel.instance);
        // After confirming, the panel is gone and the file shows level 1 with 1 experience left.
        // Together with the next test (8 gives 2 left), this means level 1 took 6.
        Assert.Equal((1, 1), (Disk.commanderLevel, Disk.commanderExperiencePoint));
    }

    [Fact]
    public void ExperienceBankedPastALevelIsReplayedOnLoad()
    {
        Start(save => save.commanderExperiencePoint = 8);
        Until(() => CommanderLevelUpRewardPanel.instance);

        // When the reward panel appears, the manager's live experience is 0, while the file
        // already holds level 1 with 8 − 6 = 2 experience left.
        Assert.Equal(0, CommanderLevelManager.instance.commanderExperiencePoint);
        Assert.Equal(1, Disk.commanderLevel);
        Assert.Equal(2, Disk.commanderExperiencePoint);
    }
}
