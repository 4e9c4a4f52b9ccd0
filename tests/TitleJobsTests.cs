// Jobs 1, 2, 3, 13, 14, 15, 18 and 19 of shared/jobs.md: boot, save file, language, options, update log, links,
// menu reminders and the cloud save envelope.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class TitleJobsTests : World
{
    static string SavePath => Path.Combine(Application.persistentDataPath, "save3.json");
    static GameFile Current => GameFileManager.instance.currentGameFile;

    /// <summary>The host's start: the scene's root objects, their Awake/OnEnable, then a few frames.</summary>
    static void Boot()
    {
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        StandInLoop.LoadScene(MainScene.Build);
        Frames(3);
    }

    /// <summary>A returning player's boot (the intro story seen): the title screen is shown.</summary>
    static void BootReturning()
    {
        File.WriteAllText(SavePath, JsonUtility.ToJson(new GameFile { showStory = true }));
        Boot();
    }

    /// <summary>An object as a prefab holds it: T (and extra components), a child object for each empty engine
    /// reference field (UI parts), woken once set up.</summary>
    static T Prefab<T>(Transform parent = null, Action<T> set = null, params Type[] extra) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        foreach (var e in extra) go.AddComponent(e);
        var c = go.AddComponent<T>();
        foreach (var f in typeof(T).GetFields())
        {
            var t = f.FieldType;
            if (f.IsStatic || !(t.Namespace ?? "").StartsWith("UnityEngine") || (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract))) continue;
            if (f.GetValue(c) is Object o && o) continue;
            var child = new GameObject(f.Name, typeof(RectTransform));
            child.transform.SetParent(go.transform, false);
            f.SetValue(c, t == typeof(GameObject) ? child : child.AddComponent(t));
        }
        set?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>The options panel once opened (its first frame run).</summary>
    static OptionsPanel Options()
    {
        var panel = Prefab<OptionsPanel>(null, p => new GameObject("Label", typeof(Text)).transform.SetParent(p.fullScreenToggle.transform, false));
        Frames(1);
        return panel;
    }

    static OptionsFile SavedOptions => JsonUtility.FromJson<OptionsFile>(PlayerPrefs.GetString("optionsFile"));

    static string OpenedUrls(Action act)
    {
        var was = Console.Out; var log = new StringWriter();
        Console.SetOut(log);
        try { act(); } finally { Console.SetOut(was); }
        return log.ToString();
    }

    static void Table(string csv) => Resources.Add("Localization/outpost4", new TextAsset(csv));

    // Job 1
    [Fact]
    public void BootCreatesTheSaveShowsTitleAndTheNextBootReadsIt()
    {
        Boot();
        Assert.True(File.Exists(SavePath));
        Assert.Equal(GameManager.GameState.Title, GameManager.instance.thisGameState);
        Current.redCount = 77;
        GameFileManager.instance.SaveGameFile();

        StandInLoop.Clear();
        Boot();
        Assert.Equal(77, Current.redCount);
        Assert.Equal(GameManager.GameState.Title, GameManager.instance.thisGameState);
    }

    // Job 2
    [Fact]
    public void SaveWritesFileAndBackupAndTheNextLoadReadsThem()
    {
        Make<DebugManager>();
        var files = Make<GameFileManager>();
        Assert.True(File.Exists(SavePath));
        files.currentGameFile.redCount = 5;
        files.currentOptionsFile.noAudio = true;
        files.SaveGameFile();
        Assert.True(File.Exists(SavePath + ".bak"));

        StandInLoop.Clear();
        Make<DebugManager>();
        var again = Make<GameFileManager>();
        Assert.Equal(5, again.currentGameFile.redCount);
        Assert.True(again.currentOptionsFile.noAudio);
    }

    [Fact]
    public void LoadFallsBackFromCorruptFileToBackupThenToPlayerPrefs()
    {
        Make<DebugManager>();
        var files = Make<GameFileManager>();
        files.currentGameFile.redCount = 1; files.SaveGameFile();
        files.currentGameFile.redCount = 2; files.SaveGameFile();

        File.WriteAllText(SavePath, "{ broken");
        files.LoadGameFile();
        Assert.Equal(1, files.currentGameFile.redCount);

        File.Delete(SavePath); File.Delete(SavePath + ".bak");
        files.LoadGameFile();
        Assert.Equal(2, files.currentGameFile.redCount);
    }

    [Fact]
    public void LocalSaveModeKeepsTheSaveInPlayerPrefsOnly()
    {
        PlayerPrefs.SetInt("useLocalSaveFile", 1);
        try
        {
            Make<DebugManager>();
            var files = Make<GameFileManager>();
            files.currentGameFile.redCount = 4;
            files.SaveGameFile();
            Assert.False(File.Exists(SavePath));
            Assert.Equal(4, JsonUtility.FromJson<GameFile>(PlayerPrefs.GetString(GameFileManager.localFileSaveString)).redCount);
        }
        finally { DebugManager.useLocalSaveFile = false; }
    }

    // Job 3
    [Fact]
    public void LanguageButtonChangesTextsAndSavesTheChoice()
    {
        Table("key,en,zh\nhello,Hello,你好");
        Make<LocalizationManager>();
        var label = Prefab<LocalizeText>(null, t => t.SetKey("hello"), typeof(Text));
        var buttons = Prefab<LangButtons>();
        buttons.SetEN();
        buttons.SetZH();
        Assert.Equal("你好", label.GetComponent<Text>().text);
        Assert.Equal("zh", PlayerPrefs.GetString("LANG"));
        Assert.Equal(Color.white, buttons.zhButton.color);
        Assert.Equal(Color.gray, buttons.enButton.color);
    }

    [Fact]
    public void SavedLanguageWinsAndAnUnknownOneFallsBackToTheSystemLanguage()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            SteamManager.Initialized = false;
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            PlayerPrefs.SetString("LANG", "ja");
            var first = Make<LocalizationManager>();
            Assert.Equal(Lang.ja, first.CurrentLang);
            Object.DestroyImmediate(first.gameObject);
            PlayerPrefs.SetString("LANG", "xx");
            Assert.Equal(Lang.de, Make<LocalizationManager>().CurrentLang);
        }
        finally { CultureInfo.CurrentUICulture = culture; }
    }

    [Fact]
    public void LookupFallsBackToDefaultLanguageThenToTheKey()
    {
        Table("key,en,zh\nonlyZh,,只有中文\n\"a,b\",\"x, y\",\nfmt,{0} gold,{0}金\nbad,{1} oops,");
        var loc = Make<LocalizationManager>();
        loc.SetLanguage(Lang.en, false);
        Assert.Equal("只有中文", loc.Get("onlyZh"));
        Assert.Equal("#missing", loc.Get("missing"));
        Assert.Equal("x, y", loc.Get("a,b"));
        Assert.Equal("5 gold", loc.Get("fmt", 5));
        Assert.Equal("{1} oops", loc.Get("bad", 5));
    }

    // Job 13
    [Fact]
    public void SoundOptionsAreSaved()
    {
        Boot();
        Prefab<BgmManager>();
        var panel = Options();
        panel.noBgmToggle.SetIsOnWithoutNotify(true);
        panel.NoBgmToggle(true);
        panel.bgmVolumeSlider.SetValueWithoutNotify(0.4f);
        panel.SetBgmVolome(0.4f);
        Assert.True(SavedOptions.noBgm);
        Assert.Equal(0.4f, SavedOptions.bgmVolume);
    }

    [Fact]
    public void VisualSwitchesHideWeaponsAndLockTheGoldOnlySwitch()
    {
        Boot();
        var weapon = Make<SpriteRenderer>();
        VisualPreferences.TrackWeapon(weapon);
        var panel = Options();
        Toggle[] switches = panel.graphicsPanel.GetComponentsInChildren<Toggle>(true).Where(t => t.name == "Hide visual option").ToArray();
        switches[2].isOn = true;
        Assert.True(weapon.forceRenderingOff);
        Assert.True(SavedOptions.hideWeaponTrajectories);
        Assert.True(switches[4].interactable);
        switches[0].isOn = true;
        Assert.False(switches[4].interactable);
    }

    [Fact]
    public void ScreenOptionsApplyAListedResolutionOnly()
    {
        Boot();
        var panel = Options();
        try
        {
            Assert.Equal(1, panel.resolutionDropDown.value);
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
        Boot();
        var panel = Options();
        panel.ChangePage(4);
        Assert.Equal(OptionsPanel.OptionEnum.Language, panel.thisOptionEnum);
        for (int i = 0; i < 10; i++) panel.ChangePage(3);
        panel.ChangePage(4);
        Assert.True(panel.debugPanel.activeSelf);
        Assert.True(SavedOptions.showDebugPage);

        var debug = Prefab<OptionsDebugPanel>(panel.debugPanel.transform,
            d => { d.debugToggleContainerPrefab = Prefab<DebugToggleContainer>(d.transform); d.debugToggleContainerList = new(); });
        Frames(1);
        debug.debugToggleContainerList.First(c => c.debugContent == "allUnlocked").currentToggle.isOn = true;
        Assert.True(DebugManager.instance.allUnlocked);
        Assert.Equal(1, PlayerPrefs.GetInt("allUnlocked"));
    }

    [Fact]
    public void ClearingTheSaveWritesAFreshFileAndReloadsTheScene()
    {
        Boot();
        Prefab<SceneChangeCanvas>();
        Prefab<EffectCanvas>();
        Make<MiningRobotSliderPanel>();
        var game = GameManager.instance;
        Current.redCount = 9;
        Current.showStory = true;
        GameFileManager.instance.SaveGameFile();
        Make<ClearGameFilePanel>().ConfirmButtonClick();
        Assert.Equal(0, JsonUtility.FromJson<GameFile>(File.ReadAllText(SavePath)).redCount);
        Assert.False(JsonUtility.FromJson<GameFile>(PlayerPrefs.GetString("gameFile3")).showStory);
        Frames(30);
        Assert.False(game);
    }

    // Job 14
    [Fact]
    public void VersionLabelOpensTheUpdateLog()
    {
        BootReturning();
        var title = TitleCanvas.instance;
        Assert.StartsWith(Application.version + " · ", title.versionText.text);
        title.versionText.GetComponent<Button>().onClick.Invoke();
        Assert.True(UpdateLogPanel.ModalOpen);
        Assert.NotNull(title.GetComponentInChildren<UpdateLogPanel>(true));
    }

    [Fact]
    public void StartupLogOpensOncePerSessionForReturningPlayersOnlyAndEscapeClosesIt()
    {
        Boot();
        Frames(30);
        Assert.False(UpdateLogPanel.ModalOpen);
        StandInLoop.Clear();
        BootReturning();
        Frames(30);
        Assert.True(UpdateLogPanel.ModalOpen);
        Input.Press(KeyCode.Escape);
        Frames(30);
        Assert.False(UpdateLogPanel.ModalOpen);
        UpdateLogPanel.TryShowOnStartup(TitleCanvas.instance, false);
        Frames(30);
        Assert.False(UpdateLogPanel.ModalOpen);
    }

    // Job 15
    [Fact]
    public void LinkButtonsOpenTheirPages()
    {
        Boot();
        string urls = OpenedUrls(() =>
        {
            TitleCanvas.instance.AddWishlistButtonClick();
            Prefab<MediaPanel>().DiscordButtonClick();
            Make<PanelBase>().ReportBugButton();
        });
        Assert.Contains("OpenURL: https://store.steampowered.com/app/4271680/", urls);
        Assert.Contains("OpenURL: https://discord.gg/", urls);
        Assert.Contains("OpenURL: https://steamcommunity.com/app/4271680/discussions/", urls);
    }

    [Fact]
    public void ChineseShowsTheQqGroupInsteadOfDiscordAndTheReportButton()
    {
        Boot();
        LocalizationManager.Instance.SetLanguage(Lang.en, false);
        var media = Prefab<MediaPanel>();
        var report = Prefab<ReportBugPanel>();
        Frames(1);
        LocalizationManager.Instance.SetLanguage(Lang.zh, false);
        Assert.True(media.qqImage.gameObject.activeSelf && report.qqGroup.activeSelf);
        Assert.False(media.discordImage.gameObject.activeSelf || report.reportButtonImage.activeSelf);
        LocalizationManager.Instance.SetLanguage(Lang.en, false);
        Assert.True(media.discordImage.gameObject.activeSelf && report.reportButtonImage.activeSelf);
    }

    [Fact]
    public void OnlyADemoBuildShowsTheWishlistButton()
    {
        BootReturning();
        Assert.False(TitleCanvas.instance.addWishlistButton.gameObject.activeSelf);
        StandInLoop.Clear();
        StandInLoop.LoadScene(() => { MainScene.Build(); Object.FindObjectOfType<DebugManager>().demo = true; });
        Frames(1);
        Assert.True(TitleCanvas.instance.addWishlistButton.gameObject.activeSelf);
    }

    // Job 18
    static FunctionContainer Tile(FunctionType type, string name) =>
        Prefab<FunctionContainer>(TitleCanvas.instance.functionsPanel.transform, f =>
        {
            f.functionDataSO = ScriptableObject.CreateInstance<FunctionDataSO>();
            f.functionDataSO.name = name;
            f.functionDataSO.thisFunctionType = type;
        }, typeof(Image), typeof(Button));

    static bool Marked(Component c) => c.transform.Find("Remind mark") is Transform m && m.gameObject.activeSelf;

    [Fact]
    public void UnlockedTileShowsTheUnreadMark()
    {
        BootReturning();
        TitleCanvas.instance.StartButtonClick();
        Current.unlockedFunctionList.Add("01 weapons");
        Current.remindUnlockedWeapons.Add("a 01 cannon");
        var tile = Tile(FunctionType.weaponDisplay, "01 weapons");
        TitleCanvas.instance.RefreshMenuReminders();
        Assert.True(tile.unlocked);
        Assert.True(Marked(tile));
    }

    [Fact]
    public void LockedTilesHideTheMarkAndVisitingThePanelClearsItsNews()
    {
        BootReturning();
        Current.remindUnlockedRelics.Add("relic");
        var locked = Tile(FunctionType.relicLibrary, "02 relics");
        TitleCanvas.instance.levelChoosePanel.gameObject.SetActive(false);
        var planet = new GameObject("Planet button", typeof(RectTransform), typeof(RemindContainer));
        planet.transform.SetParent(TitleCanvas.instance.functionsPanel.transform, false);
        Current.remindUnlockedLevels.Add("02 ice");
        TitleCanvas.instance.RefreshMenuReminders();
        Assert.False(locked.unlocked || Marked(locked));
        Assert.True(locked.questionMarkEffectImage.gameObject.activeSelf);
        Assert.True(Marked(planet.transform));

        TitleCanvas.instance.LevelButtonClick();
        TitleCanvas.instance.RefreshMenuReminders();
        Assert.False(Marked(planet.transform));
        Assert.Empty(JsonUtility.FromJson<GameFile>(File.ReadAllText(SavePath)).remindUnlockedLevels);
    }

    // Job 19
    static GameFile Progress() => new GameFile { reachLevel = 3, commanderLevel = 2, recoveryProfileId = "mine", unlockedRelicList = { "r" },
        logDataList = { new GameRoundLogData() } };

    [Fact]
    public void CloudEnvelopeRoundTripsProgressWithoutLocalData()
    {
        var back = BasicCloudSaveData.Decode(Encoding.UTF8.GetBytes(BasicCloudSaveData.Encode(Progress(), "acc")), "acc");
        Assert.Equal(3, back.reachLevel);
        Assert.Equal(new[] { "r" }, back.unlockedRelicList);
        Assert.Empty(back.logDataList);
        Assert.False(string.IsNullOrEmpty(back.recoveryProfileId) || back.recoveryProfileId == "mine");
        Assert.Equal("进度 3 · 指挥官 2 · 武器 2 · 遗物 1", BasicCloudSaveData.Summary(back));
    }

    [Fact]
    public void TamperedForeignOrIncompleteEnvelopesAreRejected()
    {
        var env = JsonUtility.FromJson<BasicCloudSaveData.Envelope>(BasicCloudSaveData.Encode(Progress(), "acc"));
        byte[] Bytes(Action<BasicCloudSaveData.Envelope> change)
        {
            var e = JsonUtility.FromJson<BasicCloudSaveData.Envelope>(JsonUtility.ToJson(env));
            change(e);
            return Encoding.UTF8.GetBytes(JsonUtility.ToJson(e));
        }
        void Rejected(byte[] bytes, string account = "acc") =>
            Assert.Throws<InvalidOperationException>(() => BasicCloudSaveData.Decode(bytes, account));

        Rejected(Bytes(e => e.payload = e.payload.Replace("\"reachLevel\":3", "\"reachLevel\":9")));
        Rejected(Bytes(e => { }), "other");
        Rejected(Bytes(e => { e.payload = e.payload.Replace("\"banRelicList\":[]", "\"banRelicList\":null"); e.checksum = BasicCloudSaveData.Hash(e.payload); }));
        Rejected(Bytes(e => { e.payload = e.payload.Replace("\"reachLevel\":3", "\"reachLevel\":-1"); e.checksum = BasicCloudSaveData.Hash(e.payload); }));
        Rejected(new byte[0]);
    }
}
