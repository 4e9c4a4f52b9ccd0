using System.Collections.Generic;
using System.Linq;
using Outpost4.Relics;
using UnityEngine;
using Kind = Outpost4.Relics.RelicDExpansionEffect.Kind;

/// <summary>
/// The relic kinds from AfterLoss onward that RelicDExpansionEffect hands on, and the rules other
/// systems ask about: per-run bans, IOU supply debt, robot losses, wave cooldowns and hatching.
/// Run state lives in TempDataManager and in the relics' own counters.
/// </summary>
public static class RelicD3135
{
    /// <summary>Completed waves an egg needs before it hatches.</summary>
    const int HatchWaves = 3;

    /// <summary>Returns null for a relic without a RelicDExpansionEffect.</summary>
    internal static Kind? KindOf(RelicInstance relic)
    {
        if (relic?.Data.triggers != null) foreach (var trigger in relic.Data.triggers) if (trigger?.effects != null) foreach (var effect in trigger.effects)
                    if (effect is RelicDExpansionEffect config && config) return config.kind;
        return null;
    }

    /// <summary>Owned instances first, then the blueprint and joker copies.</summary>
    static IEnumerable<RelicInstance> Held(Kind kind)
    {
        var manager = RelicManager.instance;
        if (!manager) yield break;
        foreach (var owned in manager.relicWithCountList)
        {
            RelicInstance relic = owned != null && owned.relicDataSOCount > 0 ? manager.GetModularRelic(owned.relicDataSO) : null;
            if (KindOf(relic) == kind) yield return relic;
        }
        if (KindOf(manager.BlueprintRelic) == kind) yield return manager.BlueprintRelic;
        if (KindOf(manager.CopiedRelic) == kind) yield return manager.CopiedRelic;
    }

    /// <summary>Bans allowed per relic panel; each Forbidden Index held gives at least one.</summary>
    public static int BanLimit => Held(Kind.ForbiddenIndex).Sum(r => Mathf.Max(1, Mathf.RoundToInt(r.TotalValue)));

    public static bool IsBanned(RelicDataSO data) =>
        data && TempDataManager.instance && TempDataManager.instance.runBannedRelics.Contains(data.name);

    public static bool TryBan(RelicDataSO data)
    {
        if (!data || !TempDataManager.instance || BanLimit <= 0 || IsBanned(data)) return false;
        TempDataManager.instance.runBannedRelics.Add(data.name);
        foreach (RelicInstance relic in Held(Kind.ForbiddenIndex)) RelicDisplayPanel.NotifyTriggered(relic);
        return true;
    }

    /// <summary>
    /// Leaves out the scheduled supplies that IOU debt will skip: the first ones after both the
    /// current wave and the wave the supplies were borrowed in.
    /// </summary>
    public static IEnumerable<int> VisibleSupplySchedule(IEnumerable<int> schedule, int wave)
    {
        var temp = TempDataManager.instance;
        if (!temp || temp.iouSupplyDebt <= 0) return schedule;
        int after = Mathf.Max(wave, temp.iouBorrowedWave);
        var skipped = new HashSet<int>(schedule.Where(w => w > after).OrderBy(w => w).Take(temp.iouSupplyDebt));
        return schedule.Where(w => !skipped.Contains(w));
    }

    /// <summary>Repays one borrowed supply; a supply borrowed this wave is repaid from a later one.</summary>
    public static bool SkipScheduledRelicSupply()
    {
        var temp = TempDataManager.instance;
        if (!temp || !GameManager.instance || temp.iouSupplyDebt <= 0 || GameManager.instance.waveIndex <= temp.iouBorrowedWave) return false;
        temp.iouSupplyDebt--;
        foreach (RelicInstance relic in Held(Kind.IOU)) RelicDisplayPanel.NotifyTriggered(relic);
        return true;
    }

    /// <summary>Each robot lost speeds up the rest; each After Loss at most doubles the speed.</summary>
    public static float MiningMultiplier()
    {
        float multiplier = 1f;
        foreach (RelicInstance relic in Held(Kind.AfterLoss))
            multiplier *= 1f + Mathf.Min(1f, relic.TotalValue * relic.GetCounter("robotsLost"));
        return multiplier;
    }

    /// <summary>Robots removed by an Inverted Cross sacrifice are not counted as lost.</summary>
    public static void RecordRobotLost()
    {
        var temp = TempDataManager.instance;
        if (temp && temp.robotSacrificesPending > 0) { temp.robotSacrificesPending--; return; }
        foreach (RelicInstance relic in Held(Kind.AfterLoss))
        {
            relic.AddCounter("robotsLost", 1);
            RelicDisplayPanel.NotifyTriggered(relic);
        }
    }

