/*
 * Extends the bullet length in the context by the relic's total value.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/effects/AddWeaponLengthEffect")]
public class AddWeaponLengthEffect:RelicEffect
{
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.bulletLength+=relic.TotalValue;
}
}
