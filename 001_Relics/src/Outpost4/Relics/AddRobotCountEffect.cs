/*
 * Adds robots to the context, bounded by a relic counter.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/effects/AddRobotCountEffect")]
public class AddRobotCountEffect:RelicEffect
{
    public string counterKey="robots";
    /// <summary>
    /// A total of 3.7 truncates to 3, and a counter of 2 then caps the gain at 2.
    /// </summary>
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.robotCount+=Mathf.Min(Mathf.Max(0,(int)relic.TotalValue),relic.GetCounter(counterKey));
}
}
