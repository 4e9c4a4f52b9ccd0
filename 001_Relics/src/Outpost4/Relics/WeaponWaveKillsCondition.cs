/*
 * Passes once the context's kills for the weapon this wave reach the required count, which
 * defaults to 15.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Weapon Wave Kills")]
    public class WeaponWaveKillsCondition : RelicCondition
    {
        public int requiredKills = 15;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.weaponWaveKills >= requiredKills;
        }
    }
}
