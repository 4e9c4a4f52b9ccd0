/*
 * Multiplies damage by the relic total, floored at zero, flagging the ironNail visual when a
 * positive hit is boosted.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/effects/MultiplyDamageEffect")]public class MultiplyDamageEffect:RelicEffect{public override void Execute(ref RelicContext context,RelicInstance relic){if(context.damage>0&&relic.TotalValue>1&&relic.Data.relicName=="ironNail")context.ironNailVisual=true;context.damage*=Mathf.Max(0,relic.TotalValue);}}
}
