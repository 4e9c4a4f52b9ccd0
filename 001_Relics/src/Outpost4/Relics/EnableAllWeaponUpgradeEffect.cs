/*
 * Sets the context flag for upgrading all weapons; the relic value is not used.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/effects/EnableAllWeaponUpgradeEffect")]public class EnableAllWeaponUpgradeEffect:RelicEffect
{
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.upgradeAllWeapons=true;
}
}
