/*
 * Adds extra damage equal to a fraction of the target's maximum health.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/Effect/Add Target Health Damage")]public class AddTargetHealthDamageEffect:RelicEffect{public RelicValue fraction=new(){source=RelicValueSource.RelicTotal};
/// <summary>
/// A negative max health counts as zero; the evaluated fraction is used as it comes.
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic)=>context.damage+=Mathf.Max(0,context.targetMaxHealth)*fraction.Evaluate(context,relic);}
}
