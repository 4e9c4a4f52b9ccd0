/*
 * By chance and limited by a cooldown, reruns the echoable effects of the relic that just
 * triggered.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{
[CreateAssetMenuAttribute(menuName="Relic System/Effect/Echo Relic")]public class EchoRelicEffect:RelicEffect{public float chance=.15f;public bool useRelicValue;public float cooldown=3;
public float GetChance(RelicInstance r)=>Mathf.Clamp01(useRelicValue?r.TotalValue:chance);
public override void Execute(ref RelicContext context,RelicInstance relic)
{
 if(context.sourceTrigger==null||context.sourceRelic==null||Time.time<relic.GetTimer("echoReadyAt"))return;
 // The copy uses the source event type, so CanEcho judges the original event, and echoed effects
 // change only this copy.
 RelicContext compatibility=context;
 compatibility.eventType=context.sourceEvent;
 bool any=false;foreach(RelicEffect e in context.sourceTrigger.effects)if(e&&RelicSynergy.CanEcho(e,compatibility)){any=true;break;}
 // A chance of 0.15 echoes when Random.value is below 0.15; there is no roll unless some effect
 // qualifies.
 if(!any||Random.value>=GetChance(relic))return;
 relic.SetTimer("echoReadyAt",Time.time+cooldown);
 foreach(RelicEffect e in context.sourceTrigger.effects)if(e&&RelicSynergy.CanEcho(e,compatibility))e.Execute(ref compatibility,context.sourceRelic);
 RelicWaveTelemetry.Response(relic.Data,RelicEventType.AfterRelicTriggered);
 RelicDisplayPanel.NotifyTriggered(relic);
}
}
}
