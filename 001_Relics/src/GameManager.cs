using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The singleton is reached through the static instance field; many methods here call other
/// managers' static instances, so this object has to live in the same scene as they do.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this without a check, so the most recently awoken GameManager is the one every
    /// caller sees.
    /// </summary>
    public static GameManager instance;
    /// <summary>
    /// Holds mining-countdown seconds, advanced in FixedUpdate by deltaTime times the speed
    /// multipliers; it is reset to 0 when it reaches the interval, and EnterFighting alone does not
    /// reset it.
    /// </summary>
    float timer;
    /// <summary>
    /// Title means no run is active yet, which blocks events, countdowns and the landing; Mining
    /// and Fighting choose the FixedUpdate branch.
    /// </summary>
    public GameState thisGameState = GameState.Mining;
    /// <summary>
    /// Anything other than Playing stops FixedUpdate, event checks, settlement and the escape-pause
    /// logic that depends on the run being live.
    /// </summary>
    public GamePlayingState thisGamePlayingState;
    /// <summary>
    /// Only endless levels clamp the value at 5, which takes 25 waves: 10 - 25 * 0.2 = 5.
    /// </summary>
    public float miningTimeInterval = 10f; //掉落矿机间隔(初始10f 每一波递减0.2)
    /// <summary>
    /// EnterFighting increments this before the wave is played, so during wave N it reads N and it
    /// reads 0 before the first wave.
    /// </summary>
    public int waveIndex;
    /// <summary>
    /// Filled from the loaded wave data in LevelStart; a non-endless run is won once waveIndex
    /// reaches it after a report.
    /// </summary>
    public int waveTotal;
    /// <summary>
    /// Index 0 is the event currently on screen: it stays in the list while its panel is open and
    /// only EventOver removes it.
    /// </summary>
    public List<ToDoEventType> toDoEventList = new List<ToDoEventType>(); //要展示的事件的列表
    /// <summary>
    /// Unscaled time at which Update will call CheckEvent; a negative value means no check is
    /// scheduled.
    /// </summary>
    float nextEventCheck = -1f;
    /// <summary>
    /// Exposed so the progress diagnostic can show whether a queue check is still pending.
    /// </summary>
    public bool EventCheckScheduled => nextEventCheck >= 0f;
    /// <summary>
    /// Unscaled time at which progress was first seen blocked, or -1 while progress is normal.
    /// </summary>
    float stalledSince = -1f;
    /// <summary>
    /// Earliest unscaled time for the next stall warning, which limits the warning to once every 15
    /// seconds.
    /// </summary>
    float nextStallWarning;
    /// <summary>True when the panel exists and is shown.</summary>
    static bool Visible(Component panel) => panel && panel.gameObject.activeInHierarchy;
    /// <summary>Any full-screen selection owns user input.</summary>
    public bool ProgressWindowOpen => WaveReportFlow.ModalOpen || BaseRetrofitPanel.IsOpen ||
                                      EndlessRecycleUI.IsOpen || SpecialRelicButtons.IsChoosing ||
                                      UtilityRelicButtons.IsOpen || Visible(PausePanel.instance) ||
                                      Visible(RelicChoosePanel.instnace) || Visible(WeaponChoosePanel.instance) ||
                                      Visible(MiningDeviceChoosePanel.instance);

    /// <summary>Cancel a queued ToDo check.</summary>
    public void CancelEventCheck()
    {
        // Clearing the poll time stops Update from firing a check that was already scheduled.
        nextEventCheck = -1f;
        // Any CheckEvent scheduled through Invoke is removed as well, so both ways of scheduling
        // are cancelled together.
        CancelInvoke(nameof(CheckEvent));
    }

    /// <summary>
    /// GetPlanetData matches this number against LevelDataSO.levelIndex to pick
    /// currentPlanetDataSO.
    /// </summary>
    public int currentPlanetIndex; //当前是第几个星球
    public GameObject planetRoot;
    public GameCanvas gameCanvas;
    public TitleCanvas titleCanvas;

    /// <summary>
    /// Seconds of scaled game time since the current wave began; EnterFighting resets it.
    /// </summary>
    public float fightningTimer;
    /// <summary>
    /// A separate one-second accumulator used only to run BuffsPanel.CheckBuffs about once per
    /// second of fighting.
    /// </summary>
    float fightningTimerB;

    /// <summary>
    /// Mirrors the last GamePause or GameUnPause that went through; EscapePauseLogic reads it to
    /// choose between pausing and resuming.
    /// </summary>
    public bool paused;

    /// <summary>
    /// Chosen in GetPlanetData, and read by nearly every phase for endless mode, story endings,
    /// wave data and reward scheduling.
    /// </summary>
    public LevelDataSO currentPlanetDataSO;

    /// <summary>
    /// Scales the countdown in FixedUpdate; for example 1.5 on an endless level, which doubles it
    /// again, advances the timer 3 seconds per second of game time.
    /// </summary>
    public float miningSpeedMultiplier = 1f; //采矿速度倍率
    public float monsterHealthMultiplier = 1f; //怪兽血量倍率
    public float monsterCountMultiplier = 1f; //怪兽数量倍率
    public float monsterSpeedMultiplier = 1f; //怪兽速度倍率

    /// <summary>
    /// Kept across pauses: GameUnPause turns it into 1, 2 or 4 for Time.timeScale, and GameSpeedUp
    /// and GameSpeedDown cycle it.
    /// </summary>
    public TimeScaleType thisTimeScaleType = TimeScaleType.Normal;

    /// <summary>
    /// True from EnterFighting until FinishFightingOver; combined with GameState.Fighting it stops
    /// EnterFighting from starting a second wave and lets CanSettleWave settle a wave.
    /// </summary>
    public bool fightning;

    /// <summary>
    /// GamwWin awards this plus one cups, so difficulty 2 earns 3.
    /// </summary>
    public int levelDifficultyIndex; //此次采矿关卡的难度选择

    /// <summary>
    /// Shows the title canvas and hides the game canvas; Start may hide the title again if the
    /// opening story plays.
    /// </summary>
    private void Awake()
    {
        // Assigned in Awake so other components can reach the manager from their own Start.
        instance = this;
        gameCanvas.gameObject.SetActive(false);
        titleCanvas.gameObject.SetActive(true);
    }

    /// <summary>
    /// True while the opening story plays; LevelStart refuses to run until GameFirstBeginOnPlanet
    /// clears it.
    /// </summary>
    bool introductionPlaying;
    /// <summary>
    /// While true, GameUnPause keeps time stopped, CheckEvent defers, escape is ignored and
    /// LevelStart cannot restart the run.
    /// </summary>
    bool landingIntroPlaying;
    /// <summary>
    /// The running PlayBaseLanding enumerator; it is advanced only by UpdateLandingIntro and never
    /// through StartCoroutine.
    /// </summary>
    IEnumerator landingAnimation;
    /// <summary>
    /// Asks the next unsuspended Update to bring back gameplay (event checks, unpause, opening
    /// fight) after the landing ends.
    /// </summary>
    bool landingResumePending;
    /// <summary>
    /// Set while the application is paused; UpdateLandingIntro does nothing until it clears.
    /// </summary>
    bool applicationSuspended;

    /// <summary>
    /// A suspended app cuts the landing short instead of continuing it later, and asks for gameplay
    /// to resume when Update runs again.
    /// </summary>
    private void OnApplicationPause(bool suspended)
    {
        // Recorded first so UpdateLandingIntro, which Update keeps calling, waits for the app to
        // come back before it resumes gameplay.
        applicationSuspended = suspended;
        if (suspended) FinishLandingIntro(true);
    }
    /// <summary>
    /// Losing focus ends the landing the same way as a suspend, but leaves stepping allowed.
    /// </summary>
    private void OnApplicationFocus(bool focused)
    {
        if (!focused) FinishLandingIntro(true);
    }
    /// <summary>
    /// A disabled manager asks for a resume, which the next Update after it is enabled again will
    /// carry out.
    /// </summary>
    private void OnDisable() => FinishLandingIntro(true);
    /// <summary>
    /// On destroy no resume is asked for, because no later Update would act on it.
    /// </summary>
    private void OnDestroy() => FinishLandingIntro(false);

    /// <summary>Finish the scripted landing without advancing its input-blocking flag early.</summary>
    void FinishLandingIntro(bool resume)
    {
        // The field is cleared before Dispose so that anything reacting to the finally block in
        // PlayBaseLanding sees no landing running.
        IEnumerator running = landingAnimation;
        landingAnimation = null;
        // The earlier flag decides whether a resume is owed: with resume true, a resume is pending
        // only if the landing was actually playing or one was already pending, while resume false
        // always clears it.
        bool wasPlaying = landingIntroPlaying;
        landingIntroPlaying = false;
        // The pending resume is handled by UpdateLandingIntro and cleared there.
        landingResumePending = resume && (wasPlaying || landingResumePending);
        // Disposing a suspended iterator runs its pending finally block, which restores the hidden
        // sprites and HUD and destroys the ship; exceptions are logged so the flags above stay
        // cleared.
        try { (running as IDisposable)?.Dispose(); }
        catch (Exception e) { Debug.LogException(e, this); }
    }

    /// <summary>
    /// Called every Update, and once from LevelStart to take the first step. Each call advances the
    /// landing by one frame, ends it with a resume when the enumerator finishes or throws, and then
    /// carries out any pending resume once.
    /// </summary>
    void UpdateLandingIntro()
    {
        // While suspended both stepping and the resume wait, and the pending flag survives until
        // the app returns.
        if (applicationSuspended) return;
        if (landingAnimation != null)
        {
            bool hasNext = false;
            // A throwing landing leaves hasNext false, so it ends exactly like one that finished.
            try { hasNext = landingAnimation.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, this); }
            // This ending sets landingResumePending, so the lines below run in this same call.
            if (!hasNext) FinishLandingIntro(true);
        }
        if (!landingResumePending) return;
        // Cleared before the guards so a resume that is dropped is not tried again.
        landingResumePending = false;

        // Title, a finished run, a missing base or a scene reload drop the resume, since the run
        // it belonged to is gone.
        if (thisGameState == GameState.Title || thisGamePlayingState != GamePlayingState.Playing ||
            !TheBase.instance || (SceneChangeCanvas.instance && SceneChangeCanvas.instance.IsReloading))
            return;

        // Recover normal progression as well as the wave/event gameplay pause.
        CheckNextEvent();
        // The unpause is skipped while a selection window owns the pause; that window's own flow
        // unpauses later.
        if (!ProgressWindowOpen) GameUnPause();
        // Planets that start in combat enter their first wave here; EnterFighting returns early if
        // a wave is already running, so a repeated resume starts nothing twice.
        if (currentPlanetDataSO && currentPlanetDataSO.beginWithFightning) EnterFighting();
    }

    void Start()
    {
        // Each helper component is added only if it is missing, so this object holds one of each.
        if (!GetComponent<EndlessCheckpointUI>()) gameObject.AddComponent<EndlessCheckpointUI>();
        if (!GetComponent<EndlessLeaderboardUI>()) gameObject.AddComponent<EndlessLeaderboardUI>();
        EndlessLeaderboard.Initialize();
        if (!GetComponent<RecyclingBonusHUD>()) gameObject.AddComponent<RecyclingBonusHUD>();
        if (!GetComponent<RunAutoPlay>()) gameObject.AddComponent<RunAutoPlay>();
        // The planet chosen in the save file is loaded before anything reads currentPlanetDataSO.
        currentPlanetIndex = GameFileManager.instance.currentGameFile.currentChooseLevelIndex;
        GetPlanetData();
        // Offer a pending rewind once the scene has loaded.
        StartCoroutine(MoonlightRewind.ResumeAfterSceneLoad());
        // The second argument is true exactly when the opening story is about to play below.
        UpdateLogPanel.TryShowOnStartup(titleCanvas, !GameFileManager.instance.currentGameFile.showStory);
        // showStory false means the opening story has not been seen yet; GameFirstBeginOnPlanet
        // sets it true once the level has started.
        if (!GameFileManager.instance.currentGameFile.showStory)
        {
            // Set before the story starts so that only the story's callback can start the level.
            introductionPlaying = true;
            thisGameState = GameState.Title;
            planetRoot.gameObject.SetActive(false);
            titleCanvas.gameObject.SetActive(false);
            BgManager.instance.LoadSpace();
            BgManager.instance.spaceBg.SetActive(false);
            // The story's completion callback is GameFirstBeginOnPlanet, which runs LevelStart.
            StoryCanvas.NewStoryCanvas().StartGameBeginStory(GameFirstBeginOnPlanet);
        }
    }

    /// <summary>
    /// Unity does not call FixedUpdate while Time.timeScale is 0, so every pause also freezes the
    /// countdown and the buff ticks.
    /// </summary>
    private void FixedUpdate()
    {
        if (TrainingRange.IsActive) return;
        // A run that has been won or lost keeps neither timer moving.
        if (thisGamePlayingState == GamePlayingState.GameOver ||
            thisGamePlayingState == GamePlayingState.GameWin) return;
        switch (thisGameState)
        {
            case GameState.Title: break;
            case GameState.Mining:
                // This debug flag keeps the game mining forever by never advancing the countdown.
                if (DebugManager.instance.justMining) return;
                float timerSpeed = miningSpeedMultiplier;
                if (DebugManager.instance.skipMiningTime)
                    timerSpeed *= 10f;
                // Endless levels run the countdown at twice the speed.
                if (instance.currentPlanetDataSO.endlessLevel)
                {
                    timerSpeed*=2; // 无尽模式 加快速度
                }
                timer += Time.deltaTime*timerSpeed;
                // From wave 10 on, endless levels add 3 seconds: at wave 12 the interval is 10 -
                // 2.4 + 3 = 10.6, and at speed 2 that is 5.3 seconds of game time.
                float miningInterval = miningTimeInterval +
                                       (currentPlanetDataSO.endlessLevel && waveIndex >= 10 ? 3f : 0f);
                if (timer >= miningInterval)
                {
                    // The timer is set to zero, not reduced by the interval, so any overshoot is
                    // dropped.
                    timer = 0;
                    EnterFighting();
                }

                // The slider shows the time left: 1 when a phase begins and 0 just before the
                // wave.
                WaveTimerPanel.instance.UpdateSlider(1f - timer / miningInterval);
                break;
            case GameState.Fighting:
                // Both accumulators use scaled time, so speed-up settings shorten real waiting
                // time.
                fightningTimer += Time.deltaTime;
                fightningTimerB += Time.deltaTime;
                // Resetting to 0 instead of subtracting lets small drift build up, which is
                // acceptable for a buff refresh.
                if (fightningTimerB >= 1f)
                {
                    fightningTimerB = 0f;
                    BuffsPanel.instance.CheckBuffs();
                }

                break;
        }
    }

    /// <summary>
    /// Starts the next wave and is idempotent while a wave is running. Snapshots are taken first so
    /// a rewind or checkpoint restores the state from before the wave; monsters are then spawned,
    /// the counters advanced and every system told that the wave has begun.
    /// </summary>
    public void EnterFighting()
    {
        // FightningBegin can set Fighting without fightning, and in that case this still starts a
        // real wave.
        if (thisGameState == GameState.Fighting && fightning) return;
        // Both captures happen before any field changes, so they record the state between waves.
        RunRecovery.CaptureBeforeWave();
        EndlessCheckpoint.CaptureBeforeWave();
        thisGameState = GameState.Fighting;
        fightning = true;
        // SpawnMonsters runs while waveIndex still holds the previous wave's number; the increment
        // comes after it.
        MonsterManager.instance.SpawnMonsters();
        waveIndex += 1;
        fightningTimer = 0;
        // Makes every following mining phase 0.2 seconds shorter.
        miningTimeInterval += -0.2f;
        if (currentPlanetDataSO.endlessLevel)
        {
            miningTimeInterval =
                Mathf.Max(5f, miningTimeInterval); //最短5s
        }

        // Shown after the increment, so the label already displays the new wave number.
        ShowWaveIndexText();
        var context = Outpost4.Relics.RelicContext.Capture();
        // Passed by ref so relic handlers can work on the captured context.
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.WaveStarted, ref context);
        TheBase.instance.WaveBegin();

        BuffsPanel.instance.CheckBuffs();
        // This may leave time stopped if a selection panel is still open, because GameUnPause
        // returns early in that case.
        GameUnPause();
        WeaponManager.instance.WaveBegin();

        BgmManager.instance.EnterFightning();
        TempDataManager.instance.WaveBegin();
        EndlessRunExport.BeginWave();
    }

    /// <summary>True while the attempt ends with the playable base-destroyed cutscene.</summary>
    bool EndsWithStory => currentPlanetDataSO && currentPlanetDataSO.leavePlanetWithBaseDestroyedStoryAnimation;

    /// <summary>Deliberate endless stop chosen by the player.</summary>
    public bool EndlessRetired { get; private set; }
    /// <summary>
    /// Ends an endless run at the player's request. The GameOver state and the retired flag are set
    /// first, so GameOver and wave settlement do nothing from then on. Pending checks and delayed
    /// results are cancelled, deferred gold is flushed before MoneyManager.LevelEnd counts it, and
    /// the result is shown at once without calling LeavePlanet.
    /// </summary>
    public void RetireEndlessRun()
    {
        // Only a running endless level outside the training range can be retired.
        if (TrainingRange.IsActive || !currentPlanetDataSO || !currentPlanetDataSO.endlessLevel ||
            thisGamePlayingState != GamePlayingState.Playing || EndlessRetired) return;
        // GameOver checks this flag, so a base destroyed after retiring does not report a second
        // end.
        EndlessRetired = true;
        thisGamePlayingState = GamePlayingState.GameOver;
        CancelEventCheck();
        CancelInvoke(nameof(GameOverResult));
        CancelInvoke(nameof(GameWinResult));
        // Rewards still in flight are banked before the run is closed out.
        GetGoldEffect.FlushPendingRewards();
        WaveReportFlow.RecordRunEnd("retired");
        OutpostAnalytics.EndPlanet("abandon", waveIndex);
        RunRecovery.EndRun();
        MoneyManager.instance.LevelEnd();
        PassSceneTempDataManager.instance.backFromFight = true;
        // The game is paused before the result, so the retire screen appears over a frozen field.
        GamePause();
        GameOverResult();
    }

    /// <summary>
    /// Ends the run in defeat once. The result is shown immediately when a story ending follows, or
    /// 2 seconds later otherwise, and LeavePlanet then decides about the destruction story.
    /// </summary>
    public void GameOver()
    {
        // A retired or already finished run does not end a second time.
        if (EndlessRetired || thisGamePlayingState != GamePlayingState.Playing) return;
        // These calls record the defeat before the state changes, in the same order as in GamwWin.
        RunRecovery.EndRun();
        OutpostAnalytics.EndPlanet("defeat", waveIndex);
        // Setting GameOver here stops FixedUpdate, event checks and settlement on the next frame.
        thisGamePlayingState = GamePlayingState.GameOver;
        WaveReportFlow.RecordRunEnd("defeat");
        if (EndsWithStory) GameOverResult();
        else Invoke(nameof(GameOverResult), 2f);
        MoneyManager.instance.LevelEnd();
        PassSceneTempDataManager.instance.backFromFight = true;
        // The robot sliders are hidden right away, even though the result panel may come later.
        MiningRobotSliderPanel.instance.HideSliders();
        LeavePlanet();
    }

    /// <summary>
    /// Shows the defeat screen; called through Invoke by GameOver, or directly by GameOver and
    /// RetireEndlessRun.
    /// </summary>
    void GameOverResult()
    {
        // With a story ending the result panel is skipped, because the story canvas takes over the
        // screen.
        if (!EndsWithStory) GameCanvas.instance.SpawnGameOverPanel();
        GameCanvas.instance.HideWaveTimerPanel();
        EffectCanvas.instance.ClearMonsterLifeSliders();

        BgmManager.instance.StopBgm();
    }

    /// <summary>
    /// Starts a victory. thisGamePlayingState stays Playing until GameWinResult runs, either at
    /// once when a story ending follows or 3 seconds later.
    /// </summary>
    public void GamwWin()
    {
        RunRecovery.EndRun();
        OutpostAnalytics.EndPlanet("victory", waveIndex);
        WaveReportFlow.RecordRunEnd("victory");
        if (EndsWithStory) GameWinResult();
        else Invoke(nameof(GameWinResult), 3f);
        PassSceneTempDataManager.instance.backFromFight = true;
        // For example, difficulty index 0 gives 1 cup and index 2 gives 3.
        int cupCount = levelDifficultyIndex + 1; // 难度越高 奖励杯子越多
        // The cup pickup effect is spawned at the world origin.
        var fly = GetGoldEffect.NewGetGoldEffect(Vector3.zero, cupCount);
        fly.thisOreType = OreDataSO.OreType.Cup;
        fly.remind = true;
        LeavePlanet();
    }

    /// <summary>
    /// The early return makes a second call do nothing, so the save-file win and the unlock check
    /// run once.
    /// </summary>
    void GameWinResult()
    {
        if (thisGamePlayingState == GamePlayingState.GameWin) return;
        thisGamePlayingState = GamePlayingState.GameWin;
        MoneyManager.instance.LevelEnd();
        if (!EndsWithStory) GameCanvas.instance.SpawnGameWinPanel();
        GameCanvas.instance.HideWaveTimerPanel();
        EffectCanvas.instance.ClearMonsterLifeSliders();
        // LevelWin is recorded before CheckNewUnlockStuff reads the unlock list.
        GameFileManager.instance.LevelWin();

        BgmManager.instance.StopBgm();
        CheckNewUnlockStuff();
    }

    /// <summary>还是在关卡内重启关卡</summary>
    public void RestartGame()
    {
        // A second tap during the transition must not repeat the reload path.
        if (SceneChangeCanvas.instance.IsReloading) return;
        // The landing is cut without a resume because the scene is about to be replaced.
        FinishLandingIntro(false);
        // A defeat or victory has already been reported by GameOver or GamwWin.
        if (thisGamePlayingState == GamePlayingState.Playing) OutpostAnalytics.EndPlanet("abandon", waveIndex);
        // Time.timeScale is global and outlives the scene, so it is restored before the reload.
        GameUnPause();
        SceneChangeCanvas.instance.ReturnToSpace(SceneManager.GetActiveScene().name);
    }

    void RestartGameDelay()
    {
        RestartGame();
    }

    /// <summary>
    /// Schedules the next queued event 0.3 seconds later and switches back to the mining countdown.
    /// </summary>
    public void MiningBegin()
    {
        CheckNextEvent();
        thisGameState = GameState.Mining;
        BgmManager.instance.EnterMining();
    }

    /// <summary>
    /// Switches state and music only: it does not spawn monsters, advance the wave or set
    /// fightning.
    /// </summary>
    public void FightningBegin()
    {
        thisGameState = GameState.Fighting;
        BgmManager.instance.EnterFightning();
        RobotManager.instance?.FightBegin();
    }

    public void CheckEvent()
    {
        // Clearing the schedule first makes every due check run once, whatever happens below.
        CancelEventCheck();
        if (TrainingRange.IsActive) return;
        if (thisGamePlayingState != GamePlayingState.Playing)
            return;
        if (thisGameState == GameState.Title)
            return;

        // While the landing or another window owns the screen, keep the queue
        // unchanged and retry later.
        if (landingIntroPlaying || ProgressWindowOpen)
        {
            // If another window owns the screen, the check is retried 0.3 seconds later; the queue
            // is left untouched, and an empty queue is not checked again.
            if (toDoEventList.Count > 0) CheckNextEvent();
            return;
        }

        if (toDoEventList.Count > 0)
        {
            // The head stays in the list while its panel is shown; EventOver removes it
            // afterwards.
            switch (toDoEventList[0])
            {
                case ToDoEventType.baseRetrofit:
                    BaseRetrofit.OpenDelivery();
                    break;
                case ToDoEventType.weaponRecycle:
                    WaveReportFlow.RecyclingNotice(true, () => EndlessRecycleUI.Open(true));
                    break;
                case ToDoEventType.relicRecycle:
                    WaveReportFlow.RecyclingNotice(false, () => EndlessRecycleUI.Open(false));
                    break;
                case ToDoEventType.weaponChoose:
                    GameCanvas.instance.SpawnWeaponChoosePanel();
                    break;
                case ToDoEventType.relicChooseDirect:
                    GameCanvas.instance.SpawnRelicChoosePanelDirect();
                    break;
                case ToDoEventType.relicTripleChoice:
                    GameCanvas.instance.SpawnTripleRelicChoice();
                    break;
                case ToDoEventType.relicChoose:
                    GameCanvas.instance.SpawnRelicChoosePanel();
                    break;
                case ToDoEventType.miningDeviceChoose:
                    GameCanvas.instance.SpawnMiningDeviceChoosePanel();
                    break;
                case ToDoEventType.duplicateRelic:
                    GameCanvas.instance.SpawnDuplicateRelicPanel();
                    break;
            }

            // A supply panel that is still waiting to open pauses itself.
            if (!WaveReportFlow.SupplyAwaitingOpen) GamePause();
        }
    }

    public void EventOver()
    {
        // Removes the finished head event; on an empty queue nothing is removed and the method
        // simply resumes.
        if (toDoEventList.Count > 0)
        {
            //翻面过程中 暂停清掉
            toDoEventList.RemoveAt(0);
        }

        if (toDoEventList.Count > 0)
        {
            // A direct relic supply next in line is opened on the following frame, while time
            // stays stopped, instead of through the 0.3-second unscaled poll.
            if (toDoEventList[0] == ToDoEventType.relicChooseDirect ||
                toDoEventList[0] == ToDoEventType.relicTripleChoice)
            {
                // The poll is cancelled so it cannot open the same head a second time.
                CancelEventCheck();
                GamePause();
                StartCoroutine(OpenDirectSupplyNextFrame());
                return;
            }
        }

        // For any other event, or an empty queue, time resumes and the next head is checked 0.3
        // seconds later.
        GameUnPause();
        CheckNextEvent();
    }

    IEnumerator OpenDirectSupplyNextFrame()
    {
        // Waiting one frame lets the closing panel finish before the next one opens.
        yield return null;
        // The queue may have changed during that frame, so the head is checked again before
        // opening.
        if (toDoEventList.Count > 0)
        {
            if (toDoEventList[0] == ToDoEventType.relicChooseDirect ||
                toDoEventList[0] == ToDoEventType.relicTripleChoice)
                CheckEvent();
        }
    }


    public void CheckNextEvent()
    {
        // Any earlier schedule is replaced, so several calls in a row give one check 0.3 seconds
        // after the last call: a call at unscaled 12.0 checks at 12.3.
        CancelEventCheck();
        // Ignore time scale so checks still progress while paused.
        nextEventCheck = Time.unscaledTime + 0.3f;
    }

    public void GamePause()
    {
        // Has no guards, so calling it repeatedly is harmless, and anything that runs on scaled
        // time stops here.
        Time.timeScale = 0;
        GameCanvas.instance.HideWaveTimerPanel();
        EffectCanvas.instance.HideMonsterLifeSliders();
        paused = true;
        // Hidden together with the wave timer and monster sliders; GameUnPause shows all three
        // again.
        MiningRobotSliderPanel.instance.HideSliders();
    }

    public void GameUnPause()
    {
        // Time stays stopped while the landing intro or a selection panel is shown.
        if (landingIntroPlaying) return;
        // Each early return leaves time stopped and paused still true, and the panel that returned
        // early is expected to unpause when it closes.
        if (BaseRetrofitPanel.IsOpen) return;
        if (EndlessRecycleUI.IsOpen) return;
        if (SpecialRelicButtons.IsChoosing) return;
        if (UtilityRelicButtons.IsOpen) return;

        // A baseline value in case the speed type matches none of the cases below.
        Time.timeScale = 1f;


        // Normal, Double and FourTimes map to 1, 2 and 4; for example a Double setting resumes at
        // time scale 2.
        switch (thisTimeScaleType)
        {
            case TimeScaleType.Normal: Time.timeScale = 1; break;
            case TimeScaleType.Double: Time.timeScale = 2; break;
            case TimeScaleType.FourTimes: Time.timeScale = 4; break;
        }

        // While mining, this debug flag overrides the chosen speed with 3.
        if (thisGameState == GameState.Mining && DebugManager.instance.fiveTimeSpeedWhenMining)
        {
            Time.timeScale = 3;
        }

        GameCanvas.instance?.ShowWaveTimerPanel();
        EffectCanvas.instance.ShowMonsterLifeSliders();
        paused = false;
        MiningRobotSliderPanel.instance.ShowSliders();
    }

    // 一波战斗结算每一波只发生一次。
    bool waveReportPending;
    /// <summary>
    /// A wave can settle only while it is running, the run is live, no selection window is open,
    /// and no report is already pending.
    /// </summary>
    public bool CanSettleWave => thisGameState == GameState.Fighting && fightning &&
                                  thisGamePlayingState == GamePlayingState.Playing &&
                                  !ProgressWindowOpen && !waveReportPending;
    /// <summary>
    /// Settles the current wave once. The completed wave is recorded, time is stopped, and the
    /// report opens through a coroutine.
    /// </summary>
    public void FightingOver()
    {
        if (!CanSettleWave) return;
        // Set before anything else so a second call in the same frame finds CanSettleWave false.
        waveReportPending = true;
        EndlessLeaderboard.RecordCompletedWave(waveIndex);
        GamePause();
        // The coroutine keeps running while paused, because yield return null does not depend on
        // Time.timeScale.
        StartCoroutine(ShowWaveReportAfterDeath());
    }

    /// <summary>Shows the wave report one frame later, once no other window is open.</summary>
    IEnumerator ShowWaveReportAfterDeath()
    {
        // Waiting one frame gives the last monster's death time to finish before the report.
        yield return null;
        // The report waits behind any open window, but gives up waiting once the run ends.
        while (ProgressWindowOpen && thisGamePlayingState == GamePlayingState.Playing)
            yield return null;
        // A settlement started first may set GameOver while this delayed report waits.
        if (thisGamePlayingState != GamePlayingState.Playing) { waveReportPending = false; yield break; }
        // The try block makes sure the pending flag is cleared even if one of these calls throws.
        try
        {
            // Settle the deferred economy before the report opens.
            GetGoldEffect.FlushPendingRewards();
            // Gold is flushed before this event, so relic handlers see the economy already
            // settled.
            var context = Outpost4.Relics.RelicContext.Capture();
            Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.WaveCombatCompleted, ref context);
            // Relic rewards and hatching settle before the report text.
            RelicManager.instance.FlushDreamRewards();
            // Dream rewards and hatching eggs settle before the report shows its text.
            RelicManager.instance.FlushHatchingEggs();
            // FinishFightingOver is passed as the report's callback and is where the wave actually
            // ends.
            WaveReportFlow.Report(waveIndex, FinishFightingOver);
        }
        finally
        {
            // Cleared as soon as Report returns or a step throws, not when the report window
            // closes.
            waveReportPending = false;
        }
    }

    /// <summary>
    /// Raises the reward-settled event and refreshes the upgrade panel; FinishFightingOver calls it
    /// once on both the winning path and the continuing path.
    /// </summary>
    void SettleWaveRelicRewards()
    {
        var context = Outpost4.Relics.RelicContext.Capture();
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.WaveRewardsSettled, ref context);
        UpgradePanel.instance?.RefreshContainers();
    }

    /// <summary>
    /// Closes a reported wave. It either wins the run or queues the between-wave events, notifies
    /// the systems that the wave is over, and goes back to mining.
    /// </summary>
    void FinishFightingOver()
    {
        // Called first, so time resumes unless a selection panel holds it.
        GameUnPause();
        // Cleared before the win check, which ends the wave for EnterFighting and CanSettleWave.
        fightning = false;

        // For example, with 20 waves the report for wave 20 wins the run; endless runs never win
        // by wave count, and the debug flag wins after any wave.
        if ((!currentPlanetDataSO.endlessLevel && waveIndex >= waveTotal) || DebugManager.instance.oneWavePass)
        {
            SettleWaveRelicRewards();
            GamwWin();
            return;
        }

        // The retrofit offer is queued first, ahead of the weapon and relic supplies.
        BaseRetrofit.QueueAfterWave();

        // Weapon supplies come only from the scheduled wave list.
        if (TempDataManager.instance.weaponSupplyWaveList.Contains(waveIndex))
            toDoEventList.Add(ToDoEventType.weaponChoose);
        // This scheduled list is used only on endless levels or levels with custom relic waves.
        var isRelicSchedule = TempDataManager.instance.relicSupplyWaveList.Contains(waveIndex);
        // Without a custom list, an active relic supply comes every interval waves: with interval
        // 5 that is waves 5, 10 and 15. Max(1, …) keeps an interval of 0 from dividing by zero.
        if ((GameFileManager.instance.relicSupplyActive > 0 &&
             !currentPlanetDataSO.useCustomRelicWaveIndexList &&
             waveIndex % Mathf.Max(1, TempDataManager.instance.relicSupplyInterval) == 0)
            || (isRelicSchedule && (currentPlanetDataSO.endlessLevel || currentPlanetDataSO.useCustomRelicWaveIndexList)))
        {
            // A relic may skip the scheduled relic supply.
            if (!RelicD3135.SkipScheduledRelicSupply())
                toDoEventList.Add(ToDoEventType.relicChoose);
        }

        // Recycling chances exist only on endless levels and are queued after any supplies.
        if (currentPlanetDataSO.endlessLevel)
        {
            // 回收机会必须保存在队列里。
            if (EndlessRecycleUI.IsWeaponWave(waveIndex))
                toDoEventList.Add(ToDoEventType.weaponRecycle);
            if (EndlessRecycleUI.IsRelicWave(waveIndex))
                toDoEventList.Add(ToDoEventType.relicRecycle);
        }

        // The wave-pass bookkeeping runs before MiningBegin schedules the first event check.
        TempDataManager.instance.WavePass();
        // MiningBegin schedules the queue check, and it fires 0.3 seconds later on unscaled time.
        MiningBegin();
        RobotManager.instance?.FightOver();
        WeaponManager.instance.WaveOver();
        TheBase.instance.WaveOver();
        // Rewards settle only after the robots, weapons and base have been told that the wave
        // ended.
        SettleWaveRelicRewards();
        BuffsPanel.instance.CheckBuffs();
        // Unused assets are unloaded and memory is collected at the wave boundary, so the cost
        // falls between fights.
        Resources.UnloadUnusedAssets();
        GC.Collect();

        // Interest is paid in diamonds as a percentage of current gold: 2 percent of 1234 gold
        // gives floor(24.68) = 24.
        if (GameFileManager.instance.goldPercentInterestDiamond > 0f)
        {
            var diamondCont = Mathf.FloorToInt(GameFileManager.instance.goldPercentInterestDiamond *
                                               MoneyManager.instance.goldCount * 0.01f);
            MoneyManager.instance.AddOreTemp(OreDataSO.OreType.Diamond, diamondCont);
        }

        // Marks the scene data as returning from a fight, as GameOver and GamwWin also do.
        PassSceneTempDataManager.instance.backFromFight = true;
    }

    /// <summary>
    /// Queues an event without scheduling a check. Direct relic supplies jump ahead of ordinary
    /// events; every other type goes to the end.
    /// </summary>
    public void AddToDoEvent(ToDoEventType _toDoEventType)
    {
        // Adding relicTripleChoice to [weaponChoose, relicChooseDirect, relicChoose] starts at
        // index 1, skips the direct supply, and gives [weaponChoose, relicChooseDirect,
        // relicTripleChoice, relicChoose].
        if (_toDoEventType == ToDoEventType.relicChooseDirect ||
            _toDoEventType == ToDoEventType.relicTripleChoice)
        {
            // Direct supplies go after the current event and after any direct
            // supplies already queued behind it.
            var start = Mathf.Min(1, toDoEventList.Count);
            // On an empty queue the start index is 0, so the new supply becomes the head.
            while (start < toDoEventList.Count &&
                   (toDoEventList[start] == ToDoEventType.relicChooseDirect ||
                    toDoEventList[start] == ToDoEventType.relicTripleChoice)) start++;
            toDoEventList.Insert(start, _toDoEventType);
        }
        else
        {
            // Ordinary events keep first-in, first-out order.
            toDoEventList.Add(_toDoEventType);
        }
    }

    /// <summary>
    /// Shows "3/20" on normal levels and "3" on endless levels.
    /// </summary>
    public void ShowWaveIndexText()
    {
        WaveTimerPanel.instance.UpdateWaveIndex(currentPlanetDataSO.endlessLevel
            ? waveIndex.ToString()
            : waveIndex.ToString() + "/" + waveTotal.ToString());
    }

    /// <summary>
    /// Starts the planet run. It returns early for demo-locked planets, mobile restrictions, an
    /// unfinished story or landing, and missing wave data. Otherwise it resets per-run systems,
    /// queues the opening choices, shows the game view, and either restores a checkpoint or plays
    /// the landing.
    /// </summary>
    public void LevelStart()
    {

        if (DebugManager.instance != null && DebugManager.instance.demo)
        {
            if (currentPlanetDataSO == null || currentPlanetDataSO.notAvailableInDemo)
            {
                return;
            }
        }

        // Reset before the restriction check, so a refused start still clears an earlier
        // retirement.
        EndlessRetired = false;
        if (MobilePlanetAccess.IsRestricted(currentPlanetDataSO))
        {
            MobilePlanetAccess.Notify();
            return;
        }
        // This blocks a second start while the story or the landing still owns the screen.
        if (introductionPlaying || landingIntroPlaying) return;
        RunRecovery.BeginLevel();
        RunAutoPlay.recentDamageFraction = 0f;
        WeaponManager.instance.ResetDestroyedWeapons();
        EndlessCheckpoint.PrepareLevel();
        EndlessLeaderboard.BeginRun();

        // Save data is applied before the wave data and base upgrades are read.
        GameFileManager.instance.SetData();
        if (DebugManager.instance.skipToLastWave)
        {
            // With 20 waves this sets 19, so the next EnterFighting plays wave 20.
            waveIndex = currentPlanetDataSO.currentPlanetWavesDataSO.waveDatas.Count - 1;
        }

        MonsterManager.instance.LoadPlanetWaveData();
        // Both a null list and an empty list stop the start here, before anything is shown.
        if (MonsterManager.instance.wavesData == null ||
            MonsterManager.instance.wavesData.Count == 0)
        {
            // A planet without wave data cannot be started.
            Debug.LogError("[WaveFlow] Cannot start planet without valid wave data: " +
                           currentPlanetIndex);
            return;
        }
        // waveTotal comes from the loaded list, not from the planet asset, so later checks agree
        // with what MonsterManager spawns.
        waveTotal = MonsterManager.instance.wavesData.Count;
        UpgradeManager.instance.GetBaseUpgrades(); // 获取永久升级 星球代币增益的

        // May queue miningDeviceChoose, which then comes before the weapon choice added next.
        CheckMiningDevice(); // 检查是否有开局自带的矿机
        // Every level opens with at least one weapon choice.
        toDoEventList.Add(ToDoEventType.weaponChoose);
        planetRoot.gameObject.SetActive(true);
        titleCanvas.gameObject.SetActive(false);
        gameCanvas.gameObject.SetActive(true);
        BgManager.instance.LoadPlanet(currentPlanetIndex); // 背景图

        MiningBegin();
        MoneyManager.instance.ShowPanel();
        TheBase.instance.UpdateLifeSlider();
        ShowWaveIndexText();
        TempDataManager.instance.LevelStart();

        // Counts the supplies scheduled for wave 0; the loop starts at 1 because one choice is
        // already queued, so two zeros add one more.
        int levelStartWeaponCount =
            TempDataManager.instance.weaponSupplyWaveList.FindAll(w => w == 0)
                .Count; // 筛查列表里有几个index为0的武器补给
        for (int i = 1; i < levelStartWeaponCount; i++)
        {
            toDoEventList.Add(ToDoEventType.weaponChoose); // 每多一次 添加一个武器选择事件
        }

        // A relic supply at wave 0 is offered once, after the weapon choices.
        if (TempDataManager.instance.relicSupplyWaveList.Contains(0))
        {
            toDoEventList.Add(ToDoEventType.relicChoose);
        }

        MoneyManager.instance.LevelStart();
        WaveReportFlow.ResetRun();
        OreSpawnerManager.instance.LevelStart();
        DataManager.instance.LevelStart();
        MainCam.instance.TurnToMiningView();
        // The analytics begin here, matched later by an EndPlanet call from the win, defeat,
        // retire or restart path.
        OutpostAnalytics.BeginPlanet(currentPlanetDataSO, levelDifficultyIndex);
        // A restored run skips the scripted landing.
        try
        {
            // A restored checkpoint skips the landing entirely.
            if (EndlessCheckpoint.RestoreLevel())
            {
                RunRecovery.CompleteRestore();
                return;
            }
        }
        catch (Exception exception)
        {
            // The exception is rethrown unless a recovery was requested; a failed requested
            // restore reloads the scene instead of leaving a broken run.
            if (!RunRecovery.Requested) throw;
            RunRecovery.RestoreFailed(exception);
            RestartGame();
            return;
        }
        // The flag is set before the enumerator exists, so nothing can unpause during its first
        // step.
        landingIntroPlaying = true;
        // Calling PlayBaseLanding runs none of its code; the immediate UpdateLandingIntro below
        // runs the first step, which pauses and hides the base in this same frame.
        landingAnimation = PlayBaseLanding();
        // Run the first step of the landing right away.
        UpdateLandingIntro();
    }

    /// <summary>
    /// Scripted landing, stepped by hand on unscaled time while the game is paused. A 3.6-second
    /// descent turns a built ship into the base sprite, then a 1.15-second phase walks the miners
    /// out and fades the HUD in. The finally block undoes every change whether the landing
    /// completes, breaks off or is disposed.
    /// </summary>
    IEnumerator PlayBaseLanding()
    {
        // Without a base or base sprite the enumerator ends at once, and UpdateLandingIntro treats
        // that as a completed landing.
        SpriteRenderer baseSprite = TheBase.instance ? TheBase.instance.baseSpriteRenderer : null;
        if (!baseSprite) yield break;
        if (!baseSprite.sprite) yield break;

        // Everything the finally block touches is given an empty value before the try, so a
        // failure halfway through setup restores only what was changed.
        SpriteRenderer[] hidden = Array.Empty<SpriteRenderer>();
        SpriteRenderer[] miners = Array.Empty<SpriteRenderer>();
        bool[] enabledBefore = Array.Empty<bool>(), minerEnabled = Array.Empty<bool>();
        CanvasGroup healthGroup = null, hudGroup = null;
        float healthAlpha = 1f, hudAlpha = 1f;
        bool hudInteractable = true, hudRaycasts = true;
        List<RectTransform> hudPanels = new List<RectTransform>();
        List<Vector3> hudScales = new List<Vector3>();
        List<Mesh> shipMeshes = new List<Mesh>();
        Material shipMaterial = null;
        GameObject ship = null, blocker = null;
        var landingCamera = MainCam.instance;
        try
        {
            CancelEventCheck();
            // The pause stops all scaled gameplay, which is why every step below uses unscaled
            // delta time.
            GamePause();

            // Hide the base's sprites during the landing; they are restored in finally.
            hidden = TheBase.instance.GetComponentsInChildren<SpriteRenderer>(true);
            // The previous enabled states are kept so that sprites which started disabled stay
            // disabled afterwards.
            enabledBefore = new bool[hidden.Length];
            for (int i = 0; i < hidden.Length; i++)
            {
                enabledBefore[i] = hidden[i].enabled;
                hidden[i].enabled = false;
            }
            // Keep the miners staged but invisible while the scripted
            // ship sequence plays; restore is in finally.
            miners = MiningDeviceManager.instance
                ? MiningDeviceManager.instance.GetComponentsInChildren<SpriteRenderer>(true)
                : Array.Empty<SpriteRenderer>();
            minerEnabled = new bool[miners.Length];
            for (int i = 0; i < miners.Length; i++)
            {
                minerEnabled[i] = miners[i].enabled;
                miners[i].enabled = false;
            }

            healthGroup = BaseLifeSliderPanel.instance
                ? BaseLifeSliderPanel.instance.GetComponent<CanvasGroup>()
                : null;
            // If the health slider has no CanvasGroup, one is added so it can be faded; the added
            // component remains after the landing.
            if (!healthGroup && BaseLifeSliderPanel.instance)
                healthGroup = BaseLifeSliderPanel.instance.gameObject.AddComponent<CanvasGroup>();
            healthAlpha = healthGroup ? healthGroup.alpha : 1f;
            if (healthGroup) healthGroup.alpha = 0f;

            // Fade the whole player HUD in behind the cinematic while its
            // immediate children assemble.
            hudGroup = gameCanvas.GetComponent<CanvasGroup>();
            if (!hudGroup) hudGroup = gameCanvas.gameObject.AddComponent<CanvasGroup>();
            // Alpha, interactable and raycast settings are all saved, because all three are
            // changed next.
            hudAlpha = hudGroup.alpha;
            hudInteractable = hudGroup.interactable;
            hudRaycasts = hudGroup.blocksRaycasts;
            hudGroup.alpha = 0f;
            hudGroup.interactable = false;
            hudGroup.blocksRaycasts = false;
            // Only direct children of the game canvas are shrunk and later scaled back.
            foreach (Transform child in gameCanvas.transform)
            {
                RectTransform rect = child as RectTransform;
                if (!rect) continue;
                hudPanels.Add(rect);
                hudScales.Add(rect.localScale);
                // The scale gives individual controls a little snap-in as
                // their shared group fades; every start is restored below.
                rect.localScale *= 0.94f;
            }

            // One runtime material is shared by every ship plate, so changing its colour fades the
            // whole model at once.
            shipMaterial = new Material(Shader.Find("Sprites/Default"));
            ship = new GameObject("Opening landing ship");
            // The overlay is kept as blocker so that finally destroys it.
            var overlayRoot = blocker = new GameObject("Landing intro overlay",
                typeof(RectTransform), typeof(UnityEngine.UI.Image));
            if (landingCamera) landingCamera.BeginLandingView();
            var overlayRect = (RectTransform)overlayRoot.transform;
            var canvas = overlayRoot.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 1000 puts the overlay above ordinary canvases, and the raycaster with
            // a clear image swallows clicks.
            canvas.sortingOrder = 1000;
            // Scaling to a 1920 by 1080 reference keeps the status label's size stable across
            // resolutions.
            var scaler = overlayRoot.AddComponent<UnityEngine.UI.CanvasScaler>();
            scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = .5f;
            overlayRoot.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            overlayRect.anchorMin = Vector2.zero; overlayRect.anchorMax = Vector2.one;
            overlayRect.offsetMin = overlayRect.offsetMax = Vector2.zero;
            // The transparent image blocks input during the landing.
            overlayRoot.GetComponent<UnityEngine.UI.Image>().color = Color.clear;

            var textObject = new GameObject("Landing status", typeof(RectTransform),
                typeof(UnityEngine.UI.Text));
            textObject.transform.SetParent(overlayRect, false);
            var label = textObject.GetComponent<UnityEngine.UI.Text>();
            label.rectTransform.anchorMin = label.rectTransform.anchorMax = new Vector2(.5f, .18f);
            label.rectTransform.sizeDelta = new Vector2(700f, 70f);
            // Uses the wave label's font when that panel exists, and Unity's built-in Arial
            // otherwise.
            label.font = WaveTimerPanel.instance
                ? WaveTimerPanel.instance.waveIndexText.font
                : Resources.GetBuiltinResource<Font>("Arial.ttf");
            label.fontSize = 28; label.alignment = TextAnchor.MiddleCenter;
            label.color = new Color(.65f, .9f, 1f); label.raycastTarget = false;
            textObject.AddComponent<UnityEngine.UI.Outline>().effectColor = new Color(0f,0f,0f,.85f);

            // Both Chinese locales get the Chinese status text.
            bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh ||
                      LocalizationManager.Instance.CurrentLang == Lang.zhTW;
            Vector3 destination = baseSprite.transform.position;
            // The ship starts 4 units left of and 12 units above the base.
            Vector3 start = destination + new Vector3(-4f, 12f, 0f);
            Camera main = Camera.main;
            // With an orthographic camera the start is pushed at least 3 units above the top of
            // the view: a camera at y 0 with size 5 needs y of 8 or more.
            if (main && main.orthographic)
                start.y = Mathf.Max(start.y, main.transform.position.y + main.orthographicSize + 3f);

            // The hull copies the base sprite at its world scale, so when it reaches full size it
            // matches the real base exactly.
            var hull = LandingPart(ship.transform, "Transforming base hull",
                baseSprite.sprite, Vector3.zero, baseSprite.transform.lossyScale,
                Color.white, baseSprite.sortingOrder);
            hull.sortingLayerID = baseSprite.sortingLayerID;
            // The full-size scale is saved, since the loop animates the hull from a fraction of
            // it.
            Vector3 finalScale = hull.transform.localScale;
            // The plates sort two steps above the base sprite, so the ship draws over the growing
            // hull.
            var model = BuildLandingShip(ship.transform, shipMaterial, shipMeshes,
                baseSprite.sortingLayerID, baseSprite.sortingOrder + 2);

            // Without the circle sprite there are no flames, dust or smoke, and the block that
            // animates them is skipped.
            Sprite shape = SpriteManager.instance ? SpriteManager.instance.circleBgSprite : null;
            SpriteRenderer flame = null, secondFlame = null, ring = null;
            SpriteRenderer[] smoke = new SpriteRenderer[40];
            if (shape)
            {
                // The reciprocal of the sprite's size makes later scale values read as world
                // units: a sprite 2 units wide gives 0.5.
                Vector3 unit = new Vector3(1f / Mathf.Max(.001f, shape.bounds.size.x),
                    1f / Mathf.Max(.001f, shape.bounds.size.y), 1f);
                flame = LandingPart(ship.transform, "Left thruster", shape,
                    new Vector3(-1.05f, -.85f, 0f), Vector3.Scale(unit, new Vector3(.72f, 2.4f, 1f)),
                    new Color(.30f,.8f,1f,.95f), baseSprite.sortingOrder - 1);
                secondFlame = LandingPart(ship.transform, "Right thruster", shape,
                    new Vector3(1.05f, -.85f, 0f), flame.transform.localScale,
                    new Color(.30f,.8f,1f,.95f), baseSprite.sortingOrder - 1);
                // The dust ring and the smoke start at zero scale and clear colour, so they stay
                // invisible until animated.
                ring = LandingPart(ship.transform, "Touchdown dust", shape,
                    new Vector3(0f, -.5f, 0f), Vector3.zero, new Color(.7f,.63f,.5f,0f),
                    baseSprite.sortingOrder - 1);
                for (int i = 0; i < smoke.Length; i++)
                    smoke[i] = LandingPart(ship.transform, "Landing smoke " + i, shape,
                        Vector3.zero, Vector3.zero, Color.clear, baseSprite.sortingOrder - 2);
                foreach (SpriteRenderer renderer in ship.GetComponentsInChildren<SpriteRenderer>())
                    renderer.sortingLayerID = baseSprite.sortingLayerID;
            }

            // Touchdown comes at 2 seconds, and the remaining 1.6 seconds play the transformation.
            const float duration = 3.6f, touchdown = 2f;
            for (float elapsed = 0f; elapsed < duration; )
            {
                // Returning to the title breaks off the landing, and finally restores the scene.
                if (!TheBase.instance || thisGameState == GameState.Title)
                    yield break;
                // Each step is capped at 0.05 seconds, so a 0.3-second hitch advances the landing
                // by only 0.05.
                elapsed += Mathf.Min(Time.unscaledDeltaTime, .05f);
                // Ease-out cubic: at 1 second descent is 0.5 and the ship has covered 1 - 0.5³ =
                // 87.5 percent of the path.
                float descent = Mathf.Clamp01(elapsed / touchdown);
                // The transformation runs from 2.25 to 3.35 seconds, smoothed at both ends.
                float touch = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((elapsed - 2.25f) / 1.1f));

                ship.transform.position = Vector3.Lerp(start, destination,
                    1f - Mathf.Pow(1f - descent, 3f));
                ship.transform.rotation = Quaternion.Euler(0f, 0f,
                    Mathf.Lerp(-12f, 0f, descent));
                hull.transform.localScale = Vector3.Scale(finalScale,
                    new Vector3(Mathf.Lerp(.40f, 1f, touch), Mathf.Lerp(.70f, 1f, touch), 1f));
                hull.color = new Color(1f, 1f, 1f, touch);
                // The model is squashed wide and flat as the hull grows, while the ship material
                // fades out and the hull fades in.
                model.localScale = new Vector3(1f + touch * .25f, 1f - touch * .35f, 1f);
                shipMaterial.color = new Color(1f, 1f, 1f, 1f - touch);

                if (flame)
                {
                    // Both thrusters switch off at touchdown.
                    flame.gameObject.SetActive(elapsed < 2f);
                    secondFlame.gameObject.SetActive(elapsed < 2f);
                    // A fast sine makes the flames flicker by 13 percent each way.
                    float pulse = 1f + .13f * Mathf.Sin(elapsed * 63f);
                    flame.transform.localScale = secondFlame.transform.localScale =
                        new Vector3(.72f * pulse / shape.bounds.size.x,
                                    2.4f * pulse / shape.bounds.size.y, 1f);
                    flame.transform.localPosition = new Vector3(-1.05f, -1.4f, 0f);
                    secondFlame.transform.localPosition = new Vector3(1.05f, -1.4f, 0f);

                    // The dust ring grows from touchdown over 1.4 seconds and fades as it spreads.
                    float impact = Mathf.Clamp01((elapsed - 2f) / 1.4f);
                    ring.transform.localScale = new Vector3(
                        (1f + impact * 8f) / shape.bounds.size.x,
                        (.15f + impact * .65f) / shape.bounds.size.y, 1f);
                    ring.color = new Color(.7f, .63f, .5f,
                        elapsed < 2f ? 0f : (1f - impact) * .75f);
                    for (int i = 0; i < smoke.Length; i++)
                    {
                        // Even indices go left and odd indices go right, so each pair of clouds is
                        // a mirrored couple.
                        float side = i % 2 == 0 ? -1f : 1f;
                        bool engineCloud = i < 16;
                        // The 16 engine clouds start in pairs every 0.13 seconds (pair 7 at 0.91);
                        // the 24 ground clouds start at 1.4 seconds and then every 0.055 (the last
                        // pair at about 2.0).
                        float birth = engineCloud ? (i / 2) * .13f
                                                  : 1.4f + ((i - 16) / 2) * .055f;
                        float age = elapsed - birth;
                        float life = engineCloud ? 1f : 1.65f;
                        float p = Mathf.Clamp01(age / life);
                        float size = engineCloud ? Mathf.Lerp(.22f,1.2f,p)
                                                 : Mathf.Lerp(.45f,1.8f,p);
                        Vector3 point;
                        if (engineCloud)
                        {
                            // Each engine cloud sits where the ship was at the cloud's start time,
                            // so the clouds trail behind the descent.
                            float enginePhase = Mathf.Clamp01(birth / touchdown);
                            point = Vector3.Lerp(start, destination,
                                1f - Mathf.Pow(1f - enginePhase, 3f)) +
                                    new Vector3(side * (1.05f + p * .35f), -1.7f - p * 1.8f, 0f);
                        }
                        else point = destination +
                            new Vector3(side * (.8f + p * (3.5f + i % 4 * .25f)), -.5f + p * .7f, 0f);
                        smoke[i].transform.position = point;
                        smoke[i].transform.localScale = new Vector3(
                            size / shape.bounds.size.x,
                            size * (engineCloud ? 1.2f : .7f) / shape.bounds.size.y, 1f);
                        // The alpha rises and falls along a sine over the cloud's life and is zero
                        // before its start time and after its end.
                        smoke[i].color = new Color(
                            engineCloud ? .58f : .7f,
                            engineCloud ? .7f : .63f,
                            engineCloud ? .8f : .51f,
                            age < 0f || age >= life ? 0f : Mathf.Sin(p * Mathf.PI) * .6f);
                    }
                }

                // Three status texts follow the phases: descending before 2 seconds, touchdown
                // until 3.3 seconds, and ready after that.
                label.text = elapsed < touchdown
                    ? (zh ? "正在降落星球表面…" : "DESCENDING TO THE SURFACE…")
                    : elapsed < 3.3f
                        ? (zh ? "着陆完成 · 基地展开中" : "TOUCHDOWN · DEPLOYING BASE")
                        : (zh ? "基地就绪" : "BASE READY");
                // One yield per frame; UpdateLandingIntro resumes from here on its next call.
                yield return null;
            }

            // The assembled base now owns the scene: show the miners again
            // before the final phase.
            for (int i = 0; i < miners.Length; i++)
                if (miners[i]) miners[i].enabled = minerEnabled[i];

            // Taking a copy of the robot list keeps this loop's indices fixed even if the list
            // changes meanwhile.
            var robots = RobotManager.instance ? RobotManager.instance.robotList.ToArray()
                                               : Array.Empty<MiningRobot>();
            Vector3 exitOrigin = TheBase.instance.transform.position;
            // Phase two lasts 1.15 seconds with the same capped step.
            for (float t = 0f; t < 1.15f; t += Mathf.Min(Time.unscaledDeltaTime, .05f))
            {
                if (!TheBase.instance || thisGameState == GameState.Title) yield break;
                // The camera is given progress from 0 to 1 through this phase.
                if (landingCamera) landingCamera.SetLandingViewProgress(t / 1.15f);
                // Let the miners visibly exit the base before the player HUD follows.
                for (int i = 0; i < robots.Length; i++)
                {
                    if (robots[i] && robots[i].gameObject.activeInHierarchy)
                    {
                        // Miners walk toward the side where the gold mine lies.
                        float side = Mine.goldMine && Mine.goldMine.transform.position.x < exitOrigin.x ? -1f : 1f;
                        // Each miner stops a little farther out: index 2 ends 0.65 + 0.36 = 1.01
                        // units from the base, which it reaches at 0.7 seconds.
                        robots[i].transform.position = exitOrigin +
                            Vector3.right * side * (.65f + i * .18f) *
                            Mathf.SmoothStep(0f, 1f, t / .7f);
                        if (robots[i].robotRoot)
                            robots[i].robotRoot.transform.rotation =
                                Quaternion.Euler(0f, side < 0f ? 180 : 0, 0f);
                    }
                }

                // The health slider fades in between 0.3 and 0.7 seconds.
                if (healthGroup) healthGroup.alpha =
                    healthAlpha * Mathf.Clamp01((t - .3f) / .4f);
                // The HUD's fade and scale-up finish at 0.65 seconds.
                float hudProgress = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / .65f));
                hudGroup.alpha = hudAlpha * hudProgress;
                for (int i = 0; i < hudPanels.Count; i++)
                    if (hudPanels[i]) hudPanels[i].localScale = hudScales[i] *
                        Mathf.Lerp(.94f, 1f, hudProgress);
                label.text = zh ? "基地就绪 · 矿机出舱" : "BASE READY · DEPLOYING WORKERS";
                yield return null;
            }
        }
        finally
        {
            // The camera is told whether gameplay continues, which is false when the landing ended
            // because of the title.
            if (landingCamera) landingCamera.FinishLandingView(thisGameState != GameState.Title);
            // Each null check skips objects destroyed during the landing.
            for (int i = 0; i < hidden.Length; i++)
                if (hidden[i]) hidden[i].enabled = enabledBefore[i];
            for (int i = 0; i < miners.Length; i++)
                if (miners[i]) miners[i].enabled = minerEnabled[i];
            if (healthGroup) healthGroup.alpha = healthAlpha;
            if (hudGroup)
            {
                hudGroup.alpha = hudAlpha;
                hudGroup.interactable = hudInteractable;
                hudGroup.blocksRaycasts = hudRaycasts;
            }
            for (int i = 0; i < hudPanels.Count; i++)
                if (hudPanels[i]) hudPanels[i].localScale = hudScales[i];
            // Destroying the ship GameObject does not free the meshes and material created at
            // runtime, so they are destroyed one by one.
            if (ship) Destroy(ship);
            foreach (Mesh mesh in shipMeshes) if (mesh) Destroy(mesh);
            if (shipMaterial) Destroy(shipMaterial);
            if (blocker) Destroy(blocker);
        }
    }
    /// <summary>
    /// Builds the ship out of flat coloured polygons under parent. Every mesh goes into meshes so
    /// the caller can destroy it, and each plate's sorting order is order plus its depth, so deeper
    /// plates draw on top.
    /// </summary>
    static Transform BuildLandingShip(Transform parent, Material material,
        List<Mesh> meshes, int layer, int order)
    {
        var model = new GameObject("Armoured landing craft").transform;

        // Fan-triangulates from the first point, which needs at least three points listed in order
        // around a convex shape: four corners give triangles (0,1,2) and (0,2,3).
        void Plate(string name, Color color, int depth, float[] xy)
        {
            int count = xy.Length / 2, triangleCount = count - 2;
            var vertices = new Vector3[count]; var colors = new Color[count]; var triangles = new int[triangleCount * 3];
            for (int i = 0; i < count; i++)
            {
                vertices[i] = new Vector3(xy[i * 2], xy[i * 2 + 1], 0f); colors[i] = color;
            }
            for (int i = 0; i < triangleCount; i++)
            {
                triangles[i * 3] = 0; triangles[i * 3 + 1] = i + 1; triangles[i * 3 + 2] = i + 2;
            }
            // The colour is stored per vertex, so one shared material can draw every plate in its
            // own colour.
            var mesh = new Mesh { name = name, vertices = vertices, colors = colors, triangles = triangles };
            mesh.RecalculateBounds(); meshes.Add(mesh);
            var plate = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            plate.transform.SetParent(model, false);
            plate.GetComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = plate.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = material; renderer.sortingLayerID = layer;
            renderer.sortingOrder = order + depth;
        }

        // Attached without keeping world position, so the plate coordinates are local to the ship.
        model.SetParent(parent, false);
        Color shadow = new Color(.055f,.085f,.12f), steel = new Color(.57f,.68f,.75f), light = new Color(.83f,.90f,.92f);
        Plate("Ship silhouette", shadow, 0, new[] { -1.95f,-.28f, -1.55f,.12f, -.67f,.54f, -.37f,1.2f, .37f,1.2f, .67f,.54f, 1.55f,.12f, 1.95f,-.28f });
        Plate("Main fuselage", steel, 1, new[] { -.62f,-.38f, -.64f,.45f, -.33f,1.12f, .33f,1.12f, .64f,.45f, .62f,-.38f });
        Plate("Nose armour", light, 2, new[] { -.31f,1.08f, .31f,1.08f, .49f,.69f, -.49f,.69f });
        Plate("Cockpit frame", shadow, 2, new[] { -.46f,.61f, .46f,.61f, .53f,.20f, -.53f,.20f });
        Plate("Cyan cockpit", new Color(.16f,.67f,.83f), 3, new[] { -.37f,.54f, .37f,.54f, .43f,.28f, -.43f,.28f });
        Plate("Cockpit reflection", new Color(.65f,.95f,1f), 4, new[] { -.35f,.53f, .12f,.53f, -.05f,.40f, -.39f,.40f });
        Plate("Centre seam", shadow, 4, new[] { -.025f,.57f, .025f,.57f, .025f,.22f, -.025f,.22f });
        Plate("Cargo hatch", new Color(.27f,.38f,.46f), 2, new[] { -.38f,.09f, .38f,.09f, .38f,-.32f, -.38f,-.32f });
        // Side -1 builds the left wing and engine and side 1 mirrors them to the right.
        for (int side = -1; side <= 1; side += 2)
        {
            Plate("Swept wing", new Color(.30f,.43f,.53f), 1, new[] { side*.62f,.42f, side*1.45f,.04f, side*1.78f,-.23f, side*.63f,-.24f });
            Plate("Wing highlight", steel, 2, new[] { side*.72f,.31f, side*1.36f,.015f, side*1.49f,-.08f, side*.74f,-.07f });
            Plate("Engine housing", shadow, 3, new[] { side*.85f,.15f, side*1.27f,.15f, side*1.32f,-.49f, side*.82f,-.49f });
            Plate("Engine armour", light, 4, new[] { side*.91f,.12f, side*1.20f,.12f, side*1.23f,-.30f, side*.88f,-.30f });
            Plate("Warning stripe", new Color(1f,.66f,.21f), 5, new[] { side*.90f,-.16f, side*1.22f,-.16f, side*1.23f,-.25f, side*.88f,-.25f });
            Plate("Landing skid", shadow, 3, new[] { side*.54f,-.37f, side*.70f,-.37f, side*.85f,-.64f, side*.46f,-.64f });
        }
        return model;
    }

    /// <summary>
    /// Creates one child sprite at the given local position, scale, colour and sorting order.
    /// </summary>
    static SpriteRenderer LandingPart(Transform parent, string name, Sprite sprite,
        Vector3 position, Vector3 scale, Color color, int order)
    {
        var part = new GameObject(name);
        part.transform.SetParent(parent, false);
        part.transform.localPosition = position;
        part.transform.localScale = scale;
        var renderer = part.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.color = color;
        renderer.sortingOrder = order;
        return renderer;
    }

    /// <summary>
    /// The choice is saved right away, so it survives a scene reload.
    /// </summary>
    public void SetPlanetIndex(int index)
    {
        currentPlanetIndex = index;
        GetPlanetData();
        GameFileManager.instance.currentGameFile.currentChooseLevelIndex = currentPlanetIndex;
        GameFileManager.instance.SaveGameFile();
    }

    void GetPlanetData()
    {
        // Loads every level asset from the levelDataSOs resource folder on each call.
        var allData = Resources.LoadAll<LevelDataSO>("levelDataSOs");
        foreach (var data in allData)
        {
            // If several assets share an index, the last one in load order wins; if none match,
            // the previous value stays.
            if (data.levelIndex == currentPlanetIndex)
                currentPlanetDataSO = data;
        }
    }

    /// <summary>
    /// A planet with exactly one starting device equips it; any other count queues a device choice
    /// instead.
    /// </summary>
    public void CheckMiningDevice()
    {
        if (currentPlanetDataSO.miningDeviceDataSOs.Count == 1)
        {
            switch (currentPlanetDataSO.miningDeviceDataSOs[0].deviceKey)
            {
                case "robot":
                    MiningDeviceManager.instance.SetDevice(MiningDeviceManager.DeviceType.robot);
                    break;
                case "goldRush":
                    MiningDeviceManager.instance.SetDevice(MiningDeviceManager.DeviceType.goldRush);
                    break;
                case "missileDrone":
                    MiningDeviceManager.instance.SetDevice(MiningDeviceManager.DeviceType.missileDrone);
                    break;
            }

            // GetDevice runs even when the key matches none of the three cases, in which case no
            // type was set beforehand.
            MiningDeviceManager.instance.GetDevice();
        }
        else
        {
            // item没有开局装备矿机
            toDoEventList.Add(ToDoEventType.miningDeviceChoose);
        }
    }

    /// <summary>
    /// Application.Quit has no effect in the editor.
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Collects each non-endless level that this planet unlocks and the save file does not list
    /// yet.
    /// </summary>
    public void CheckNewUnlockStuff()
    {
        UnlockNewStuffPanel panel = null;
        foreach (var level in currentPlanetDataSO.unlockLevelDataSOList)
        {
            if (level.endlessLevel) continue; // 不会添加到解锁界面里
            if (!GameFileManager.instance.currentGameFile.unlockedLevelList.Contains(level.name))
            {
                // The panel is created only when the first such level is found, so nothing appears
                // if all of them are already unlocked.
                if (panel == null)
                {
                    UnlockNewStuffPanel.NewUnlockNewStuffPanel();
                    panel = UnlockNewStuffPanel.instance;
                }

                panel.AddLevelDataSO(level);
            }
        }
    }

    /// <summary>
    /// 加速
    /// </summary>
    public void GameSpeedUp()
    {
        // Cycles Normal, Double, FourTimes, then back to Normal.
        switch (thisTimeScaleType)
        {
            case TimeScaleType.Normal:
                thisTimeScaleType = TimeScaleType.Double;
                break;
            case TimeScaleType.Double:
                thisTimeScaleType = TimeScaleType.FourTimes;
                break;
            case TimeScaleType.FourTimes:
                thisTimeScaleType = TimeScaleType.Normal;
                break;
        }

        // Applies the new speed through GameUnPause, so pressing it while paused also resumes
        // unless a selection panel holds time.
        GameUnPause();
    }

    /// <summary>
    /// 减速
    /// </summary>
    public void GameSpeedDown()
    {
        // Cycles the other way: Normal, FourTimes, Double, then Normal.
        switch (thisTimeScaleType)
        {
            case TimeScaleType.Normal:
                thisTimeScaleType = TimeScaleType.FourTimes;
                break;
            case TimeScaleType.Double:
                thisTimeScaleType = TimeScaleType.Normal;
                break;
            case TimeScaleType.FourTimes:
                thisTimeScaleType = TimeScaleType.Double;
                break;
        }

        GameUnPause();
    }

    /// <summary>
    /// 升级时候触发的
    /// </summary>
    public void UpgradeEvent()
    {
        // The count is cast to int, so 2.7 gives 2 pickups.
        if (GameFileManager.instance.upgradeGetDiamondCount > 0)
        {
            // The ore type is drawn at random from the planet's drop table.
            var type = currentPlanetDataSO.GetRandomDropOreType();
            var fly = GetGoldEffect.NewGetGoldEffect(transform.position,
                (int)GameFileManager.instance.upgradeGetDiamondCount);
            fly.thisOreType = type;
        }
    }

    /// <summary>
    /// Only refreshes the upgrade panel.
    /// </summary>
    public void AddWeapon()
    {
        UpgradePanel.instance.RefreshPanel();
    }

    /// <summary>
    /// Order matters: the landing is stepped first, so a resume it schedules can be acted on by the
    /// event poll in the same frame.
    /// </summary>
    private void Update()
    {
        UpdateLandingIntro();
        // The poll compares against unscaled time, so queued events still open while the game is
        // paused.
        if (nextEventCheck >= 0f && Time.unscaledTime >= nextEventCheck) CheckEvent();
        CheckProgressDiagnostic();
        // Escape is handled only during an active mining or fighting phase.
        if (thisGameState == GameState.Mining || thisGameState == GameState.Fighting)
        {
            EscapePauseLogic();
        }
    }

    /// <summary>
    /// Logs a warning when a live run is stuck: either fighting with no monsters and no pending
    /// batches, or stopped at time scale 0 with no window to explain it.
    /// </summary>
    void CheckProgressDiagnostic()
    {
        var monsters = MonsterManager.instance;
        bool apparentlyIdle = thisGameState == GameState.Fighting && fightning &&
            monsters && monsters.monsterList.Count == 0 && monsters.spawnMonsterLogicList.Count == 0;
        // The landing and open windows are excluded, because they stop progress on purpose.
        bool progressBlocked = thisGamePlayingState == GamePlayingState.Playing &&
            thisGameState != GameState.Title && !TrainingRange.IsActive &&
            !landingIntroPlaying && !ProgressWindowOpen && (apparentlyIdle || Time.timeScale <= 0f);
        // Any moment of normal progress restarts the stall clock.
        if (!progressBlocked) { stalledSince = -1f; return; }
        if (stalledSince < 0f) stalledSince = Time.unscaledTime;
        // If progress is blocked from unscaled 100, the first warning comes at 105 and a repeat no
        // earlier than 120.
        if (Time.unscaledTime - stalledSince < 5f || Time.unscaledTime < nextStallWarning) return;
        nextStallWarning = Time.unscaledTime + 15f;
        Debug.LogWarning("[WaveFlow] Progress blocked: " + ProgressDiagnostic());
    }

    /// <summary>
    /// Builds a single-line summary of wave, state, time scale, monsters, queue and pending flags,
    /// for logs and the context menu.
    /// </summary>
    public string ProgressDiagnostic()
    {
        var monsters = MonsterManager.instance;
        return "wave=" + waveIndex + ", state=" + thisGameState +
            ", playing=" + thisGamePlayingState + ", paused=" + paused +
            ", timeScale=" + Time.timeScale + ", fighting=" + fightning +
            ", monsters=" + (monsters ? monsters.monsterList.Count : 0) +
            ", batches=" + (monsters ? monsters.spawnMonsterLogicList.Count : 0) +
            ", queue=[" + string.Join(",", toDoEventList) + "]" +
            ", eventScheduled=" + EventCheckScheduled +
            ", settlementPending=" + waveReportPending +
            ", windowOpen=" + ProgressWindowOpen;
    }

    /// <summary>
    /// Adds an inspector context-menu entry that prints the same summary.
    /// </summary>
    [ContextMenu("Log Wave Progress")]
    public void LogProgressDiagnostic() => Debug.Log("[WaveFlow] " + ProgressDiagnostic());

    /// <summary>
    /// Escape toggles the pause menu during play, except during the landing, the training range or
    /// a modal report.
    /// </summary>
    public void EscapePauseLogic() //战斗过程中的按ESC暂停的逻辑
    {
        if (landingIntroPlaying) return; // do not pause during the landing intro
        // The training range uses GamePause itself.
        if (TrainingRange.IsActive) return;
        // Escape is ignored while a modal window owns the pause.
        if (WaveReportFlow.ModalOpen || UpdateLogPanel.ModalOpen) return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The paused flag decides between opening the pause panel and resuming from it.
            if (paused == false)
            {
                if (gameCanvas)
                {
                    gameCanvas.PauseButtonClick();
                }
            }
            else
            {
                PausePanel.instance.ResumeButtonClick();
            }
        }
    }

    public void GameFirstBeginOnPlanet()
    {
        // Only the first completion callback passes, because the flag is cleared before LevelStart
        // runs.
        if (!introductionPlaying) return; // Never let an early StoryCanvas callback reopen/restart a run.
        introductionPlaying = false;
        LevelStart();

        // The story is marked as seen only after the level has started, and saved at once.
        GameFileManager.instance.currentGameFile.showStory = true;
        GameFileManager.instance.SaveGameFile();
    }

    /// <summary>
    /// Called on both defeat and victory. It may change the level chosen in the save, and starts
    /// the base-destroyed story on planets that use it.
    /// </summary>
    public void LeavePlanet()
    {
        if (currentPlanetDataSO.fightOverSetChoosedLevel)
        {
            GameFileManager.instance.currentGameFile.currentChooseLevelIndex =
                currentPlanetDataSO.fightOverSetChoosedLevelIndex;
            GameFileManager.instance.SaveGameFile();
        }

        // For those planets the lab is recommended after the intro, whether the run was won or
        // lost.
        if (currentPlanetDataSO.leavePlanetWithBaseDestroyedStoryAnimation)
        {
            PassSceneTempDataManager.instance.recommendLabAfterIntro = true;

            // On defeat the story waits briefly so the destruction can be seen; on any other state
            // it starts at once.
            if (thisGamePlayingState == GamePlayingState.GameOver)
            {
                // The pending flag makes sure the delayed story starts only once.
                if (!baseDestroyedStoryPending)
                {
                    baseDestroyedStoryPending = true;
                    StartCoroutine(DelayBaseDestroyedStory());
                }
            }
            else
            {
                ShowBaseDestroyedStoryCanvas();
            }
        }
    }

    /// <summary>
    /// Set when the delayed story is started, so a second defeat call does not start another.
    /// </summary>
    bool baseDestroyedStoryPending;
    /// <summary>The destruction must show briefly before the story starts.</summary>
    IEnumerator DelayBaseDestroyedStory()
    {
        // Real-time waiting keeps the delay running while time is paused.
        yield return new WaitForSecondsRealtime(1.5f);
        ShowBaseDestroyedStoryCanvas();
    }

    /// <summary>
    /// Hides the planet and HUD before the story canvas opens over them.
    /// </summary>
    void ShowBaseDestroyedStoryCanvas()
    {
        gameCanvas.gameObject.SetActive(false);
        planetRoot.gameObject.SetActive(false);
        StoryCanvas.NewStoryCanvas().StartBaseDestroyedStory();
    }

    /// <summary>
    /// GameUnPause turns these into time scales 1, 2 and 4.
    /// </summary>
    public enum TimeScaleType
    {
        Normal,
        Double,
        FourTimes,
    }

    /// <summary>
    /// Title is the state before a run starts or during the opening story; Mining and Fighting
    /// alternate during play.
    /// </summary>
    public enum GameState
    {
        Title,
        Mining,
        Fighting,
    }

    /// <summary>
    /// Only Playing lets timers, events and settlement run; GameOver and GameWin are final for the
    /// attempt.
    /// </summary>
    public enum GamePlayingState
    {
        Playing,
        GameOver,
        GameWin,
    }
}
