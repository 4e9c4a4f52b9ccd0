/*
 * Keeps a one-shot charge in counters on a relic instance. Charges grow as the owned count passed
 * to RecordAcquisition rises, cap at RequiredRelics, and give a damage bonus. Consume spends them
 * once, after which the relic yields no bonus and gains no more charges.
 */
using System;
using UnityEngine;

namespace Outpost4.Relics
{
    public static class InfinityGauntletRules
    {
        public const int RequiredRelics = 6;
        public const float DamagePerRelic = 0.1f;

        public static int Charges(RelicInstance relic) =>
            Mathf.Clamp(relic.GetCounter("gauntletCharges"), 0, RequiredRelics);

        public static bool Spent(RelicInstance relic) => relic.GetCounter("gauntletSpent") != 0;

        public static bool Ready(RelicInstance relic) =>
            !Spent(relic) && Charges(relic) == RequiredRelics;

        /// <summary>
        /// For example, 3 charges with a SingleValue of 0.1 give 0.3.
        /// </summary>
        public static float DamageBonus(RelicInstance relic) =>
            Spent(relic) ? 0f : Charges(relic) * relic.SingleValue;

        public static void RecordAcquisition(RelicInstance relic, int advancedOwned)
        {
            int previous = relic.GetCounter("gauntletAdvancedOwned");
            relic.SetCounter("gauntletAdvancedOwned", advancedOwned);
            // The first call only stores a baseline, so items already owned at that point grant no
            // charges.
            if (relic.GetCounter("gauntletInitialized") == 0)
            {
                relic.SetCounter("gauntletInitialized", 1);
                return;
            }
            if (Spent(relic))
                return;
            // Only increases count; a drop still becomes the new baseline but grants nothing.
            int gained = Mathf.Max(0, advancedOwned - previous);
            // The sum is taken in long so a huge gain cannot overflow before the cap.
            relic.SetCounter("gauntletCharges", (int)Math.Min(RequiredRelics, (long)Charges(relic) + gained));
        }

        public static bool Consume(RelicInstance relic)
        {
            if (!Ready(relic))
                return false;
            relic.SetCounter("gauntletSpent", 1);
            relic.SetCounter("gauntletCharges", 0);
            RelicDisplayPanel.NotifyTriggered(relic);
            return true;
        }

        /// <summary>
        /// Rounds half up: 5 living gives 3, 4 gives 2, and 0 gives 0.
        /// </summary>
        public static int VictimCount(int living) => living / 2 + living % 2;
    }
}
