/*
 * Passes when ricochets strictly exceed the minimum; with the default of 1, two or more ricochets
 * pass.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/RicochetAboveCondition")]
    public class RicochetAboveCondition : RelicCondition
    {
        public int minimumExclusive = 1;
        public override bool Check(RelicContext c, RelicInstance r) => c.ricochets > minimumExclusive;
    }
}
