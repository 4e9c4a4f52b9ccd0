/*
 * Keeps a short history of checkpoint snapshots for the current planet and lets the player jump
 * back, once per run, to a random one between 1 and RewindRange waves behind the current wave. Use
 * queues the chosen snapshot with RunRecovery and reloads the active scene. ResumeAfterSceneLoad
 * must then run after the load to select the saved planet and press Go on the title level panel.
 * The entering flag spans the reload, blocking a second Use and telling the resume coroutine it
 * has work to do.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Once-per-run return to a recent eligible checkpoint with all deck changes wiped.</summary>
public static class MoonlightRewind
{
    public static List<EndlessCheckpoint.Snapshot> History { get; private set; } = new List<EndlessCheckpoint.Snapshot>();
    public static bool Used { get; private set; }
    static bool entering;
    static int targetPlanet;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset() { NewRun(); entering = false; }
    public static void NewRun() { History.Clear(); Used = false; }
    public static void MarkUsed() { Used = true; History.Clear(); }
    public static void LoadHistory(List<EndlessCheckpoint.Snapshot> history, bool used)
    {
        History = history ?? new List<EndlessCheckpoint.Snapshot>();
        Used = used;
        if (Used) History.Clear();
    }

    public static void Remember(EndlessCheckpoint.Snapshot snapshot)
    {
        if (Used || snapshot == null) return;
        // A rewind is a new timeline: keep only earlier checkpoints of the same planet.
        History.RemoveAll(s => s.planet != snapshot.planet || s.wave >= snapshot.wave);
        // Stores a JSON round-trip copy, so later changes to the caller's snapshot leave the
        // history alone; only the newest 9 entries are kept.
        History.Add(JsonUtility.FromJson<EndlessCheckpoint.Snapshot>(JsonUtility.ToJson(snapshot)));
        while (History.Count > 9) History.RemoveAt(0);
    }

    /// <summary>
    /// The relic's value, rounded and clamped to 3..8 waves; 3 when the relic or the manager is
    /// missing.
    /// </summary>
    public static int RewindRange => Mathf.Clamp(Mathf.RoundToInt(RelicManager.instance?.GetEffectRelic("moonlightBox")?.SingleValue ?? 3f), 3, 8);

    public static List<EndlessCheckpoint.Snapshot> Candidates(int wave, int planet)
    {
        return History.Where(s => s != null && s.planet == planet && wave - s.wave >= 1 && wave - s.wave <= RewindRange).ToList();
    }

    public static bool CanUse => !Used && !entering && GameManager.instance && !TrainingRange.IsActive
        && GameManager.instance.thisGameState != GameManager.GameState.Title
        && GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing
        && RelicManager.instance && RelicManager.instance.EffectCopies("moonlightBox") > 0
        && Candidates(GameManager.instance.waveIndex, GameManager.instance.currentPlanetIndex).Count > 0;

    public static bool Use()
    {
        if (!CanUse || GameManager.instance.paused) return false;
        GameManager gm = GameManager.instance;
        List<EndlessCheckpoint.Snapshot> candidates = Candidates(gm.waveIndex, gm.currentPlanetIndex);
        EndlessCheckpoint.Snapshot chosen = candidates[Random.Range(0, candidates.Count)];
        if (!RunRecovery.QueueMoonRewind(chosen)) return false;
        targetPlanet = chosen.planet;
        entering = true;
        gm.GameUnPause();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        return true;
    }

    public static IEnumerator ResumeAfterSceneLoad()
    {
        if (!entering) yield break;
        // Waits one frame after the reload before touching the new scene's GameManager.
        yield return null;
        entering = false;
        GameManager gm = GameManager.instance;
        gm.SetPlanetIndex(targetPlanet);
        gm.titleCanvas.levelChoosePanel.currentLevelData = gm.currentPlanetDataSO;
        gm.titleCanvas.GoButtonClick();
    }
}
