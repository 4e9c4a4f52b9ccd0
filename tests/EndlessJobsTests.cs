// On the shipped world: the ad gift and the ad bridge, firing range, the endless planet's shooter and bomber, end of
// run, run recovery, the endless extras (checkpoints, recycling, leaderboard, commander settlement, export), auto-play,
// debug tools, Steam stats, analytics and one presentation check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirivio.Ad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class EndlessJobsTests : World
{
    const int Endless = 2; // levelIndex of "levelDataSOs/formalLevels/endless level 01"
    /// <summary>
    /// Read from the singleton on every use, so after a restart or a reopen it gives the new
    /// GameManager rather than one kept from before.
    /// </summary>
    static GameManager Gm => GameManager.instance;
    /// <summary>
    /// Likewise the current in-memory save; tests read Disk instead when a value must have reached
    /// the file.
    /// </summary>
    static GameFile Save => GameFileManager.instance.currentGameFile;
    /// <summary>
    /// Parses save3.json from dataPath on each access, so it shows only what has been written to
    /// the file, not changes still held in memory.
    /// </summary>
    GameFile Disk => JsonUtility.FromJson<GameFile>(File.ReadAllText(Path.Combine(dataPath, "save3.json")));

    static void Click(Button b)
    {
        // Fails with the button's name when it is hidden or not interactable; otherwise
        // Button.OnPointerClick would ignore the click and the test would fail later with a less
        // clear message.
        Assert.True(b.IsActive() && b.IsInteractable(), b.name + " is not clickable");
        b.OnPointerClick(new PointerEventData(null));
    }

    /// <summary>The button under root named name or labelled name.</summary>
    static Button ButtonOf(Component root, string name) => root.GetComponentsInChildren<Button>(true)
        .First(b => b.name == name || b.GetComponentsInChildren<Text>(true).Any(t => t.text == name));

    /// <summary>
    /// Only active Text components count, as no includeInactive argument is passed, and the match
    /// is exact, so a hidden label or extra spaces make it false.
    /// </summary>
    static bool Shows(Component root, string text) => root.GetComponentsInChildren<Text>().Any(t => t.text == text);


    /// <summary>Frames run until done (the landing takes some 300).</summary>
    static void Until(Func<bool> done) => World.Until(done, 1000);

    /// <summary>The game reopened on the save and PlayerPrefs it left on disk.</summary>
    void Reopen()
    {
        StandInLoop.Clear();
        // The disk save is read before Start, so the new session is seeded with what the closed
        // game left, not with anything Start writes.
        var disk = Disk;
        // The JSON round trip copies the disk save's fields onto the save object Start passes in
        // instead of replacing that object.
        Start(s => JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(disk), s));
    }

    /// <summary>The level screen (the endless planet unlocked in the save) with the planet chosen.</summary>
    void Level(int planet = Endless)
    {
        // The unlock is made inside the start callback so the level screen lists the endless
        // planet when it opens.
        Start(s => s.unlockedLevelList.Add("endless level 01"));
        Gm.titleCanvas.LevelButtonClick();
        Frames(2);
        // First throws if no container on the panel has that levelIndex.
        Gm.titleCanvas.levelChoosePanel.containerList.First(c => c.levelDataSO.levelIndex == planet).OnClickDown();
        Frames(1);
    }

    /// <summary>A run on the planet (the endless one unless told) as the Go button starts it, the opening choices made.</summary>
    void Run(int planet = Endless)
    {
        Level(planet);
        Gm.titleCanvas.GoButtonClick();
        // The endless planet goes straight to the weapon choice, so the mining-device panel is
        // awaited only on other planets.
        if (planet != Endless)
        {
            Until(() => MiningDeviceChoosePanel.instance);
            MiningDeviceChoosePanel.instance.containerList[0].OnClickDown();
        }
        // Until relies on Unity's bool conversion of instance, which stays false while the panel
        // does not exist.
        Until(() => WeaponChoosePanel.instance);
        WeaponChoosePanel.instance.containerList[0].OnClickDown();
        // Twenty frames let the choice take effect; Run fails here if the run has not reached
        // Mining.
        Frames(20);
        Assert.Equal(GameManager.GameState.Mining, Gm.thisGameState);
    }

    /// <summary>Wave n begins as the mining timer begins it (the waves before it skipped).</summary>
    static void Wave(int n)
    {
        // With waveIndex set to n - 1, EnterFighting starts wave n; for Wave(3), waveIndex is 2
        // before the call. fightning is cleared first because tests call Wave several times in a
        // row.
        Gm.waveIndex = n - 1; Gm.fightning = false;
        Gm.EnterFighting();
    }

    /// <summary>The wave's monsters are shot down as they come, until the wave is settled.</summary>
    static void Clear()
    {
        // At most 900 frames; the loop stops as soon as fightning goes false, and the assertion
        // below fails if it never does.
        for (int i = 0; i < 900 && Gm.fightning; i++)
        {
            // ToArray takes a snapshot, so monsters leaving the list during hits do not break the
            // loop; each listed monster takes 1e9 damage every frame.
            foreach (var m in MonsterManager.instance.monsterList.ToArray()) m.Hitted(1e9f);
            Frames(1);
        }
        Assert.False(Gm.fightning);
    }

    /// <summary>
    /// The options' testing page unlocked as a player does (ten clicks on the System tab; in a run the options open from the
    /// pause menu), the named switch clicked, the options closed.
    /// </summary>
    static void TestingPage(string toggle = null)
    {
        // The state decides the route: the title has its own options button, while in a run Escape
        // opens the pause menu and Resume closes it again.
        bool title = Gm.thisGameState == GameManager.GameState.Title;
        if (title) Gm.titleCanvas.OptionsButtonClick();
        else { Press(KeyCode.Escape); PausePanel.instance.OptionsButtonClick(); }
        Frames(1);
        var options = Object.FindObjectOfType<OptionsPanel>();
        for (int i = 0; i < 10; i++) options.ChangePage(3);
        options.ChangePage(4);
        Frames(1);
        // With no name the page is only unlocked, which tests use to enable the G and H pickers;
        // Single throws unless exactly one switch has that debugContent.
        if (toggle != null)
            options.GetComponentsInChildren<DebugToggleContainer>().Single(t => t.debugContent == toggle).currentToggle.OnPointerClick(new PointerEventData(null));
        if (title) options.CloseButtonClick();
        else PausePanel.instance.ResumeButtonClick();
    }

    /// <summary>The weapon of the type picked in the debug picker (hotkey G) during a wave, the testing page on.</summary>
    static void DebugAddWeapon(WeaponType type)
    {
        Press(KeyCode.G);
        var picker = Object.FindObjectOfType<DebugAddWeaponPanel>();
        Frames(1);
        // First throws if no container holds a weapon of that type.
        picker.containerList.First(c => c.currentWeaponDataSO.thisWeaponType == type).OnClickDown();
    }

    static void DebugAddRelic(string name)
    {
        Press(KeyCode.H);
        Frames(1);
        // Relics are matched by relicName; First throws if the picker has none of that name.
        Object.FindObjectOfType<DebugAddRelicPanel>().containerList.First(c => c.currentRelicDataSO.relicName == name).OnClickDown();
    }

    static List<string> Logged(string part, Action act)
    {
        var lines = new List<string>();
        // Only lines containing part are kept; the log type is ignored.
        Action<string, LogType> log = (text, type) => { if (text.Contains(part)) lines.Add(text); };
        Debug.Logged += log;
        // The handler is removed in finally, so a failing act does not leave it collecting logs in
        // later tests.
        try { act(); } finally { Debug.Logged -= log; }
        return lines;
    }

    // ---------------------------------------------------------------- ad gift and the ad bridge
    [Fact]
    public void AdGiftShowsAFailedLoadThenAWatchedVideoSavesHundredOfEachOre()
    {
        Start();
        // Loads fail with error 3 until FailLoads is cleared, so the panel opens on the failure.
        MirivioAdNetwork.FailLoads = new MirivioError { Code = 3, Message = "No fill" };
        // The finally clears FailLoads and steps past the cooldown, so a failure here carries
        // neither the failing network nor a running cooldown into later tests.
        try
        {
            StandInLoop.Step(11f); // past any earlier cooldown, so the panel loads afresh
            Click(TitleCanvas.instance.basePanel.transform.Find("Ad gift entry").GetComponent<Button>());
            var panel = Object.FindObjectOfType<AdGiftPanel>();
            Frames(1);
            Assert.True(Shows(panel, "Ad error 3: No fill"));
            // After the failure the retry button counts down and stays disabled.
            Assert.False(ButtonOf(panel, "RETRY IN 10s").interactable);
            Assert.Equal(0, Save.redCount + Save.yellowCount + Save.greenCount);
            MirivioAdNetwork.FailLoads = null;
            // Eleven seconds run past the ten-second countdown shown on the button, so the retry
            // can be clicked.
            StandInLoop.Step(11f);
            Frames(1);
            Click(ButtonOf(panel, "LOAD AD / RETRY"));
            // Read from Disk: the reward must be in the save file by the time the click returns.
            Assert.Equal(new[] { 100, 100, 100 }, new[] { Disk.redCount, Disk.yellowCount, Disk.greenCount });
            Assert.True(Shows(panel, "Claimed! +100 red, yellow and green ore"));
        }
        finally { MirivioAdNetwork.FailLoads = null; StandInLoop.Step(11f); }
    }

    // ---------------------------------------------------------------- firing range
    [Fact]
    public void FiringRangeEntryFollowsItsSwitchAndOpensAWeaponSandboxOnACopyOfTheSave()
    {
        Level();
        var entry = Gm.titleCanvas.levelChoosePanel.transform.Find("Report theme training entry");
        // The entry stays hidden until the enableTrainingRange switch is turned on.
        Assert.False(entry.gameObject.activeSelf);
        TestingPage("enableTrainingRange");
        var real = Save;
        Click(entry.GetComponent<Button>());
        Frames(2);
        var range = TrainingRange.Instance;
        var weapon = range.Catalog[0];
        // The weapon button is found by its label, the localized string for the weapon type's name
        // passed through FirstCharacterLow.
        Click(ButtonOf(range, LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(weapon.thisWeaponType.ToString()))));
        Assert.Contains(WeaponManager.instance.weaponsList, w => w.currentWeaponType == weapon.thisWeaponType);
        Assert.NotEmpty(MonsterManager.instance.monsterList);
        // Inside the range Save is a different object from the player's save, and leaving puts the
        // same object back.
        Assert.NotSame(real, Save);
        Click(ButtonOf(range, "EXIT RANGE"));
        Assert.Same(real, Save);
    }

    // ---------------------------------------------------------------- the endless shooter and bomber attack
    [Fact]
    public void InTheFirstEndlessWaveAShootersBulletAndABombersBlastLowerTheBase()
    {
        Run();
        TestingPage("monsterCantHurt"); // the gun's hits leave both alive until they attack
        // The test expects exactly one shooter, and later one bomber, in wave 1; Single fails
        // otherwise.
        Until(() => MonsterManager.instance.monsterList.OfType<MonsterWalkerShooting>().Any()); // wave 1, as the mining timer begins it
        var shooter = MonsterManager.instance.monsterList.OfType<MonsterWalkerShooting>().Single();
        Until(() => Object.FindObjectOfType<BulletFromMonster>());
        var bullet = Object.FindObjectOfType<BulletFromMonster>();
        float life = TheBase.instance.lifeCurrent;
        // Waits until the bullet object is destroyed, which Unity's bool conversion shows as
        // false.
        Until(() => !bullet);
        // The base must drop by exactly the shooter's attackDamage, to four decimal places, so
        // nothing else may hit it in between.
        Assert.Equal(life - shooter.attackDamage, TheBase.instance.lifeCurrent, 4);
        var bomber = MonsterManager.instance.monsterList.OfType<MonsterWalkerBomb>().Single();
        life = TheBase.instance.lifeCurrent;
        // The bomber is awaited until it is destroyed, taken here as its blast going off.
        Until(() => !bomber);
        Assert.Equal(life - bomber.attackDamage, TheBase.instance.lifeCurrent, 4);
    }

    // ---------------------------------------------------------------- end of run
    [Fact]
    public void QuittingAnEndlessRunRetiresItOnceShowsTheResultAndRestartReloads()
    {
        Run();
        Wave(2);
        Press(KeyCode.Escape);
        // Quitting from the pause menu ends the run as retired, which the title text checks.
        PausePanel.instance.QuitLevelButtonClick();
        Frames(1);
        var over = Object.FindObjectOfType<GameOverPanel>();
        Assert.Equal("Endless run retired", over.transform.Find("titleText").GetComponent<Text>().text);
        Assert.StartsWith("Waves:2/", over.GetComponentInChildren<LevelStatisticsPanel>().dataText.text);
        Gm.GameOver(); // the base falling afterwards ends nothing more
        Frames(130);
        // After 130 frames there is still one result panel, so the second GameOver added none.
        Assert.Single(Object.FindObjectsOfType<GameOverPanel>());
        // Disk holds exactly one run log entry, carrying the wave reached.
        Assert.Equal(2, Assert.Single(Disk.logDataList).waveIndex);
        var old = Gm;
        over.RestartButtonClick();
        Frames(30);
        // old is the GameManager from before the restart; Unity's bool conversion is false once it
        // is destroyed, so the restart built a new one rather than reusing it.
        Assert.False(old);
    }

    [Fact]
    public void WinningANormalPlanetShowsTheWinPanelAndRecordsTheReachedPlanet()
    {
        Run(1);
        int reach = Save.reachLevel;
        Gm.GamwWin();
        // 200 frames let the win panel appear; reachLevel must then be above its value at the
        // start of the run.
        Frames(200);
        Assert.NotNull(Object.FindObjectOfType<GameWinPanel>().GetComponentInChildren<LevelStatisticsPanel>());
        Assert.Equal(GameManager.GamePlayingState.GameWin, Gm.thisGamePlayingState);
        Assert.True(Save.reachLevel > reach);
    }

    // ---------------------------------------------------------------- run recovery and Moonlight rewind
    [Fact]
    public void AnInterruptedRunIsOfferedOnTheTitleAndResumesAtTheWaveItReached()
    {
        Run();
        Wave(3);
        // The weapon types are kept in order, and Assert.Equal later compares the resumed list as
        // a sequence, so order must match too.
        var weapons = WeaponManager.instance.weaponsList.Select(w => w.currentWeaponType).ToList();
        Reopen(); // the game closed mid-wave
        Frames(40);
        Press(KeyCode.Escape); // the update log that opens on a returning player's start is closed
        Frames(20);
        Click(Gm.titleCanvas.transform.Find("Continue unfinished exploration").GetComponent<Button>());
        Click(ButtonOf(Gm.titleCanvas, "CONTINUE"));
        Frames(15);
        // The run resumes in the fighting state at the wave it had reached, not from the start.
        Assert.Equal(3, Gm.waveIndex);
        Assert.Equal(GameManager.GameState.Fighting, Gm.thisGameState);
        Assert.Equal(weapons, WeaponManager.instance.weaponsList.Select(w => w.currentWeaponType));
    }

    [Fact]
    public void RecoveryReadsTheBackupWhenTheRecordIsTamperedAndOffersNothingOnceTheRunEnds()
    {
        Run();
        // Two waves are started so the record holds wave 4 while, as the test expects, the backup
        // still holds wave 3.
        Wave(3);
        Wave(4);
        var path = Path.Combine(dataPath, "RunRecovery", Save.recoveryProfileId + "-release.json");
        var record = JsonUtility.FromJson<RunRecovery.Record>(File.ReadAllText(path));
        // Only the payload's wave is changed, so the record no longer matches its own contents and
        // Load is expected to fall back to the backup.
        record.payload = record.payload.Replace("\"wave\":4", "\"wave\":9");
        File.WriteAllText(path, JsonUtility.ToJson(record));
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration); // a new start reads the files
        RunRecovery.Load();
        Assert.Equal(3, RunRecovery.Available.wave);
        Assert.True(RunRecovery.UsedBackup);
        Gm.GameOver();
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        RunRecovery.Load();
        Assert.Null(RunRecovery.Available);
    }

    [Fact]
    public void MoonlightRewindGoesBackOnceToOneOfTheLastThreeWaves()
    {
        Run();
        // Unlocks the hotkey pickers without turning any switch on.
        TestingPage();
        Wave(1);
        DebugAddRelic("moonlightBox");
        // Waves 2 to 6 start in turn, so the last three waves before the rewind are 3, 4 and 5,
        // the range asserted below.
        for (int w = 2; w <= 6; w++) Wave(w);
        Frames(10);
        Click(GameCanvas.instance.transform.Find("Utility relic 5").GetComponent<Button>());
        Frames(40);
        Assert.InRange(Gm.waveIndex, 3, 5);
        Assert.True(MoonlightRewind.Used);
        // The rewind is once per run: Used turns true and CanUse false.
        Assert.False(MoonlightRewind.CanUse);
    }

    // ---------------------------------------------------------------- endless checkpoints
    [Fact]
    public void AMilestoneWaveSavesACheckpointThatTheLevelScreenEntryResumes()
    {
        Run();
        // Waves 4, 5 and 6 are started, and only wave 5 must leave a checkpoint file, so neither 4
        // nor 6 counts as a milestone.
        for (int w = 4; w <= 6; w++) Wave(w);
        Assert.Equal(new[] { "checkpoint-wave5.json" }, Directory.GetFiles(Path.GetDirectoryName(EndlessCheckpoint.PathFor(5)), "checkpoint-*").Select(Path.GetFileName));
        Gm.GameOver();
        Reopen();
        Assert.False(EndlessCheckpoint.RequestResume(5)); // the entry's switch is off
        TestingPage("enableEndlessCheckpointEntry");
        Gm.titleCanvas.LevelButtonClick();
        Frames(2);
        var entry = Gm.titleCanvas.levelChoosePanel.transform.Find("Endless checkpoint resume").GetComponent<Button>();
        // The entry's label names the checkpoint wave.
        Assert.StartsWith("TEST: RESUME WAVE 5", entry.GetComponentInChildren<Text>().text);
        Click(entry);
        Frames(15);
        Assert.Equal(5, Gm.waveIndex);
        Assert.True(EndlessCheckpoint.TestResumedRun);
        Assert.False(File.Exists(EndlessCheckpoint.PathFor(5) + ".bak")); // the resumed wave is not captured again
    }

    [Fact]
    public void ANormalPlanetTakesNoCheckpointAndPaysNoEndlessCommanderXp() // jobs 39 and 42
    {
        Run(1);
        Wave(5);
        // Wave 5 is a milestone on the endless planet, but a normal planet writes no file for it.
        Assert.False(File.Exists(EndlessCheckpoint.PathFor(5)));
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Red, 999);
        // Even with ore collected, the commander settlement is not eligible off the endless
        // planet.
        Assert.False(EndlessCommanderSettlement.Eligible);
    }

    // ---------------------------------------------------------------- endless recycling
    [Fact]
    public void AfterWaveTenAWeaponCanBeRecycledForDoubleDamageShownOnTheHud()
    {
        Run();
        TestingPage();
        Wave(10);
        // A second weapon, of another type than the starting one, is added so one can be recycled;
        // First throws if every weapon type is the starting one.
        DebugAddWeapon(Resources.LoadAll<WeaponDataSO>("WeaponDataSOs").Select(w => w.thisWeaponType).First(t => t != WeaponManager.instance.weaponsList[0].currentWeaponType));
        Clear();
        Frames(30);
        // The acknowledge button is clicked before the recycling panel is looked up.
        Click(ButtonOf(GameCanvas.instance, "ACKNOWLEDGE"));
        var ui = Object.FindObjectOfType<EndlessRecycleUI>();
        // Any button other than skip recycles a weapon; the first such button is taken.
        Click(ui.GetComponentsInChildren<Button>().First(b => b.name != "SKIP RECYCLING"));
        Click(ButtonOf(GameCanvas.instance, "CONFIRM"));
        Frames(2);
        Assert.Single(WeaponManager.instance.weaponsList);
        // One recycle gives a bonus of 1, which the HUD shows as DMG +100%.
        Assert.Equal(1, TempDataManager.instance.recycleDamageBonus);
        Assert.Equal("RECYCLING  DMG +100%  ORE +0%", GameCanvas.instance.transform.Find("Recycling bonus").GetComponent<Text>().text);
    }

    [Fact]
    public void TheLastWeaponIsKeptAndSkippingGivesNoBonus()
    {
        Run();
        // With only the starting weapon the panel shows the keep-one message, and skipping must
        // leave the bonus at 0.
        EndlessRecycleUI.Open(true);
        var ui = Object.FindObjectOfType<EndlessRecycleUI>();
        Assert.True(Shows(ui, "You need to keep at least one weapon."));
        Click(ButtonOf(ui, "SKIP RECYCLING"));
        Assert.Equal(0, TempDataManager.instance.recycleDamageBonus);
        Assert.False(EndlessRecycleUI.IsOpen);
    }

    // ---------------------------------------------------------------- endless leaderboard
    /// <summary>Waves uploaded to the Steam board while a run on the endless planet clears wave 3 and ends.</summary>
    int Uploads(Action before = null)
    {
        int uploads = 0;
        Action count = () => uploads++;
        // Initialized makes the leaderboard treat Steam as running; finally turns it off and
        // removes the counter, so later tests start offline and uncounted.
        SteamManager.Initialized = true;
        EndlessLeaderboard.ScoreUploaded += count;
        try
        {
            Run();
            // before runs once the run has begun and before wave 3, so a cheat switch it turns on
            // applies to this run.
            before?.Invoke();
            Wave(3);
            Clear();
            Frames(5);
            Gm.GameOver();
            // 130 frames let the result screen appear, where the rank is shown.
            Frames(130);
        }
        finally { SteamManager.Initialized = false; EndlessLeaderboard.ScoreUploaded -= count; }
        return uploads;
    }

    [Fact]
    public void ACompletedWaveIsUploadedToSteamAndTheResultScreenShowsItsRank()
    {
        // Clearing wave 3 and ending the run must upload exactly once.
        Assert.Equal(1, Uploads());
        Assert.True(Shows(Object.FindObjectOfType<EndlessReportLeaderboard>(), "#1   ·   3 WAVES"));
    }

    /// <summary>
    /// skipMiningTime is one of the cheat switches that keep a run off the board.
    /// </summary>
    [Fact]
    public void ARunWithACheatSwitchOnIsNotUploaded() =>
        Assert.Equal(0, Uploads(() => TestingPage("skipMiningTime")));

    [Fact]
    public void TheLevelScreenBoardSaysWhenSteamIsOffline()
    {
        Level();
        Frames(1);
        Click(Gm.titleCanvas.levelChoosePanel.transform.Find("Wave leaderboard").GetComponent<Button>());
        // Steam is not initialized here, so the board must show the offline message.
        Assert.True(Shows(Gm.titleCanvas, "Steam is offline. Sign in and refresh."));
    }

    // ---------------------------------------------------------------- endless commander settlement
    [Fact]
    public void TheResultScreenOfAnEndlessRunPaysCommanderXpOnceForTheOreCollected()
    {
        Run();
        MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Red, 999);
        Gm.GameOver();
        Frames(130);
        // a quarter of the 6-point level cost per tenfold of ore: 6 * 0.25 * log10(1000 and a few) = 4
        Assert.Equal(4, Save.commanderExperiencePoint);
        // The run id is stored in the save, and calling Open again leaves the XP at 4, so one run
        // is paid once.
        Assert.Contains(TempDataManager.instance.endlessCommanderRunId, Save.endlessCommanderRewardRuns);
        // The ore total passes 1,000, so the label shows it with a thousands separator.
        Assert.StartsWith("COMMANDER XP +4  (ore collected: 1,", Object.FindObjectOfType<GameOverPanel>().transform.Find("Endless commander settlement").GetComponent<Text>().text);
        EndlessCommanderSettlement.Open();
        Assert.Equal(4, Save.commanderExperiencePoint);
    }

    // ---------------------------------------------------------------- endless run export
    [Fact]
    public void AnEndedEndlessRunIsExportedWithItsWavesAndOutcome()
    {
        Run();
        Wave(1);
        Clear();
        EndlessRunExport.FinishWave(1, new double[] { 9, 0, 0, 0 }, 0, "defeat"); // a second settlement of the wave is ignored
        Gm.GameOver();
        // Exactly one report file is expected in EndlessReports once the run ends.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "EndlessReports"), "endless-*.json"));
        var run = JsonUtility.FromJson<EndlessRunExport.Run>(File.ReadAllText(file));
        Assert.Equal("defeat", run.outcome);
        Assert.Equal(Endless, run.planetIndex);
        // The single wave keeps the outcome of its first settlement, cleared, not the later
        // defeat.
        Assert.Equal("cleared", Assert.Single(run.waves).outcome);
        // Only the starting weapon was held when the wave began.
        Assert.Single(run.waves[0].weaponsAtStart);
    }

    // ---------------------------------------------------------------- auto-play
    [Fact]
    public void AutoPlayMakesTheOpenChoiceOnlyWhenItsSwitchIsOnAndThePlayerEnablesIt()
    {
        Run();
        // Before the switch no auto-play toggle button exists anywhere.
        Assert.DoesNotContain(Object.FindObjectsOfType<Button>(), b => b.name == "Toggle auto play");
        TestingPage("enableAutoPlay");
        EndlessRecycleUI.Open(true);
        Frames(120);
        Assert.True(EndlessRecycleUI.IsOpen); // the switch is on, the player has not enabled it
        Click(Object.FindObjectsOfType<Button>().Single(b => b.name == "Toggle auto play"));
        // Within 70 frames of the player enabling it, auto-play skips the recycling.
        Frames(70);
        Assert.False(EndlessRecycleUI.IsOpen);
        // Save writes the run export and returns its file path; the skip decision in it must be
        // marked automatic.
        var run = JsonUtility.FromJson<EndlessRunExport.Run>(File.ReadAllText(EndlessRunExport.Save()));
        Assert.True(run.decisions.Single(d => d.kind == "weapon_recycle_skip").automatic);
    }

    // ---------------------------------------------------------------- debug tools
    [Fact]
    public void TheTestingPageSwitchesCheatsAndUnlocksTheHotkeyPickersAndTheDebugPanel()
    {
        Run();
        Wave(1);
        Press(KeyCode.G);
        // Before the testing page is unlocked, G opens no picker.
        Assert.Null(Object.FindObjectOfType<DebugAddWeaponPanel>());
        TestingPage("baseInvincible");
        Assert.True(DebugManager.instance.baseInvincible);
        // The switch is also stored in PlayerPrefs under its own name, as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("baseInvincible"));
        var type = Resources.LoadAll<WeaponDataSO>("WeaponDataSOs").Last().thisWeaponType;
        DebugAddWeapon(type);
        Assert.Contains(WeaponManager.instance.weaponsList, w => w.currentWeaponType == type);
        Object.FindObjectOfType<DebugAddWeaponPanel>().CloseButtonClick();
        Frames(1);
        DebugAddRelic("moonlightBox");
        Assert.Equal(1, RelicManager.instance.GetRelicCount("moonlightBox"));
        var gold = MoneyManager.instance.goldCount;
        // DebugPanel.AddGold must add exactly 1000 gold.
        Object.FindObjectOfType<DebugPanel>().AddGold();
        Assert.Equal(gold + 1000, MoneyManager.instance.goldCount);
    }

    // ---------------------------------------------------------------- Steam stats
    [Fact]
    public void KillsAndCommanderLevelsReachSteamStatsOnlyWhileSteamRuns()
    {
        Run();
        TestingPage();
        Wave(1);
        // Stat turns Initialized on only for the read and off again, so reading a stat does not
        // leave Steam counted as running.
        static int Stat(string name) { SteamManager.Initialized = true; Steamworks.SteamUserStats.GetStat(name, out int v); SteamManager.Initialized = false; return v; }
        int kills = Stat("killMonster"), level = Stat("reachCommanderLevel");
        Press(KeyCode.U); // a commander level up while Steam is not running: nothing is stored
        Assert.Equal(level, Stat("reachCommanderLevel"));
        // Only while Initialized is true may the kills and the second level up reach the stats;
        // finally turns it off even if Clear fails.
        SteamManager.Initialized = true;
        try
        {
            Clear();
            Press(KeyCode.U);
        }
        finally { SteamManager.Initialized = false; }
        Assert.NotEqual(0, TempDataManager.instance.levelKillMonsterCount);
        // The stat must rise by exactly this run's kill count.
        Assert.Equal(TempDataManager.instance.levelKillMonsterCount, Stat("killMonster") - kills);
        // The stored level equals the commander level after the second U press.
        Assert.Equal(Save.commanderLevel, Stat("reachCommanderLevel"));
    }

    // ---------------------------------------------------------------- analytics
    [Fact]
    public void ARunLogsItsBeginTheWeaponPickedAndOneEnd()
    {
        string offered = null, chosen = null;
        var lines = Logged("[Analytics]", () =>
        {
            Level();
            Gm.titleCanvas.GoButtonClick();
            Until(() => WeaponChoosePanel.instance);
            var panel = WeaponChoosePanel.instance;
            // Offered weapons are written as type:0, joined by commas in panel order, to match the
            // analytics line.
            offered = string.Join(",", panel.containerList.Select(c => c.currentWeaponDataSO.thisWeaponType + ":0"));
            chosen = panel.containerList[0].currentWeaponDataSO.thisWeaponType + ":0";
            panel.containerList[0].OnClickDown();
            Gm.GameOver();
            Frames(130);
            Object.FindObjectOfType<GameOverPanel>().RestartButtonClick(); // the restart reports the run no second time
        });
        Assert.Equal("[Analytics] planet_begin planet=endless level 01 difficulty=0", lines[0]);
        Assert.Equal("[Analytics] weapon_choice planet=endless level 01 chosen=" + chosen + " offered=" + offered, lines[1]);
        Assert.StartsWith("[Analytics] planet_end planet=endless level 01 difficulty=0 outcome=defeat wave=0", lines[2]);
        // Exactly three lines: begin, weapon choice and one end, with none added by the restart.
        Assert.Equal(3, lines.Count);
    }

    // ---------------------------------------------------------------- presentation
    [Fact]
    public void FloatingTextComesFromItsPoolAtThePlaceAskedAndGoesBackAfterItsLife()
    {
        Start();
        var damage = TextEffect.SpawnText("9");
        damage.PlayDamage(false); // a hit's damage number, back in the pool after its 0.6 s
        Frames(60);
        var text = TextEffect.SpawnText("+25", new Vector3(1, 2, 0));
        // After the damage number's life the pool hands back the same object for the next text.
        Assert.Same(damage, text);
        Assert.Equal("+25", text.textMesh.text);
        Assert.Equal(new Vector3(1, 2, 0), text.transform.position);
        Frames(60);
        Assert.True(text.gameObject.activeSelf); // plain text keeps its own 1.5 s, not the damage number's
        Frames(40);
        // By 100 frames in total the plain text has gone back to the pool.
        Assert.False(text.gameObject.activeSelf);
    }
}
