/*
 * Manages the in-game canvas: it publishes itself as a static instance, makes sure the relic
 * button components are attached, restyles the pause button and adds an endless-mode speed button
 * beside it, and spawns UI panel prefabs as its children. Start finds the pause button by its
 * inspector-wired click target, moves it into the wave timer panel, builds the speed button next
 * to it, hides the original art and draws two white bars. Update refreshes the speed button every
 * frame from GameManager state. Several spawn methods pause the game through
 * GameManager.GamePause, while weapon and relic choices go through WaveReportFlow.Supply with an
 * opener callback.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameCanvas : MonoBehaviour
{
    /// <summary>
    /// Set in both Awake and OnEnable, and cleared in OnDisable only while it still points at this
    /// canvas, so disabling an older canvas does not wipe a newer one's reference.
    /// </summary>
    public static GameCanvas instance;
    public WaveTimerPanel waveTimerPanel;
    public GameObject upgradeButtonPanel;
    /// <summary>
    /// Stays null until CreateEndlessSpeedButton runs; RefreshEndlessSpeedButton returns early
    /// while it is null, and its presence also stops a second speed button from being built.
    /// </summary>
    Button endlessSpeedButton;
    Text endlessSpeedLabel;

    void Awake()
    {
        instance = this;
    }
    void OnEnable() { instance = this; }

    private void Start()
    {
        // Each component is added only when missing, so a canvas that already carries one in the
        // scene does not get a duplicate.
        if (!GetComponent<TacticalRelicButtons>()) gameObject.AddComponent<TacticalRelicButtons>();
        if (!GetComponent<SpecialRelicButtons>()) gameObject.AddComponent<SpecialRelicButtons>();
        if (!GetComponent<UtilityRelicButtons>()) gameObject.AddComponent<UtilityRelicButtons>();
        if (!GetComponent<InfinityGauntletButton>()) gameObject.AddComponent<InfinityGauntletButton>();
        bool linkedBlueprint = false;
        foreach (var component in GetComponents<InfinityGauntletButton>()) if (component.blueprintCopy) linkedBlueprint = true;
        if (!linkedBlueprint) gameObject.AddComponent<InfinityGauntletButton>().blueprintCopy = true;
        // Includes inactive children. A button counts as the pause button only when one of its
        // serialized onClick entries calls PauseButtonClick on this component; listeners added at
        // runtime with AddListener are not persistent and are not counted.
        foreach (var button in GetComponentsInChildren<Button>(true))
        {
            bool isPause = false;
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
                if (button.onClick.GetPersistentTarget(i) == this && button.onClick.GetPersistentMethodName(i) == "PauseButtonClick") isPause = true;
            if (!isPause) continue;
            // Without a wave timer panel the button keeps its original parent and layout but is
            // still restyled below.
            if (waveTimerPanel)
            {
                var xform = (RectTransform)button.transform;
                xform.SetParent(waveTimerPanel.transform, false);
                // Centre anchors and pivot make anchoredPosition an offset from the centre of the
                // wave timer panel: x 228 on desktop or 260 on mobile, y -15.
                xform.anchorMin = xform.anchorMax = new Vector2(.5f, .5f); xform.pivot = new Vector2(.5f, .5f);
                xform.localScale = Vector3.one; xform.localRotation = Quaternion.identity;
                xform.sizeDelta = MobilePlanetAccess.IsMobile ? new Vector2(88f, 88f) : new Vector2(36f, 36f);
                xform.anchoredPosition = new Vector2(MobilePlanetAccess.IsMobile ? 260 : 228, -15);
            }
            // Called for every matching button, but the guard at the top of
            // CreateEndlessSpeedButton builds only one speed button.
            CreateEndlessSpeedButton(button);
            // Graphics are made fully transparent rather than disabled, so the button stays
            // enabled with only its art hidden.
            foreach (var graphic in button.GetComponentsInChildren<Graphic>(true)) graphic.color = Color.clear;
            for (int bar = 0; bar < 2; bar++)
            {
                var img = new GameObject("Pause bar", typeof(RectTransform), typeof(Image)); var xf = (RectTransform)img.transform;
                xf.SetParent(button.transform, false); xf.anchoredPosition = new Vector2(bar == 0 ? -7 : 7, 0); xf.sizeDelta = new Vector2(5, 23);
                if (MobilePlanetAccess.IsMobile) { xf.anchoredPosition = new Vector2(bar == 0 ? -11 : 11, 0); xf.sizeDelta = new Vector2(8, 36); }
                img.GetComponent<Image>().color = Color.white; img.GetComponent<Image>().raycastTarget = false;
            }
        }
    }

    /// <summary>
    /// Builds the speed button as a sibling of the pause button, copying its anchors and pivot so
    /// the two share one reference point.
    /// </summary>
    void CreateEndlessSpeedButton(Button pause)
    {
        if (endlessSpeedButton) return;
        var anchor = (RectTransform)pause.transform;
        var obj = new GameObject("Endless speed", typeof(RectTransform), typeof(Image), typeof(Button));
        var xf = (RectTransform)obj.transform;
        xf.SetParent(anchor.parent, false); xf.anchorMin = anchor.anchorMin; xf.anchorMax = anchor.anchorMax; xf.pivot = anchor.pivot;
        xf.sizeDelta = MobilePlanetAccess.IsMobile ? new Vector2(104, 88) : new Vector2(70, 40);
        xf.anchoredPosition = anchor.anchoredPosition + Vector2.right * (anchor.sizeDelta.x * .5f + xf.sizeDelta.x * .5f + 12);
        var image = obj.GetComponent<Image>(); image.color = new Color(.035f, .14f, .20f, .95f);
        endlessSpeedButton = obj.GetComponent<Button>(); endlessSpeedButton.targetGraphic = image;
        var label = new GameObject("Speed label", typeof(RectTransform), typeof(Text));
        var lx = (RectTransform)label.transform;
        lx.SetParent(xf, false); lx.anchorMin = Vector2.zero; lx.anchorMax = Vector2.one; lx.offsetMin = lx.offsetMax = Vector2.zero;
        endlessSpeedLabel = label.GetComponent<Text>();
        // Reuses the wave index font when the wave timer panel exists, otherwise Unity's built-in
        // legacy runtime font.
        endlessSpeedLabel.font = waveTimerPanel ? waveTimerPanel.waveIndexText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        endlessSpeedLabel.fontSize = MobilePlanetAccess.IsMobile ? 34 : 25;
        endlessSpeedLabel.fontStyle = FontStyle.Bold;
        endlessSpeedLabel.alignment = TextAnchor.MiddleCenter;
        endlessSpeedLabel.raycastTarget = false;
        RelicRarityOutline.Create(xf, new Color(.28f, .88f, 1f));
        endlessSpeedButton.onClick.AddListener(() =>
        {
            var game = GameManager.instance;
            // Clicks are ignored unless the game exists, is unpaused, no wave report modal is
            // open, the current planet is an endless level, the state is Playing and the training
            // range is inactive.
            if (!game || game.paused || WaveReportFlow.ModalOpen || !game.currentPlanetDataSO ||
                !game.currentPlanetDataSO.endlessLevel || game.thisGamePlayingState != GameManager.GamePlayingState.Playing ||
                TrainingRange.IsActive) return;
            game.GameSpeedUp();
            // Refreshes straight away so the label shows the new speed in the same frame instead
            // of waiting for Update.
            RefreshEndlessSpeedButton();
        });
        RefreshEndlessSpeedButton();
    }

    void RefreshEndlessSpeedButton()
    {
        if (!endlessSpeedButton) return;
        var game = GameManager.instance;
        // The button exists only during endless-level play with no progress window and no training
        // range; otherwise it is hidden and the label is left alone.
        bool combat = game && game.currentPlanetDataSO && game.currentPlanetDataSO.endlessLevel &&
            !game.ProgressWindowOpen && game.thisGamePlayingState == GameManager.GamePlayingState.Playing &&
            !TrainingRange.IsActive;
        endlessSpeedButton.gameObject.SetActive(combat);
        if (!combat) return;
        // Maps the time scale to a multiplier: FourTimes gives 4, Double gives 2, any other value
        // gives 1. For example, Double shows "2×" in cyan, while normal speed shows "1×" in white.
        int scale = game.thisTimeScaleType == GameManager.TimeScaleType.FourTimes ? 4 : game.thisTimeScaleType == GameManager.TimeScaleType.Double ? 2 : 1;
        endlessSpeedLabel.text = scale + "×";
        endlessSpeedLabel.color = scale == 1 ? Color.white : new Color(.35f, .95f, 1f);
        // While paused or while a wave report modal is open, the button stays visible but cannot
        // be clicked.
        endlessSpeedButton.interactable = !game.paused && !WaveReportFlow.ModalOpen;
    }


    void OnDisable()
    {
        if (instance == this) instance = null;
    }

    // Update is called once per frame
    void Update()
    {
        // The speed button is polled every frame because game state changes elsewhere without
        // notifying this canvas.
        RefreshEndlessSpeedButton();
    }

    public void SpawnWeaponChoosePanel()
    {
        // Passes the opener to WaveReportFlow.Supply as a callback instead of spawning the panel
        // here; the flag is true for weapon choices and false for relic choices.
        WaveReportFlow.Supply(true, OpenSpawnWeaponChoosePanel);
    }
    void OpenSpawnWeaponChoosePanel()
    {
        Instantiate(Resources.Load<WeaponChoosePanel>("Prefab/ui/WeaponChoosePanel"), transform);
    }

    public void SpawnUpgradePanel()
    {
        // The upgrade panel opens directly, without WaveReportFlow, and the game is paused after
        // the panel is created.
        Instantiate(Resources.Load<UpgradePanel>("Prefab/ui/UpgradePanel"), transform);
        GameManager.instance.GamePause();
    }

    public void SpawnRelicChoosePanel()
    {
        WaveReportFlow.Supply(false, OpenSpawnRelicChoosePanel);
    }

    public void SpawnRelicChoosePanelDirect()
    {
        WaveReportFlow.Supply(false, OpenSpawnRelicChoosePanel);
    }

    public void SpawnTripleRelicChoice()
    {
        GameManager.instance.GamePause();
        // Skips WaveReportFlow. forceThreeChoices is set on the fresh instance right after
        // Instantiate, before the panel's own Start can run.
        Instantiate(Resources.Load<RelicChoosePanel>("Prefab/ui/RelicChoosePanel"), transform).forceThreeChoices = true;
    }
    void OpenSpawnRelicChoosePanel()
    {
        GameManager.instance.GamePause();
        Instantiate(Resources.Load<RelicChoosePanel>("Prefab/ui/RelicChoosePanel"), transform);
    }

    public void SpawnGameOverPanel()
    {
        Instantiate(Resources.Load<GameOverPanel>("Prefab/ui/gameOverPanel"), transform);
    }

    public void SpawnGameWinPanel()
    {
        Instantiate(Resources.Load<GameWinPanel>("Prefab/ui/gameWinPanel"), transform);
    }

    public void SpawnMiningDeviceChoosePanel()
    {
        Instantiate(Resources.Load<MiningDeviceChoosePanel>("Prefab/ui/miningDeviceChoosePanel"), transform);
    }

    public void SpawnDuplicateRelicPanel()
    {
        // If a candidate is rolled, it is added to RelicManager inside an EndlessRunExport
        // decision whose only option is that relic, chosen at index 0. A toast is then shown,
        // using the wave index font when it is available.
        var candidate = DuplicateRelicToast.RollCandidate(); if (candidate)
        {
            string type = "relic_duplicate", option = candidate.name;
            var choices = new List<string> { candidate.name };
            var decision = EndlessRunExport.BeginDecision(type, option, choices, 0);
            RelicManager.instance.AddRelicDataSO(candidate, false);
            EndlessRunExport.CompleteDecision(decision);
            DuplicateRelicToast.Show(candidate, transform, waveTimerPanel && waveTimerPanel.waveIndexText ? waveTimerPanel.waveIndexText.font : null);
        }
        // Runs whether or not a candidate was rolled, so the event is always closed.
        StartCoroutine(FinishDuplicateNextFrame());
    }

    /// <summary>
    /// Yielding null waits one frame before GameManager.EventOver is called.
    /// </summary>
    IEnumerator FinishDuplicateNextFrame() { yield return null; GameManager.instance.EventOver(); }
    void OpenSpawnDuplicateRelicPanel()
    {
        var panel = Instantiate(Resources.Load<RelicChoosePanel>("Prefab/ui/RelicChoosePanel"), transform);
        panel.currentChooseType = RelicChoosePanel.ChooseType.Duplicate;
    }

    public void UpgradeButtonClick()
    {
        SpawnUpgradePanel();
    }

    public void HideWaveTimerPanel()
    {
        waveTimerPanel?.gameObject.SetActive(false);
    }

    public void ShowWaveTimerPanel()
    {
        waveTimerPanel?.gameObject.SetActive(true);
    }

    public void DebugAddWeapon()
    {
        Instantiate(Resources.Load<DebugAddWeaponPanel>("Prefab/ui/debugAddWeaponPanel"), transform);
        GameManager.instance.GamePause();
    }

    public void DebugAddRelic()
    {
        Instantiate(Resources.Load<DebugAddRelicPanel>("Prefab/ui/debugAddRelicPanel"), transform);
        GameManager.instance.GamePause();
    }
    
    public void PauseButtonClick()
    {
        // Ignores the click while the game is already paused, so a second pause panel is never
        // stacked over the first.
        if (GameManager.instance.paused) return;
        Instantiate(Resources.Load<PausePanel>("Prefab/ui/pausePanel"), transform);
        GameManager.instance.GamePause();
    }
}
