/*
 * Server message that delivers a finished optimization's Solution.
 */
using zalnetec.awm.Optimizations.Solutions;
using System;

namespace zalnetec.awm.Optimizations.Messages
{
    [Serializable]
    public class ResultMessage : OptimizationServerMessage
    {
        #region Properties

        public Solution Result { get; set; }

        #endregion
        #region Constructors

        public ResultMessage(string message, Solution result) : base(message)
        {
            Result = result;
        }

        /// <summary>
        /// Without arguments the text is preset, and Result stays null until it is assigned.
        /// </summary>
        public ResultMessage() : base("Optimierung abgeschlossen")
        {

        }
        #endregion
    }
}
