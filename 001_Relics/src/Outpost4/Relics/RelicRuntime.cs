/*
 * Turns a list of owned relics into per-event lists of trigger bindings and runs those bindings
 * against a shared RelicContext that is passed by reference. Rebuild has to run after ownership or
 * copy targets change and before Process, because Process reads only the bindings, amplification
 * total and amplifier set that Rebuild fills. During Process each effect mutates the context in
 * turn, and any weapon-damage increase is scaled by the amplification total. An effect that counts
 * as an activation can then trigger a single nested pass over the AfterRelicTriggered bindings.
 * RelicSynergy sorts effects into these categories, RelicValue computes the numbers effects apply,
 * and the effect classes write their results into context fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Outpost4.Relics
{
    public sealed class RelicRuntime
    {
        /// <summary>
        /// Maps each event to the bindings that listen for it, in the order Process runs them:
        /// owned relics in list order, then Copy, then BlueprintCopy.
        /// </summary>
        readonly Dictionary<RelicEventType, List<Binding>> bindings = new Dictionary<RelicEventType, List<Binding>>();
        /// <summary>
        /// Holds one instance per owned relic asset that has triggers. Rebuild updates existing
        /// entries in place rather than replacing them, so any state an instance holds carries over
        /// between rebuilds.
        /// </summary>
        readonly Dictionary<RelicDataSO, RelicInstance> instances = new Dictionary<RelicDataSO, RelicInstance>();
        /// <summary>
        /// Instances whose AmplifyRelicDamageEffect gives a positive extra. Process notifies the
        /// display for each of them when an amplified damage increase happens.
        /// </summary>
        readonly HashSet<RelicInstance> damageAmplifiers = new HashSet<RelicInstance>();
        /// <summary>
        /// Fraction added on top of any weapon-damage increase. Owned relics contribute only their
        /// largest extra, and copies add their extras to that.
        /// </summary>
        float damageAmplification;
        /// <summary>
        /// Nesting level of Process. It is 1 only while the AfterRelicTriggered pass runs, which
        /// stops a second level of nesting.
        /// </summary>
        int secondaryDepth;
        /// <summary>
        /// Counts distinct relicName values across entries with a positive count, including relics
        /// that have no triggers and so never enter instances.
        /// </summary>
        public int OwnedRelicTypes { get; private set; }

        public RelicInstance GetInstance(RelicDataSO data)
            => data != null && instances.TryGetValue(data, out RelicInstance instance) ? instance : null;
        /// <summary>
        /// Scans linearly and returns the first match, or null. Relics without triggers never enter
        /// instances, so those return null even when owned.
        /// </summary>
        public RelicInstance GetInstance(string name)
        {
            foreach (var pair in instances)
                if (pair.Key.relicName == name)
                    return pair.Value;
            return null;
        }
        public RelicInstance Copy { get; private set; }
        public RelicInstance BlueprintCopy { get; private set; }
        public void ResetBlueprintCopy() => BlueprintCopy = null;
        /// <summary>
        /// The copy is a new stack-1 temporary instance. It gets no bindings until the next
        /// Rebuild.
        /// </summary>
        public void SetCopy(RelicDataSO data) => Copy = data ? new RelicInstance(data, 1, null) { IsTemporary = true } : null;
        public void ActivateCopy(ref RelicContext context) => ActivateCopy(Copy, ref context);
        /// <summary>
        /// Runs only the RelicAcquired triggers of the given copy, on a local copy of the context
        /// with acquiredRelic set to the copy's data. The caller's context is read but never
        /// written back. A null condition entry fails TrueForAll, which blocks that trigger.
        /// </summary>
        public void ActivateCopy(RelicInstance copy, ref RelicContext context)
        {
            if (copy == null || copy.Data.triggers == null)
                return;
            var copyContext = context;
            copyContext.eventType = RelicEventType.RelicAcquired;
            copyContext.acquiredRelic = copy.Data;
            foreach (var trigger in copy.Data.triggers)
                if (trigger != null && trigger.eventType == RelicEventType.RelicAcquired && (trigger.conditions == null ||
                    trigger.conditions.TrueForAll(item => item && item.Check(copyContext, copy))))
                    if (trigger.effects != null)
                        foreach (var effect in trigger.effects)
                            if (effect)
                                effect.Execute(ref copyContext, copy);
        }
        /// <summary>
        /// Unlike Rebuild, Clear also drops both copies and resets the nesting depth.
        /// </summary>
        public void Clear()
        {
            Copy = BlueprintCopy = null;
            bindings.Clear(); instances.Clear(); damageAmplifiers.Clear(); OwnedRelicTypes = 0;
            damageAmplification = 0; secondaryDepth = 0;
        }
        /// <summary>
        /// Rebuilds all bindings from scratch while keeping live instances. Duplicate entries for
        /// the same asset are skipped after the first, so the first entry's count is used.
        /// </summary>
        public void Rebuild(List<RelicWithCount> owned)
        {
            bindings.Clear(); damageAmplifiers.Clear(); OwnedRelicTypes = 0; damageAmplification = 0;
            var ownedNames = new HashSet<string>();
            // With a null list every instance is dropped, and the method returns before the copies
            // are bound, so Copy and BlueprintCopy get no bindings.
            if (owned == null)
            {
                instances.Clear();
                return;
            }
            var live = new HashSet<RelicDataSO>();
            foreach (var entry in owned)
            {
                if (entry == null || entry.relicDataSO == null || entry.relicDataSOCount <= 0)
                    continue;
                var data = entry.relicDataSO;
                if (ownedNames.Add(data.relicName))
                    OwnedRelicTypes++;
                // A relic with no triggers still counts toward OwnedRelicTypes, but it gets no
                // instance or bindings.
                if (data.triggers == null || data.triggers.Count == 0 || !live.Add(data))
                    continue;
                if (!instances.TryGetValue(data, out RelicInstance ownedInstance))
                {
                    ownedInstance = new RelicInstance(data, entry.relicDataSOCount, null);
                    instances.Add(data, ownedInstance);
                }
                else
                    ownedInstance.Update(entry.relicDataSOCount);
                foreach (var trigger in data.triggers)
                {
                    if (trigger == null) continue;
                    if (trigger.effects != null)
                        foreach (var item in trigger.effects)
                            if (item is AmplifyRelicDamageEffect amplifier)
                            {
                                damageAmplification = Mathf.Max(damageAmplification, amplifier.GetExtra(ownedInstance));
                                if (amplifier.GetExtra(ownedInstance) > 0) damageAmplifiers.Add(ownedInstance);
                            }
                    if (!bindings.TryGetValue(trigger.eventType, out List<Binding> list))
                        bindings.Add(trigger.eventType, list = new List<Binding>());
                    list.Add(new Binding
                        { relic = ownedInstance, trigger = trigger });
                }
            }
            // Instances for assets missing from this list are collected first and removed
            // afterwards, because removing keys while enumerating the dictionary would throw.
            var expired = new List<RelicDataSO>();
            foreach (var data in instances.Keys)
                if (!live.Contains(data))
                    expired.Add(data);
            foreach (var data in expired)
                instances.Remove(data);
            RelicInstance copyJoker = GetInstance("copyJoker");
            if (Copy != null)
                Copy.Update(1, Mathf.Max(0, Mathf.RoundToInt(copyJoker?.SingleValue ?? 0)));
            RelicInstance blueprint = GetInstance("blueprint");
            int copiedCopy = 0;
            RelicDataSO copiedBlueprint = null;
            if (blueprint != null)
            {
                // The blueprint's target is the first asset whose "blueprintTarget:" counter
                // equals 1.
                var allData = Resources.LoadAll<RelicDataSO>("RelicDataSOs");
                foreach (var data in allData)
                    if (blueprint.GetCounter("blueprintTarget:" + data.relicName) == 1)
                    {
                        copiedBlueprint = data;
                        break;
                    }
                // When the blueprint targets copyJoker, the copyJoker value is kept for the copy's
                // Update. The actual copied relic then comes from a second lookup under the
                // "blueprintJoker:" counters, and stays null if no such counter is set.
                if (copiedBlueprint && copiedBlueprint.relicName == "copyJoker")
                {
                    copiedCopy = Mathf.Max(0, Mathf.RoundToInt(copiedBlueprint.GetValue()));
                    copiedBlueprint = null;
                    foreach (var data in allData)
                        if (blueprint.GetCounter("blueprintJoker:" + data.relicName) == 1)
                        {
                            copiedBlueprint = data;
                            break;
                        }
                }
            }
            // The existing BlueprintCopy is replaced only when its target changes. Otherwise the
            // same instance is kept, along with whatever state it holds.
            if (!copiedBlueprint)
                BlueprintCopy = null;
            else if (BlueprintCopy == null || BlueprintCopy.Data != copiedBlueprint)
                BlueprintCopy = new RelicInstance(copiedBlueprint, 1, blueprint) { IsTemporary = true };
            BlueprintCopy?.Update(1, copiedCopy);
            // Copies are bound after all owned relics, so their triggers run last within each
            // event.
            foreach (var copied in new[] { Copy, BlueprintCopy })
            {
                if (copied == null || copied.Data.triggers == null) continue;
                foreach (var trigger in copied.Data.triggers)
                {
                    if (trigger == null) continue;
                    if (!bindings.TryGetValue(trigger.eventType, out List<Binding> list))
                        bindings.Add(trigger.eventType, list = new List<Binding>());
                    if (trigger.effects != null)
                        foreach (var item in trigger.effects)
                            if (item is AmplifyRelicDamageEffect amplifier)
                            {
                                damageAmplification += amplifier.GetExtra(copied);
                                if (amplifier.GetExtra(copied) > 0) damageAmplifiers.Add(copied);
                            }
                    list.Add(new Binding { relic = copied, trigger = trigger });
                }
            }
            // Moves bindings with a RicochetAboveCondition to the end of the projectile list while
            // keeping their relative order. Their ricochet checks then see the context after every
            // other projectile-initialization effect has run.
            if (bindings.TryGetValue(RelicEventType.ProjectileInitialized, out List<Binding> projectileBindings))
            {
                var ricochetBindings = projectileBindings.FindAll(RequiresRicochets);
                projectileBindings.RemoveAll(RequiresRicochets);
                projectileBindings.AddRange(ricochetBindings);
            }
        }
        static bool RequiresRicochets(Binding binding)
        {
            if (binding.trigger.conditions != null)
                foreach (var condition in binding.trigger.conditions)
                    if (condition is RicochetAboveCondition)
                        return true;
            return false;
        }
        /// <summary>
        /// Conditions and effects share one context by reference, so later bindings see changes
        /// made by earlier ones. Every condition must pass, and a null condition blocks the
        /// trigger.
        /// </summary>
        public void Process(RelicEventType type, ref RelicContext context)
        {
            if (!bindings.TryGetValue(type, out List<Binding> active))
                return;
            context.eventType = type;
            context.ownedRelicTypes = OwnedRelicTypes;
            foreach (var item in active)
            {
                bool fires = true;
                if (item.trigger.conditions != null)
                    foreach (var condition in item.trigger.conditions)
                        if (condition == null || !condition.Check(context, item.relic))
                        {
                            fires = false;
                            break;
                        }
                if (fires && item.trigger.effects != null)
                {
                    if (type != RelicEventType.AfterRelicTriggered)
                        RelicWaveTelemetry.Response(item.relic.Data, type);
                    bool anyEligibleSecondary = false, changedState = false;
                    foreach (var effect in item.trigger.effects)
                    {
                        if (effect == null) continue;
                        // Echo eligibility is only possible at the top level and only when some
                        // AfterRelicTriggered binding exists. It is evaluated before Execute
                        // changes the context.
                        bool eligibleSecondary = secondaryDepth == 0 && bindings.ContainsKey(RelicEventType.AfterRelicTriggered) && RelicSynergy.IsActivation(effect, type, context, item.relic);
                        // These snapshots are taken before Execute, so the change in state and any
                        // increase in damage can be measured afterwards.
                        float damage = context.damage, multiplier = context.hitMultiplier, critical = context.critMultiplier;
                        var oldContext = context;
                        float before = RelicSynergy.FeedbackState(effect, item.relic, context);
                        bool requestedEffect = RelicSynergy.IsActivation(effect, type, context, item.relic);
                        effect.Execute(ref context, item.relic);
                        // The effect counts as having changed state if it is an activation, if any
                        // feedback field in the context changed, or if the relic's own counter or
                        // timer snapshot moved.
                        changedState |= requestedEffect || RelicSynergy.FeedbackChanged(oldContext, context) || before != RelicSynergy.FeedbackState(effect, item.relic, context);
                        if (damageAmplification > 0 && RelicSynergy.ModifiesWeaponDamage(effect))
                        {
                            if (context.damage > damage || context.hitMultiplier > multiplier || context.critMultiplier > critical)
                                foreach (var amplifier in damageAmplifiers)
                                    RelicDisplayPanel.NotifyTriggered(amplifier);
                            // Only increases are amplified. For example, damage going from 10 to
                            // 15 with amplification 0.5 adds 2.5, giving 17.5, while a decrease
                            // adds nothing.
                            context.damage += Mathf.Max(0, context.damage - damage) * damageAmplification;
                            context.hitMultiplier += Mathf.Max(0, context.hitMultiplier - multiplier) * damageAmplification;
                            context.critMultiplier += Mathf.Max(0, context.critMultiplier - critical) * damageAmplification;
                        }
                        anyEligibleSecondary |= eligibleSecondary;
                    }
                    if (changedState)
                        RelicDisplayPanel.NotifyTriggered(item.relic);
                    // The nested pass runs on a copy, so its effects do not flow back into this
                    // context. The finally block restores the depth even if an effect throws.
                    if (anyEligibleSecondary && secondaryDepth == 0)
                    {
                        // 回声只追加一次，不能落入自己的触发事件形成循环。
                        var secondary = context;
                        secondary.sourceEvent = type;
                        secondary.sourceRelic = item.relic;
                        secondary.sourceTrigger = item.trigger;
                        secondaryDepth++;
                        try { Process(RelicEventType.AfterRelicTriggered, ref secondary); } finally { secondaryDepth--; }
                    }
                }
            }
        }
        struct Binding { public RelicInstance relic; public RelicTriggerData trigger; }
    }

    public static class RelicSynergy
    {
        /// <summary>
        /// True when any tracked field differs between the two contexts, which lets Process detect
        /// an effect whose only result is a context change.
        /// </summary>
        public static bool FeedbackChanged(RelicContext a, RelicContext b) =>
            a.damage != b.damage || a.hitMultiplier != b.hitMultiplier || a.critMultiplier != b.critMultiplier || a.critChance != b.critChance ||
            a.attackSpeed != b.attackSpeed || a.cooldownProgress != b.cooldownProgress || a.radius != b.radius || a.duration != b.duration ||
            a.ricochets != b.ricochets || a.extraProjectiles != b.extraProjectiles || a.hitCount != b.hitCount || a.bulletLength != b.bulletLength ||
            a.poisonSpeed != b.poisonSpeed || a.moveSpeed != b.moveSpeed || a.robotCount != b.robotCount || a.oreAmount != b.oreAmount ||
            a.baseHealth != b.baseHealth || a.baseMaxHealth != b.baseMaxHealth || a.repairAmount != b.repairAmount || a.settlementOreBonus != b.settlementOreBonus ||
            a.freeRefreshes != b.freeRefreshes || a.paidRefreshes != b.paidRefreshes || a.refreshPrice != b.refreshPrice ||
            a.upgradePriceMultiplier != b.upgradePriceMultiplier || a.preventFire != b.preventFire || a.bounceProjectile != b.bounceProjectile ||
            a.allowCombatMining != b.allowCombatMining || a.upgradeAllWeapons != b.upgradeAllWeapons;

        /// <summary>
        /// Returns one number summarizing the relic's internal state that the given effect touches,
        /// or 0 for other effect types. Process compares this value before and after Execute.
        /// </summary>
        public static float FeedbackState(RelicEffect effect, RelicInstance relic, RelicContext context) =>
            effect is StartTimerEffect timer ? relic.GetTimer(timer.timerKey) :
            effect is SacrificeRobotEffect ? relic.GetCounter("robotsSacrificed") :
            effect is IncrementCounterEffect counter ? relic.GetCounter(counter.perWeapon ? counter.counterKey + ":" + context.weaponId : counter.counterKey) :
            effect is ConsumeGoldForDamageEffect ? relic.GetCounter("scrapedWaves") :
            effect is RelicExpansionEffect ? relic.GetCounter("tomeLayers") + relic.GetTimer("chipDamage") + relic.GetCounter("nutsSpawned") + relic.GetCounter("muleSerial") + relic.GetCounter("gauntletCharges") : 0f;

        /// <summary>
        /// True when the effect would have something to act on: a living target, a positive area
        /// damage basis, a damaged base, or an existing weapon manager.
        /// </summary>
        public static bool CanEcho(RelicEffect effect, RelicContext context) =>
            effect is DamageTargetEffect ? context.targetMonster && !context.targetMonster.dead :
            effect is AreaDamageEffect area ? MonsterManager.instance && (area.useTargetMaxHealth ? context.targetMaxHealth : context.damage) > 0f :
            effect is RepairBaseEffect ? TheBase.instance && TheBase.instance.lifeCurrent < TheBase.instance.lifeMax :
            effect is StunTargetEffect ? context.targetMonster && !context.targetMonster.dead :
            effect is ReadyAllWeaponsEffect && WeaponManager.instance;

        /// <summary>
        /// The effect types with specific checks count only when their result would be nonzero. For
        /// example, GoldToRandomOre with 40 gold and a fraction of 0.05 gives 2 and passes, but 10
        /// gold gives 0.5 and fails. Any other type that CanActivate accepts returns true.
        /// </summary>
        public static bool IsActivation(RelicEffect effect, RelicEventType type, RelicContext context, RelicInstance relic)
        {
            if (!CanActivate(effect, type)) return false;
            return effect is ImmediateGoldEffect immediate ? MoneyManager.instance && immediate.GetGain(relic, MoneyManager.instance.goldCount) > 0 :
                effect is ConsumeGoldForDamageEffect consume ? consume.GetBonus(relic, relic.GetCounter("scrapedWaves") + 1) > consume.GetBonus(relic, relic.GetCounter("scrapedWaves")) :
                effect is GoldToRandomOreEffect goldOre ? context.gold * goldOre.GetFraction(relic) >= 1 :
                effect is RepairBaseEffect repair ? TheBase.instance && TheBase.instance.lifeCurrent < TheBase.instance.lifeMax && repair.amount.Evaluate(context, relic) > 0 :
                effect is DamageTargetEffect damage ? context.targetMonster && !context.targetMonster.dead && damage.GetDamage(context, relic) > 0 :
                effect is StunTargetEffect ? context.targetMonster && !context.targetMonster.dead :
                effect is AreaDamageEffect area ? MonsterManager.instance && (area.useTargetMaxHealth ? context.targetMaxHealth : context.damage) > 0f :
                effect is GoldRewardEffect reward ? TheBase.instance && reward.GetAmount(context, relic) > 0 :
                effect is DamageTargetEffect || effect is AreaDamageEffect || effect is RepairBaseEffect || effect is StunTargetEffect || effect is ReadyAllWeaponsEffect || effect is SpawnLightningEffect || effect is SpawnBlackHoleEffect ||
                effect is GoldRewardEffect || effect is GrantGoldEffect || effect is GrantResourceEffect || effect is AddOreEffect || effect is GrantFreeUpgradeEffect || effect is AddBaseHealthEffect ||
                effect is SetBaseShieldEffect || effect is NegateDamageEffect || effect is QueueSupplyEffect || effect is AddRefreshEffect || effect is GrantBankedRefreshEffect ||
                effect is ReduceCooldownEffect || effect is AdvanceCooldownEffect;
        }

        public static bool CanActivate(RelicEffect effect, RelicEventType type)
        {
            // Calculate, pre-fire check, damage-preparation and echo events never count as
            // activations, whatever the effect.
            if (type.ToString().StartsWith("Calculate") || type == RelicEventType.BeforeWeaponFire || type == RelicEventType.PrepareWeaponDamage || type == RelicEventType.AfterRelicTriggered) return false;
            // Lists the effect types whose execution counts as an activation on any other event.
            return effect is ImmediateGoldEffect || effect is ConsumeGoldForDamageEffect || effect is GoldToRandomOreEffect || effect is DamageTargetEffect || effect is AreaDamageEffect || effect is RepairBaseEffect || effect is StunTargetEffect || effect is ReadyAllWeaponsEffect || effect is SpawnLightningEffect || effect is SpawnBlackHoleEffect ||
            effect is GoldRewardEffect || effect is GrantGoldEffect || effect is GrantResourceEffect || effect is AddOreEffect || effect is GrantFreeUpgradeEffect || effect is AddBaseHealthEffect ||
            effect is SetBaseShieldEffect || effect is NegateDamageEffect || effect is QueueSupplyEffect || effect is AddRefreshEffect || effect is GrantBankedRefreshEffect ||
            effect is ReduceCooldownEffect || effect is AdvanceCooldownEffect;
        }
        /// <summary>
        /// Only these three relic names have partner lists, and IsPartner and PartnerDescription
        /// return nothing for any other owner.
        /// </summary>
        public static bool HasRelicPartners(RelicDataSO data) => data && (data.relicName == "resonanceCore" || data.relicName == "echoCasket" || data.relicName == "antiquityAmplifier");
        /// <summary>
        /// resonanceCore partners with any relic that has an activating effect. echoCasket partners
        /// only with target, area, repair, stun or ready-weapons activations. antiquityAmplifier
        /// partners with any weapon-damage modifier except the listed expansion kinds. A relic is
        /// never its own partner.
        /// </summary>
        public static bool IsPartner(RelicDataSO owner, RelicDataSO candidate)
        {
            if (!HasRelicPartners(owner) || !candidate || owner == candidate || candidate.triggers == null) return false;
            foreach (var trigger in candidate.triggers)
                if (trigger != null && trigger.effects != null)
                    foreach (var effect in trigger.effects)
                        if (effect && (owner.relicName == "resonanceCore" && CanActivate(effect, trigger.eventType) ||
                            owner.relicName == "echoCasket" && CanActivate(effect, trigger.eventType) && (effect is DamageTargetEffect || effect is AreaDamageEffect || effect is RepairBaseEffect || effect is StunTargetEffect || effect is ReadyAllWeaponsEffect) ||
                            owner.relicName == "antiquityAmplifier" && ModifiesWeaponDamage(effect) && !(effect is RelicExpansionEffect r && (r.kind == RelicExpansionEffect.Kind.MiningMule || r.kind == RelicExpansionEffect.Kind.SRounds || r.kind == RelicExpansionEffect.Kind.SchrodingerCrate || r.kind == RelicExpansionEffect.Kind.GreedySerpentRing || r.kind == RelicExpansionEffect.Kind.NutWall))))
                            return true;
            return false;
        }
        /// <summary>
        /// Builds rich text listing partners, owned ones first and then ordered by asset name with
        /// ordinal comparison. Owned names are wrapped in a green color tag with a check mark. It
        /// returns an empty string for relics without partners.
        /// </summary>
        public static string PartnerDescription(RelicDataSO data)
        {
            if (!HasRelicPartners(data)) return "";
            bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
            var result = new System.Text.StringBuilder(zh ? "<b>可配合的遗物</b>\n" : "<b>COMPATIBLE RELICS</b>\n");
            result.Append(zh ? "绿色 ✓ 为当前持有；需满足各自触发条件。\n\n" : "Green ✓ = owned. Each relic's trigger conditions still apply.\n\n");
            var partners = new List<RelicDataSO>();
            foreach (var candidate in Resources.LoadAll<RelicDataSO>("RelicDataSOs"))
                if (IsPartner(data, candidate))
                    partners.Add(candidate);
            partners.Sort((a, b) =>
            {
                bool ao = RelicManager.instance && RelicManager.instance.GetRelicCount(a.relicName) > 0;
                bool bo = RelicManager.instance && RelicManager.instance.GetRelicCount(b.relicName) > 0;
                int owned = bo.CompareTo(ao);
                return owned == 0 ? string.CompareOrdinal(a.name, b.name) : owned;
            });
            for (int i = 0; i < partners.Count; i++)
            {
                if (i > 0) result.Append(zh ? "、" : ", ");
                var candidate = partners[i];
                bool owned = RelicManager.instance && RelicManager.instance.GetRelicCount(candidate.relicName) > 0;
                if (owned) result.Append("<color=#8FE3AB>✓ ");
                result.Append(LocalizationManager.Instance.Get(candidate.relicName));
                if (owned) result.Append("</color>");
            }
            if (partners.Count == 0)
                result.Append(zh ? "暂无可配合遗物" : "No compatible relics");
            return result.ToString();
        }

        public static bool ModifiesWeaponDamage(RelicEffect effect) =>
            effect is ModifyDamageEffect || effect is MultiplyDamageEffect || effect is RelicExpansionEffect || effect is AddTargetHealthDamageEffect || effect is MultiplyHitDamageEffect || effect is AddCriticalMultiplierEffect;
    }

    [Serializable]
    public class RelicTriggerData {
        public RelicEventType eventType;
        public List<RelicCondition> conditions = new List<RelicCondition>();
        public List<RelicEffect> effects = new List<RelicEffect>();
    }

    [Serializable]
    public struct RelicValue {
        public RelicValueSource source;
        public float constant;
        public string counterKey;
        public bool perWeapon;

        /// <summary>
        /// Per-weapon keys append the weapon id, so "kills" with weapon 3 becomes "kills:3". Weapon
        /// id 0 yields a null key.
        /// </summary>
        public string GetCounterKey(RelicContext context)
            => perWeapon ? context.weaponId == 0 ? null : counterKey + ":" + context.weaponId : counterKey;

        public float Evaluate(RelicContext context, RelicInstance relic) {
            switch (source) {
                case RelicValueSource.RelicTotal: return relic.TotalValue;
                case RelicValueSource.RelicTotalPerWeapon: return relic.TotalValue * context.weaponCount;
                // Stack is floored at 1 and the result is at least 1. For example, SingleValue 10
                // with 3 stacks gives ceil(3.33), which is 4.
                case RelicValueSource.IntervalPerStack: return Mathf.Max(1, Mathf.CeilToInt(relic.SingleValue / Mathf.Max(1, relic.Stack)));
                case RelicValueSource.RelicTotalTimesCounter:
                    // These named relics return their dedicated bonus properties instead of the
                    // generic total multiplied by the counter.
                    if (relic.Data.relicName == "mineralResidue" && counterKey == "largeMines" && !perWeapon) return relic.MiningDamageBonus;
                    if (relic.Data.relicName == "wrench" && counterKey == "upgrades" && !perWeapon) return relic.UpgradeDamageBonus;
                    if (relic.Data.relicName == "goldenSandpaper" && counterKey == "rewardGold" && !perWeapon) return relic.RewardGoldDamageBonus;
                    if (relic.Data.UsesEndlessIronBlockRules && counterKey == "wavesCleared" && !perWeapon) return relic.ClearedWaveDamageBonus;
                    return relic.TotalValue * relic.GetCounter(GetCounterKey(context));
                // Gold is floored at 0 and the result is capped at the total. With total 20, gold
                // 150 and constant 0.1, the result is 15.
                case RelicValueSource.GoldScaledCapped: return Mathf.Min(relic.TotalValue, Mathf.Max(0, context.gold) * constant);
                case RelicValueSource.CounterScaledCapped: return Mathf.Min(relic.TotalValue, relic.GetCounter(GetCounterKey(context)) * constant);
                // Full value at distance 1 or less, falling linearly to 0 at distance 3. Distance
                // 2 gives half.
                case RelicValueSource.ProximityScaled: return relic.TotalValue * Mathf.Clamp01((3f - context.targetDistance) / 2f);
                case RelicValueSource.RelicTotalPlusConstant: return relic.TotalValue + constant;
                case RelicValueSource.CounterValue: return relic.GetCounter(GetCounterKey(context));
                case RelicValueSource.WaveScaled: return relic.TotalValue * Mathf.Max(0, context.waveIndex);
                // Counts whole groups of health. Health 95 with a constant of 20 gives 4 groups,
                // and a constant below 1 is treated as 1.
                case RelicValueSource.HealthGroupsScaled: return relic.TotalValue * (int)(Mathf.Max(0, context.baseHealth) / Mathf.Max(1, constant));
                case RelicValueSource.BaseHealthValue: return Mathf.Max(0, context.baseHealth);
                // TotalValue is clamped to a 0 to 1 fraction of gold spent and then rounded. For
                // example, 37 spent at 0.25 gives 9.25, which rounds to 9.
                case RelicValueSource.SpentGoldScaled: return Mathf.RoundToInt(Mathf.Max(0, context.goldSpent) * Mathf.Clamp01(relic.TotalValue));
                case RelicValueSource.RelicTotalTimesRewardSteps: return relic.TotalValue * Mathf.Max(0, context.rewardSteps);
                case RelicValueSource.OwnedRelicTypes: return context.ownedRelicTypes * constant;
                case RelicValueSource.OwnedRelicTypesTimesRelicValue: return context.ownedRelicTypes * relic.TotalValue;
                default: return constant;
            }
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Accumulate Damage Steps")]
    public class AccumulateDamageStepsEffect : RelicEffect
    {
        public string stateKey = "damageRemainder";
        public float step = 2f;

        /// <summary>
        /// rewardSteps is reset first, so zero, negative, NaN or infinite input reports 0 steps and
        /// leaves the stored remainder untouched.
        /// </summary>
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            context.rewardSteps = 0;
            if (!(context.damage > 0) || float.IsInfinity(context.damage) || !(step > 0) || float.IsInfinity(step)) return;
            // 保留不足一步的尾数。
            double total = (double)relic.GetTimer(stateKey) + context.damage;
            double steps = Math.Floor(total / step);
            // Caps the step count so a huge total cannot overflow the int cast.
            context.rewardSteps = (int)Math.Min(int.MaxValue, steps);
            relic.SetTimer(stateKey, (float)(total % step));
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Add Base Maximum Health")]
    public class AddBaseHealthEffect : RelicEffect {
        public RelicValue amount = new RelicValue { source = RelicValueSource.RelicTotal };
        /// <summary>
        /// Raises maximum base health only, by the evaluated amount, which may be negative.
        /// </summary>
        public override void Execute(ref RelicContext context, RelicInstance relic)
            => context.baseMaxHealth += amount.Evaluate(context, relic);
    }
    [CreateAssetMenu(menuName = "Relic System/Effect/Add Critical Chance")]
    public class AddCritChanceEffect : RelicEffect {
        public RelicValue increase = new RelicValue { source = RelicValueSource.RelicTotal };

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            context.critChance += increase.Evaluate(context, relic);
        }
    }

    [CreateAssetMenu(menuName = "Relic System/effects/AddCriticalMultiplierEffect")]
    public class AddCriticalMultiplierEffect : RelicEffect
    {
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Adds the relic's total value directly to the critical multiplier, so
            // ModifiesWeaponDamage treats this effect as eligible for amplification.
            context.critMultiplier += relic.TotalValue;
        }
    }

    [CreateAssetMenu(menuName = "Relic System/effects/AddHitEffect")]
    public class AddHitEffect : RelicEffect
    {
        public int amount = 1;

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            context.hitCount += amount;
            // The double-strike visual flag is set only by the relic with that name and only for a
            // positive amount.
            if (amount > 0 && relic.Data.relicName == "doubleStrike") context.doubleStrikeVisual = true;
        }
    }

    [CreateAssetMenu(menuName = "Relic System/effects/AddOreEffect")]
    public class AddOreEffect : RelicEffect
    {
        public RelicValue amount;

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // The evaluated amount is truncated toward zero and floored at 0. The added amount is
            // then reported to telemetry.
            int add = Mathf.Max(0, (int)amount.Evaluate(context, relic));
            context.oreAmount += add;
            RelicWaveTelemetry.Reward(relic.Data, 0, add);
        }
    }

    [CreateAssetMenu(menuName = "Relic System/Effect/Add Projectiles")]
    public class AddProjectilesEffect : RelicEffect
    {
        public int amount = 1;

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Negative amounts are ignored rather than removing projectiles.
            context.extraProjectiles += Mathf.Max(0, amount);
        }
    }
    [CreateAssetMenu(menuName = "Relic System/Effect/Add Supply Refreshes")]
    public class AddRefreshEffect : RelicEffect
    {
        public RelicValue amount = new RelicValue { source = RelicValueSource.RelicTotal };
        public bool paid;
        public int price = 5;
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            int add = Mathf.Max(0, (int)amount.Evaluate(context, relic));
            // Paid refreshes add to the count, but the price overwrites any previous one and is
            // floored at 0.
            if (paid) { context.paidRefreshes += add; context.refreshPrice = Mathf.Max(0, price); }
            else context.freeRefreshes += add;
            // The goldenTicket relic notifies the display directly whenever it grants free
            // refreshes.
            if (add > 0 && !paid && relic.Data.relicName == "goldenTicket")
                RelicDisplayPanel.NotifyTriggered(relic);
        }
    }
}
