/*
 * Passes when the context's weapon type equals either configured type; setting both to the same
 * value matches just one type.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/WeaponTypeCondition")]
    public class WeaponTypeCondition : RelicCondition
    {
        public WeaponType first;
        public WeaponType second;
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.weaponType == first || context.weaponType == second;
        }
    }
}
