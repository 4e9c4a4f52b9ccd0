/*
 * Base asset for relic gates; each subclass answers Check for an event context and a relic
 * instance.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    public abstract class RelicCondition : ScriptableObject
    {
        public abstract bool Check(RelicContext context, RelicInstance relic);
    }
}
