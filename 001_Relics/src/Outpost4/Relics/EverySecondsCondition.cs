/*
 * Accumulates frame time in a per-relic timer and passes once each time the interval is reached.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Every Seconds")]
    public class EverySecondsCondition : RelicCondition
    {
        public float interval = 10f;
        public string timerKey = "resourceTimer";

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            // Zero, negative, NaN or infinite deltas are rejected before they can corrupt the
            // stored timer.
            if (context.deltaTime <= 0f || float.IsNaN(context.deltaTime)
                || float.IsInfinity(context.deltaTime))
            {
                return false;
            }

            float elapsed = relic.GetTimer(timerKey) + context.deltaTime;
            // The floor of 0.01 stops a zero or negative interval from passing on every frame.
            float required = Mathf.Max(0.01f, interval);
            bool ready = elapsed >= required;
            // Overshoot carries over; for example, elapsed 10.3 with interval 10 stores 0.3.
            relic.SetTimer(timerKey, ready ? elapsed - required : elapsed);
            return ready;
        }
    }
}
