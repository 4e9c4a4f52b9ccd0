using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Planet-run and weapon-choice events. No analytics service is wired in, so each event is written
/// to the log as one line.
/// </summary>
public static class OutpostAnalytics
{
    static string planet;
    static int difficulty;
    static float startedAt;

    public static void BeginPlanet(LevelDataSO level, int difficultyIndex)
    {
        planet = level ? level.name : "unknown";
        difficulty = difficultyIndex;
        startedAt = Time.realtimeSinceStartup;
        Debug.Log("[Analytics] planet_begin planet=" + planet + " difficulty=" + difficulty);
    }

    public static void EndPlanet(string outcome, int wave)
    {
        Debug.Log("[Analytics] planet_end planet=" + planet + " difficulty=" + difficulty + " outcome=" + outcome +
            " wave=" + wave + " seconds=" + Mathf.RoundToInt(Time.realtimeSinceStartup - startedAt));
    }

    /// <summary>chosen and each comma-separated offer are written as type:level.</summary>
    public static void RecordWeapon(string chosen, string offered)
    {
        Debug.Log("[Analytics] weapon_choice planet=" + planet + " chosen=" + chosen + " offered=" + offered);
    }
}

/// <summary>Collects the weapons offered by one choice panel and reports them with the pick.</summary>
public sealed class OutpostWeaponChoiceAnalytics
{
    readonly Action<string, string> record;
    readonly List<string> offers = new List<string>();

    public OutpostWeaponChoiceAnalytics(Action<string, string> record) { this.record = record; }

    public void Reset() { offers.Clear(); }

    public void Offer(string weaponType, int level) { offers.Add(weaponType + ":" + level); }

    public void Select(string weaponType)
    {
        int index = offers.FindIndex(o => o.StartsWith(weaponType + ":", StringComparison.Ordinal));
        record?.Invoke(index < 0 ? weaponType : offers[index], string.Join(",", offers));
        // The picked card leaves the panel, so an extra pick reports only the cards still offered.
        if (index >= 0) offers.RemoveAt(index);
    }
}
