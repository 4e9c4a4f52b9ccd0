/*
 * Adds one to a relic counter keyed per target, such as "treasures:7" for target 7; target id 0 is
 * ignored.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/effects/CountRobotTriggerEffect")]public class CountRobotTriggerEffect:RelicEffect{public string counterKey="treasures";
public override void Execute(ref RelicContext context,RelicInstance relic){if(context.targetId!=0)relic.AddCounter(counterKey+":"+context.targetId,1);}}
}
