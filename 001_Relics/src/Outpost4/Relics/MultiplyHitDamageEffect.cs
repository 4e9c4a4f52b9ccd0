/*
 * Multiplies the hit multiplier by the evaluated value, floored at zero, so effects stack: 1.5
 * then 2 gives 3 times the start.
 */
using UnityEngine;
namespace Outpost4.Relics{

[CreateAssetMenu(menuName="Relic System/Effect/Multiply Hit Damage")]
public class MultiplyHitDamageEffect:RelicEffect
{
    public RelicValue multiplier=new(){source=RelicValueSource.RelicTotal};
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.hitMultiplier*=Mathf.Max(0,multiplier.Evaluate(context,relic));
}
}
