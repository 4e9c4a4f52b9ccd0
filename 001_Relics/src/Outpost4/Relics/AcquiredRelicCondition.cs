/*
 * Passes only when the context's acquired relic equals this relic's Data, so it fires on this
 * relic's own acquisition.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/AcquiredRelicCondition")]
    public class AcquiredRelicCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.acquiredRelic == relic.Data;
        }
    }
}
