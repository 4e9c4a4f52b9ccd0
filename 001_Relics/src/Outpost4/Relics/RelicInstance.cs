/*
 * Holds one relic's stack size, its level-derived values, and named integer counters and float
 * timers. Update recomputes SingleValue and TotalValue, and the bonus properties combine these
 * values with counters such as "largeMines", "upgrades", "rewardGold" and "wavesCleared". An
 * instance built with a state owner shares that owner's dictionaries but prefixes its own keys, so
 * both keep separate values in one store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Outpost4.Relics
{
    public sealed class RelicInstance
    {
        public RelicInstance(RelicDataSO data, int stack, RelicInstance stateOwner = null)
        {
            if (stateOwner != null) { counters = stateOwner.counters; timers = stateOwner.timers; statePrefix = "blueprintCopy:"; }
            Data = data;
            Update(stack);
        }
        public RelicDataSO Data { get; }
        public bool IsTemporary { get; set; }
        public int Stack { get; private set; }
        public float TotalValue { get; private set; }
        public float SingleValue { get; private set; }
        /// <summary>
        /// Clamped to [0, Stack]: with Stack 2, TotalValue .1 and 5 large mines it gives .5;
        /// negative inputs count as 0.
        /// </summary>
        public float MiningDamageBonus { get { return Mathf.Min(Mathf.Max(0, Stack), Mathf.Max(0f, TotalValue) * Mathf.Max(0, GetCounter("largeMines"))); } }
        public float UpgradeDamageBonus { get { return Mathf.Clamp01(TotalValue * Mathf.Max(0, GetCounter("upgrades"))); } }
        public float RewardGoldDamageBonus
        {
            get
            {
                return Data.UsesEndlessGoldenSandpaperRules
                    ? CalculateEndlessGoldenSandpaperBonus(Stack, GetCounter("rewardGold"), SingleValue)
                    : Mathf.Min(Mathf.Max(0, Stack), Mathf.Max(0f, TotalValue) * Mathf.Max(0, GetCounter("rewardGold")));
            }
        }
        public static float CalculateEndlessGoldenSandpaperBonus(int stack, int rewardGold, float perCoin = .0001f)
        {
            // The per-coin rate grows with stack but is capped at .0006: stack 3 at .0001 gives
            // .0003, so 1000 reward gold yields .3; at stack 10 the rate hits the cap and 1000
            // gold yields .6.
            return Mathf.Min(Mathf.Max(0, stack), Mathf.Min(.0006f, Mathf.Max(0f, perCoin) * Mathf.Max(0, stack)) * Mathf.Max(0, rewardGold));
        }
        public float ClearedWaveDamageBonus
        {
            get
            {
                return Data.UsesEndlessIronBlockRules
                    ? CalculateEndlessIronBlockBonus(Stack, GetCounter("wavesCleared"), SingleValue)
                    : TotalValue * GetCounter("wavesCleared");
            }
        }
        public static float CalculateEndlessIronBlockBonus(int stack, int clearedWaves, float perWave = .01f)
        {
            // Stack 2 at .01 gives .02 per wave; 40 waves yield .8, and 60 waves reach the cap of
            // 1.
            return Mathf.Min(1f, Mathf.Min(.03f, Mathf.Max(0f, perWave) * Mathf.Max(0, stack)) * Mathf.Max(0, clearedWaves));
        }
        public float GetTimer(string key) { return !string.IsNullOrEmpty(key) && timers.TryGetValue(statePrefix + key, out float value) ? value : 0f; }
        public void SetTimer(string key, float value) { if (!string.IsNullOrEmpty(key)) timers[statePrefix + key] = value; }
        /// <summary>
        /// A null or empty key reads as 0, and writes to such a key are ignored.
        /// </summary>
        public int GetCounter(string key) { return !string.IsNullOrEmpty(key) && counters.TryGetValue(statePrefix + key, out int value) ? value : 0; }
        public void SetCounter(string key, int value) { if (!string.IsNullOrEmpty(key)) counters[statePrefix + key] = value; }
        public void AddCounter(string key, int amount)
        {
            // The sum is computed in long and clamped, so adding 1 to int.MaxValue stays at
            // int.MaxValue instead of wrapping.
            long result = (long)GetCounter(key) + amount;
            SetCounter(key, (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, result)));
        }
        private readonly Dictionary<string, int> counters = new Dictionary<string, int>();
        private readonly Dictionary<string, float> timers = new Dictionary<string, float>();
        private readonly string statePrefix = "";
        public void ResetCounters(string prefix)
        {
            prefix = statePrefix + prefix;
            foreach (string key in new List<string>(counters.Keys))
                if (key == prefix || key.StartsWith(prefix + ":", StringComparison.Ordinal)) counters.Remove(key);
        }
        public void ResetTimers(string prefix)
        {
            prefix = statePrefix + prefix;
            foreach (string key in new List<string>(timers.Keys))
                if (key == prefix || key.StartsWith(prefix + ":", StringComparison.Ordinal)) timers.Remove(key);
        }
        public void Update(int stack, int bonusLevels = 0)
        {
            Stack = stack;
            // The level is clamped to [0, maxLevel]: level 2 with one bonus level and a max of 2
            // uses level 2.
            SingleValue = Data.GetValueWithLevel(Mathf.Clamp(Data.GetRelicLevel() + bonusLevels, 0, Data.maxLevel));
            TotalValue = SingleValue * stack;
        }
    }
}
