/*
 * Accumulates per-wave totals of gold, damage, kills and base damage while recording. Finish
 * snapshots the totals into History and into a pending row and stops recording. Continue then
 * moves pending to Previous, zeroes the totals and resumes recording. Reset starts a run.
 * CaptureState and RestoreState move the whole state to and from a serializable form.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class WaveReportStats
{
    public double Gold { get; private set; }
    public double Damage { get; private set; }
    public double Kills { get; private set; }
    public double BaseDamage { get; private set; }
    public int NoDamageStreak { get; private set; }
    /// <summary>
    /// History and Waves are parallel lists: Waves[i] is the wave number of History[i].
    /// </summary>
    public readonly List<double[]> History = new List<double[]>();
    public readonly List<int> Waves = new List<int>();
    public int LastWave { get; private set; } = -1;
    public double[] Previous { get; private set; }
    bool recording;
    double[] pending;

    [System.Serializable] public sealed class SavedRow { public int wave; public double[] values; }
    [System.Serializable] public sealed class SavedState
    {
        public double gold, damage, kills, baseDamage;
        public int streak, lastWave;
        public bool recording;
        public double[] previous, pending;
        public List<SavedRow> history = new List<SavedRow>();
    }

    public SavedState CaptureState()
    {
        var state = new SavedState();
        for (int i = 0; i < History.Count; i++)
            state.history.Add(new SavedRow { wave = Waves[i], values = (double[])History[i].Clone() });
        state.gold = Gold; state.damage = Damage; state.kills = Kills; state.baseDamage = BaseDamage;
        state.streak = NoDamageStreak; state.lastWave = LastWave; state.recording = recording;
        state.previous = Previous == null ? null : (double[])Previous.Clone();
        state.pending = pending == null ? null : (double[])pending.Clone();
        return state;
    }

    public void RestoreState(SavedState state)
    {
        if (state == null) return;
        Gold = state.gold; Damage = state.damage; Kills = state.kills; BaseDamage = state.baseDamage;
        NoDamageStreak = state.streak; LastWave = state.lastWave; recording = state.recording;
        Previous = state.previous; pending = state.pending;
        History.Clear(); Waves.Clear();
        if (state.history != null)
            foreach (var row in state.history) { History.Add(row.values); Waves.Add(row.wave); }
    }

    public void Reset()
    {
        Gold = Damage = Kills = BaseDamage = 0; Previous = pending = null;
        LastWave = -1; recording = true; History.Clear(); Waves.Clear(); NoDamageStreak = 0;
    }

    /// <summary>
    /// Zero, negative and NaN amounts fail the &gt; 0 test and are ignored, as is anything added
    /// while not recording.
    /// </summary>
    public void AddGold(int amount) { if (recording && amount > 0) Gold += amount; }
    public void AddDamage(double amount) { if (recording && amount > 0 && !double.IsInfinity(amount)) Damage += amount; }
    public void AddBaseDamage(double amount) { if (recording && amount > 0 && !double.IsInfinity(amount)) BaseDamage += amount; }
    public void AddKill() { if (recording) Kills += 1; }

    public double[] Finish(int wave)
    {
        // A wave that is not after LastWave is rejected with null, so a repeated Finish does not
        // record twice.
        if (!recording || wave <= LastWave) return null;
        // A gap in wave numbers breaks the streak. For example, finishing wave 6 after wave 4 with
        // no base damage leaves the streak at 1.
        if (wave != LastWave + 1 && LastWave >= 0) NoDamageStreak = 0;
        NoDamageStreak = BaseDamage > 0 ? 0 : NoDamageStreak + 1;
        LastWave = wave; recording = false;
        // The value order is gold, damage, kills, base damage.
        pending = new[] { Gold, Damage, Kills, BaseDamage };
        History.Add((double[])pending.Clone()); Waves.Add(wave);
        // A clone is returned, so callers cannot alter the pending row or History.
        return (double[])pending.Clone();
    }

    public void Continue()
    {
        // Without a prior Finish this does nothing, so recording only resumes after a finished
        // wave is continued.
        if (pending == null) return;
        Previous = pending; pending = null; Gold = Damage = Kills = BaseDamage = 0; recording = true;
    }
}
