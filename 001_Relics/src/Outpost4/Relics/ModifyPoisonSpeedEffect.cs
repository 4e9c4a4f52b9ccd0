/*
 * Scales poison speed by one plus the relic total, floored at zero, so a total of -0.3 gives 0.7.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/effects/ModifyPoisonSpeedEffect")]public class ModifyPoisonSpeedEffect:RelicEffect{
public override void Execute(ref RelicContext context,RelicInstance relic){context.poisonSpeed*=Mathf.Max(0,1+relic.TotalValue);}}
}
