/*
 * Passes only when the context reports the base took no damage this wave.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/UndamagedWaveCondition")]
    public class UndamagedWaveCondition : RelicCondition
    {
        public override bool Check(RelicContext c, RelicInstance r) => !c.baseDamagedThisWave;
    }
}
