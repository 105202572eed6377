/*
 * Server message that carries a text together with the exception behind it. The parameterless
 * constructor leaves both null.
 */
using System;

namespace zalnetec.awm.Optimizations.Messages
{
    [Serializable]
    public class ErrorMessage : OptimizationServerMessage
    {
        #region Properties

        public Exception Exception { get; set; }

        #endregion
 
        #region Constructors

        public ErrorMessage()
        {
        }

        public ErrorMessage(string message, Exception ex) : base(message)
        {
            Exception = ex;
        }
        #endregion
    }
}
