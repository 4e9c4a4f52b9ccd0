/*
 * Scales attack speed by one plus the evaluated increase, so 0.2 gives 1.2 times and -0.1 gives
 * 0.9 times.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Modify Attack Speed")]
public class ModifyAttackSpeedEffect:RelicEffect
{
    public RelicValue increase=new(){source=RelicValueSource.RelicTotal};
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.attackSpeed*=1+increase.Evaluate(context,relic);
}
}
