/*
 * Passes only while the context reports that fighting is under way.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Fighting")]
    public class FightingCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.isFighting;
        }
    }
}
