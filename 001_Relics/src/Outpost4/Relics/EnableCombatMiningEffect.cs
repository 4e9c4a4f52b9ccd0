/*
 * Sets the context flag allowing mining during combat, ignoring the relic's value.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/effects/EnableCombatMiningEffect")]
public class EnableCombatMiningEffect:RelicEffect
{
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.allowCombatMining=true;
}
}
