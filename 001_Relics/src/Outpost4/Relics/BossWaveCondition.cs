/*
 * Passes only when the context reports a boss wave.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Boss Wave")]
    public class BossWaveCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.IsBossWave;
        }
    }
}
