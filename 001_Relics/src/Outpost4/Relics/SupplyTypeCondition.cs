/*
 * Passes when the context's supply type equals the configured one, which defaults to relicChoose.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Supply Type")]
    public class SupplyTypeCondition : RelicCondition
    {
        public ToDoEventType supplyType = ToDoEventType.relicChoose;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.supplyType == supplyType;
        }
    }
}
