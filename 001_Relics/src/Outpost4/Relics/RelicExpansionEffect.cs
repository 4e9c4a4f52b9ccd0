/*
 * A second relic family sits behind one ScriptableObject type chosen by kind, alongside static
 * helpers that other code calls directly for relics whose effect happens outside the event stream.
 * Execute runs for every relic event. Most kinds multiply context.damage on WeaponAttackStarted or
 * CalculatePoisonDamage, and several build wave-based stacks in the RelicInstance counters and
 * timers during wave start, spending, base damage and WaveCombatCompleted events. StrongestWeapon
 * and EnergyWeaponCount scan the weapon list on every call, so bonuses follow the current weapons.
 * CurrentBonus renders the same counters as tooltip text, so the counter names there must match
 * those written in Execute.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Effect/Expansion relic")]
    public class RelicExpansionEffect : RelicEffect
    {
        public enum Kind
        {
            InfinityGauntlet,
            MiningMule,
            SRounds,
            Crowbar,
            PurpleTome,
            SchrodingerCrate,
            RedJoker,
            GoldenChip,
            GreedySerpentRing,
            GlassCard,
            CrystalResonance,
            NutWall
        }

        public Kind kind;

        /// <summary>
        /// Returns the largest relicDataSOCount among entries that have relic data, or 0 when there
        /// is no RelicManager or no such entry.
        /// </summary>
        public static int HighestStack()
        {
            int best = 0;
            if (RelicManager.instance)
            {
                foreach (RelicWithCount relic in RelicManager.instance.relicWithCountList)
                {
                    if (relic != null && relic.relicDataSO)
                    {
                        best = Mathf.Max(best, relic.relicDataSOCount);
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Picks the weapon with the highest attackDamage. The strict comparison keeps the earliest
        /// listed weapon on ties, and the result is null when there are no live weapons.
        /// </summary>
        public static WeaponBase StrongestWeapon()
        {
            WeaponBase best = null;
            if (WeaponManager.instance)
            {
                foreach (WeaponBase weapon in WeaponManager.instance.weaponsList)
                {
                    if (weapon && (!best || weapon.attackDamage > best.attackDamage))
                    {
                        best = weapon;
                    }
                }
            }
            return best;
        }

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Both weapon hits and poison ticks count as general damage, so most bonuses below
            // also scale poison. Crowbar and the SRounds projectile count use WeaponAttackStarted
            // alone.
            bool generalDamage = context.eventType == RelicEventType.WeaponAttackStarted ||
                context.eventType == RelicEventType.CalculatePoisonDamage;
            switch (kind)
            {
                case Kind.CrystalResonance:
                    if (generalDamage && context.bulletType == Bullet.BulletType.Energy)
                    {
                        // The bonus scales with every energy weapon owned; SingleValue 0.1 with
                        // three energy weapons gives ×1.3.
                        context.damage *= 1f + relic.SingleValue * EnergyWeaponCount();
                    }
                    break;
                case Kind.GlassCard:
                    // The strongest weapon is looked up on every event, so the boosted weapon
                    // changes as soon as another weapon's attackDamage overtakes it. Weapons are
                    // matched by Unity instance id.
                    WeaponBase target = StrongestWeapon();
                    if (generalDamage && target && context.weaponId == target.GetInstanceID())
                    {
                        context.damage *= 1f + relic.SingleValue;
                    }
                    // The settled-wave counter limits the break roll to once per wave, and each
                    // roll has a 10% chance to permanently destroy the boosted weapon.
                    if (context.eventType == RelicEventType.WaveCombatCompleted &&
                        relic.GetCounter("glassSettledWave") != context.waveIndex)
                    {
                        relic.SetCounter("glassSettledWave", context.waveIndex);
                        if (target && UnityEngine.Random.value < 0.1f)
                        {
                            // The localized weapon name is read before the weapon is destroyed,
                            // because it is taken from the target itself.
                            string name = LocalizationManager.Instance.Get(
                                GameEngine.FirstCharacterLow(target.currentWeaponType.ToString()));
                            WeaponManager.instance.DestroyWeaponPermanently(target);
                            EventTextEffect.NewEventTextEffect().ShowText(
                                string.Format(LocalizationManager.Instance.Get("glassCardBroken"), name));
                        }
                    }
                    break;
                case Kind.NutWall:
                    // The pair spawns only when this relic itself is acquired, and only once per
                    // instance. A temporary relic passes itself along; a permanent one passes
                    // null.
                    if (context.eventType == RelicEventType.RelicAcquired &&
                        context.acquiredRelic == relic.Data && relic.GetCounter("nutsSpawned") == 0)
                    {
                        relic.SetCounter("nutsSpawned", 1);
                        NutWall.SpawnPair(relic.IsTemporary ? relic : null);
                    }
                    break;
                case Kind.InfinityGauntlet:
                    // This runs on every relic acquisition, not only its own, and recounts all
                    // copies of advanced-rarity relics, treating negative counts as 0.
                    if (context.eventType == RelicEventType.RelicAcquired)
                    {
                        int advanced = 0;
                        foreach (RelicWithCount item in RelicManager.instance.relicWithCountList)
                        {
                            if (item != null && item.relicDataSO &&
                                item.relicDataSO.thisStuffRarity == StuffRarity.advanced)
                            {
                                advanced += Mathf.Max(0, item.relicDataSOCount);
                            }
                        }
                        InfinityGauntletRules.RecordAcquisition(relic, advanced);
                    }
                    if (generalDamage)
                    {
                        context.damage *= 1f + InfinityGauntletRules.DamageBonus(relic);
                    }
                    break;
                case Kind.SRounds:
                    // Only plain bullets are affected. Extra projectiles are added per attack, and
                    // each stack multiplies damage by 0.6, so Stack 2 gives ×0.36 on both attack
                    // and poison damage.
                    if (context.bulletType == Bullet.BulletType.Bullet)
                    {
                        if (context.eventType == RelicEventType.WeaponAttackStarted)
                        {
                            context.extraProjectiles += Mathf.Max(0, Mathf.RoundToInt(relic.TotalValue));
                        }
                        if (generalDamage)
                        {
                            context.damage *= Mathf.Pow(0.6f, relic.Stack);
                        }
                    }
                    break;
                case Kind.Crowbar:
                    // Uses the target's distance to the base ground centre when both a target
                    // monster and the base exist, and otherwise the distance carried in the
                    // context. Within 3 units, damage is multiplied by 1 + TotalValue.
                    if (context.eventType == RelicEventType.WeaponAttackStarted &&
                        (context.targetMonster && TheBase.instance
                            ? Vector3.Distance(context.targetMonster.transform.position, BaseGroundVfx.Center)
                            : context.targetDistance) <= 3f)
                    {
                        context.damage *= 1f + relic.TotalValue;
                    }
                    break;
                case Kind.RedJoker:
                    // Same target rule as GlassCard, but using TotalValue and with no chance of
                    // losing the weapon.
                    WeaponBase strongest = StrongestWeapon();
                    if (generalDamage && strongest && context.weaponId == strongest.GetInstanceID())
                    {
                        context.damage *= 1f + relic.TotalValue;
                    }
                    break;
                case Kind.PurpleTome:
                    // A wave is only eligible for settlement once its start has been seen.
                    if (context.eventType == RelicEventType.WaveStarted)
                    {
                        relic.SetCounter("tomeEligibleWave", context.waveIndex);
                    }
                    // Any base damage clears the layers at once, not only at the end of the wave.
                    if (context.eventType == RelicEventType.BaseDamageApplied && context.damage > 0f)
                    {
                        relic.SetCounter("tomeLayers", 0);
                    }
                    // Settles once per eligible wave. An undamaged wave adds Stack layers up to
                    // 20, and a damaged one resets them to 0; for example, 18 layers at Stack 3
                    // becomes 20.
                    if (context.eventType == RelicEventType.WaveCombatCompleted &&
                        relic.GetCounter("tomeEligibleWave") == context.waveIndex &&
                        relic.GetCounter("tomeSettledWave") != context.waveIndex)
                    {
                        relic.SetCounter("tomeSettledWave", context.waveIndex);
                        relic.SetCounter("tomeLayers", context.baseDamagedThisWave
                            ? 0 : Mathf.Min(20, relic.GetCounter("tomeLayers") + relic.Stack));
                    }
                    if (generalDamage)
                    {
                        // Each layer adds SingleValue to the damage multiplier.
                        context.damage *= 1f + relic.GetCounter("tomeLayers") * relic.SingleValue;
                    }
                    break;
                case Kind.GoldenChip:
                    if (context.eventType == RelicEventType.WaveStarted)
                    {
                        relic.SetCounter("chipEligibleWave", context.waveIndex);
                    }
                    // Any positive gold spend marks the current wave, but the bonus already built
                    // is kept.
                    if (context.eventType == RelicEventType.BeforeGoldSpent && context.goldSpent > 0)
                    {
                        relic.SetCounter("chipSpent", 1);
                    }
                    if (context.eventType == RelicEventType.WaveCombatCompleted &&
                        relic.GetCounter("chipSettledWave") != context.waveIndex)
                    {
                        // Only a wave whose start was seen and in which no gold was spent adds
                        // TotalValue, capped at 1. The value is stored in a timer slot rather than
                        // a counter, so it can hold fractions, and damage is therefore at most
                        // doubled.
                        if (relic.GetCounter("chipEligibleWave") == context.waveIndex &&
                            relic.GetCounter("chipSpent") == 0)
                        {
                            relic.SetTimer("chipDamage", Mathf.Min(1f,
                                relic.GetTimer("chipDamage") + relic.TotalValue));
                        }
                        relic.SetCounter("chipSettledWave", context.waveIndex);
                        relic.SetCounter("chipSpent", 0);
                    }
                    if (generalDamage)
                    {
                        context.damage *= 1f + relic.GetTimer("chipDamage");
                    }
                    break;
                case Kind.MiningMule:
                    if (context.eventType == RelicEventType.RelicAcquired &&
                        context.acquiredRelic == relic.Data)
                    {
                        // Creates one new mule per stack gained since the last acquisition. With
                        // muleKnownStack 1 and Stack 3, two new serials are created, each with 3
                        // lives and the current wave as its birth wave.
                        for (int i = relic.GetCounter("muleKnownStack"); i < relic.Stack; i++)
                        {
                            int serial = relic.GetCounter("muleSerial") + 1;
                            relic.SetCounter("muleSerial", serial);
                            relic.SetCounter("muleLife_" + serial, 3);
                            relic.SetCounter("muleBorn_" + serial, context.waveIndex);
                        }
                        relic.SetCounter("muleKnownStack", relic.Stack);
                        MiningMuleAgent.Sync(relic);
                    }
                    if (context.eventType == RelicEventType.WaveCombatCompleted &&
                        relic.GetCounter("muleSettledWave") != context.waveIndex)
                    {
                        relic.SetCounter("muleSettledWave", context.waveIndex);
                        // Once per wave, every mule born before this wave loses one life, never
                        // going below 0. Mules added during the wave keep their lives until the
                        // next settlement. Serial slots are never removed, so the loop walks every
                        // mule ever created.
                        for (int i = 1; i <= relic.GetCounter("muleSerial"); i++)
                        {
                            if (context.waveIndex > relic.GetCounter("muleBorn_" + i))
                            {
                                relic.SetCounter("muleLife_" + i, Mathf.Max(0,
                                    relic.GetCounter("muleLife_" + i) - 1));
                            }
                        }
                        MiningMuleAgent.Sync(relic);
                    }
                    if (context.eventType == RelicEventType.GameplayTick)
                    {
                        // The muleSyncAt timer counts down by deltaTime and resyncs the mule
                        // agents every 0.5 seconds of gameplay.
                        float cooldown = relic.GetTimer("muleSyncAt") - context.deltaTime;
                        relic.SetTimer("muleSyncAt", cooldown);
                        if (cooldown <= 0f)
                        {
                            relic.SetTimer("muleSyncAt", 0.5f);
                            MiningMuleAgent.Sync(relic);
                        }
                    }
                    break;
                case Kind.SchrodingerCrate:
                // These two act only through the static helpers RollExtraSupplyChoice,
                // ShowExtraChoice and EnemyDropCount, so Execute does nothing for them.
                case Kind.GreedySerpentRing:
                    break;
            }
        }

        /// <summary>
        /// Builds the tooltip's current-bonus section from the relic name rather than from kind, so
        /// it also covers copyJoker, which has no Kind. Names not listed leave result null, and
        /// null is returned.
        /// </summary>
        public static string CurrentBonus(RelicInstance relic)
        {
            // For example, 0.125 becomes 12.5% and 0.5 becomes 50%.
            string PercentText(float value) => (value * 100f).ToString("0.#") + "%";
            string result = null;
            string damage = LocalizationManager.Instance.Get("damage");
            switch (relic.Data.relicName)
            {
                case "copyJoker":
                    string copiedName = RelicManager.instance.CurrentCopiedRelicName;
                    result = copiedName == null
                        ? LocalizationManager.Instance.Get("tacticalReady")
                        : LocalizationManager.Instance.Get(copiedName);
                    break;
                case "crystalResonance":
                    result = damage + " +" + PercentText(relic.SingleValue * EnergyWeaponCount());
                    break;
                case "glassCard":
                    WeaponBase highest = StrongestWeapon();
                    result = (highest ? LocalizationManager.Instance.Get(
                        GameEngine.FirstCharacterLow(highest.currentWeaponType.ToString()))
                        : LocalizationManager.Instance.Get("relicTooltipNoWeapon")) +
                        " · " + damage + " +" + PercentText(relic.SingleValue);
                    break;
                case "infinityGauntlet":
                    // Once the gauntlet is spent, only the used text shows. Otherwise it shows
                    // charges out of 6 and the damage bonus, plus an extra line when it is ready.
                    result = InfinityGauntletRules.Spent(relic)
                        ? LocalizationManager.Instance.Get("infinitySnapUsed")
                        : InfinityGauntletRules.Charges(relic) + "/6 · " + damage +
                          " +" + PercentText(InfinityGauntletRules.DamageBonus(relic)) +
                          (InfinityGauntletRules.Ready(relic)
                              ? "\n" + LocalizationManager.Instance.Get("infinitySnapReady") : "");
                    break;
                case "sRounds":
                    // Shows the rounded extra-projectile count and the same 0.6^Stack damage
                    // factor that Execute applies.
                    result = string.Format(LocalizationManager.Instance.Get("sRoundsDesc"),
                        Mathf.RoundToInt(relic.TotalValue)) +
                        "\n" + damage + " ×" + Mathf.Pow(0.6f, relic.Stack).ToString("0.###");
                    break;
                case "crowbar":
                    result = string.Format(LocalizationManager.Instance.Get("crowbarDesc"),
                        PercentText(relic.TotalValue));
                    break;
                case "purpleTome":
                    result = relic.GetCounter("tomeLayers") + "/20 · " + damage +
                        " +" + PercentText(relic.GetCounter("tomeLayers") * relic.SingleValue);
                    break;
                case "goldenChip":
                    // The "/ 100%" matches the cap of 1 on chipDamage in Execute.
                    result = damage + " +" + PercentText(relic.GetTimer("chipDamage")) + " / 100%";
                    break;
                case "schrodingerCrate":
                    result = string.Format(LocalizationManager.Instance.Get("schrodingerCrateDesc"),
                        PercentText(Mathf.Clamp01(relic.TotalValue)));
                    break;
                case "redJoker":
                    WeaponBase strongest = StrongestWeapon();
                    result = (strongest ? LocalizationManager.Instance.Get(
                        GameEngine.FirstCharacterLow(strongest.currentWeaponType.ToString()))
                        : LocalizationManager.Instance.Get("relicTooltipNoWeapon")) +
                        " · " + damage + " +" + PercentText(relic.TotalValue);
                    break;
                case "miningMule":
                    int active = 0, longest = 0;
                    // Counts mules with lives left and the largest remaining life count, reading
                    // the same counters that Execute decrements.
                    for (int i = 1; i <= relic.GetCounter("muleSerial"); i++)
                    {
                        int remaining = relic.GetCounter("muleLife_" + i);
                        if (remaining > 0)
                        {
                            active++;
                            longest = Mathf.Max(longest, remaining);
                        }
                    }
                    result = string.Format(LocalizationManager.Instance.Get("miningMuleStatus"),
                        active, longest);
                    break;
            }
            // Wraps the text in a bold heading and a green rich-text colour tag, with leading
            // blank lines separating it from the description.
            return result == null ? null : "\n\n<b>" +
                LocalizationManager.Instance.Get("relicTooltipCurrentBonuses") +
                "</b>\n<color=#8FE3AB>" + result + "</color>";
        }

        public static bool RollExtraSupplyChoice()
        {
            RelicInstance crate = RelicManager.instance
                ? RelicManager.instance.GetEffectRelic("schrodingerCrate") : null;
            // Triggers with probability EffectValue clamped to 0..1, so a value of 0.3 succeeds on
            // roughly 30% of calls. The display panel is notified only on success.
            bool triggered = crate != null && Random.value <
                Mathf.Clamp01(RelicManager.instance.EffectValue("schrodingerCrate"));
            if (triggered)
            {
                RelicDisplayPanel.NotifyTriggered(crate);
            }
            return triggered;
        }

        public static int EnergyWeaponCount()
        {
            int count = 0;
            if (WeaponManager.instance)
            {
                // Counts live weapons whose current bullet type is Energy, or 0 when there is no
                // WeaponManager.
                foreach (WeaponBase weapon in WeaponManager.instance.weaponsList)
                {
                    if (weapon && weapon.currentBulletType == Bullet.BulletType.Energy)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Scales a drop count by the ring's SingleValue raised to its stack, with the exponent
        /// capped at 30. For example, SingleValue 2 at Stack 3 gives ×8, so 5 drops become 40.
        /// Without a ring the multiplier starts at 1.
        /// </summary>
        public static int EnemyDropCount(int count)
        {
            // The trigger notice plays only when ring effect copies are present and there is at
            // least one drop to scale.
            if ((RelicManager.instance ? RelicManager.instance.EffectCopies("greedySerpentRing") : 0) > 0 && count > 0)
            {
                RelicDisplayPanel.NotifyTriggered(
                    RelicManager.instance.GetModularRelic("greedySerpentRing"));
            }
            var manager = RelicManager.instance;
            RelicInstance originalRing = manager ? manager.GetModularRelic("greedySerpentRing") : null;
            double copyMultiplier = originalRing == null ? 1
                : System.Math.Pow(originalRing.SingleValue, Mathf.Min(30, originalRing.Stack));
            if (manager)
            {
                // A copied ring and a blueprint ring are checked separately, and each multiplies
                // once more by its own SingleValue.
                if (manager.CopiedRelic?.Data.relicName == "greedySerpentRing")
                {
                    copyMultiplier *= manager.CopiedRelic.SingleValue;
                }
            }
            if (manager)
            {
                if (manager.BlueprintRelic?.Data.relicName == "greedySerpentRing")
                {
                    copyMultiplier *= manager.BlueprintRelic.SingleValue;
                }
            }
            // The product is computed as a double and passed to MoneyManager.ClampResourceAmount,
            // which yields the int returned.
            return MoneyManager.ClampResourceAmount(count * copyMultiplier);
        }

        public static void ShowExtraChoice()
        {
            RelicInstance crate = RelicManager.instance
                ? RelicManager.instance.GetEffectRelic("schrodingerCrate") : null;
            // Does nothing without a crate. Otherwise it notifies the panel and plays the
            // extra-supply feedback with no chance roll, unlike RollExtraSupplyChoice.
            if (crate == null)
            {
                return;
            }
            RelicDisplayPanel.NotifyTriggered(crate);
            RelicSelectionFeedback.PlayExtraSupply(crate.Data);
        }
    }
}
