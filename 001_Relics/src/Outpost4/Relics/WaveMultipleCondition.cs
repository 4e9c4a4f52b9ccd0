/*
 * Passes on positive wave indices divisible by the interval, floored at 1; with 4, waves 4, 8 and
 * 12 pass.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/WaveMultipleCondition")]
    public class WaveMultipleCondition : RelicCondition
    {
        public int interval = 4;
        public override bool Check(RelicContext c, RelicInstance r) => c.waveIndex > 0 && c.waveIndex % Mathf.Max(1, interval) == 0;
    }
}
