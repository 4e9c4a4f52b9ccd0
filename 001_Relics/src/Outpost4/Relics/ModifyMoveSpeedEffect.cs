/*
 * Scales robot move speed by one plus the evaluated increase.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Modify Mining Move Speed")]
public class ModifyMoveSpeedEffect:RelicEffect
{
    public RelicValue increase=new(){source=RelicValueSource.RelicTotal};
    /// <summary>
    /// Only robot stat and move-speed calculations are affected; other events leave the speed as it
    /// is.
    /// </summary>
    public override void Execute(ref RelicContext context,RelicInstance relic)
    {if(context.eventType!=RelicEventType.CalculateRobotStats&&context.eventType!=RelicEventType.CalculateRobotMoveSpeed)return;context.moveSpeed*=1+increase.Evaluate(context,relic);}
}
}
