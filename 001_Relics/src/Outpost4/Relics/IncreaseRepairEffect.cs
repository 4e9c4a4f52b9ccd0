/*
 * Raises a positive repair amount by an evaluated fraction, rounding up, so 10 at 0.25 becomes 13;
 * zero stays zero.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/effects/IncreaseRepairEffect")]
public class IncreaseRepairEffect:RelicEffect
{
    public RelicValue increase=new(){source=RelicValueSource.RelicTotal};
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.repairAmount+=context.repairAmount>0?Mathf.CeilToInt(context.repairAmount*Mathf.Max(0,increase.Evaluate(context,relic))):0;
}
}
