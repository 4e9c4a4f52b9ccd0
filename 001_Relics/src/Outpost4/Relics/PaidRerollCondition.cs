/*
 * Passes only when the context flags the reroll as paid.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/PaidRerollCondition")]
    public class PaidRerollCondition : RelicCondition
    {
        public override bool Check(RelicContext c, RelicInstance r) => c.paidReroll;
    }
}
