/*
 * A family of relics shares one ScriptableObject type here, and the kind field set on each asset
 * picks which one an asset is. Execute receives every relic event, and each branch filters on
 * eventType. A single asset therefore gathers state on some events (kill, shot or purchase counts
 * kept in the RelicInstance counters) and spends it on others, such as WeaponAttackStarted or
 * CalculateAttackSpeed. The counters live on the relic instance, so they persist between events
 * until a specific event such as WaveCombatCompleted resets them.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Effect/Relic D 11-15")]
    public sealed class RelicDExpansionEffect : RelicEffect
    {
        /// <summary>
        /// CloneSheep, DoubleEgg, MoonlightBox, SharedAmmo, RecycleBin, RevivalScroll, GodTrial and
        /// Rollers sit below SplitMuzzle and have no branch in Execute, so for them the method
        /// leaves the context as it is.
        /// </summary>
        public enum Kind
        {
            RedMushroom,
            CloneSheep,
            PiercingBullet,
            DoubleEgg,
            MoonlightBox,
            TimeBomb,
            SharedAmmo,
            GatlingProtocol,
            Shopaholic,
            LeadEgg,
            OverheatedMuzzle,
            RecycleBin,
            RevivalScroll,
            GodTrial,
            Rollers,
            SplitMuzzle,
            StickyBomb,
            GreedyPot,
            LoanShark,
            Lottery,
            AfterLoss,
            Dreamcatcher,
            HouseOfCards,
            IOU,
            ForbiddenIndex,
            InvertedCross,
            NintendoCartridge,
            HatchingEgg
        }

        public Kind kind;

        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            // Kind values are ordered, so everything from AfterLoss onward is handed to RelicD3135
            // and everything from SplitMuzzle up to Lottery to RelicD2630. Reordering the
            // enum changes that routing.
            if (kind >= Kind.AfterLoss)
            {
                RelicD3135.Apply(ref context, relic);
                return;
            }
            if (kind >= Kind.SplitMuzzle)
            {
                RelicD2630.Apply(ref context, relic);
                return;
            }
            if (kind == Kind.OverheatedMuzzle)
            {
                if (context.eventType == RelicEventType.MonsterDied)
                {
                    // Each kill adds one heat stack, up to 100; the stacks are cleared when the
                    // wave's combat ends.
                    relic.SetCounter("heatKills", Mathf.Min(100, relic.GetCounter("heatKills") + 1));
                }
                if (context.eventType == RelicEventType.WaveCombatCompleted)
                {
                    relic.SetCounter("heatKills", 0);
                }
                if (context.eventType == RelicEventType.WeaponAttackStarted)
                {
                    // overheatBonus is shared on the context, so another copy may already have set
                    // it. With existing 0.2, 5 kills and TotalValue 0.04, the bonus becomes 0.4
                    // and damage is scaled by 1.4/1.2. If the earlier 0.2 was applied the same
                    // way, the overall factor is 1.4 rather than 1.2 × 1.4. The total bonus is
                    // capped at 1, which is double damage.
                    float existing = Mathf.Clamp01(context.overheatBonus);
                    context.overheatBonus = Mathf.Clamp01(
                        existing + relic.GetCounter("heatKills") * relic.TotalValue);
                    context.damage *= (1f + context.overheatBonus) / (1f + existing);
                }
            }
            if (kind == Kind.RedMushroom && context.eventType ==
                RelicEventType.CalculateFinalBaseStats)
            {
                // Multiplies base max health during the stat pass; TotalValue 0.25 gives 125%.
                context.baseMaxHealth *= 1f + relic.TotalValue;
            }
            if (kind == Kind.PiercingBullet && context.eventType ==
                RelicEventType.ProjectileInitialized && context.bulletType == Bullet.BulletType.Bullet)
            {
                // Only plain bullet projectiles get extra pierce. The total is rounded, and a
                // negative total adds nothing.
                context.extraPenetration += Mathf.Max(0, Mathf.RoundToInt(relic.TotalValue));
            }
            if (kind == Kind.TimeBomb && context.eventType == RelicEventType.MonsterDied)
            {
                // Kills are counted modulo 15. The 15th kill stores 0 and spawns a bomb at the
                // kill position, giving one bomb every 15 kills with no carry-over.
                int count = relic.GetCounter("bombKills") + 1;
                relic.SetCounter("bombKills", count % 15);
                if (count >= 15)
                {
                    TimeBombRelic.Spawn(context.hitPosition, relic, null);
                    RelicDisplayPanel.NotifyTriggered(relic);
                }
            }
            if (kind == Kind.GatlingProtocol)
            {
                // Any upgrade purchase, weapon upgrade or shop visit wipes the layers and marks
                // this wave as spent, so layers only build across waves with no spending.
                if (context.eventType == RelicEventType.AfterUpgradePurchased ||
                    context.eventType == RelicEventType.WeaponUpgraded ||
                    context.eventType == RelicEventType.PlayerShopping)
                {
                    relic.SetCounter("gatlingLayers", 0);
                    relic.SetCounter("gatlingSpent", 1);
                }
                if (context.eventType == RelicEventType.WaveStarted)
                {
                    relic.SetCounter("gatlingWave", context.waveIndex);
                }
                // gatlingSettled keeps settlement to once per wave. A layer is added, up to 10,
                // only if this wave's start was seen and nothing was spent. The spent flag is then
                // cleared for the next wave.
                if (context.eventType == RelicEventType.WaveCombatCompleted &&
                    relic.GetCounter("gatlingSettled") != context.waveIndex)
                {
                    if (relic.GetCounter("gatlingWave") == context.waveIndex &&
                        relic.GetCounter("gatlingSpent") == 0)
                    {
                        relic.SetCounter("gatlingLayers", Mathf.Min(10, relic.GetCounter("gatlingLayers") + 1));
                    }
                    relic.SetCounter("gatlingSettled", context.waveIndex);
                    relic.SetCounter("gatlingSpent", 0);
                }
                if (context.eventType == RelicEventType.CalculateAttackSpeed)
                {
                    // Same replacement pattern as the overheat bonus: the shared bonus is capped
                    // at 1, and attack speed is rescaled by (1 + new) / (1 + existing).
                    float existing = Mathf.Clamp01(context.gatlingSpeedBonus);
                    context.gatlingSpeedBonus = Mathf.Clamp01(
                        existing + relic.GetCounter("gatlingLayers") * relic.TotalValue);
                    context.attackSpeed *= (1f + context.gatlingSpeedBonus) / (1f + existing);
                }
            }
            if (kind == Kind.Shopaholic)
            {
                // Each purchase adds a stack, and the count is cleared when combat ends. The
                // damage bonus has no cap; for example, 3 purchases at TotalValue 0.1 give ×1.3.
                if (context.eventType == RelicEventType.AfterUpgradePurchased)
                {
                    relic.AddCounter("shoppingUpgrades", 1);
                }
                if (context.eventType == RelicEventType.WaveCombatCompleted)
                {
                    relic.SetCounter("shoppingUpgrades", 0);
                }
                if (context.eventType == RelicEventType.WeaponAttackStarted)
                {
                    context.damage *= 1f + relic.GetCounter("shoppingUpgrades") * relic.TotalValue;
                }
            }
            if (kind == Kind.LeadEgg && context.eventType == RelicEventType.ProjectileInitialized &&
                context.bulletType == Bullet.BulletType.Bullet)
            {
                // The counter cycles 1..6 then 0, so every seventh bullet projectile gets the
                // damage boost and infinite penetration.
                int count = (relic.GetCounter("leadShots") + 1) % 7;
                relic.SetCounter("leadShots", count);
                if (count == 0)
                {
                    context.damage *= 1f + relic.TotalValue;
                    context.infinitePenetration = true;
                }
            }
        }
    }
}
