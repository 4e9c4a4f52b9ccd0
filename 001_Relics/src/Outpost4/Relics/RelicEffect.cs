using UnityEngine;

namespace Outpost4.Relics
{
    /// <summary>An executable relic behavior operating over one reusable mutable context.</summary>
    public abstract class RelicEffect : ScriptableObject
    {
        /// <summary>
        /// Effects change the shared context in place; later effects see earlier changes.
        /// </summary>
        public abstract void Execute(ref RelicContext context, RelicInstance relic);
    }
}
