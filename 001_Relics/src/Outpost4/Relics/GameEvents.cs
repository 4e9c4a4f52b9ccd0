/*
 * Raise stamps the event type into the context, then runs the subscribers and then BaseRetrofit.
 * All of them share one context by reference, so a change made by a subscriber is seen by later
 * handlers.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    public static class GameEvents
    {
        public delegate void RelicEventHandler(RelicEventType type, ref RelicContext context);

        public static event RelicEventHandler OnRelicEvent;

        public static void Raise(RelicEventType type, ref RelicContext context)
        {
            context.eventType = type;
            OnRelicEvent?.Invoke(type, ref context);
            BaseRetrofit.OnEvent(type, ref context);
        }

        /// <summary>
        /// Clears subscribers at subsystem registration so handlers do not carry over between play
        /// sessions when domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            OnRelicEvent = null;
        }
    }
}
