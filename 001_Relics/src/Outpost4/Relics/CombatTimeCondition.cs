/*
 * Passes while the context's combat time lies in the window from fromInclusive up to
 * untilExclusive.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Combat Time Window")]
    public class CombatTimeCondition : RelicCondition
    {
        public float fromInclusive;
        public float untilExclusive = -1f;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            // A negative untilExclusive, the default, leaves the window open-ended, so 5 and -1
            // pass from 5 onward.
            return context.combatElapsed >= fromInclusive
                && (untilExclusive < 0f || context.combatElapsed < untilExclusive);
        }
    }
}
