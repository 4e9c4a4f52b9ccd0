/*
 * Passes when the run's victory flag matches the configured one, so setting it to false selects
 * defeats.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/RunOutcomeCondition")]
    public class RunOutcomeCondition : RelicCondition
    {
        public bool victory;
        public override bool Check(RelicContext c, RelicInstance r) => c.victory == victory;
    }
}
