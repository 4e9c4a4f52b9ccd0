/*
 * Passes when the event deals damage and the base's health is still above zero.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Positive Health Damage")]
    public class PositiveHealthDamageCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.damage > 0f && context.baseHealth > 0f;
        }
    }
}
