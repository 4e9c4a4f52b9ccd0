/*
 * Pairs a check of the context's priority-target flag with a static helper that picks one monster
 * from a list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Priority Target")]
    public class PriorityTargetCondition : RelicCondition
    {
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.isPriorityTarget;
        }

        /// <summary>
        /// Returns the living monster with the most current life; for a null list or one with no
        /// living entries, it returns null, and on a tie the earlier entry wins.
        /// </summary>
        public static Monster SelectTarget(IList<Monster> targets)
        {
            Monster selected = null;
            if (targets == null)
                return selected;
            foreach (Monster target in targets)
            {
                // Destroyed, dead or zero-life entries are skipped.
                if (!target || target.dead || target.lifeCurrent <= 0f)
                    continue;
                if (!selected || target.lifeCurrent > selected.lifeCurrent)
                    selected = target;
            }
            return selected;
        }
    }
}
