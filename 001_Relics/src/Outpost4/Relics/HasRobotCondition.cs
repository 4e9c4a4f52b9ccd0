/*
 * Ignores the context and passes when the robot manager exists and lists at least one robot.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/HasRobotCondition")]
    public class HasRobotCondition : RelicCondition
    {
        public override bool Check(RelicContext c, RelicInstance r)
        {
            return RobotManager.instance && RobotManager.instance.robotList.Count > 0;
        }
    }
}
