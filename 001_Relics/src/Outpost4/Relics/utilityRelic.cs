/*
 * Implements five utility relic kinds as one configurable effect asset. Execute keeps the energy
 * barrier present and applies the recycling gear damage multiplier once per damage calculation.
 * RecordRelicLoss feeds the gear a count of lost relics, capped at 6. CurrentBonus builds tooltip
 * status text. RelicWaveCooldown shortens wave-based cooldowns for each hourglass copy held. The
 * nuclear bomb launch and the hourglass status line use it.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Effect/Utility relic")]
    public sealed class RelicUtilityEffect : RelicEffect
    {
        public enum Kind { EnergyBarrier, Reassembler, PandoraReset, RecyclingGear, Hourglass }
        public Kind kind;
        public float shieldHealthFraction = 1, shieldRadius = 2, upgradeChance = .25f;
        /// <summary>
        /// Returns the first RelicUtilityEffect among the relic's trigger effects, or null.
        /// </summary>
        public static RelicUtilityEffect Config(RelicInstance relic)
        {
            if (relic?.Data.triggers != null) foreach (var trigger in relic.Data.triggers) if (trigger?.effects != null) foreach (var effect in trigger.effects)
                    { var config = effect as RelicUtilityEffect; if (config) return config; }
            return null;
        }
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Ensure runs on every tick, on wave start and when this relic is acquired, using
            // SingleValue and shieldRadius.
            if (kind == Kind.EnergyBarrier && (context.eventType == RelicEventType.GameplayTick || context.eventType == RelicEventType.WaveStarted || context.eventType == RelicEventType.RelicAcquired && context.acquiredRelic == relic.Data))
                EnergyBarrier.Ensure(relic, relic.SingleValue, shieldRadius);
            // The context flag stops a second gear effect from multiplying the same damage again.
            // Without a manager the bonus is recycled count (0–6) × SingleValue. Example: 4 × 0.1
            // gives ×1.4.
            if (kind == Kind.RecyclingGear && (context.eventType == RelicEventType.BeforeWeaponDamage || context.eventType == RelicEventType.CalculatePoisonDamage)
                && !context.recyclingGearApplied)
            { context.recyclingGearApplied = true; context.damage *= 1 + (RelicManager.instance ? RelicManager.instance.GearDamageBonus() : Mathf.Clamp(relic.GetCounter("recycledRelics"), 0, 6) * relic.SingleValue); }
        }
        public static void RecordRelicLoss(RelicInstance gear, int lostCount)
        {
            if (gear == null || lostCount <= 0) return;
            // Example: a counter of 5 plus 3 lost relics is capped at 6.
            gear.SetCounter("recycledRelics", Mathf.Min(6, gear.GetCounter("recycledRelics") + Mathf.Min(6, lostCount)));
            RelicDisplayPanel.NotifyTriggered(gear);
        }
        public static string CurrentBonus(RelicInstance relic)
        {
            var config = Config(relic); if (!config) return null;
            bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
            string text;
            switch (config.kind)
            {
                case Kind.EnergyBarrier: text = relic.GetCounter("barrierBroken") != 0 ? (chinese ? "护盾已破碎" : "Shield broken") : (chinese ? "护盾：" : "Shield: ") + GameEngine.bigNumToString(relic.GetTimer("barrierHealth")) + " / " + GameEngine.bigNumToString(relic.GetTimer("barrierMaximum")); break;
                // The shown maximum, SingleValue × 600%, is the bonus at the six-relic cap.
                case Kind.RecyclingGear: float bonus = RelicManager.instance ? RelicManager.instance.GearDamageBonus() : Mathf.Clamp(relic.GetCounter("recycledRelics"), 0, 6) * relic.SingleValue; text = (chinese ? "当前伤害加成：+" : "Current damage bonus: +") + (bonus * 100).ToString("0") + "% / " + (relic.SingleValue * 600).ToString("0") + "%"; break;
                // Shows what 3- and 7-wave cooldowns become with the current hourglasses.
                case Kind.Hourglass: text = (chinese ? "三波冷却 → " : "3-wave cooldown → ") + RelicWaveCooldown.ForNewActivation(3) + (chinese ? " 波；七波 → " : " waves; 7-wave → ") + RelicWaveCooldown.ForNewActivation(7); break;
                default: text = LocalizationManager.Instance.Get("specialActivate"); break;
            }
            return "\n\n<color=#8FE3AB>" + text + "</color>";
        }
    }

    public static class RelicWaveCooldown
    {
        /// <summary>
        /// Computes waves × (1 − reduction)^copies, rounded, with a minimum of 1. Example: 7 waves,
        /// 2 copies and 0.3 give 7 × 0.49 = 3.43, which rounds to 3. Waves below 1 count as 1, and
        /// negative copies count as 0.
        /// </summary>
        public static int Reduced(int waves, int copies, float reduction = .3f) { return Mathf.Max(1, Mathf.RoundToInt(Mathf.Max(1, waves) * Mathf.Pow(1 - Mathf.Clamp01(reduction), Mathf.Max(0, copies)))); }
        public static int ForNewActivation(int waves)
        {
            // The reduction comes from a held hourglass's SingleValue, otherwise 0.3. Without a
            // manager, copies are 0 and the cooldown is returned unchanged.
            var manager = RelicManager.instance; float r = manager && manager.GetEffectRelic("hourglass") != null ? manager.GetEffectRelic("hourglass").SingleValue : .3f;
            return Reduced(waves, manager ? manager.EffectCopies("hourglass") : 0, r);
        }
    }
}
