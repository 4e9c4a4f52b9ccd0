/*
 * Passes for a positive gold amount that did not come from mining.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/NonMiningGoldCondition")]
    public class NonMiningGoldCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return !context.fromMining && context.goldAmount > 0;
        }
    }
}
