/*
 * Passes only when the context reports exactly one hit; zero or several hits fail.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/OneHitKillCondition")]
    public class OneHitKillCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.hitCount == 1;
        }
    }
}
