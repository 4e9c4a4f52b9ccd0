/*
 * Rolls a random gate whose odds come from the relic's value, limited by a configured ceiling.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Chance")]
    public class ChanceCondition : RelicCondition
    {
        public RelicValue chance = new() { source = RelicValueSource.RelicTotal };
        public float maximumProbability = 1f;

        public float GetProbability(RelicContext context, RelicInstance relic)
        {
            // Both inputs are clamped to 0..1 and the smaller wins; for example, a value of 1.4
            // with a 0.5 ceiling gives 0.5.
            return Mathf.Min(Mathf.Clamp01(maximumProbability), Mathf.Clamp01(chance.Evaluate(context, relic)));
        }

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            float probability = GetProbability(context, relic);
            float roll = Random.value;
            // A probability of 1 passes outright, because Random.value can return 1 and the roll <
            // 1 test would then fail.
            return probability >= 1f || roll < probability;
        }
    }
}
