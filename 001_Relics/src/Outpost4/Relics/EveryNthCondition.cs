/*
 * Counts events in a per-relic counter and passes on every Nth one, with N taken from the relic's
 * value. The key can be split per target, weapon or upgrade so that each keeps its own count.
 * Check reads and writes the counter, so every call advances it.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Every N Events")]
    public class EveryNthCondition : RelicCondition
    {
        public RelicValue interval = new() { source = RelicValueSource.IntervalPerStack };
        public string counterKey = "period";
        public bool perUpgrade, perWeapon, perTarget;

        /// <summary>
        /// Ids are appended in the fixed order target, weapon, upgrade; for example, perTarget with
        /// target 7 gives "period:7".
        /// </summary>
        public string GetKey(RelicContext context)
        {
            string key = counterKey;
            if (perTarget)
                key += ":" + context.targetId;
            if (perWeapon)
                key += ":" + context.weaponId;
            if (perUpgrade)
                key += ":" + context.upgradeName;
            return key;
        }

        public int GetInterval(RelicContext context, RelicInstance relic)
        {
            // Rounds up and floors at 1, so 2.3 gives 3, and 0 or a negative value gives 1, which
            // passes every event.
            return Mathf.Max(1, Mathf.CeilToInt(interval.Evaluate(context, relic)));
        }

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            // Events that lack an id the key needs are rejected without touching any counter.
            if (perUpgrade && string.IsNullOrEmpty(context.upgradeName))
                return false;
            if ((perWeapon && context.weaponId == 0) || (perTarget && context.targetId == 0))
                return false;

            string key = GetKey(context);
            int counter = relic.GetCounter(key) + 1;
            if (counter >= GetInterval(context, relic))
            {
                // With an interval of 3, the counter goes 1, 2, and then passes on the third event
                // and restarts from 0.
                relic.SetCounter(key, 0);
                return true;
            }

            relic.SetCounter(key, counter);
            return false;
        }
    }
}
