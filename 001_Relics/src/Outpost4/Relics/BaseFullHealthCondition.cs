/*
 * Passes when base health has reached its maximum; a zero or negative maximum fails first, so an
 * unset context never counts as full.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Base Full Health")]
    public class BaseFullHealthCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.baseMaxHealth > 0f && context.baseHealth >= context.baseMaxHealth;
        }
    }
}
