/*
 * Sets the target's health in the context to zero, flagging a headshot visual for the headshot
 * relic when the target was alive.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenuAttribute(menuName="Relic System/effects/ExecuteTargetEffect")]
public class ExecuteTargetEffect:RelicEffect
{
    public override void Execute(ref RelicContext context,RelicInstance relic){if(context.targetHealth>0&&relic.Data.relicName=="headshot")context.headshotVisual=true;context.targetHealth=0;}
}
}
