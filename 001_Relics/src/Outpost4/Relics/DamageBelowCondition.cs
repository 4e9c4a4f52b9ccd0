/*
 * Passes when the event deals some damage but less than the relic's total value, so zero-damage
 * events never count.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/DamageBelowCondition")]
    public class DamageBelowCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.damage > 0f && context.damage < relic.TotalValue;
        }
    }
}
