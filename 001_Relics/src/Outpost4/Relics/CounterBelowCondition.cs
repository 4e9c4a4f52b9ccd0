/*
 * Passes while a named per-relic counter stays below a limit, which is either a fixed integer or
 * the relic's total value.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Counter Below")]
    public class CounterBelowCondition : RelicCondition
    {
        public string counterKey = "shieldUsed";
        public int limit = 1;
        public bool useRelicTotal;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            // Against a limit of 1, a counter of 0 passes and a counter of 1 fails.
            return relic.GetCounter(counterKey) < (useRelicTotal ? relic.TotalValue : limit);
        }
    }
}
