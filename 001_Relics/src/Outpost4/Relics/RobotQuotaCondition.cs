/*
 * Passes when the target's per-relic counter, keyed like "treasures:7", is still below one; a
 * targetId of zero fails outright.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/RobotQuotaCondition")]
    public class RobotQuotaCondition : RelicCondition
    {
        public string counterKey = "treasures";

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.targetId != 0 && relic.GetCounter(counterKey + ":" + context.targetId) < 1;
        }
    }
}
