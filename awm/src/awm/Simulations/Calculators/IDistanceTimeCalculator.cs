/*
 * Interface whose only method gets a Tracking and a DateTime and returns nothing.
 */
using zalnetec.awm.Transport.Trackings;
using System;

namespace zalnetec.awm.Simulations.Calculators
{
    public interface IDistanceTimeCalculator
    {
        #region public Methods

        /// <summary>
        /// Zeitstempel der Einträge erzeugen
        /// </summary>
        void CalculateTimestamps(Tracking tracking, DateTime timestamp);

        #endregion
    }
}
