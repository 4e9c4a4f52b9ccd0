/*
 * Six small relic effects live here, each a ScriptableObject asset whose Execute either edits the
 * shared RelicContext passed by ref or calls into a game manager. Between them they zero or scale
 * incoming damage, block weapon fire, queue supply events, cut a remaining cooldown, ready all
 * weapons and recheck robots. Values written to the context stay there for whatever reads the
 * context afterwards, so damage and cooldown are changed in place rather than returned. Several
 * effects choose their visuals or special behaviour by comparing relic.Data.relicName to fixed
 * names, so renaming a relic asset drops those branches.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Effect/Negate Damage")]
    public class NegateDamageEffect : RelicEffect
    {
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // The block and pulse visuals fire only when there was damage to negate and only for
            // the two named relics. The zeroing and the immunity text below run for every relic
            // using this effect, even when damage was already 0.
            if (context.damage > 0f && relic.Data.relicName == "antiAirNet")
            {
                BaseRelicVisual.Block();
            }
            if (context.damage > 0f && relic.Data.relicName == "barbedWire")
            {
                BaseRelicVisual.Pulse("barbedWire");
            }
            context.damage = 0f;
            TextEffect.SpawnText(LocalizationManager.Instance.Get("immunity"), context.hitPosition);
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Prevent Weapon Fire")]
    public class PreventFireEffect : RelicEffect
    {
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Only ever sets the flag to true; this effect never resets it.
            context.preventFire = true;
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Queue Supply")]
    public class QueueSupplyEffect : RelicEffect
    {
        /// <summary>
        /// The event type that is queued when neither the luckyStar override nor repeatReceivedType
        /// applies.
        /// </summary>
        public ToDoEventType supplyType = ToDoEventType.relicChoose;
        /// <summary>
        /// When true, the supply type carried in the context is queued again instead of supplyType.
        /// </summary>
        public bool repeatReceivedType;
        public bool useRelicCount;

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // With useRelicCount the relic's total value is truncated toward zero and floored at
            // 0, so 2.7 queues 2 events and -1 queues none. Otherwise exactly one event is queued.
            int count = useRelicCount ? Mathf.Max(0, (int)relic.TotalValue) : 1;
            // luckyStar overrides both supplyType and repeatReceivedType and always queues
            // relicChooseDirect.
            bool direct = relic.Data.relicName == "luckyStar";
            for (int i = 0; i < count; i++)
            {
                GameManager.instance.AddToDoEvent(direct ? ToDoEventType.relicChooseDirect : repeatReceivedType ? context.supplyType : supplyType);
            }
            // Feedback plays only if at least one event was queued, and it shows the count as +N.
            if (count > 0 && relic.Data.relicName == "treasureSeeker")
            {
                CombatRelicVisual.Play(context.hitPosition, CombatRelicVisual.Style.Treasure);
                var localization = LocalizationManager.Instance;
                // The caption text is chosen inline here: Chinese for either Chinese language
                // setting, English for everything else.
                var caption = localization.CurrentLang == Lang.zh || localization.CurrentLang == Lang.zhTW
                    ? "挖出额外补给！" : "BONUS SUPPLY DISCOVERED!";
                RelicSelectionFeedback.PlayTriggered(relic, caption, new Color(1f, 0.78f, 0.18f), "+" + count);
            }
            if (count > 0 &&
                (relic.Data.relicName == "delayMachine" || relic.Data.relicName == "luckyStar"))
            {
                var localization = LocalizationManager.Instance;
                bool zh = localization.CurrentLang == Lang.zh || localization.CurrentLang == Lang.zhTW;
                // direct is true only for luckyStar, so delayMachine always gets the queued
                // caption and the green tint, while luckyStar gets the ready-now caption and the
                // gold tint.
                var caption = direct
                    ? (zh ? "立即获得额外遗物补给 ×" : "BONUS RELIC SUPPLY READY ×")
                    : (zh ? "额外补给已加入队列 ×" : "EXTRA SUPPLY QUEUED ×");
                RelicSelectionFeedback.PlayTriggered(relic, caption + count,
                    relic.Data.relicName == "luckyStar"
                        ? new Color(1f, 0.82f, 0.18f)
                        : new Color(0.45f, 1f, 0.62f), "+" + count);
            }
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Ready All Weapons")]
    public class ReadyAllWeaponsEffect : RelicEffect
    {
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            if (WeaponManager.instance)
            {
                WeaponManager.instance.AllWeaponsFastCD();
            }
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Reduce Remaining Cooldown")]
    public class ReduceCooldownEffect : RelicEffect
    {
        /// <summary>
        /// By default this halves whatever cooldown remains; an asset can switch the value source.
        /// </summary>
        public RelicValue fraction = new RelicValue
        {
            source = RelicValueSource.Constant,
            constant = 0.5f
        };

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Any other event leaves the context untouched.
            if (context.eventType != RelicEventType.AfterWeaponFire)
            {
                return;
            }

            // The reduction works on the unfinished part of the cooldown. With progress 0.2 and
            // fraction 0.5, the remaining 0.8 becomes 0.4 and progress jumps to 0.6. Both inputs
            // are clamped, so progress stays within 0..1 and a fraction of 1 completes the
            // cooldown.
            float remaining = 1f - Mathf.Clamp01(context.cooldownProgress);
            float reduced = remaining * (1f - Mathf.Clamp01(fraction.Evaluate(context, relic)));
            context.cooldownProgress = 1f - reduced;
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Reduce Incoming Damage")]
    public class ReduceIncomingDamageEffect : RelicEffect
    {
        public RelicValue reduction = new RelicValue { source = RelicValueSource.RelicTotal };
        /// <summary>
        /// A hard ceiling on the fraction removed, so by default at least 20% of the damage always
        /// gets through, whatever the relic total.
        /// </summary>
        public float maximumReduction = 0.8f;

        /// <summary>
        /// Returns the smaller of the clamped cap and the clamped evaluated value; for example, 1.2
        /// with a cap of 0.8 gives 0.8. It takes the context by value and changes nothing.
        /// </summary>
        public float GetReduction(RelicContext context, RelicInstance relic)
        {
            return Mathf.Min(
                Mathf.Clamp01(maximumReduction),
                Mathf.Clamp01(reduction.Evaluate(context, relic)));
        }

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            float appliedReduction = GetReduction(context, relic);
            if (context.damage > 0f && appliedReduction > 0f
                && relic.Data.relicName == "sandbags")
            {
                BaseRelicVisual.Pulse("sandbags");
            }
            if (context.damage > 0f && appliedReduction > 0f
                && relic.Data.relicName == "unyielding")
            {
                BaseRelicVisual.Pulse("unyielding");
            }
            // The reduction multiplies rather than subtracts, so several reducers compound: two
            // 50% reductions leave 25% of the damage, not 0.
            context.damage *= 1f - appliedReduction;
        }
    }

    [CreateAssetMenu(menuName = "Relic System/effects/RefreshRobotsEffect")]
    public class RefreshRobotsEffect : RelicEffect
    {
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            if (RobotManager.instance)
            {
                // Only forwards to RobotManager; the context is neither read nor changed.
                RobotManager.instance.CheckRobots();
            }
        }
    }
}
