/*
 * Passes when a weapon event, meaning one with a non-zero weaponId, hit at least the minimum
 * number of targets, which defaults to 5.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/TargetsHitCondition")]
    public class TargetsHitCondition : RelicCondition
    {
        public int minimum = 5;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.weaponId != 0 && context.targetsHit >= minimum;
        }
    }
}
