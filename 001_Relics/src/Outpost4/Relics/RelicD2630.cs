using UnityEngine;

namespace Outpost4.Relics
{
    /// <summary>
    /// The relic kinds SplitMuzzle to Lottery that RelicDExpansionEffect hands on, the sticky bomb
    /// placed from the utility button, and lottery prizes paid outside event processing.
    /// </summary>
    public static class RelicD2630
    {
        /// <summary>Combat seconds before the next sticky bomb can be placed.</summary>
        const float StickyCooldown = 15f;

        public static void Apply(ref RelicContext context, RelicInstance relic)
        {
            var temp = TempDataManager.instance;
            switch (RelicD3135.KindOf(relic))
            {
                case RelicDExpansionEffect.Kind.SplitMuzzle:
                    // Each attack has a chance to split off one extra projectile.
                    if (context.eventType == RelicEventType.WeaponAttackStarted && Random.value < Mathf.Clamp01(relic.TotalValue))
                    {
                        context.extraProjectiles++;
                        context.splitProjectiles++;
                    }
                    break;
                case RelicDExpansionEffect.Kind.StickyBomb:
                    // The cooldown only runs down during combat ticks.
                    if (context.eventType == RelicEventType.GameplayTick)
                        relic.SetTimer("stickyCooldown", Mathf.Max(0f, relic.GetTimer("stickyCooldown") - Mathf.Max(0f, context.deltaTime)));
                    break;
                case RelicDExpansionEffect.Kind.GreedyPot:
                    // Draws extra relic supplies once per run; a later copy finds the pot claimed.
                    if (context.eventType == RelicEventType.RelicAcquired && context.acquiredRelic == relic.Data &&
                        temp && !temp.greedyPotClaimed && GameManager.instance)
                    {
                        temp.greedyPotClaimed = true;
                        for (int i = Mathf.Max(1, Mathf.RoundToInt(relic.SingleValue)); i > 0; i--)
                            GameManager.instance.AddToDoEvent(ToDoEventType.relicChooseDirect);
                        RelicDisplayPanel.NotifyTriggered(relic);
                    }
                    break;
                case RelicDExpansionEffect.Kind.Lottery:
                    // Every purchase is a ticket; a win is paid later by FlushLotteryRewards.
                    if (context.eventType == RelicEventType.PlayerShopping && context.goldSpent > 0 && temp &&
                        Random.value < Mathf.Clamp01(relic.TotalValue))
                    {
                        temp.lotteryRewardsPending++;
                        RelicDisplayPanel.NotifyTriggered(relic);
                    }
                    break;
                // LoanShark: borrowing and repayment are handled by MoneyManager.
            }
        }

        /// <summary>Returns false, and places nothing, while the bomb is cooling down.</summary>
        public static bool AttachStickyBomb(Monster target)
        {
            RelicInstance sticky = RelicManager.instance ? RelicManager.instance.GetEffectRelic("stickyBomb") : null;
            if (sticky == null || !target || target.dead || sticky.GetTimer("stickyCooldown") > 0f) return false;
            TimeBombRelic.Spawn(target.MonsterCenterPos(), sticky, target);
            sticky.SetTimer("stickyCooldown", StickyCooldown);
            RelicDisplayPanel.NotifyTriggered(sticky);
            return true;
        }

        /// <summary>
        /// Pays each winning ticket as a random relic, only while a run is being played; without
        /// any relic left to give, the prizes stay pending.
        /// </summary>
        public static void FlushLotteryRewards()
        {
            var temp = TempDataManager.instance; var game = GameManager.instance; var manager = RelicManager.instance;
            if (!temp || temp.lotteryRewardsPending <= 0 || !manager || !game || game.thisGameState == GameManager.GameState.Title ||
                game.thisGamePlayingState != GameManager.GamePlayingState.Playing) return;
            while (temp.lotteryRewardsPending > 0)
            {
                var choices = manager.DreamRewardChoices();
                if (choices.Count == 0) return;
                temp.lotteryRewardsPending--;
                manager.AddRelicDataSO(choices[Random.Range(0, choices.Count)], false);
            }
        }
    }
}
