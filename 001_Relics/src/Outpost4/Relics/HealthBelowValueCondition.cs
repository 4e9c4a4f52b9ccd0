/*
 * Passes when base health is positive but below the relic's total value, which is an absolute
 * amount rather than a fraction.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/HealthBelowValueCondition")]
    public class HealthBelowValueCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.baseHealth > 0f && context.baseHealth < relic.TotalValue;
        }
    }
}
