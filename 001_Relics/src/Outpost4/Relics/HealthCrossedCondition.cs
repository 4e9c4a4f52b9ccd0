/*
 * Passes on the damaging event that takes base health from above the fraction of maximum to at or
 * below it.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/HealthCrossedCondition")]
    public class HealthCrossedCondition : RelicCondition
    {
        public float fraction = 0.5f;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            // With max 100 and fraction 0.5, a drop from 60 to 45 passes and a drop from 45 to 40
            // does not.
            return context.damage > 0f && context.baseMaxHealth > 0f && context.baseHealth > 0f
                && context.previousBaseHealth > context.baseMaxHealth * fraction
                && context.baseHealth <= context.baseMaxHealth * fraction;
        }
    }
}
