/*
 * Adds ricochets to the relic context, from a fixed amount or the rounded relic total, never
 * negative.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Add Ricochet")]public class AddRicochetEffect:RelicEffect{public int amount=1;public bool useRelicValue;public override void Execute(ref RelicContext context,RelicInstance relic)=>context.ricochets+=Mathf.Max(0,useRelicValue?Mathf.RoundToInt(relic.TotalValue):amount);}
}
