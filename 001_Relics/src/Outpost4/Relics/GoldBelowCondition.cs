/*
 * Passes when the context's gold is strictly under the threshold; with the default of 10, 9 passes
 * and 10 fails.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Gold Below")]
    public class GoldBelowCondition : RelicCondition
    {
        public int threshold = 10;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.gold < threshold;
        }
    }
}
