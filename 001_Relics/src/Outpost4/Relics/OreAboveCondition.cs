/*
 * Passes when the context's ore is strictly above the threshold; with the default of 10, 11 passes
 * and 10 fails.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/OreAboveCondition")]
    public class OreAboveCondition : RelicCondition
    {
        public int threshold = 10;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.oreAmount > threshold;
        }
    }
}
