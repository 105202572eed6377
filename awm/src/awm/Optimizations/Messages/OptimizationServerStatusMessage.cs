/*
 * Server message carrying integer CPU, RAM and total-RAM figures. It has only a parameterless
 * constructor, so the values and Message are assigned through properties.
 */
using System;

namespace zalnetec.awm.Optimizations.Messages
{
    [Serializable]
    public class OptimizationServerStatusMessage : OptimizationServerMessage
    {
        #region Properties

        public int CPU { get; set; }

        public int RAM { get; set; }

        public int TotalRamAvailable { get; set; }

        #endregion
        #region Constructors

        public OptimizationServerStatusMessage() : base()
        {

        }
        #endregion
    }
}
