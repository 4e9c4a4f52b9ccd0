/*
 * Scales the radius by one plus the evaluated increase, never below zero, so 0.5 turns 2 into 3.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Modify Radius")]
public class ModifyRadiusEffect:RelicEffect
{
    public RelicValue increase=new(){source=RelicValueSource.RelicTotal};public override void Execute(ref RelicContext context,RelicInstance relic)=>context.radius*=Mathf.Max(0,1+increase.Evaluate(context,relic));
}
}
