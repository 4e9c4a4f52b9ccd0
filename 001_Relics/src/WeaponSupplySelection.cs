using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the weapon offer: draws up to three weapons by weighted random from
/// the candidates. When a usable result is required and none of the drawn ones
/// is usable, one slot is replaced by a usable fallback weapon whose level is
/// nearest to the target level. If no fallback is usable, the result is empty.
/// </summary>
public static class WeaponSupplySelection
{
    public static List<WeaponDataSO> Select(
        List<WeaponDataSO> candidates,
        List<WeaponDataSO> fallback,
        int targetLevel,
        bool requireUsable,
        Func<WeaponDataSO, bool> canUse,
        Func<WeaponDataSO, int> weight = null)
    {
        List<WeaponDataSO> pool = new List<WeaponDataSO>(candidates);
        List<WeaponDataSO> options = new List<WeaponDataSO>();
        while (pool.Count > 0 && options.Count < 3)
        {
            int index = WeightedIndex(pool, weight);
            options.Add(pool[index]);
            pool.RemoveAt(index);
        }
        if (!requireUsable ||
            options.Exists(delegate (WeaponDataSO w) { return canUse(w); }))
            return options;
        List<WeaponDataSO> usable = fallback.FindAll(
            delegate (WeaponDataSO w) { return w && canUse(w); });
        if (usable.Count == 0)
        {
            options.Clear();
            return options;
        }
        int distance = int.MaxValue;
        foreach (WeaponDataSO x in usable)
            distance = Mathf.Min(distance, Mathf.Abs(x.weaponLevel - targetLevel));
        // Keeps every fallback tied for the nearest level; with target 5 and levels 3, 7, 8 both 3
        // and 7 stay at distance 2.
        usable.RemoveAll(delegate (WeaponDataSO w) { return Mathf.Abs(w.weaponLevel - targetLevel) != distance; });
        WeaponDataSO replacement = usable[UnityEngine.Random.Range(0, usable.Count)];
        // With no candidates nothing was drawn, so the fallback becomes the only option instead of
        // replacing one.
        if (options.Count == 0)
            options.Add(replacement);
        else
            options[UnityEngine.Random.Range(0, options.Count)] = replacement;
        return options;
    }

    static int WeightedIndex(List<WeaponDataSO> pool, Func<WeaponDataSO, int> weight)
    {
        if (weight == null)
            return UnityEngine.Random.Range(0, pool.Count);
        int total = 0;
        foreach (WeaponDataSO item in pool)
            total += Mathf.Max(1, weight(item));
        // All weights were 1 or less, so the draw is uniform.
        if (total == pool.Count)
            return UnityEngine.Random.Range(0, pool.Count);
        int roll = UnityEngine.Random.Range(0, total);
        for (int i = 0; i < pool.Count; i++)
        {
            roll -= Mathf.Max(1, weight(pool[i]));
            if (roll < 0)
                return i;
        }
        // Reached only if the roll outlasts the sum, which cannot happen when weight returns the
        // same values on both passes.
        return pool.Count - 1;
    }
}
