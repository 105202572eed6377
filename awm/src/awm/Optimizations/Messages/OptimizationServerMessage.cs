/*
 * Serializable base of the server message types, holding one text in Message. Subclasses add their
 * payload and pass the text through the string constructor.
 */
using System;

namespace zalnetec.awm.Optimizations.Messages
{
    [Serializable]
    public class OptimizationServerMessage
    {
        #region Constructors

        public OptimizationServerMessage()
        {
        }

        public OptimizationServerMessage(string message)
        {
            Message = message;
        }   
        #endregion
        #region Properties

        public string Message { get; set; }

        #endregion
    }
}
