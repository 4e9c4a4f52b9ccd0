/*
 * Passes for a positive gold amount that did not come from mining, unless the context suppresses
 * gold rewards.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/RewardGoldEligibleCondition")]
    public class RewardGoldEligibleCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.goldAmount > 0 && !context.fromMining && !context.suppressGoldRewards;
        }
    }
}
