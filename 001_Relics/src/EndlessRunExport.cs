/*
 * Records telemetry for an endless-mode run into static in-memory objects and writes it as
 * indented JSON into an EndlessReports folder under the persistent data path. EnsureRun lazily
 * creates the shared Run on the first recording call, and ResetRun drops it so the next call
 * starts a fresh run. BeginWave fills the static current wave with spawn configuration and
 * starting state, and FinishWave closes it with settlement values and appends it to run.waves.
 * BeginDecision and CompleteDecision bracket a choice with state snapshots, while RecordSample
 * appends periodic samples and saves at most every five seconds. EndRun and an injected settlement
 * button also call Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Exports a complete endless-run data packet as JSON under the persistent
/// data path. Outside endless mode the recording methods do nothing.
/// </summary>
public static class EndlessRunExport
{
    /// <summary>
    /// Root object passed to JsonUtility; fields initialised here keep these defaults until
    /// recording code sets them.
    /// </summary>
    [Serializable]
    public sealed class Run
    {
        /// <summary>
        /// Copied from EndlessCheckpoint when EnsureRun creates the run, so they describe how this
        /// run began.
        /// </summary>
        public bool resumedFromCheckpoint;
        public int checkpointWave;
        /// <summary>
        /// Both checkpoint fields are refreshed on every Save from EndlessCheckpoint.Captured, not
        /// while recording.
        /// </summary>
        public EndlessCheckpoint.Snapshot wave20Checkpoint;
        public List<EndlessCheckpoint.Snapshot> checkpoints;
        public string runId, startedUtc, exportedUtc,
            applicationVersion;
        /// <summary>
        /// firstCapturedWave stays 0 until the first BeginWave or FinishWave; both only write it
        /// while it is still 0.
        /// </summary>
        public int difficultyIndex, planetIndex,
            firstCapturedWave;
        /// <summary>
        /// Each flag is false when no DebugManager exists.
        /// </summary>
        public bool baseInvincible, monsterOneHitDead,
            hundredTimesMonsters;
        public int schemaVersion = 4;
        public List<Decision> decisions = new List<Decision>();
        public List<Sample> samples = new List<Sample>();
        public string balanceVersion =
            "endless-pressure-mixed-v18-late-balanced";
        /// <summary>
        /// Replaced by the argument of EndRun.
        /// </summary>
        public string outcome = "in_progress";
        public string damageDefinition =
            "Actual base HP lost after shields/mitigation; healing does not subtract losses. Failed waves are partial, not cleared.";
        public List<Wave> waves = new List<Wave>();
    }

    /// <summary>
    /// One entry per finished wave; startCaptured is false when FinishWave ran without a matching
    /// BeginWave, leaving every start field at its default.
    /// </summary>
    [Serializable]
    public sealed class Wave
    {
        /// <summary>
        /// The streak is stored only for the outcome "cleared"; any other outcome records 0.
        /// </summary>
        public int wave, consecutiveClearedWavesWithoutDamage;
        public string outcome;
        public bool startCaptured;
        public float combatSeconds, baseHealthStart,
            baseHealthEnd, baseMaxHealth, shieldStart, shieldEnd,
            healthMultiplier, difficultyHealthMultiplier,
            difficultyCountMultiplier, speedMultiplier;
        /// <summary>
        /// The first four come from FinishWave's values array in index order; configuredTotalHealth
        /// is summed by BeginWave.
        /// </summary>
        public double goldCollected, damageDealt, kills,
            baseDamageTaken, configuredTotalHealth;
        public int configuredMonsterCount;
        public DecisionState stateAtStart, stateAtEnd;
        /// <summary>
        /// Holds the decisions whose wave matches this one; each is also listed in run.decisions.
        /// </summary>
        public List<Decision> decisions = new List<Decision>();
        public List<Spawn> spawns = new List<Spawn>();
        public List<Weapon> weaponsAtStart = new List<Weapon>(),
            weaponsAtEnd = new List<Weapon>();
        public List<Relic> relicsAtStart = new List<Relic>(),
            relicsAtEnd = new List<Relic>();
    }
    [Serializable]
    public sealed class Spawn
    {
        public string prefab;
        /// <summary>
        /// A spawn entry contributes batches times copiesPerBatch monsters to the configured count.
        /// </summary>
        public int level, batches, copiesPerBatch;
        public float delaySeconds, intervalSeconds;
        public double individualHealth;
    }

    [Serializable]
    public sealed class Weapon
    {
        /// <summary>
        /// asset is empty and rarity is -1 when the weapon has no data asset.
        /// </summary>
        public string type, asset;
        public int rarity, upgrades;
        public float attackDamage, attackSpeed, attackRange,
            attackCount;
        public double damageThisWave;
    }

    [Serializable]
    public sealed class Relic
    {
        public string asset;
        /// <summary>
        /// Only relics with a data asset and a positive count are recorded.
        /// </summary>
        public int count;
    }

    /// <summary>
    /// One recorded choice together with the game state before and after it.
    /// </summary>
    [Serializable]
    public sealed class Decision
    {
        /// <summary>
        /// sequence is the 1-based position in run.decisions; nextWave equals wave during combat
        /// and wave + 1 otherwise.
        /// </summary>
        public int sequence, wave, nextWave;
        public int cost;
        public int upgradeLevelBefore, upgradeLevelAfter;
        public string utc, phase;
        public string kind, selected;
        /// <summary>
        /// Holds the auto-play action reason, or "manual" when auto-play was not executing.
        /// </summary>
        public string reason;
        /// <summary>
        /// completed stays false and after stays null until CompleteDecision is called.
        /// </summary>
        public bool automatic, completed;
        public float elapsedRealSeconds;
        public List<string> candidates,
            candidatesAfter;
        public DecisionState before, after;
    }

    /// <summary>
    /// Numeric and flag fields stay at zero or false when the manager that supplies them is absent.
    /// </summary>
    [Serializable]
    public sealed class DecisionState
    {
        public float health, maxHealth, shield,
            recentDamageFraction;
        public int gold, recycleDamageBonus, recycleOreBonus,
            enemies;
        public bool highThreat;
        public List<Weapon> weapons;
        public List<Relic> relics;
        public List<EndlessCheckpoint.OreState> ores;
    }

    [Serializable]
    public sealed class Sample
    {
        public int wave, gold, enemies;
        public string phase;
        public float realTime, combatTime, health, maxHealth,
            shield;
        public bool autoPlay, highThreat;
    }

    /// <summary>
    /// runStartRealTime is the base for every elapsed time; nextTelemetrySave is the earliest real
    /// time of the next periodic save.
    /// </summary>
    static float runStartRealTime, nextTelemetrySave;
    static Run run;
    /// <summary>
    /// The wave opened by BeginWave; FinishWave sets it back to null.
    /// </summary>
    static Wave current;

    /// <summary>
    /// Not gated by endless mode; each manager is optional, so a missing one just leaves its fields
    /// empty or zero.
    /// </summary>
    public static DecisionState CaptureDecisionState()
    {
        DecisionState state = new DecisionState
        {
            weapons = Weapons(),
            relics = Relics(),
            ores = new List<EndlessCheckpoint.OreState>(),
            recentDamageFraction = RunAutoPlay.recentDamageFraction,
        };
        if (TheBase.instance)
        {
            state.health = TheBase.instance.lifeCurrent;
            state.maxHealth = TheBase.instance.lifeMax;
            state.shield = TheBase.instance.shieldValue;
            // Threat is judged from the base's life percentage and auto-play's recent damage
            // fraction.
            state.highThreat = RunAutoPlay.IsHighThreat(
                TheBase.instance.lifePercent(), state.recentDamageFraction);
        }
        if (MoneyManager.instance)
        {
            state.gold = MoneyManager.instance.goldCount;
            foreach (OreWithCount ore in
                MoneyManager.instance.oreWithCountListTemp)
            {
                // Ore types are stored as their integer enum values.
                state.ores.Add(new EndlessCheckpoint.OreState
                {
                    type = (int)ore.oreDataSO.thisOreType,
                    count = ore.oreCount
                });
            }
        }
        if (TempDataManager.instance)
        {
            state.recycleDamageBonus = TempDataManager.instance.recycleDamageBonus;
            state.recycleOreBonus = TempDataManager.instance.recycleOreBonus;
        }
        if (MonsterManager.instance)
            state.enemies = MonsterManager.instance.monsterList.Count;
        return state;
    }

    public static Decision BeginDecision(string kind, string selected,
                                         List<string> candidates = null,
                                         int cost = 0)
    {
        // Returns null outside endless mode; CompleteDecision ignores null, so callers can pass
        // the result straight through.
        if (!IsEndless) return null;
        EnsureRun();
        GameManager gm = GameManager.instance;
        Decision decision = new Decision
        {
            sequence = run.decisions.Count + 1,
            wave = gm.waveIndex,
            nextWave = gm.fightning ? gm.waveIndex : gm.waveIndex + 1,
            utc = System.DateTime.UtcNow.ToString("o"),
            elapsedRealSeconds = Time.realtimeSinceStartup - runStartRealTime,
            phase = gm.thisGameState.ToString(), kind = kind,
            selected = selected, candidates = candidates ?? new List<string>(),
            cost = cost, automatic = RunAutoPlay.Executing,
            reason = RunAutoPlay.Executing ? RunAutoPlay.ActionReason
                                           : "manual",
            before = CaptureDecisionState(),
        };
        run.decisions.Add(decision);
        // Prefers the open wave, then an already finished one; if neither matches, the decision is
        // kept only in run.decisions.
        Wave owning = current != null && current.wave == decision.wave
            ? current : run.waves.Find((Wave w) => w.wave == decision.wave);
        if (owning != null) owning.decisions.Add(decision);
        return decision;
    }

    public static void CompleteDecision(Decision decision)
    {
        if (decision == null) return;
        // Calling this again overwrites the after snapshot.
        decision.after = CaptureDecisionState();
        decision.completed = true;
    }

    public static void RecordSample(bool autoPlay)
    {
        if (!IsEndless) return;
        EnsureRun();
        GameManager gm = GameManager.instance;
        Sample sample = new Sample
        {
            wave = gm.waveIndex, phase = gm.thisGameState.ToString(),
            realTime = Time.realtimeSinceStartup - runStartRealTime,
            combatTime = gm.fightningTimer, autoPlay = autoPlay,
        };
        if (TheBase.instance)
        {
            sample.health = TheBase.instance.lifeCurrent;
            sample.maxHealth = TheBase.instance.lifeMax;
            sample.shield = TheBase.instance.shieldValue;
            sample.highThreat = RunAutoPlay.IsHighThreat(
                TheBase.instance.lifePercent(),
                RunAutoPlay.recentDamageFraction);
        }
        if (MoneyManager.instance) sample.gold = MoneyManager.instance.goldCount;
        if (MonsterManager.instance) sample.enemies = MonsterManager.instance.monsterList.Count;
        run.samples.Add(sample);
        // Saving waits until there is something recorded, because Save throws on an empty run, and
        // then runs at most every five real seconds; failures are only logged so sampling
        // continues.
        if ((run.waves.Count > 0 || run.decisions.Count > 0) &&
            Time.realtimeSinceStartup >= nextTelemetrySave)
        {
            nextTelemetrySave = Time.realtimeSinceStartup + 5f;
            try { Save(); }
            catch (System.Exception error)
            { Debug.LogWarning("Telemetry save failed: " + error.Message); }
        }
    }

    static bool IsEndless
    {
        get
        {
            // True only when the game manager and its planet data exist and that planet is an
            // endless level.
            return GameManager.instance && GameManager.instance.currentPlanetDataSO &&
                   GameManager.instance.currentPlanetDataSO.endlessLevel;
        }
    }

    /// <summary>
    /// Clears both run and open wave; in endless mode a new run is created at once, restarting the
    /// elapsed-time clock.
    /// </summary>
    public static void ResetRun()
    {
        run = null;
        current = null;
        if (!IsEndless) return;
        EnsureRun();
    }

    static void EnsureRun()
    {
        // Idempotent: once a run exists its id and start time stay fixed.
        if (run != null) return;
        GameManager gm = GameManager.instance;
        runStartRealTime = Time.realtimeSinceStartup;
        nextTelemetrySave = runStartRealTime + 5f;
        // The id is a UTC timestamp to the second plus the first eight hex digits of a new GUID,
        // so runs started in the same second get different file names.
        run = new Run
        {
            runId = System.DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" +
                    System.Guid.NewGuid().ToString("N").Substring(0, 8),
            startedUtc = System.DateTime.UtcNow.ToString("o"),
            applicationVersion = Application.version,
            resumedFromCheckpoint = EndlessCheckpoint.ResumedRun,
            checkpointWave = EndlessCheckpoint.ResumeWave,
            difficultyIndex = gm.levelDifficultyIndex,
            planetIndex = gm.currentPlanetIndex,
            baseInvincible = DebugManager.instance &&
                             DebugManager.instance.baseInvincible,
            monsterOneHitDead = DebugManager.instance &&
                                DebugManager.instance.monsterOneHitDead,
            hundredTimesMonsters = DebugManager.instance &&
                                   DebugManager.instance.tenTimesMonster,
        };
    }

    public static void BeginWave()
    {
        if (!IsEndless) return;
        EnsureRun();
        GameManager gm = GameManager.instance;
        // Replaces any open wave that was never finished.
        current = new Wave
        {
            wave = gm.waveIndex,
            startCaptured = true,
        };
        if (run.firstCapturedWave == 0) run.firstCapturedWave = gm.waveIndex;

        LevelDataSO level = gm.currentPlanetDataSO;
        // Wave health multiplier is the per-wave life multiplier times the planet's monster life
        // multiplier.
        current.healthMultiplier = level.GetLifeMultiplierWithWaveIndex(gm.waveIndex) *
                                   level.monsterLifeMultiplier;
        current.difficultyHealthMultiplier = gm.monsterHealthMultiplier;
        current.difficultyCountMultiplier = gm.monsterCountMultiplier;
        // Example: a difficulty speed multiplier of 1.0 and a late speed factor of 1.0 record
        // 1.25.
        current.speedMultiplier = gm.monsterSpeedMultiplier * 1.25f *
                                  LevelDataSO.GetEndlessLateSpeedFactor(
                                      gm.waveIndex);
        if (TheBase.instance)
        {
            current.baseHealthStart = TheBase.instance.lifeCurrent;
            current.baseMaxHealth = TheBase.instance.lifeMax;
            current.shieldStart = TheBase.instance.shieldValue;
        }
        // One Spawn entry is built per spawn logic configured for this wave.
        foreach (SpawnMonsterLogic logic in MonsterManager.instance.spawnMonsterLogicList)
        {
            Monster prefab = logic.monsterPrefab;
            // Uses the planet count multiplier rounded to an integer when above 1, else 1; for
            // example 2.4 gives 2 and 0.8 gives 1.
            int copiesFromDifficulty = level.monsterCountMultiplier > 1f
                ? Mathf.RoundToInt(level.monsterCountMultiplier) : 1;
            Spawn spawn = new Spawn
            {
                prefab = prefab.name, level = logic.level,
                batches = logic.count,
                copiesPerBatch = (1 + prefab.splitCount) * copiesFromDifficulty,
                delaySeconds = logic.spawnDelay, intervalSeconds = logic.spawnInterval,
                individualHealth = LevelDataSO.LateBaseHealth(
                    (float)(prefab.levelDatas[logic.level % 3].life *
                    System.Math.Pow(1000.0, logic.level / 3)),
                    prefab.levelDatas[0].life, logic.level, gm.waveIndex) *
                    current.healthMultiplier *
                    current.difficultyHealthMultiplier,
            };
            current.spawns.Add(spawn);
            // Example: 5 batches of 6 copies add 30 monsters and 30 times the individual health.
            current.configuredMonsterCount += spawn.batches * spawn.copiesPerBatch;
            current.configuredTotalHealth += spawn.individualHealth *
                spawn.batches * spawn.copiesPerBatch;
        }
        current.weaponsAtStart = Weapons();
        current.relicsAtStart = Relics();
        current.stateAtStart = CaptureDecisionState();
    }

    /// <summary>
    /// Finalize the wave whose settlement is currently on screen.
    /// </summary>
    public static void FinishWave(int wave, double[] values, int streak,
                                  string outcome)
    {
        // values must hold gold, damage dealt, kills and base damage taken in that order.
        if (!IsEndless || wave < 1 || values == null || values.Length < 4) return;
        EnsureRun();
        // The first FinishWave for a wave wins; later calls for the same wave are ignored.
        if (run.waves.Exists((Wave w) => w.wave == wave)) return;
        // Without a matching open wave a bare entry is made, and current is still cleared below.
        Wave finished = current != null && current.wave == wave
            ? current : new Wave { wave = wave, startCaptured = false };
        if (run.firstCapturedWave == 0) run.firstCapturedWave = wave;
        finished.outcome = outcome;
        finished.combatSeconds = GameManager.instance.fightningTimer;
        finished.goldCollected = values[0];
        finished.damageDealt = values[1];
        finished.kills = values[2];
        finished.baseDamageTaken = values[3];
        finished.consecutiveClearedWavesWithoutDamage = outcome == "cleared" ? streak : 0;
        if (TheBase.instance)
        {
            // Clamped so health pushed below zero is recorded as 0.
            finished.baseHealthEnd = Mathf.Max(0f, TheBase.instance.lifeCurrent);
            finished.baseMaxHealth = TheBase.instance.lifeMax;
            finished.shieldEnd = TheBase.instance.shieldValue;
        }
        finished.weaponsAtEnd = Weapons();
        finished.relicsAtEnd = Relics();
        finished.stateAtEnd = CaptureDecisionState();
        run.waves.Add(finished);
        // Later decisions for this wave then find it through run.waves.
        current = null;
    }

    /// <summary>
    /// A missing weapon manager yields an empty list; destroyed entries are skipped.
    /// </summary>
    static List<Weapon> Weapons()
    {
        List<Weapon> list = new List<Weapon>();
        if (!WeaponManager.instance) return list;
        foreach (WeaponBase weapon in WeaponManager.instance.weaponsList)
        {
            if (!weapon) continue;
            list.Add(new Weapon
            {
                type = weapon.currentWeaponType.ToString(),
                asset = weapon.weaponDataSO ? weapon.weaponDataSO.name : "",
                rarity = weapon.weaponDataSO ? weapon.weaponDataSO.weaponLevel : -1,
                upgrades = weapon.weaponUpgradeTime,
                attackDamage = weapon.attackDamage, attackSpeed = weapon.attackSpeed,
                attackRange = weapon.attackRange, attackCount = weapon.attackCount,
                damageThisWave = weapon.damageThisWave,
            });
        }
        return list;
    }

    static List<Relic> Relics()
    {
        List<Relic> list = new List<Relic>();
        if (!RelicManager.instance) return list;
        foreach (RelicWithCount relic in RelicManager.instance.relicWithCountList)
        {
            // Empty relic slots and zero counts are left out.
            if (relic.relicDataSO && relic.relicDataSOCount > 0)
            {
                list.Add(new Relic
                {
                    asset = relic.relicDataSO.name,
                    count = relic.relicDataSOCount,
                });
            }
        }
        return list;
    }

    /// <summary>
    /// An empty run makes Save throw, which here only logs a warning.
    /// </summary>
    public static void EndRun(string outcome)
    {
        if (!IsEndless) return;
        EnsureRun();
        run.outcome = outcome;
        try { Save(); }
        catch (System.Exception error) { Debug.LogWarning("Endless export failed: " + error.Message); }
    }

    /// <summary>
    /// Throws InvalidOperationException when nothing is recorded; callers catch it. Repeated saves
    /// overwrite the same file with the current state.
    /// </summary>
    public static string Save()
    {
        if (run == null || (run.waves.Count == 0 && run.decisions.Count == 0))
            throw new System.InvalidOperationException("No recorded waves yet.");
        string directory = Path.Combine(Application.persistentDataPath, "EndlessReports");
        Directory.CreateDirectory(directory);
        string target = Path.Combine(directory, "endless-" + run.runId + ".json");
        run.exportedUtc = System.DateTime.UtcNow.ToString("o");
        run.wave20Checkpoint = EndlessCheckpoint.Captured.Find(
            (EndlessCheckpoint.Snapshot s) => s.wave == 20);
        run.checkpoints = new List<EndlessCheckpoint.Snapshot>(
            EndlessCheckpoint.Captured);
        // The full JSON, UTF-8 without a byte order mark, goes to a temporary file first, so the
        // target is only replaced after writing succeeds.
        string temporary = target + ".tmp";
        File.WriteAllText(temporary,
            JsonUtility.ToJson(run, true),
            new UTF8Encoding(false));
        File.Copy(temporary, target, true); File.Delete(temporary);
        return target;
    }

    /// <summary>
    /// Returns the first text for simplified or traditional Chinese and the second for every other
    /// language.
    /// </summary>
    static string L(string zh, string en)
    {
        switch (LocalizationManager.Instance.CurrentLang)
        {
            case Lang.zh: case Lang.zhTW: return zh;
            default: return en;
        }
    }

    /// <summary>
    /// Places the button's top-right corner at the heading's bottom-right, six units below it.
    /// </summary>
    public static void AddSettlementButton(Text heading)
    {
        if (!IsEndless || !heading) return;
        Button button = AddButton(heading.rectTransform, heading.font,
            Vector2.zero, new Vector2(300f, 42f));
        if (!button) return;
        RectTransform buttonRect = (RectTransform)button.transform;
        Vector2 bottomRightAnchor = new Vector2(1f, 0f);
        buttonRect.anchorMax = bottomRightAnchor;
        buttonRect.anchorMin = bottomRightAnchor;
        buttonRect.pivot = new Vector2(1f, 1f);
        buttonRect.anchoredPosition = new Vector2(0f, -6f);
    }

    public static Button AddButton(RectTransform parent, Font font,
                                   Vector2 position, Vector2 size)
    {
        // Returns null outside endless mode or when the parent already has this button, so
        // repeated calls add no duplicates.
        if (!IsEndless || parent.Find("Export endless run")) return null;
        GameObject obj = new GameObject("Export endless run",
            typeof(RectTransform), typeof(Image), typeof(Button),
            typeof(LayoutElement));
        RectTransform rect = (RectTransform)obj.transform;
        rect.SetParent(parent, false); rect.anchoredPosition = position;
        // ignoreLayout stops parent layout groups from moving or resizing the button.
        rect.sizeDelta = size; obj.GetComponent<LayoutElement>().ignoreLayout = true;
        Image image = obj.GetComponent<Image>(); image.color = new Color(.10f, .32f, .35f);
        Button button = obj.GetComponent<Button>(); button.targetGraphic = image;
        GameObject labelObj = new GameObject("Caption",
            typeof(RectTransform), typeof(Text));
        RectTransform labelRect = (RectTransform)labelObj.transform;
        labelRect.SetParent(rect, false);
        labelRect.anchorMin = Vector2.zero; labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = new Vector2(8f, 3f);
        labelRect.offsetMax = new Vector2(-8f, -3f);
        Text label = labelObj.GetComponent<Text>();
        label.font = font; label.fontSize = 23; label.color = Color.white;
        label.alignment = TextAnchor.MiddleCenter;
        label.resizeTextForBestFit = true; label.resizeTextMinSize = 14;
        label.resizeTextMaxSize = 23;
        // The caption does not catch raycasts, so clicks reach the button's image.
        label.raycastTarget = false;
        label.text = L("导出本局 JSON", "EXPORT RUN JSON");
        // On success the file path goes to the clipboard and the caption changes; a failed save
        // leaves a retry caption and the button stays usable.
        button.onClick.AddListener(() =>
        {
            string path;
            try { path = Save(); }
            catch (System.Exception error)
            {
                label.text = L("导出失败，点击重试", "EXPORT FAILED — RETRY");
                Debug.LogWarning(error.Message);
                return;
            }
            GUIUtility.systemCopyBuffer = path;
            label.text = L("已导出 · 路径已复制", "EXPORTED · PATH COPIED");
            try
            {
                // A Uri built from the directory path gives a file URI for the system to open.
                Application.OpenURL(new System.Uri(Path.GetDirectoryName(path)).AbsoluteUri);
            }
            catch (System.Exception error)
            {
                Debug.LogWarning("Export saved; folder could not open: " + error.Message);
            }
        });
        return button;
    }
}
