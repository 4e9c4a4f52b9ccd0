// The title screen's jobs on the program's own scene: boot, save file, language, options, update log, links, menu
// reminders and the cloud save envelope.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class TitleJobsTests : World
{
    /// <summary>
    /// The tests treat save3.json under persistentDataPath as the save file. The World constructor
    /// points that folder at a new temp directory for each test, so no save exists on disk unless
    /// Start writes one.
    /// </summary>
    static string SavePath => Path.Combine(Application.persistentDataPath, "save3.json");
    /// <summary>
    /// This is read on every access, so after StandInLoop.Clear and a new boot it gives the
    /// reloaded save instead of the earlier object.
    /// </summary>
    static GameFile Current => GameFileManager.instance.currentGameFile;
    /// <summary>
    /// The file is parsed from disk on every access, so assertions check what was actually written
    /// rather than what is held in memory.
    /// </summary>
    static GameFile Disk => JsonUtility.FromJson<GameFile>(File.ReadAllText(SavePath));
    static TitleCanvas Title => TitleCanvas.instance;
    /// <summary>
    /// The options are read back from the "optionsFile" PlayerPrefs key, so an assertion on them
    /// shows that a setting was stored and not only applied.
    /// </summary>
    static OptionsFile SavedOptions => JsonUtility.FromJson<OptionsFile>(PlayerPrefs.GetString("optionsFile"));

    /// <summary>The host's start with no save file: the start-up hooks, the scene, a few frames.</summary>
    static void Boot()
    {
        // The start-up hooks run before the scene builds, in the same order World.Start uses.
        // Unlike Start, no save file is written first, so this is a new player's first run.
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        StandInLoop.LoadScene(MainScene.Build);
        // Three frames give the scene's start-up work time to write the save and enter the title
        // state before the callers assert on them.
        Frames(3);
    }

    /// <summary>The options panel the title's options button opens (its first frame run).</summary>
    static OptionsPanel Options()
    {
        Title.OptionsButtonClick();
        // One frame after the click lets the panel run its first frame, so its children and
        // dropdown values exist when the caller reads them.
        Frames(1);
        return Title.optionsPanel;
    }

    /// <summary>
    /// This captures whatever act writes to Console.Out, and the tests read the "OpenURL:" lines in
    /// that text as the pages opened. The finally restores the previous writer even when act
    /// throws.
    /// </summary>
    static string OpenedUrls(Action act)
    {
        var was = Console.Out; var log = new StringWriter();
        Console.SetOut(log);
        try { act(); } finally { Console.SetOut(was); }
        return log.ToString();
    }

    [Fact]
    public void BootCreatesTheSaveShowsTitleAndTheNextBootReadsIt()
    {
        Boot();
        Assert.True(File.Exists(SavePath));
        Assert.Equal(GameManager.GameState.Title, GameManager.instance.thisGameState);
        // A boot with no save is a new player's start, so the story canvas is expected alongside
        // the title state.
        Assert.NotNull(Object.FindObjectOfType<StoryCanvas>());
        Current.redCount = 77;
        GameFileManager.instance.SaveGameFile();

        // Clear drops the running scene, so the second Boot reads the file saved above, as a
        // restart would.
        StandInLoop.Clear();
        Boot();
        Assert.Equal(77, Current.redCount);
        Assert.True(Title.basePanel.activeSelf);
    }

    [Fact]
    public void SaveWritesFileAndBackupAndTheNextLoadReadsThem()
    {
        Start(save => save.redCount = 5);
        GameFileManager.instance.currentOptionsFile.noAudio = true;
        GameFileManager.instance.SaveGameFile();
        Assert.True(File.Exists(SavePath + ".bak"));
        // No SaveGameFile call follows this one, so the commanderLevel checked after the reload
        // comes from whatever the level-up itself stores.
        GameFileManager.instance.LevelUpWithString("commanderLevel");

        StandInLoop.Clear();
        Boot();
        Assert.Equal((5, 1), (Current.redCount, Current.commanderLevel));
        Assert.True(GameFileManager.instance.currentOptionsFile.noAudio);
    }

    [Fact]
    public void LoadFallsBackFromCorruptFileToBackupThenToPlayerPrefs()
    {
        Start(save => save.redCount = 1);
        var files = GameFileManager.instance;
        files.SaveGameFile();
        // After this second save the main file holds 2, while the backup keeps the previous save
        // with 1.
        files.currentGameFile.redCount = 2; files.SaveGameFile();

        // The unparseable main file makes LoadGameFile fall back to the .bak copy, which still
        // holds the older value 1.
        File.WriteAllText(SavePath, "{ broken");
        files.LoadGameFile();
        Assert.Equal(1, files.currentGameFile.redCount);

        // With both files gone, the only copy left is the one in PlayerPrefs, which holds the
        // latest save's value of 2.
        File.Delete(SavePath); File.Delete(SavePath + ".bak");
        files.LoadGameFile();
        Assert.Equal(2, files.currentGameFile.redCount);

        files.SaveGameFile();
        Directory.CreateDirectory(SavePath + ".tmp"); // the next disk write fails
        files.currentGameFile.redCount = 3;
        // The save is expected to throw, yet the next load still sees 3. So a copy that
        // LoadGameFile reads must take the new value even though the disk write fails.
        Assert.ThrowsAny<Exception>(files.SaveGameFile);
        files.LoadGameFile();
        Assert.Equal(3, files.currentGameFile.redCount);
    }

    [Fact]
    public void LocalSaveModeKeepsTheSaveInPlayerPrefsOnly()
    {
        // The mode is set through PlayerPrefs before Boot so that start-up picks it up. The
        // finally clears the static flag so later tests don't inherit the mode.
        PlayerPrefs.SetInt("useLocalSaveFile", 1);
        try
        {
            Boot();
            Current.redCount = 4;
            GameFileManager.instance.SaveGameFile();
            // In this mode no save3.json appears, and the save is kept under
            // GameFileManager.localFileSaveString in PlayerPrefs.
            Assert.False(File.Exists(SavePath));
            Assert.Equal(4, JsonUtility.FromJson<GameFile>(PlayerPrefs.GetString(GameFileManager.localFileSaveString)).redCount);
        }
        finally { DebugManager.useLocalSaveFile = false; }
    }

    [Fact]
    public void LanguageButtonChangesTextsAndSavesTheChoice()
    {
        Start();
        Title.StartButtonClick();
        Title.LevelButtonClick();
        // Two frames let the level chooser fill its difficulty list before its texts are read.
        Frames(2);
        var planets = Title.levelChoosePanel;
        Assert.Equal("Normal", planets.levelDifficultyContainerList[0].difficultyIndexText.text);
        var buttons = Options().GetComponentInChildren<LangButtons>();
        // The language switch updates panels that are already open: the difficulty labels, the
        // difficulty text, the version label and the title image all change on the same objects,
        // and the choice is stored under "LANG".
        buttons.SetZH();
        Assert.Equal("普通", planets.levelDifficultyContainerList[0].difficultyIndexText.text);
        Assert.StartsWith("怪物生命100%", planets.levelDifficultyText.text);
        Assert.EndsWith("更新日志", Title.versionText.text);
        Assert.True(Title.titleZH.gameObject.activeSelf);
        Assert.Equal("zh", PlayerPrefs.GetString("LANG"));
        // The selected language's button turns white and the other one gray.
        Assert.Equal(Color.white, buttons.zhButton.color);
        Assert.Equal(Color.gray, buttons.enButton.color);
    }

    [Fact]
    public void SavedLanguageWinsAndAnUnknownOneFallsBackToTheSystemLanguage()
    {
        // The UI culture is global, so it is kept here and restored in the finally.
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            // A supported saved code wins over the system culture, which is set to German here.
            PlayerPrefs.SetString("LANG", "ja");
            Start();
            Assert.Equal(Lang.ja, LocalizationManager.Instance.CurrentLang);
            StandInLoop.Clear();
            // An unrecognised saved code falls back to the UI culture set above, which gives
            // Lang.de.
            PlayerPrefs.SetString("LANG", "xx");
            Start();
            Assert.Equal(Lang.de, LocalizationManager.Instance.CurrentLang);
        }
        finally { CultureInfo.CurrentUICulture = culture; }
    }

    [Fact]
    public void SoundAndVisualOptionsAreSaved()
    {
        Start();
        Title.StartButtonClick();
        // This helper presses the lab tile and then counts the AudioSources under AudioManager
        // that have a clip, so a press that plays a sound raises the count.
        int Sounds() { Tile("00 upgrade lab").OnPointerDown(new PointerEventData(null)); return AudioManager.instance.GetComponentsInChildren<AudioSource>().Count(s => s.clip); }
        Assert.Equal(1, Sounds()); // a click's clip
        var panel = Options();
        panel.noAudioToggle.isOn = true;
        panel.NoAudioToggle(true);
        Assert.Equal(1, Sounds()); // none more with sound off
        panel.noBgmToggle.isOn = true;
        panel.NoBgmToggle(true);
        panel.bgmVolumeSlider.value = 0.4f;
        panel.SetBgmVolome(0.4f);
        // Both values are read back from PlayerPrefs, so each handler stores the options when it
        // runs.
        Assert.True(SavedOptions.noBgm);
        Assert.Equal(0.4f, SavedOptions.bgmVolume);

        // Inactive toggles are included. The test relies on their order: index 2 hides weapon
        // trajectories, and turning on index 0 makes index 4 non-interactable.
        Toggle[] switches = panel.graphicsPanel.GetComponentsInChildren<Toggle>(true).Where(t => t.name == "Hide visual option").ToArray();
        // Only isOn is set here, with no handler called, so these toggles save through their
        // value-change events.
        switches[2].isOn = true;
        Assert.True(SavedOptions.hideWeaponTrajectories);
        Assert.True(switches[4].interactable);
        switches[0].isOn = true;
        Assert.False(switches[4].interactable);
    }

    [Fact]
    public void ScreenOptionsApplyAListedResolutionOnly()
    {
        Start();
        var panel = Options();
        try
        {
            Assert.Equal(1, panel.resolutionDropDown.value);
            // After index 0 and then index 9, the width is 1280, so only a listed index changes
            // the resolution.
            panel.SetScreenResolutionIndex(0);
            panel.SetScreenResolutionIndex(9);
            Assert.Equal(1280, Screen.width);
            panel.ChangeFullScreenToggle(true);
            Assert.True(Screen.fullScreen);
        }
        finally { Screen.SetResolution(1920, 1080, false); }
    }

    [Fact]
    public void TenSystemTabClicksUnlockTheDebugPageWhoseTogglesAreSaved()
    {
        Start();
        var panel = Options();
        panel.ChangePage(4);
        // Before the unlock, page 4 shows the Language page rather than the debug page.
        Assert.Equal(OptionsPanel.OptionEnum.Language, panel.thisOptionEnum);
        // Ten clicks on page 3 unlock the debug page. Page 4 then opens it after one frame, and
        // the unlock is stored in the options.
        for (int i = 0; i < 10; i++) panel.ChangePage(3);
        panel.ChangePage(4);
        Frames(1);
        Assert.True(panel.debugPanel.activeSelf);
        Assert.True(SavedOptions.showDebugPage);

        // Debug toggles are found by debugContent. Turning one on sets the matching DebugManager
        // flag and stores 1 under the same key in PlayerPrefs.
        panel.GetComponentInChildren<OptionsDebugPanel>().debugToggleContainerList.First(c => c.debugContent == "allUnlocked").currentToggle.isOn = true;
        Assert.True(DebugManager.instance.allUnlocked);
        Assert.Equal(1, PlayerPrefs.GetInt("allUnlocked"));
    }

    [Fact]
    public void ClearingTheSaveWritesAFreshFileAndReloadsTheScene()
    {
        Start(save => save.redCount = 9);
        var game = GameManager.instance;
        Options().ResetFileButtonClick();
        // Confirming writes a fresh save with redCount 0 to disk, and one with showStory false to
        // the "gameFile3" PlayerPrefs key.
        Object.FindObjectOfType<ClearGameFilePanel>().ConfirmButtonClick();
        Assert.Equal(0, Disk.redCount);
        Assert.False(JsonUtility.FromJson<GameFile>(PlayerPrefs.GetString("gameFile3")).showStory);
        // Thirty frames let the scene reload. The old GameManager is then destroyed, which Unity's
        // null check reports as false, and a story canvas exists again.
        Frames(30);
        Assert.False(game);
        Assert.NotNull(Object.FindObjectOfType<StoryCanvas>());
    }

    [Fact]
    public void VersionLabelOpensTheUpdateLog()
    {
        Start();
        Assert.StartsWith(Application.version + " · ", Title.versionText.text);
        Title.versionText.GetComponent<Button>().onClick.Invoke();
        Assert.True(UpdateLogPanel.ModalOpen);
        // The true argument lets the lookup find the panel while it is inactive.
        Assert.Contains(Title.GetComponentInChildren<UpdateLogPanel>(true).GetComponentsInChildren<Text>(), t => t.text == "- Research reset refunds the ore paid.");
    }

    [Fact]
    public void StartupLogOpensOncePerSessionForReturningPlayersOnlyAndEscapeClosesIt()
    {
        Boot();
        // A boot with no save is a new player's, so no log opens on its own.
        Frames(30);
        Assert.False(UpdateLogPanel.ModalOpen);
        StandInLoop.Clear();
        // Start writes a returning player's save, so this time the log opens without a click.
        Start();
        Frames(30);
        Assert.True(UpdateLogPanel.ModalOpen);
        Input.Press(KeyCode.Escape);
        Frames(30);
        Assert.False(UpdateLogPanel.ModalOpen);
        // Called again in the same session, it leaves the modal closed.
        UpdateLogPanel.TryShowOnStartup(Title, false);
        Frames(30);
        Assert.False(UpdateLogPanel.ModalOpen);
    }

    [Fact]
    public void LinkButtonsOpenTheirPages()
    {
        Start();
        string urls = OpenedUrls(() =>
        {
            Title.AddWishlistButtonClick();
            MediaPanel.instance.DiscordButtonClick();
            Title.levelChoosePanel.ReportBugButton();
        });
        Assert.Contains("OpenURL: https://store.steampowered.com/app/4271680/", urls);
        Assert.Contains("OpenURL: https://discord.gg/", urls);
        Assert.Contains("OpenURL: https://steamcommunity.com/app/4271680/discussions/", urls);
        // Clicking the wishlist button hides it.
        Assert.False(Title.addWishlistButton.gameObject.activeSelf);
    }

    [Fact]
    public void ChineseShowsTheQqGroupInsteadOfDiscordAndTheReportButton()
    {
        Start();
        var media = MediaPanel.instance;
        var options = Options();
        options.ChangePage(3);
        // The frame lets the report panel become active. GetComponentInChildren skips inactive
        // objects by default.
        Frames(1);
        var report = options.GetComponentInChildren<ReportBugPanel>();
        // In Chinese both panels show the group image and hide the other link and the report
        // button. Switching back to English restores them.
        Title.langButtonsPanel.SetZH();
        Assert.True(media.qqImage.gameObject.activeSelf && report.qqGroup.activeSelf);
        Assert.False(media.discordImage.gameObject.activeSelf || report.reportButtonImage.activeSelf);
        Title.langButtonsPanel.SetEN();
        Assert.True(media.discordImage.gameObject.activeSelf && report.reportButtonImage.activeSelf);
    }

    /// <summary>
    /// Tiles are matched by exact GameObject name, including inactive ones. Single throws if no
    /// tile or more than one tile matches.
    /// </summary>
    static FunctionContainer Tile(string name) => Title.functionsPanel.GetComponentsInChildren<FunctionContainer>(true).Single(f => f.name == name);
    /// <summary>
    /// Transform.Find with a plain name searches only direct children, and activeSelf reads the
    /// child's own flag. A missing child counts as unmarked.
    /// </summary>
    static bool Marked(Component c) => c.transform.Find("Remind mark") is Transform m && m.gameObject.activeSelf;

    [Fact]
    public void UnlockedTileShowsTheUnreadMark()
    {
        Start(save => save.redCount = 5);
        Title.StartButtonClick();
        Tile("00 upgrade lab").GetComponent<Button>().onClick.Invoke();
        Frames(1);
        // Five red is expected to be enough to buy this lab entry.
        Title.labPanel.GetComponentsInChildren<LabUpgradeContainer>().Single(n => n.name == "01 weapons").TryBuy();
        Title.BackButtonClick();
        Assert.True(Tile("01 weapons").unlocked);
        Assert.True(Marked(Tile("01 weapons")));
    }

    [Fact]
    public void LockedTilesHideTheMarkAndVisitingThePanelClearsItsNews()
    {
        // A relic reminder and a level reminder are seeded. The relics tile is locked, so it shows
        // the question-mark effect instead of the mark, while the planet button shows the level's
        // mark.
        Start(save => { save.remindUnlockedRelics.Add("relic"); save.remindUnlockedLevels.Add("02 ice"); });
        Title.StartButtonClick();
        Title.RefreshMenuReminders();
        var locked = Tile("02 relics");
        var planet = Title.functionsPanel.transform.Find("Planet button");
        Assert.False(locked.unlocked || Marked(locked));
        Assert.True(locked.questionMarkEffectImage.gameObject.activeSelf);
        Assert.True(Marked(planet));

        // Visiting the planet panel clears its level reminders, and the cleared list is written to
        // the disk save.
        planet.GetComponent<Button>().onClick.Invoke();
        Title.RefreshMenuReminders();
        Assert.False(Marked(planet));
        Assert.Empty(Disk.remindUnlockedLevels);
    }

    [Fact]
    public void CloudEnvelopeRoundTripsProgressWithoutLocalData()
    {
        Start(save => { save.reachLevel = 3; save.commanderLevel = 2; save.recoveryProfileId = "mine"; save.unlockedRelicList.Add("r"); save.logDataList.Add(new GameRoundLogData()); });
        // The round trip encodes for account "acc", turns the text into UTF-8 bytes and decodes
        // with the same account.
        var back = BasicCloudSaveData.Decode(Encoding.UTF8.GetBytes(BasicCloudSaveData.Encode(Current, "acc")), "acc");
        Assert.Equal(3, back.reachLevel);
        Assert.Equal(Current.unlockedRelicList, back.unlockedRelicList);
        // Log entries are not carried over, and recoveryProfileId is replaced by a new non-empty
        // value.
        Assert.Empty(back.logDataList);
        Assert.False(string.IsNullOrEmpty(back.recoveryProfileId) || back.recoveryProfileId == "mine");
        Assert.Equal("Progress 3 | Commander 2 | Weapons 2 | Relics " + back.unlockedRelicList.Count, BasicCloudSaveData.Summary(back));
    }

    [Fact]
    public void TamperedForeignOrIncompleteEnvelopesAreRejected()
    {
        Start(save => save.reachLevel = 3);
        // The envelope is parsed once. Bytes clones it through a JSON round trip, so each case
        // changes its own copy.
        var env = JsonUtility.FromJson<BasicCloudSaveData.Envelope>(BasicCloudSaveData.Encode(Current, "acc"));
        byte[] Bytes(Action<BasicCloudSaveData.Envelope> change)
        {
            var e = JsonUtility.FromJson<BasicCloudSaveData.Envelope>(JsonUtility.ToJson(env));
            change(e);
            return Encoding.UTF8.GetBytes(JsonUtility.ToJson(e));
        }
        void Rejected(byte[] bytes, string account = "acc") =>
            Assert.Throws<InvalidOperationException>(() => BasicCloudSaveData.Decode(bytes, account));

        // The payload is changed but the old checksum is kept.
        Rejected(Bytes(e => e.payload = e.payload.Replace("\"reachLevel\":3", "\"reachLevel\":9")));
        // The envelope is untouched but decoded for a different account.
        Rejected(Bytes(e => { }), "other");
        // The checksum is recomputed, so this case is rejected for the null list and not for a
        // checksum mismatch.
        Rejected(Bytes(e => { e.payload = e.payload.Replace("\"banRelicList\":[]", "\"banRelicList\":null"); e.checksum = BasicCloudSaveData.Hash(e.payload); }));
        // A negative reachLevel is rejected even with a valid checksum.
        Rejected(Bytes(e => { e.payload = e.payload.Replace("\"reachLevel\":3", "\"reachLevel\":-1"); e.checksum = BasicCloudSaveData.Hash(e.payload); }));
        Rejected(new byte[0]);
    }
}
