/*
 * Passes while the named per-relic timer is above zero; a timer at zero or below counts as
 * inactive.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Timer Active")]
    public class TimerActiveCondition : RelicCondition
    {
        public string timerKey = "invulnerability";

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return relic.GetTimer(timerKey) > 0f;
        }
    }
}
