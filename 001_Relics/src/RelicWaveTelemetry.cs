using System.Collections.Generic;
using Outpost4.Relics;

/// <summary>
/// Per-relic counts of passed event conditions and of rewards, for the current wave and for the
/// whole run. EndWave adds the wave into the run totals; BeginWave starts the next wave at zero.
/// </summary>
public static class RelicWaveTelemetry
{
    public struct Entry { public int responses, rewards; public long gold, ore; }

    sealed class Totals { public Entry wave, run; }

    static readonly Dictionary<RelicDataSO, Totals> totals = new Dictionary<RelicDataSO, Totals>();

    static Totals Of(RelicDataSO data)
    {
        if (!totals.TryGetValue(data, out Totals t)) totals.Add(data, t = new Totals());
        return t;
    }

    public static void ResetRun() { totals.Clear(); }

    public static void BeginWave() { foreach (Totals t in totals.Values) t.wave = default; }

    public static void EndWave()
    {
        foreach (Totals t in totals.Values)
        {
            t.run.responses += t.wave.responses; t.run.rewards += t.wave.rewards;
            t.run.gold += t.wave.gold; t.run.ore += t.wave.ore;
        }
    }

    public static void Response(RelicDataSO data, RelicEventType type)
    {
        // Passive stat refreshes run whenever stats are reloaded, so they are not counted.
        if (!data || type is RelicEventType.CalculateRobotStats or RelicEventType.CalculateWeaponStats or
            RelicEventType.CalculateBaseStats or RelicEventType.CalculateFinalBaseStats or RelicEventType.CalculateRobotCount or
            RelicEventType.CalculateFinalRobotCount or RelicEventType.CalculateRobotPermissions or
            RelicEventType.CalculateRobotMoveSpeed or RelicEventType.CalculateWeaponLength or RelicEventType.CalculateAttackSpeed) return;
        Of(data).wave.responses++;
    }

    public static void Reward(RelicDataSO data, int gold, int ore)
    {
        if (!data) return;
        Totals t = Of(data);
        t.wave.rewards++; t.wave.gold += gold; t.wave.ore += ore;
    }

    public static Entry Read(RelicDataSO data, bool run = false)
    {
        return data && totals.TryGetValue(data, out Totals t) ? run ? t.run : t.wave : default;
    }
}
