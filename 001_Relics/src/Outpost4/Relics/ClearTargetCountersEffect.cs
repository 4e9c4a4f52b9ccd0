/*
 * Resets one relic counter tied to the current target.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Clear Target Counters")]public class ClearTargetCountersEffect:RelicEffect{public string counterKey="fractureHits";
/// <summary>
/// Target id 0 is skipped; for target 7 the default key is "fractureHits:7".
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic){if(context.targetId!=0)relic.ResetCounters(counterKey+":"+context.targetId);}}
}
