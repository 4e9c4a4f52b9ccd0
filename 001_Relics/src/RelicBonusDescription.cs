/*
 * Builds the rich-text "current bonuses" block that is appended to a relic tooltip. It describes
 * what the relic is doing right now for each equipped weapon and for non-weapon targets such as
 * the base, mining bots and rewards. Build first defers to partner, utility, special and expansion
 * descriptions. Only when none of those apply does it walk the relic's event triggers, or its flat
 * weapon bonus when it has none. For each trigger, AddModuleRows checks the trigger's conditions
 * against a RelicContext, turns each recognised effect into a localized line with status notes,
 * and hands it to AddRow, which merges identical lines. Build then renders the merged lines as
 * bullets with a ×N count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Outpost4.Relics;
using UnityEngine;

/// <summary>
/// Has no fields, so each call builds its rows in local collections and calls do not affect one
/// another.
/// </summary>
public static class RelicBonusDescription
{
    /// <summary>
    /// Looks up a localization key through the shared LocalizationManager instance. Keys in this
    /// file are fixed names, enum names, or relic names with a "Desc" suffix.
    /// </summary>
    private static string T(string key)
    {
        return LocalizationManager.Instance.Get(key);
    }

    private static string Percent(float value)
    {
        // Treats the value as a fraction and renders it with at most one decimal: 0.125 becomes
        // "12.5%", 0.5 becomes "50%" and 1.0 becomes "100%". The invariant culture keeps the
        // decimal separator a dot in every locale.
        return (value * 100.0f).ToString("0.#", CultureInfo.InvariantCulture) + "%";
    }

    private static string Green(string value)
    {
        // Wraps text in a Unity rich-text color tag using the same green that AddModuleRows uses
        // for active bonuses.
        return $"<color=#8FE3AB>{value}</color>";
    }

    /// <summary>
    /// Returns the block to append to the tooltip, or an empty string when there is nothing to
    /// show. weapons supplies per-weapon context, and snapshot carries the run state that
    /// conditions read, such as gold, base health and combat time. liveRelic, when given, supplies
    /// the relic's current counters and timers.
    /// </summary>
    public static string Build(RelicDataSO data, int stacks, IList<WeaponBase> weapons, RelicContext snapshot, RelicInstance liveRelic = null)
    {
        // A missing data object or a stack count of zero or less means the relic contributes
        // nothing.
        if (!data || stacks <= 0) return "";
        // Relics with synergy partners show only the partner description, preceded by the same
        // blank line that the built block starts with.
        if (RelicSynergy.HasRelicPartners(data))
            return "\n\n" + RelicSynergy.PartnerDescription(data);
        // A live instance carries the counters and timers of the current run. Without one, a new
        // instance is built from the data and stack count, and counter and timer readouts come
        // from that new instance.
        var relic = liveRelic ?? new RelicInstance(data, stacks);
        // Utility, special and expansion effects are tried in this order. The first non-null text
        // is returned unchanged and all row building below is skipped.
        var utility = RelicUtilityEffect.CurrentBonus(relic);
        if (utility != null)
            return utility;
        var special = RelicSpecialEffect.CurrentBonus(relic);
        if (special != null)
            return special;
        var expanded = RelicExpansionEffect.CurrentBonus(relic);
        if (expanded != null)
            return expanded;
        // rows keeps lines in first-seen order for display, and rowCounts counts repeats of the
        // same text. Both are filled only through AddRow.
        var rows = new List<string>();
        var rowCounts = new Dictionary<string, int>();
        // Set when the relic is aimed at weapons. It lets the header and a "no weapon" note appear
        // even when no row was produced.
        var explicitWeaponTargets = false;
        // Relics with triggers are described trigger by trigger through AddModuleRows. Relics
        // without triggers fall back to one flat value per affected weapon.
        var hasEventModules = data.triggers != null && data.triggers.Count > 0;
        if (weapons != null)
        {
            foreach (var weapon in weapons)
            {
                // Skips null or destroyed entries in the weapon list.
                if (!weapon) continue;
                // The weapon label is the localized key made from the weapon type's enum name with
                // its first character lowered.
                var weaponName = T(GameEngine.FirstCharacterLow(weapon.currentWeaponType.ToString()));
                // Starts from the run snapshot and overwrites the weapon-specific fields, so
                // bullet, weapon type, ricochet and wave-kill conditions in AddModuleRows are
                // judged for this weapon.
                var context = snapshot;
                context.bulletType = weapon.currentBulletType;
                context.weaponId = weapon.GetInstanceID();
                context.ricochets = weapon.rebound;
                context.weaponType = weapon.currentWeaponType;
                context.weaponWaveKills = weapon.killMonstersCountThisRound;
                if (hasEventModules)
                {
                    // Only weapon-event triggers are expanded here, once per weapon, with the
                    // weapon name as the row label. The loop after this one handles the remaining
                    // triggers once each, using the unmodified snapshot.
                    foreach (var trigger in data.triggers)
                        if (trigger != null && IsWeaponEvent(trigger.eventType))
                        {
                            explicitWeaponTargets = true;
                            AddModuleRows(trigger, context, relic, weaponName, rows, rowCounts);
                        }
                }
                else if (data.affectAllWeapon || data.affectedBulletTypeList != null && data.affectedBulletTypeList.Contains(weapon.currentBulletType))
                {
                    // Flat-value path: the relic's description template receives its total value
                    // in green. In percent mode 0.25 shows as "25%"; otherwise 2.5 stays "2.5".
                    // These rows always carry the conditional label.
                    explicitWeaponTargets = true;
                    var value = data.percentMode ? Percent(relic.TotalValue) : relic.TotalValue.ToString("0.#", CultureInfo.InvariantCulture);
                    var effect = string.Format(T(data.relicName + "Desc"), Green(value));
                    AddRow($"{weaponName} — {T("relicTooltipConditional")}: {effect}", rows, rowCounts);
                }
            }
        }
        // Second pass over the triggers, independent of weapons, labelling each non-weapon trigger
        // by what it affects. For relics without triggers, the flag is raised instead whenever the
        // relic affects all weapons or lists any bullet type. That lets the no-weapon note appear
        // even when weapons is null or empty.
        if (hasEventModules)
        {
            foreach (var trigger in data.triggers)
                if (trigger != null)
                {
                    // Branch order matters. Robot events are tested first. Weapon events only set
                    // the flag, because the first pass already produced their rows. Any event
                    // whose enum value is 39 or above is labelled with the relic's own name before
                    // the named base, upgrade, death, supply, tick and weapon-kill cases are
                    // reached. Anything left falls through to the wave-reward label.
                    if (trigger.eventType is RelicEventType.CalculateRobotOre or
                                             RelicEventType.CalculateRobotStats or
                                             RelicEventType.RobotReturned or
                                             RelicEventType.CalculateRobotMoveSpeed)
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipMiningBot"), rows, rowCounts);
                    else if (IsWeaponEvent(trigger.eventType))
                        explicitWeaponTargets = true;
                    else if ((int)trigger.eventType >= 39)
                        AddModuleRows(trigger, snapshot, relic, T(data.relicName), rows, rowCounts);
                    else if (trigger.eventType == RelicEventType.AfterUpgradePurchased ||
                             trigger.eventType == RelicEventType.UpgradeOfferRolled)
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipUpgradeReward"), rows, rowCounts);
                    else if (trigger.eventType is RelicEventType.AfterBaseHealthDamage or
                                                  RelicEventType.BeforeBaseRepair or
                                                  RelicEventType.BeforeBaseDamage or
                                                  RelicEventType.BeforeBaseRangedHit or
                                                  RelicEventType.AfterBaseMeleeHit or
                                                  RelicEventType.BeforeBaseExplosionDamage or
                                                  RelicEventType.CalculateBaseStats or
                                                  RelicEventType.BeforeBaseHealthDamage)
                        AddModuleRows(trigger, snapshot, relic, T("base"), rows, rowCounts);
                    else if (trigger.eventType == RelicEventType.MonsterDied)
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipDeathReward"), rows, rowCounts);
                    else if (trigger.eventType == RelicEventType.SupplyReceived)
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipSupplyReward"), rows, rowCounts);
                    else if (trigger.eventType == RelicEventType.GameplayTick)
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipTimedReward"), rows, rowCounts);
                    else if (trigger.eventType == RelicEventType.CalculateSupplyRefresh)
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipSupplyReward"), rows, rowCounts);
                    else if (trigger.eventType == RelicEventType.WeaponKillRewardsSettled)
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipWeaponKillReward"), rows, rowCounts);
                    else
                        AddModuleRows(trigger, snapshot, relic, T("relicTooltipWaveReward"), rows, rowCounts);
                }
        }
        else
            explicitWeaponTargets |= data.affectAllWeapon ||
                data.affectedBulletTypeList != null && data.affectedBulletTypeList.Count > 0;
        // With nothing to list and no weapon targeting, the tooltip gets no block at all.
        if (rows.Count == 0 && !explicitWeaponTargets) return "";
        // The header is gold, bold and size 22, after a blank line that separates it from the
        // preceding tooltip text.
        var text = new StringBuilder("\n\n<size=22><b><color=#FFD878>")
            .Append(T("relicTooltipCurrentBonuses")).Append("</color></b></size>\n");
        // Reached only when explicitWeaponTargets is set but no row was produced, for example when
        // no weapons are equipped or none match the relic's filters.
        if (rows.Count == 0)
            text.Append("<color=#BCC5D0>").Append(T("relicTooltipNoWeapon")).Append("</color>");
        foreach (var row in rows)
        {
            // Each distinct row appears once as a bullet; a row added three times is shown with "
            // ×3" appended.
            text.Append("\n• ").Append(row);
            if (rowCounts[row] > 1) text.Append(" ×").Append(rowCounts[row]);
        }
        return text.ToString();
    }

    /// <summary>
    /// Merges identical row text. The first occurrence is appended to rows with count 1, and later
    /// ones only raise the count, so display order follows first appearance. Because rows embed the
    /// target label, the same effect on two different weapons stays as two rows.
    /// </summary>
    private static void AddRow(string row, List<string> rows, Dictionary<string, int> counts)
    {
        if (counts.ContainsKey(row))
        {
            counts[row] += 1;
            return;
        }
        counts.Add(row, 1);
        rows.Add(row);
    }

    /// <summary>
    /// Lists the event types whose rows depend on a specific weapon. Build expands these triggers
    /// once per weapon in its first pass and skips them in its second.
    /// </summary>
    private static bool IsWeaponEvent(RelicEventType type)
    {
        return type is RelicEventType.BeforeWeaponDamage or
               RelicEventType.AfterWeaponFire or
               RelicEventType.CalculateWeaponStats or
               RelicEventType.ProjectileInitialized or
               RelicEventType.AfterWeaponHit or
               RelicEventType.CalculateAttackSpeed or
               RelicEventType.WeaponKilledMonster or
               RelicEventType.PrepareWeaponDamage or
               RelicEventType.CalculateHitMultiplier or
               RelicEventType.ProjectileExploded or
               RelicEventType.WeaponWaveCleared or
               RelicEventType.BeforeWeaponFire or
               RelicEventType.WeaponAttackStarted or
               RelicEventType.AfterTargetWeaponHit or
               RelicEventType.CalculateHitCount or
               RelicEventType.CalculateCriticalDamage or
               RelicEventType.CalculateWeaponLength or
               RelicEventType.ProjectileGroundHit or
               RelicEventType.ProjectileGroundDestroyed;
    }

    /// <summary>
    /// Turns one trigger into rows labelled with targetName. It first scans the conditions: weapon
    /// and bullet filters return with no row when they do not match, state checks fold into
    /// conditionsMet, and conditions needing extra display text are kept in the locals below. It
    /// then maps each effect to text, adds a chance prefix and status suffixes, and passes each
    /// line to AddRow.
    /// </summary>
    private static void AddModuleRows(RelicTriggerData trigger, RelicContext context, RelicInstance relic,
        string targetName, List<string> rows, Dictionary<string, int> counts)
    {
        // Stamps the trigger's event type into the context before conditions and effects are
        // evaluated against it.
        context.eventType = trigger.eventType;
        // Turns false once any checkable condition fails. The row is still shown, but grey and
        // marked not activated.
        var conditionsMet = true;
        // Set for conditions that cannot be judged from the state available here, which marks the
        // row as conditional.
        var conditional = false;
        var fullHealth = false;
        var bossWave = false;
        var priorityTarget = false;
        WeaponWaveKillsCondition waveKillsCondition = null;
        CombatTimeCondition combatTimeCondition = null;
        EverySecondsCondition everySecondsCondition = null;
        BaseHealthBelowCondition baseHealthBelow = null;
        TimerActiveCondition activeTimer = null;
        var robotOutbound = false;
        var positiveHealthDamage = false;
        EveryNthCondition cadence = null;
        // Holds the product of every chance condition's probability, starting from certainty.
        var conditionalChance = 1.0f;
        var chance = false;
        if (trigger.conditions != null)
            foreach (var condition in trigger.conditions)
            {
                // Bullet and weapon type conditions act as hard filters: a mismatch ends the
                // method with no rows for this target.
                if (condition is BulletTypeCondition bulletCondition)
                {
                    var matches = context.bulletType == bulletCondition.bulletType;
                    // With exclude off, a matching bullet type continues and any other type
                    // returns. With exclude on the test is reversed, so the excluded bullet type
                    // returns.
                    if (!(bulletCondition.exclude ? matches : !matches)) continue;
                    return;
                }
                if (condition is WeaponTypeCondition weaponCondition)
                {
                    // Passes when the context's weapon type equals either of the two allowed
                    // types.
                    if (context.weaponType == weaponCondition.first || context.weaponType == weaponCondition.second)
                        continue;
                    return;
                }
                if (condition is BulletTypesCondition bulletChoiceCondition)
                {
                    if (context.bulletType == bulletChoiceCondition.first || context.bulletType == bulletChoiceCondition.second)
                        continue;
                    return;
                }
                // From here on, a failing condition does not drop the row; it clears
                // conditionsMet, and the row is later shown grey with a not-activated note.
                if (condition is GoldBelowCondition goldCondition)
                    conditionsMet &= context.gold < goldCondition.threshold;
                else if (condition is BaseFullHealthCondition)
                {
                    fullHealth = true;
                    // Requires a positive maximum, so a base whose maximum health is zero never
                    // counts as full.
                    conditionsMet &= context.baseMaxHealth > 0 && context.baseHealth >= context.baseMaxHealth;
                }
                else if (condition is ChanceCondition conditionalBranch)
                {
                    chance = true;
                    // Several chance conditions multiply: probabilities of 0.5 and 0.4 give 0.2,
                    // shown later as "20%".
                    conditionalChance *= conditionalBranch.GetProbability(context, relic);
                }
                else if (condition is BossWaveCondition)
                {
                    bossWave = true;
                    conditionsMet &= context.IsBossWave;
                }
                else if (condition is EveryNthCondition everyNth)
                    cadence = everyNth;
                else if (condition is FightingCondition)
                    conditionsMet &= context.isFighting;
                else if (condition is PriorityTargetCondition)
                    priorityTarget = true;
                else if (condition is FirstTargetCondition)
                    conditional = true;
                else if (condition is WaveMultipleCondition multiple)
                    conditionsMet &= multiple.Check(context, relic);
                else if (condition is RicochetAboveCondition ricochet)
                    conditionsMet &= ricochet.Check(context, relic);
                else if (condition is WeaponWaveKillsCondition waveKills)
                {
                    waveKillsCondition = waveKills;
                    // Met once this weapon's kills this round reach the requirement. The suffix
                    // later shows current kills against that requirement.
                    conditionsMet &= context.weaponWaveKills >= waveKills.requiredKills;
                }
                else if (condition is CombatTimeCondition combatTime)
                {
                    combatTimeCondition = combatTime;
                    // A negative untilExclusive leaves the window open-ended. With fromInclusive
                    // 10 and untilExclusive -1, 12 seconds of combat meets the condition and 8
                    // does not. With untilExclusive 30, 35 seconds fails.
                    conditionsMet &= context.combatElapsed >= combatTime.fromInclusive &&
                        (combatTime.untilExclusive < 0 || context.combatElapsed < combatTime.untilExclusive);
                }
                else if (condition is EverySecondsCondition timerCondition)
                    everySecondsCondition = timerCondition;
                else if (condition is RobotOutboundCondition)
                    robotOutbound = true;
                else if (condition is BaseHealthBelowCondition healthCondition)
                {
                    baseHealthBelow = healthCondition;
                    // Needs a positive maximum and positive current health, so a destroyed base or
                    // a zero maximum never qualifies. Otherwise the current share of maximum
                    // health must be strictly below the configured fraction.
                    conditionsMet &= context.baseMaxHealth > 0 && context.baseHealth > 0 &&
                        context.baseHealth / context.baseMaxHealth < healthCondition.fraction;
                }
                else if (condition is SupplyTypeCondition)
                    targetName = T("relicTooltipRelicSupply");
                else if (condition is CounterBelowCondition counterGate)
                    conditionsMet &= relic.GetCounter(counterGate.counterKey) <
                        (counterGate.useRelicTotal ? relic.TotalValue : counterGate.limit);
                else if (condition is PositiveHealthDamageCondition)
                    positiveHealthDamage = trigger.eventType == RelicEventType.BeforeBaseHealthDamage;
                else if (condition is TimerReadyCondition readyTimer)
                    conditionsMet &= relic.GetTimer(readyTimer.timerKey) <= 0;
                else if (condition is AcquiredRelicCondition or NonMiningGoldCondition or
                         TargetsHitCondition or HealthCrossedCondition)
                    conditional = true;
                else if (condition is TimerActiveCondition activeTimerCondition)
                {
                    // Met while the named timer is above zero. Among the branches above, a supply
                    // condition relabels the row's target, and a counter gate compares a relic
                    // counter with either the relic's total value or a fixed limit. The
                    // positive-health-damage flag is set only for BeforeBaseHealthDamage triggers,
                    // and a ready timer must be at or below zero.
                    activeTimer = activeTimerCondition;
                    conditionsMet &= relic.GetTimer(activeTimerCondition.timerKey) > 0;
                }
                else
                    conditional = true;
            }
        // Condition types not matched above mark the row conditional rather than failing it. A
        // trigger without effects yields no rows even when its conditions pass.
        if (trigger.effects == null) return;
        // Each effect yields at most one row, and the else-if chain takes the first matching case.
        // Order matters where a type appears more than once. ModifyDamageEffect depends on the
        // event. QueueSupplyEffect is tried with relic count, then with cadence, then
        // repeat-received, then plain. DamageTargetEffect, AddProjectilesEffect and
        // GrantFreeUpgradeEffect use their cadence form first. ExecuteTargetEffect is
        // special-cased for one relic before the generic template.
        foreach (var effect in trigger.effects)
        {
            // Stays null for effects that no case recognises, and those effects produce no row.
            // Some cases clamp before display: a robot counter of 5 against a total of 3 reads
            // "+3/3", a cooldown reduction is clamped to 0–100%, and a price multiplier of 0.8
            // reads as 20% off.
            string effectText = null;
            // Damage bonuses are shown here only for these two events; poison damage has its own
            // case, and other events with this effect fall through the chain.
            if (effect is ModifyDamageEffect damage &&
                (trigger.eventType == RelicEventType.BeforeWeaponDamage ||
                 trigger.eventType == RelicEventType.CalculateWeaponStats))
            {
                // A proximity-scaled bonus is shown as a range from 0% up to the relic total, such
                // as "0%–30%". Otherwise the increase evaluated in this context is shown.
                effectText = $"{T("damage")} +{(damage.increase.source == RelicValueSource.ProximityScaled ? "0%–"
                    + Percent(relic.TotalValue) : Percent(damage.GetIncrease(context, relic)))}";
                // For this relic the counted reward gold is appended, with the wording chosen by
                // the current language.
                if (relic.Data.relicName == "goldenSandpaper" && damage.increase.counterKey == "rewardGold")
                    effectText += LocalizationManager.Instance.CurrentLang is Lang.zh or Lang.zhTW
                        ? $"（已计入非挖矿金币：{relic.GetCounter("rewardGold")}）"
                        : $" (Non-mining Coins counted: {relic.GetCounter("rewardGold")})";
            }
            else if (effect is ModifyDamageEffect poisonDamage && trigger.eventType == RelicEventType.CalculatePoisonDamage)
                effectText = $"{T("damage")} +{Percent(poisonDamage.GetIncrease(context, relic))}";
            else if (effect is AmplifyRelicDamageEffect or ResonancePulseEffect or EchoRelicEffect)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), relic.Data.GetCurrentLevelValueString());
            else if (effect is ImmediateGoldEffect or SettlementOreBonusEffect
                or SacrificeMaxHealthEffect or SacrificeRobotEffect or GoldToRandomOreEffect
                or ConsumeGoldForDamageEffect or UpgradeOtherPropertiesEffect
                or ScaleIncomingDamageEffect)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), relic.Data.GetCurrentLevelValueString());
            else if (effect is EscalatingTradeEffect escalatingTrade)
                effectText = $"{escalatingTrade.GetPrice(relic)} {T("gold")}";
            else if (effect is AddHitEffect hitBonus)
                effectText = $"{T("damage")} ×{1 + hitBonus.amount}";
            else if (effect is MultiplyDamageEffect)
                effectText = $"{T("damage")} ×{relic.TotalValue.ToString("0.#", CultureInfo.InvariantCulture)}";
            else if (effect is AddCriticalMultiplierEffect)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), relic.Data.GetCurrentLevelValueString());
            else if (effect is AddWeaponLengthEffect)
                effectText = $"{T("radius")} +{relic.TotalValue.ToString("0.#", CultureInfo.InvariantCulture)}";
            else if (effect is ExecuteTargetEffect && relic.Data.relicName == "headshot")
                effectText = string.Format(T(relic.Data.relicName + "Desc"), Percent(relic.SingleValue));
            else if (effect is ModifyPoisonSpeedEffect or BounceProjectileEffect or
                     EnableCombatMiningEffect or EnableAllWeaponUpgradeEffect or ExecuteTargetEffect or
                     RestoreHealthFloorEffect)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), relic.Data.percentMode
                    ? Percent(relic.TotalValue) : relic.TotalValue.ToString("0.#", CultureInfo.InvariantCulture));
            else if (effect is AddRobotCountEffect robots)
                effectText = $"{T("relicTooltipMiningBot")} +{Mathf.Min((int)relic.TotalValue, relic.GetCounter(robots.counterKey))}/{(int)relic.TotalValue}";
            else if (effect is QueueSupplyEffect supplyBonus && supplyBonus.useRelicCount)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), (int)relic.TotalValue);
            else if (effect is ModifyMoveSpeedEffect movementBonus && (
                     trigger.eventType == RelicEventType.CalculateRobotStats ||
                     trigger.eventType == RelicEventType.CalculateRobotMoveSpeed))
                effectText = $"{T("relicTooltipMoveSpeed")} +{Percent(movementBonus.increase.Evaluate(context, relic))}";
            else if (effect is ReduceCooldownEffect cooldown && trigger.eventType == RelicEventType.AfterWeaponFire)
                effectText = $"{T("relicTooltipCooldown")} −{Percent(Mathf.Clamp01(cooldown.fraction.Evaluate(context, relic)))}";
            else if (effect is AdvanceCooldownEffect advanceCooldown)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), Percent(advanceCooldown.amount.Evaluate(context, relic)));
            else if (effect is GoldHealthEffect goldHealth)
                effectText = $"{string.Format(T("relicTooltipBaseHealth"), goldHealth.GetAmount(context, relic))} ({T(relic.Data.relicName)}: {goldHealth.GetAmount(context, relic)}/{goldHealth.maximum})";
            else if (effect is AddOreEffect flatMining)
                effectText = $"{T("miningValue")} +{flatMining.amount.Evaluate(context, relic).ToString("0.#", CultureInfo.InvariantCulture)}";
            else if (effect is IncreaseRepairEffect repairBonus)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), Percent(repairBonus.increase.Evaluate(context, relic)));
            else if (effect is GrantFreeUpgradeEffect && cadence != null)
                effectText = string.Format(T("relicTooltipEveryUpgrade"), cadence.GetInterval(context, relic));
            else if (effect is QueueSupplyEffect repeatedSupply && cadence != null)
                effectText = string.Format(T("relicTooltipSupplyProgress"), cadence.GetInterval(context, relic),
                    relic.GetCounter(cadence.GetKey(context)));
            else if (effect is AccumulateDamageStepsEffect accumulateDamage)
                effectText = $"{T(relic.Data.relicName)}: {relic.GetTimer(accumulateDamage.stateKey).ToString("0.##", CultureInfo.InvariantCulture)}/{accumulateDamage.step.ToString("0.##", CultureInfo.InvariantCulture)}";
            else if (effect is GrantBankedRefreshEffect refreshBank)
                effectText = string.Format(T(relic.Data.relicName + "Desc"), (int)refreshBank.amount.Evaluate(context, relic));
            else if (effect is GrantGoldEffect goldGrant)
                effectText = string.Format(T("relicTooltipGoldForecast"), goldGrant.GetAmount(context, relic));
            else if (effect is GoldRewardEffect goldBonus)
            {
                // A random range whose minimum is above 1 shows "min–max gold", with the maximum
                // taken from GetAmount: minimum 5 and amount 20 read "5–20". Otherwise a single
                // forecast or random-gold template is used.
                effectText = goldBonus.randomRange && goldBonus.minimumRandomAmount > 1
                    ? $"{goldBonus.minimumRandomAmount}–{goldBonus.GetAmount(context, relic)} {T("gold")}"
                    : string.Format(T(goldBonus.randomRange ? "relicTooltipRandomGold" : "relicTooltipGoldForecast"), goldBonus.GetAmount(context, relic));
                // This value source replaces the text with the relic's description template,
                // filled with its total value.
                if (goldBonus.amount.source == RelicValueSource.RelicTotalTimesRewardSteps)
                    effectText = string.Format(T(relic.Data.relicName + "Desc"), relic.TotalValue);
                // A capped reward appends its cap, truncated to an integer.
                if (goldBonus.capped)
                    effectText += " · " + string.Format(T("relicTooltipGoldCap"), (int)goldBonus.maximum.Evaluate(context, relic));
            }
            else if (effect is ModifyRadiusEffect radius)
            {
                var amount = radius.increase.Evaluate(context, relic);
                // The sign is chosen separately, so the percentage is always of the absolute
                // value: -0.2 shows " −20%" and 0.15 shows " +15%".
                effectText = $"{T("radius")}{(amount < 0 ? " −" : " +")}{Percent(Math.Abs(amount))}";
            }
            else if (effect is AddCritChanceEffect crit)
                effectText = $"{T("relicTooltipCritChance")} +{Percent(crit.increase.Evaluate(context, relic))}";
            else if (effect is ReduceIncomingDamageEffect reduction)
                effectText = $"{T("damage")} −{Percent(reduction.GetReduction(context, relic))}";
            else if (effect is AddRicochetEffect ricochet)
                effectText = string.Format(T("relicTooltipRicochet"), ricochet.amount);
            else if (effect is AreaDamageEffect areaDamage)
                effectText = string.Format(T(areaDamage.useTargetMaxHealth ? "relicTooltipCorpseExplosion" : "relicTooltipExplosion"),
                    Percent(areaDamage.damageFraction), areaDamage.radius.ToString("0.#", CultureInfo.InvariantCulture));
            else if (effect is DamageTargetEffect fracture && cadence != null)
                effectText = string.Format(T("relicTooltipFracture"), cadence.GetInterval(context, relic),
                    Percent(fracture.fraction.Evaluate(context, relic)),
                    fracture.maximum.Evaluate(context, relic));
            else if (effect is DamageTargetEffect reflect)
                effectText = string.Format(T("relicTooltipReflectHealth"), Percent(reflect.fraction.Evaluate(context, relic)));
            else if (effect is NegateDamageEffect)
                effectText = T(trigger.eventType == RelicEventType.BeforeBaseRangedHit ? "relicTooltipRangedImmunity" : "immunity");
            else if (effect is ModifyAttackSpeedEffect attackSpeed)
                effectText = $"{T("attackSpeed")} +{Percent(attackSpeed.increase.Evaluate(context, relic))}";
            else if (effect is StunTargetEffect)
                effectText = T("stun");
            else if (effect is AddTargetHealthDamageEffect healthDamage)
                effectText = string.Format(T("relicTooltipAddedHealthDamage"), Percent(healthDamage.fraction.Evaluate(context, relic)));
            else if (effect is MultiplyHitDamageEffect multiplyHit)
                effectText = $"{T("damage")} ×{multiplyHit.multiplier.Evaluate(context, relic).ToString("0.#", CultureInfo.InvariantCulture)}";
            else if (effect is MultiplyOreEffect mining)
                effectText = string.Format(T("relicTooltipOreMultiplier"), mining.multiplier);
            else if (effect is SetBaseShieldEffect shield)
                effectText = string.Format(T("relicTooltipShieldAmount"), shield.GetAmount(context, relic).ToString("0.#", CultureInfo.InvariantCulture), Percent(shield.fraction.Evaluate(context, relic)));
            else if (effect is QueueSupplyEffect repeatedSupplyCondition && repeatedSupplyCondition.repeatReceivedType)
                effectText = T("relicTooltipRepeatSupply");
            else if (effect is SpawnBlackHoleEffect)
                effectText = T("relicTooltipBlackHole");
            else if (effect is GrantResourceEffect planetResource)
                effectText = string.Format(T(planetResource.goldChance > 0 ? "relicTooltipMixedResource" : "relicTooltipPlanetResource"), planetResource.GetAmount(context, relic));
            else if (effect is ModifyDurationEffect lastingTime)
                effectText = $"{T("lastTime")} ×{lastingTime.multiplier.ToString("0.##", CultureInfo.InvariantCulture)}";
            else if (effect is AddBaseHealthEffect baseHealth)
                effectText = string.Format(T("relicTooltipBaseHealth"), baseHealth.amount.Evaluate(context, relic).ToString("0.#", CultureInfo.InvariantCulture));
            else if (effect is RepairBaseEffect repair)
                effectText = string.Format(T("relicTooltipRepair"), repair.amount.Evaluate(context, relic).ToString("0.#", CultureInfo.InvariantCulture));
            else if (effect is PreventFireEffect)
                effectText = T("relicTooltipPreventFire");
            else if (effect is SpawnLightningEffect lightning)
                effectText = string.Format(T("relicTooltipKillLightning"), Percent(lightning.damageFraction));
            else if (effect is StartTimerEffect timedEffect)
                effectText = string.Format(T("relicTooltipDurationSeconds"), timedEffect.duration.Evaluate(context, relic));
            else if (effect is AddRefreshEffect refresh)
                effectText = string.Format(T(refresh.paid ? "relicTooltipPaidRefresh" : "relicTooltipFreeRefresh"),
                    (int)refresh.amount.Evaluate(context, relic), refresh.price);
            else if (effect is ReadyAllWeaponsEffect)
                effectText = T("relicTooltipReadyWeapons");
            else if (effect is DamageBaseEffect retaliation)
                effectText = string.Format(T("relicTooltipBaseCost"), retaliation.damage, retaliation.healthFloor);
            else if (effect is AddProjectilesEffect volley && cadence != null)
                effectText = string.Format(T("relicTooltipExtraProjectile"), cadence.GetInterval(context, relic),
                    volley.amount, relic.GetCounter(cadence.GetKey(context)));
            else if (effect is AddProjectilesEffect bonusProjectiles)
                effectText = string.Format(T("relicTooltipBonusProjectiles"), Mathf.Max(0, bonusProjectiles.amount));
            else if (effect is ModifyUpgradePriceEffect discount)
                effectText = string.Format(T("relicTooltipPrice"), Percent(1f - Mathf.Clamp01(discount.multiplier)));
            else if (effect is QueueSupplyEffect)
                effectText = T("relicTooltipSupplyReward");
            else if (effect is GrantFreeUpgradeEffect)
                effectText = T("relicTooltipNextFree");
            if (effectText == null) continue;
            // The prefix uses the multiplied probability, giving text such as "20% chance · damage
            // +15%".
            if (chance) effectText = $"{Percent(conditionalChance)} {T("relicTooltipChance")} · {effectText}";
            // Suffix parts are added in this fixed order, each in parentheses. They name the
            // condition whether or not it passed.
            var suffix = "";
            if (fullHealth) suffix += $" ({T("relicTooltipFullHealth")})";
            if (bossWave) suffix += $" ({T("relicTooltipBossWave")})";
            if (priorityTarget) suffix += $" ({T("relicTooltipPriorityTarget")})";
            // Shows this weapon's kills this round against the required count.
            if (waveKillsCondition != null) suffix += $" ({string.Format(T("relicTooltipWaveKills"), context.weaponWaveKills, waveKillsCondition.requiredKills)})";
            // An open-ended window shows its start time and a bounded window shows its end time,
            // each next to the current combat time.
            if (combatTimeCondition != null) suffix += $" ({string.Format(T(combatTimeCondition.untilExclusive < 0 ? "relicTooltipAfterCombatTime" : "relicTooltipBeforeCombatTime"), (combatTimeCondition.untilExclusive < 0 ? combatTimeCondition.fromInclusive : combatTimeCondition.untilExclusive), context.combatElapsed.ToString("0.#", CultureInfo.InvariantCulture))})";
            // Shows the interval together with the current value of the relic's timer.
            if (everySecondsCondition != null) suffix += $" ({string.Format(T("relicTooltipTimerProgress"), everySecondsCondition.interval, relic.GetTimer(everySecondsCondition.timerKey).ToString("0.#", CultureInfo.InvariantCulture))})";
            if (robotOutbound) suffix += $" ({T("relicTooltipOutbound")})";
            if (baseHealthBelow != null) suffix += $" ({string.Format(T("relicTooltipBelowHealth"), Percent(baseHealthBelow.fraction))})";
            if (positiveHealthDamage) suffix += $" ({T("relicTooltipFirstHealthHit")})";
            if (activeTimer != null) suffix += $" ({relic.GetTimer(activeTimer.timerKey).ToString("0.#", CultureInfo.InvariantCulture)}s)";
            // Kill-reward cadences show counter progress against the interval, for example
            // "(2/5)".
            if (cadence != null && trigger.eventType == RelicEventType.WeaponKillRewardsSettled)
                suffix += $" ({relic.GetCounter(cadence.GetKey(context))}/{cadence.GetInterval(context, relic)})";
            // For base health damage triggers the conditions are walked again to show extra
            // detail. A counter gate shows its counter against the same limit used above, a ready
            // timer shows its current value, and a health-crossed condition shows the relic's
            // description.
            if (trigger.eventType == RelicEventType.AfterBaseHealthDamage)
                foreach (var condition in trigger.conditions)
                {
                    if (condition is CounterBelowCondition counterGate)
                        suffix += $" ({relic.GetCounter(counterGate.counterKey)}/{(counterGate.useRelicTotal ? relic.TotalValue : counterGate.limit)})";
                    if (condition is TimerReadyCondition timerGate)
                        suffix += $" ({relic.GetTimer(timerGate.timerKey).ToString("0.#", CultureInfo.InvariantCulture)}s)";
                    if (condition is HealthCrossedCondition) suffix += $" ({string.Format(T(relic.Data.relicName + "Desc"), relic.TotalValue)})";
                }
            // A failed check and an undecidable condition can both apply, in which case both notes
            // are added.
            if (!conditionsMet) suffix += $" — {T("notActivated")}";
            if (conditional) suffix += $" — {T("relicTooltipConditional")}";
            // Only bonuses confirmed active are green; failed or conditional rows are grey.
            var color = conditionsMet && !conditional ? "#8FE3AB" : "#BCC5D0";
            // The row text includes the target label, so AddRow merges only rows that match in
            // both target and effect text.
            AddRow($"{targetName} — <color={color}>{effectText}{suffix}</color>", rows, counts);
        }
    }
}
