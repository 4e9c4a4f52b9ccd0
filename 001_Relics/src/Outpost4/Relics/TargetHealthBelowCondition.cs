/*
 * Passes when the target's share of its maximum health is at or below a threshold.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/TargetHealthBelowCondition")]
    public class TargetHealthBelowCondition : RelicCondition
    {
        public float additionalFraction = 0.15f;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            // The threshold is the base fraction plus the relic's total value, capped at 1; for
            // example, 0.15 + 0.1 gives 0.25.
            return context.targetHealth > 0f && context.targetMaxHealth > 0f
                && context.targetHealth / context.targetMaxHealth <= Mathf.Clamp01(additionalFraction + relic.TotalValue);
        }
    }
}
