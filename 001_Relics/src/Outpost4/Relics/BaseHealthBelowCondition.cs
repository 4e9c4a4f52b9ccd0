/*
 * Passes while the base is alive and its share of maximum health is under a configured fraction.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Base Health Below")]
    public class BaseHealthBelowCondition : RelicCondition
    {
        public float fraction = 0.3f;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            // The positivity checks guard the division and exclude a destroyed base; for example,
            // 20 of 100 gives 0.2, which is below the default 0.3.
            return context.baseMaxHealth > 0f && context.baseHealth > 0f
                && context.baseHealth / context.baseMaxHealth < fraction;
        }
    }
}
