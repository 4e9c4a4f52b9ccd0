/*
 * Passes only when the context says the robot is outbound.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Robot Outbound")]
    public class RobotOutboundCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.robotOutbound;
        }
    }
}
