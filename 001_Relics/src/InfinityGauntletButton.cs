/*
 * Builds a runtime button for the infinity gauntlet relic that triggers a snap, which eliminates a
 * number of randomly chosen live monsters. Without blueprintCopy it tracks the modular gauntlet;
 * with it, it tracks the blueprint relic, but only when that relic is the gauntlet. Start builds
 * the button hidden. Update decides each frame whether it is shown, whether it is ready, and sets
 * its label and charge fill from InfinityGauntletRules. Snap re-checks combat and readiness,
 * consumes the charge, then eliminates the chosen victims.
 */
using System;
using System.Collections.Generic;
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.UI;

public sealed class InfinityGauntletButton : MonoBehaviour
{
    public bool blueprintCopy;
    Button button; Text label;
    ActiveRelicButtonVisual visual;
    /// <summary>
    /// Null when there is no RelicManager, when the modular gauntlet is absent, or, for the
    /// blueprint copy, when the blueprint relic is missing or is a different relic.
    /// </summary>
    RelicInstance Relic
    {
        get
        {
            return RelicManager.instance
                ? (blueprintCopy
                    ? RelicManager.instance.BlueprintRelic?.Data.relicName == "infinityGauntlet" ? RelicManager.instance.BlueprintRelic : null
                    : RelicManager.instance.GetModularRelic("infinityGauntlet"))
                : null;
        }
    }
    void Start()
    {
        var root = new GameObject("Infinity gauntlet snap", typeof(RectTransform), typeof(Image), typeof(Button));
        root.transform.SetParent(transform, false);
        var xform = (RectTransform)root.transform; xform.anchorMin = xform.anchorMax = new Vector2(1, .5f); xform.pivot = new Vector2(1, .5f);
        // Anchored to the right edge at mid-height, 280x88, and registered with
        // ActiveRelicButtonLayout in slot 0.
        xform.sizeDelta = new Vector2(280, 88); ActiveRelicButtonLayout.Register(xform, 0);
        root.GetComponent<Image>().color = new Color(.18f, .12f, .27f, .95f);
        button = root.GetComponent<Button>(); button.onClick.AddListener(Snap);
        var text = new GameObject("Snap status", typeof(RectTransform), typeof(Text)); text.transform.SetParent(xform, false);
        label = text.GetComponent<Text>(); label.rectTransform.anchorMin = Vector2.zero; label.rectTransform.anchorMax = Vector2.one;
        label.rectTransform.offsetMin = new Vector2(8, 6); label.rectTransform.offsetMax = new Vector2(-8, -6);
        label.font = WaveTimerPanel.instance ? WaveTimerPanel.instance.waveIndexText.font : Resources.GetBuiltinResource<Font>("Arial.ttf");
        label.fontSize = 24; label.alignment = TextAnchor.MiddleCenter; label.color = new Color(1, .84f, .45f); label.raycastTarget = false;
        visual = root.AddComponent<ActiveRelicButtonVisual>();
        visual.Build(button, label, new Color(1f, .77f, .31f), false);
        root.SetActive(false);
    }
    /// <summary>
    /// True only during the Fighting state, while Playing and not paused.
    /// </summary>
    bool InCombat
    {
        get
        {
            return GameManager.instance && GameManager.instance.thisGameState == GameManager.GameState.Fighting &&
                GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing && !GameManager.instance.paused;
        }
    }
    void Update()
    {
        if (!button) return; var relic = Relic;
        // Visibility does not require InCombat, so the button stays visible while paused; clicking
        // is gated separately below.
        bool show = relic != null && !InfinityGauntletRules.Spent(relic) && GameManager.instance &&
            !GameManager.instance.ProgressWindowOpen &&
            GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing;
        button.gameObject.SetActive(show); if (!show) return;
        bool ready = InfinityGauntletRules.Ready(relic);
        label.text = ready ? LocalizationManager.Instance.Get("infinitySnapReady") :
            string.Format(LocalizationManager.Instance.Get("infinitySnapProgress"), InfinityGauntletRules.Charges(relic));
        // Clickable only when the relic is ready, combat is running and at least one monster is
        // alive and active.
        button.interactable = ready && InCombat && MonsterManager.instance && MonsterManager.instance.monsterList.Exists(
            m => m && !m.dead && m.isActiveAndEnabled);
        // The fill is charges divided by 6; for example, 3 charges give 0.5.
        visual.Refresh(relic.Data.relicIcon, button.interactable, InfinityGauntletRules.Charges(relic) / 6f);
        label.text = (blueprintCopy ? LocalizationManager.Instance.Get("blueprint") + " · " : "") + LocalizationManager.Instance.Get("infinityGauntlet") + "\n<size=16>" + label.text + "</size>";
    }
    void Snap()
    {
        if (!InCombat || !MonsterManager.instance) return;
        var relic = Relic; if (relic == null || !InfinityGauntletRules.Ready(relic)) return;
        var alive = new List<Monster>();
        foreach (var candidate in MonsterManager.instance.monsterList)
            if (candidate && !candidate.dead && candidate.isActiveAndEnabled) alive.Add(candidate);
        // Nothing happens unless a live monster exists and Consume succeeds; the button is
        // disabled right after, before the victims are picked.
        if (alive.Count == 0 || !InfinityGauntletRules.Consume(relic)) return;
        button.interactable = false;
        int victims = InfinityGauntletRules.VictimCount(alive.Count);
        // A partial Fisher–Yates shuffle: each step swaps a random entry from index i onward into
        // slot i, so the first victims entries are a uniform random pick. For example, with 5
        // alive and 2 victims, slot 0 draws from indices 0–4 and slot 1 draws from 1–4.
        for (int i = 0; i < victims; i++)
        {
            int pick = UnityEngine.Random.Range(i, alive.Count);
            var monster = alive[pick]; alive[pick] = alive[i]; alive[i] = monster;
        }
        for (int i = 0; i < victims; i++)
            if (alive[i] && !alive[i].dead) alive[i].EliminateByInfinitySnap();
        if (AudioManager.instance) AudioManager.instance.PlayClip("click3");
        EventTextEffect.NewEventTextEffect().ShowText(LocalizationManager.Instance.Get("infinitySnapUsed"));
    }
}