    /// <summary>True while a tactical relic or the nuclear bomb waits out its wave cooldown.</summary>
    public static bool CoolingDown(RelicInstance relic, int wave) =>
        relic.GetCounter("tacticalReadyWave") > wave || relic.GetCounter("nukeRemaining") > 0;

    public static int RewardCount(RelicInstance egg) => Mathf.Max(1, Mathf.RoundToInt(egg.SingleValue));

    public static void Apply(ref RelicContext context, RelicInstance relic)
    {
        var temp = TempDataManager.instance;
        // Acquisition effects belong to owned copies only, so a joker copy cannot repeat them
        // every wave.
        bool acquired = context.eventType == RelicEventType.RelicAcquired && context.acquiredRelic == relic.Data && !relic.IsTemporary;
        bool damage = context.eventType == RelicEventType.BeforeWeaponDamage || context.eventType == RelicEventType.CalculatePoisonDamage;
        // Wave-end rules settle once per wave even if the completion event fires again.
        bool waveEnd = context.eventType == RelicEventType.WaveCombatCompleted && relic.GetCounter("d3135SettledWave") != context.waveIndex;
        if (waveEnd) relic.SetCounter("d3135SettledWave", context.waveIndex);
        switch (KindOf(relic))
        {
            case Kind.Dreamcatcher:
                // A wave in which the base was hit may leave a dream, paid out by
                // RelicManager.FlushDreamRewards as a random relic.
                if (waveEnd && temp && context.baseDamagedThisWave && Random.value < Mathf.Clamp01(relic.TotalValue))
                {
                    temp.dreamRewardsPending++;
                    RelicDisplayPanel.NotifyTriggered(relic);
                }
                break;
            case Kind.HouseOfCards:
                // The tallest relic stack props up damage until the base is hit this wave.
                if (damage && !context.baseDamagedThisWave)
                    context.damage *= 1f + relic.SingleValue * RelicExpansionEffect.HighestStack();
                break;
            case Kind.IOU:
                // Future relic supplies are taken now as direct supplies and skipped later.
                if (acquired && temp && GameManager.instance)
                {
                    int borrowed = Mathf.Max(1, Mathf.RoundToInt(relic.SingleValue));
                    temp.iouSupplyDebt += borrowed;
                    temp.iouBorrowedWave = context.waveIndex;
                    for (int i = 0; i < borrowed; i++) GameManager.instance.AddToDoEvent(ToDoEventType.relicChooseDirect);
                }
                break;
            case Kind.InvertedCross:
                // Each cross taken sacrifices a robot, and every sacrificed robot adds damage.
                if (acquired && temp && RobotManager.instance && RobotManager.instance.robotList.Count > 0)
                {
                    temp.sacrificedRobots++;
                    temp.robotSacrificesPending++;
                    RobotManager.instance.CheckRobots();
                }
                if (damage && temp) context.damage *= 1f + relic.SingleValue * temp.sacrificedRobots;
                break;
            case Kind.NintendoCartridge:
                // Once per wave start, a chance to reboot one relic that is waiting out a wave
                // cooldown.
                if (context.eventType != RelicEventType.WaveStarted || relic.GetCounter("cartridgeWave") == context.waveIndex || !RelicManager.instance) break;
                relic.SetCounter("cartridgeWave", context.waveIndex);
                List<RelicInstance> cooling = RelicManager.instance.CooldownRelics(context.waveIndex);
                if (cooling.Count == 0 || Random.value >= Mathf.Clamp01(relic.TotalValue)) break;
                RelicInstance target = cooling[Random.Range(0, cooling.Count)];
                target.SetCounter("tacticalReadyWave", Mathf.Min(target.GetCounter("tacticalReadyWave"), context.waveIndex));
                target.SetCounter("nukeRemaining", 0);
                RelicDisplayPanel.NotifyTriggered(relic);
                RelicDisplayPanel.NotifyTriggered(target);
                break;
            case Kind.HatchingEgg:
                // hatchReady: 0 incubating, 1 ready (RelicManager.FlushHatchingEggs hatches it), 2
                // hatched; an egg still held after hatching starts over.
                if (!waveEnd) break;
                if (relic.GetCounter("hatchReady") == 2) { relic.SetCounter("hatchReady", 0); relic.SetCounter("eggWaves", 0); }
                if (relic.GetCounter("hatchReady") != 0) break;
                relic.AddCounter("eggWaves", 1);
                if (relic.GetCounter("eggWaves") >= HatchWaves) relic.SetCounter("hatchReady", 1);
                break;
            // AfterLoss, ForbiddenIndex: read through the static rules above.
        }
    }
}
