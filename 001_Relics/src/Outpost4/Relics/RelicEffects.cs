/*
 * Defines relic effect assets, one class per effect, each overriding RelicEffect.Execute. Execute
 * takes the RelicContext by ref so an effect can change damage, base health, robot count or ore
 * bonus for whatever reads the context afterwards. State that must last between calls is kept on
 * the RelicInstance in string-keyed timers and counters. Effects that act on game singletons
 * return early when the singleton is absent. The two sacrifice effects serve two events: one call
 * records the sacrifice, and a later CalculateFinal… event subtracts the recorded total while
 * stats are recomputed.
 */
using DG.Tweening;
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Effect/Stun Target")]
    public class StunTargetEffect : RelicEffect
    {
        /// <summary>
        /// A target that is missing or already dead is left alone.
        /// </summary>
        public override void Execute(ref RelicContext context, RelicInstance relic) { if (context.targetMonster && !context.targetMonster.dead) context.targetMonster.Stuned(); }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Spawn Black Hole")]
    public class SpawnBlackHoleEffect : RelicEffect
    {
        public BulletBlackHole prefab;
        /// <summary>
        /// The prefab is spawned at the hit point with no rotation; nothing else is set on it.
        /// </summary>
        public override void Execute(ref RelicContext context, RelicInstance relic) { if (prefab) Object.Instantiate(prefab, context.hitPosition, Quaternion.identity); }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Spawn Kill Lightning")]
    public class SpawnLightningEffect : RelicEffect
    {
        public BulletHighVoltageLightning prefab;
        public float damageFraction = 0.5f;
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            if (!prefab) return;
            BulletHighVoltageLightning b = Object.Instantiate(prefab, context.hitPosition, Quaternion.identity);
            // Negative fractions clamp to zero. For example, a hit of 40 with fraction 0.5 gives a
            // lightning hit of 20.
            b.damage = context.damage * Mathf.Max(0.0f, damageFraction);
        }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/Set Base Shield")]
    public class SetBaseShieldEffect : RelicEffect
    {
        /// <summary>
        /// Evaluated from the relic's total value unless the asset sets another source.
        /// </summary>
        public RelicValue fraction = new RelicValue { source = RelicValueSource.RelicTotal };

        public float GetAmount(RelicContext context, RelicInstance relic)
        {
            // Shield equals base max health times the evaluated fraction, floored at zero. For
            // example, max 200 × 0.25 gives 50.
            return Mathf.Max(0.0f, context.baseMaxHealth * fraction.Evaluate(context, relic));
        }
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            if (!TheBase.instance) return;
            // Assigns rather than adds, so any shield left over is replaced.
            TheBase.instance.shieldValue = GetAmount(context, relic);
            if (TheBase.instance.shieldValue > 0.0f) BaseRelicVisual.ShieldCreated();
            TheBase.instance.UpdateLifeSlider();
        }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/SacrificeMaxHealthEffect")]
    public class SacrificeMaxHealthEffect : RelicEffect
    {
        public float fraction = 0.5f;
        public bool useRelicValue;
        public override void Execute(ref RelicContext c, RelicInstance r)
        {
            // On the final-stats event the accumulated sacrifice is subtracted, with a floor of
            // 0.5. For example, 100 − 30 gives 70, and 100 − 120 gives 0.5. Any other event
            // records a new sacrifice below.
            if (c.eventType == RelicEventType.CalculateFinalBaseStats) { c.baseMaxHealth = Mathf.Max(0.5f, c.baseMaxHealth - r.GetTimer("healthSacrificed")); return; }
            if (!TheBase.instance) return;
            // The fraction is clamped to 0–1. For example, lifeMax 100 × 0.5 adds 50 to the
            // running total.
            float amount = TheBase.instance.lifeMax * Mathf.Clamp01(useRelicValue ? r.SingleValue : fraction);
            r.SetTimer("healthSacrificed", r.GetTimer("healthSacrificed") + amount);
            TheBase.instance.LoadData();
            // Current life is clamped to lifeMax after LoadData, so it cannot stay above the
            // reduced maximum.
            TheBase.instance.lifeCurrent = Mathf.Min(TheBase.instance.lifeCurrent, TheBase.instance.lifeMax);
            TheBase.instance.UpdateLifeSlider();
        }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/effects/RestoreHealthFloorEffect")]
    public class RestoreHealthFloorEffect : RelicEffect
    {
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // A base at zero health is never raised by this effect.
            if (!TheBase.instance || context.baseHealth <= 0.0f || context.baseMaxHealth <= 0.0f) return;
            // For example, a max of 200 × 0.3 gives a floor of 60. A health of 45 is raised to 60,
            // while 80 is left unchanged.
            float floor = context.baseMaxHealth * Mathf.Clamp01(relic.TotalValue);
            if (context.baseHealth >= floor) return;
            TheBase.instance.lifeCurrent = floor;
            // Writing the context as well lets code that reads it after this effect see the raised
            // health.
            context.baseHealth = floor;
            TheBase.instance.UpdateLifeSlider();
        }
    }
    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/UpgradeOtherPropertiesEffect")]
    public class UpgradeOtherPropertiesEffect : RelicEffect
    {
        public override void Execute(ref RelicContext c, RelicInstance r)
        {
            UpgradeBranchDataSO weapon = c.upgradedBranch;
            if (!weapon || weapon.thisWeaponType == WeaponType.Base || weapon.thisWeaponType == WeaponType.Mining || !DataManager.instance) return;
            bool changed = false;
            foreach (UpgradeBranch branch in weapon.upgradeBranches)
            {
                // Hidden, unlimited and value-less branches are never raised.
                if (branch.hide || branch.unlimited || branch.valueList == null) continue;
                // The key must match both a DataManager level name and a public int field on
                // DataManager, or the branch is skipped below.
                string key = GameEngine.FirstCharacterLow(weapon.thisWeaponType.ToString()) + GameEngine.FirstCharacterUp(branch.typeString);
                // The property that was just purchased is skipped, so it does not gain a second
                // level.
                if (key == c.upgradeName) continue;
                // The cap is the number of values plus the extra levels, cast to int. For example,
                // 5 values + 2 gives 7, so level 7 is left as it is.
                int max = branch.valueList.Count + (int)GameFileManager.instance.additionalMaxLevel, level = DataManager.instance.GetLevel(key);
                if (level >= max) continue;
                // GetField(string) finds public fields only, and only int fields are written.
                var field = DataManager.instance.GetType().GetField(key);
                if (field == null || field.FieldType != typeof(int)) continue;
                field.SetValue(DataManager.instance, level + 1);
                changed = true;
            }
            // With nothing raised there is no notification, save or refresh.
            if (!changed) return;
            RelicDisplayPanel.NotifyTriggered(r);
            // Saving happens once, after all fields change, and before weapons and the upgrade
            // panel are rebuilt from the new levels.
            DataManager.instance.SetData();
            WeaponManager.instance.CheckWeapons();
            if (UpgradePanel.instance) UpgradePanel.instance.RefreshContainers();
            if (TheBase.instance) TextEffect.SpawnText(LocalizationManager.Instance.Get(r.Data.relicName) + " +1", TheBase.instance.transform.position);
            if (r.Data.relicName == "convergentPaths")
            {
                // The Chinese text is used for both zh and zhTW, and the English text for every
                // other language.
                bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
                RelicSelectionFeedback.PlayTriggered(r, zh ? "该武器其他可升级属性免费 +1" : "OTHER ELIGIBLE WEAPON PROPERTIES +1", new Color(0.6f, 0.45f, 1.0f), "+1");
            }
        }
    }
    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/Reset Counter")]
    public class ResetCounterEffect : RelicEffect
    {
        public string counterKey = "attacks";
        /// <summary>
        /// Defaults to the "attacks" counter.
        /// </summary>
        public override void Execute(ref RelicContext context, RelicInstance relic) { relic.ResetCounters(counterKey); }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/ScaleIncomingDamageEffect")]
    public class ScaleIncomingDamageEffect : RelicEffect
    { public float multiplier = 2.0f; public override void Execute(ref RelicContext c, RelicInstance r) { c.damage *= Mathf.Max(0.0f, multiplier); } }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/SacrificeRobotEffect")]
    public class SacrificeRobotEffect : RelicEffect
    {
        public override void Execute(ref RelicContext c, RelicInstance r)
        {
            // For example, 5 robots with 2 sacrificed counts as 3, never below zero.
            if (c.eventType == RelicEventType.CalculateFinalRobotCount) { c.robotCount = Mathf.Max(0, c.robotCount - r.GetCounter("robotsSacrificed")); return; }
            // A sacrifice is recorded only while at least one robot exists.
            if (!RobotManager.instance || RobotManager.instance.robotList.Count <= 0) return;
            r.AddCounter("robotsSacrificed", 1);
            RobotManager.instance.CheckRobots();
        }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/Resonance Pulse")]
    public class ResonancePulseEffect : RelicEffect
    {
        public int triggerCount = 10;
        public float damageMultiplier = 2.0f;
        public float radius = 4.0f;
        public bool useRelicValue;
        public float GetMultiplier(RelicInstance r) { return useRelicValue ? r.TotalValue : damageMultiplier; }
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            relic.AddCounter("resonance", 1);
            // The counter grows on every call, even outside fights. With triggerCount 10, calls
            // 1–9 return here and the tenth goes on.
            if (relic.GetCounter("resonance") < Mathf.Max(1, triggerCount) || !context.isFighting || !TheBase.instance || !WeaponManager.instance) return;
            float d = 0.0f;
            // Pulse damage uses the highest pre-relic damage among the current weapons.
            foreach (WeaponBase w in WeaponManager.instance.weaponsList) if (w) d = Mathf.Max(d, w.damageBeforeRelicStats);
            // The counter is not reduced here, so the next call tries again.
            if (d <= 0.0f || !MonsterManager.instance) return;
            // The modulo keeps the excess. For example, 13 calls built up outside a fight leave 3
            // after the pulse.
            relic.SetCounter("resonance", relic.GetCounter("resonance") % Mathf.Max(1, triggerCount));
            var p = TheBase.instance.transform.position;
            // The loop runs over an array built from the query, not the query result itself. Each
            // hit is d × multiplier; for example, 30 × 2 gives 60.
            foreach (Monster m in MonsterManager.instance.GetMonstersInCircle(p, radius).ToArray()) if (m && !m.dead) m.Hitted(d * GetMultiplier(relic));
            var display = DamageRangeDisplayer.NewDamageRangeDisplayer(p); float pulseRadius = 0.1f;
            display.ShowBaseCircle(pulseRadius, new Color(0.45f, 0.85f, 1f, 0.8f));
            // The ring grows from 0.1 to the radius over 0.23 s. SetLink kills the tween if the
            // display object is destroyed.
            DOTween.To(() => pulseRadius, value => { pulseRadius = value; display.ShowBaseCircle(value, new Color(0.45f, 0.85f, 1f, 0.8f)); }, radius, 0.23f)
                .SetEase(Ease.OutCubic).SetLink(display.gameObject);
            RelicWaveTelemetry.Response(relic.Data, RelicEventType.AfterRelicTriggered);
            RelicDisplayPanel.NotifyTriggered(relic);
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Repair Base")]
    public class RepairBaseEffect : RelicEffect
    {
        /// <summary>
        /// Defaults to a constant of 2.
        /// </summary>
        public RelicValue amount = new RelicValue { source = RelicValueSource.Constant, constant = 2.0f };
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            if (TheBase.instance)
            {
                float before = TheBase.instance.lifeCurrent;
                // A negative evaluated amount is clamped to zero repair.
                TheBase.instance.Repair(Mathf.Max(0.0f, amount.Evaluate(context, relic)));
                // The visual pulses only when life actually went up.
                if (relic.Data.relicName == "titaniumAlloy" && TheBase.instance.lifeCurrent > before) BaseRelicVisual.Pulse("titaniumAlloy");
            }
        }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/Tick Timer")]
    public class TickTimerEffect : RelicEffect
    {
        public string timerKey = "invulnerability";
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Zero, negative, NaN and infinite deltas are ignored.
            if (context.deltaTime <= 0.0f || float.IsNaN(context.deltaTime) || float.IsInfinity(context.deltaTime)) return;
            // Counts down with a floor of zero. For example, 1.0 − 0.25 gives 0.75.
            relic.SetTimer(timerKey, Mathf.Max(0.0f, relic.GetTimer(timerKey) - context.deltaTime));
        }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/Start Timer")]
    public class StartTimerEffect : RelicEffect
    {
        public string timerKey = "invulnerability";
        public RelicValue duration = new RelicValue { source = RelicValueSource.RelicTotal };
        public override void Execute(ref RelicContext context, RelicInstance relic)
        { relic.SetTimer(timerKey, Mathf.Max(0.0f, duration.Evaluate(context, relic))); }
    }

    [CreateAssetMenuAttribute(menuName = "Relic System/Effect/SettlementOreBonusEffect")]
    public class SettlementOreBonusEffect : RelicEffect
    {
        public float fraction = 0.2f;
        public bool useRelicValue;
        /// <summary>
        /// The bonus accumulates across effects. For example, two relics at 0.2 add up to 0.4.
        /// </summary>
        public override void Execute(ref RelicContext c, RelicInstance r) { c.settlementOreBonus += Mathf.Max(0.0f, useRelicValue ? r.TotalValue : fraction); }
    }
}
