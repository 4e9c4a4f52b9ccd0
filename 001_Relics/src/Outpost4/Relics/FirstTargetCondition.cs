/*
 * Passes only when the context marks the current target as the first.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/FirstTargetCondition")]
    public class FirstTargetCondition : RelicCondition
    {
        public override bool Check(RelicContext c, RelicInstance r) => c.isFirstTarget;
    }
}
