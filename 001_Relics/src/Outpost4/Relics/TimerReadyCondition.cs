/*
 * Passes when the named per-relic timer is at zero or below, the exact complement of
 * TimerActiveCondition for the same key.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/TimerReadyCondition")]
    public class TimerReadyCondition : RelicCondition
    {
        public string timerKey = "rewardCooldown";

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return relic.GetTimer(timerKey) <= 0f;
        }
    }
}
