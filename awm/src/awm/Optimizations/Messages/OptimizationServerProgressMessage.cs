/*
 * Server message reporting an integer progress value.
 */
using System;

namespace zalnetec.awm.Optimizations.Messages
{
    [Serializable]
    public class OptimizationServerProgressMessage : OptimizationServerMessage
    {
        public int Progress { get; set; }

        #region Constructors

        public OptimizationServerProgressMessage()
        {
        }

        /// <summary>
        /// This constructor implicitly calls the parameterless base constructor, so Message stays
        /// null.
        /// </summary>
        public OptimizationServerProgressMessage(int progress)
        {
            Progress = progress;
        }
        #endregion
    }
}
