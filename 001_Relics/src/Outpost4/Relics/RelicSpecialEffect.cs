/*
 * Implements five special relic kinds as one configurable effect asset. Execute handles two of
 * them from relic events. The blank cartridge turns one lethal base hit per run into a survivable
 * one. The nuclear bomb counts its cooldown down by one per completed wave. Static helpers serve
 * callers outside the event flow: RollMirror decides a mirror proc, LaunchNuke fires the bomb, and
 * CurrentBonus builds tooltip status text. State is kept in named counters on the RelicInstance,
 * plus a run-wide flag on TempDataManager. Config locates the relic's configured asset, so the
 * static helpers read their tunables from it rather than from the calling instance.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Effect/Special relic")]
    public sealed class RelicSpecialEffect : RelicEffect
    {
        public enum Kind
        { BlankCartridge, Mirror, Blueprint, PandoraBox, NuclearBomb }
        public Kind kind;
        public float probability = .2f, stunSeconds = 3, radius = 15, damageMultiplier = 100;
        public int cooldownWaves = 7;
        /// <summary>
        /// Walks the relic's triggers and their effects in order and returns the first one that is
        /// a RelicSpecialEffect. Null triggers and null effect lists are skipped. It returns null
        /// for a null relic or when nothing matches.
        /// </summary>
        public static RelicSpecialEffect Config(RelicInstance relic)
        {
            if (relic?.Data.triggers != null) foreach (var trigger in relic.Data.triggers) if (trigger?.effects != null) foreach (var effect in trigger.effects)
                    { var config = effect as RelicSpecialEffect; if (config) return config; }
            return null;
        }
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Fires only when the damage would empty a base that still has health. It also needs
            // both the run-wide flag (checked only when TempDataManager exists) and this relic's
            // counter to be unset, so it triggers at most once.
            if (kind == Kind.BlankCartridge && context.eventType == RelicEventType.BaseLethalDamage && context.baseHealth > 0 && context.damage >= context.baseHealth && (!TempDataManager.instance || !TempDataManager.instance.blankCartridgeUsed)
                && relic.GetCounter("blankUsed") == 0)
            {
                if (TempDataManager.instance) TempDataManager.instance.blankCartridgeUsed = true;
                relic.SetCounter("blankUsed", 1);
                // Example: base health 50 and incoming damage 80 becomes damage 49, leaving the
                // base at 1 health. The Max keeps damage non-negative when health is below 1.
                context.damage = Mathf.Max(0, context.baseHealth - 1); context.survivedFatalDamage = true;
                // Deactivating before Destroy stops each enemy bullet right away, because Destroy
                // only takes effect at the end of the frame.
                foreach (var bullet in Object.FindObjectsOfType<BulletFromMonster>()) { bullet.gameObject.SetActive(false); Object.Destroy(bullet.gameObject); }
                if (MonsterManager.instance) foreach (var monster in MonsterManager.instance.monsterList) if (monster && !monster.dead && monster.monsterStateLogic) monster.monsterStateLogic.Stuned(relic.SingleValue);
                if (TheBase.instance) MissileVfx.Impact(TheBase.instance.transform.position, 3, false);
                RelicDisplayPanel.NotifyTriggered(relic);
            }
            if (kind == Kind.NuclearBomb)
            {
                // Records which wave this relic saw start, so completions of waves it did not see
                // start are ignored below.
                if (context.eventType == RelicEventType.WaveStarted) relic.SetCounter("nukeStartedWave", context.waveIndex);
                // Counts down once per wave, and only for waves after the firing wave that also
                // started under this relic. Example: fired on wave 4 with 3 remaining, completions
                // of waves 5, 6 and 7 reach 0. Wave 4's own completion is not counted, and a
                // repeated completion of wave 5 is ignored by the completed-wave check.
                if (context.eventType == RelicEventType.WaveCombatCompleted && context.waveIndex > relic.GetCounter("nukeFiredWave")
                    && relic.GetCounter("nukeStartedWave") == context.waveIndex && relic.GetCounter("nukeCompletedWave") != context.waveIndex)
                {
                    relic.SetCounter("nukeCompletedWave", context.waveIndex);
                    relic.SetCounter("nukeRemaining", Mathf.Max(0, relic.GetCounter("nukeRemaining") - 1));
                }
            }
        }
        /// <summary>
        /// Looks for an owned mirror first, then a copied one, then a blueprinted one. It returns
        /// true and notifies the panel when the caller's roll is below the clamped mirror effect
        /// value. Example: value 0.25 gives true for a roll of 0.1 and false for 0.3.
        /// </summary>
        public static bool RollMirror(float roll)
        {
            var manager = RelicManager.instance; if (!manager) return false;
            var relic = manager.GetModularRelic("mirror");
            if (relic == null && manager.CopiedRelic?.Data.relicName == "mirror") relic = manager.CopiedRelic;
            if (relic == null && manager.BlueprintRelic?.Data.relicName == "mirror") relic = manager.BlueprintRelic;
            if (!Config(relic) || roll >= Mathf.Clamp01(manager.EffectValue("mirror"))) return false;
            RelicDisplayPanel.NotifyTriggered(relic); return true;
        }
        /// <summary>
        /// Refuses unless the relic is a configured nuclear bomb, combat is running, a base and a
        /// strongest weapon exist, and the cooldown counter is 0. Damage is weapon attack ×
        /// SingleValue × (1 + gear bonus). Example: 200 × 100 × 1.5 = 30000.
        /// </summary>
        public static bool LaunchNuke(RelicInstance relic)
        {
            var config = Config(relic); var weapon = RelicExpansionEffect.StrongestWeapon();
            if (!config || config.kind != Kind.NuclearBomb || !RelicTacticalEffect.Combat || !TheBase.instance || !weapon || relic.GetCounter("nukeRemaining") > 0) return false;
            relic.SetCounter("nukeFiredWave", GameManager.instance.waveIndex);
            // Hourglass relics can shorten this. With none held, a cooldownWaves of 7 stays at 7.
            // The same value fills both the remaining and the total duration counters.
            int cooldown = RelicWaveCooldown.ForNewActivation(config.cooldownWaves);
            relic.SetCounter("nukeRemaining", cooldown); relic.SetCounter("nukeDuration", cooldown);
            ExplosiveWeaponVfx.LaunchRelicNuke(TheBase.instance.transform.position, config.radius,
                weapon.attackDamage * relic.SingleValue * (1 + (RelicManager.instance ? RelicManager.instance.GearDamageBonus() : 0)));
            RelicDisplayPanel.NotifyTriggered(relic); return true;
        }
        /// <summary>
        /// Returns null when the relic has no special config. Otherwise it returns one coloured
        /// status line, with Chinese text for zh or zhTW and English for every other language.
        /// </summary>
        public static string CurrentBonus(RelicInstance relic)
        {
            var config = Config(relic); if (!config) return null;
            bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
            string text = "";
            switch (config.kind)
            {
                case Kind.BlankCartridge: text = (relic.GetCounter("blankUsed") != 0 || (TempDataManager.instance && TempDataManager.instance.blankCartridgeUsed)) ? (chinese ? "本局已触发" : "Used this run") : (chinese ? "致命保护可用" : "Fatal protection ready"); break;
                // Prefers the manager's combined mirror value and falls back to this relic's
                // SingleValue. Example: 0.125 is shown as 12.5%.
                case Kind.Mirror: float chance = Mathf.Clamp01(RelicManager.instance ? RelicManager.instance.EffectValue("mirror") : relic.SingleValue); text = (chinese ? "每次开火触发概率：" : "Chance per attack: ") + (chance * 100).ToString("0.#") + "%"; break;
                case Kind.Blueprint: var copied = RelicManager.instance ? RelicManager.instance.BlueprintRelic : null; text = copied != null ? ((chinese ? "已复制：" : "Copied: ") + LocalizationManager.Instance.Get(copied.Data.relicName)) : (chinese ? "点击右侧蓝图按钮选择遗物" : "Use the Blueprint button to choose a relic"); text += (chinese ? "；剩余选择次数：" : "; choices left: ") + (RelicManager.instance ? RelicManager.instance.BlueprintSelectionsRemaining : 0); break;
                case Kind.PandoraBox: text = (chinese ? "随机奖励：" : "Random rewards: ") + Mathf.RoundToInt(relic.SingleValue); break;
                // While cooling down, the remaining wave count fills the localized "nukeCooldown"
                // format string.
                case Kind.NuclearBomb: int remaining = relic.GetCounter("nukeRemaining"); text = remaining > 0 ? string.Format(LocalizationManager.Instance.Get("nukeCooldown"), remaining) : (chinese ? "核弹就绪" : "Nuclear bomb ready"); break;
            }
            return "\n\n<color=#8FE3AB>" + text + "</color>";
        }
    }
}
