/*
 * Server message for a successful login; the constructor presets its message text.
 */
using System;

namespace zalnetec.awm.Optimizations.Messages
{
    [Serializable]
    public class LoginSuccessfulMessage : OptimizationServerMessage
    {
        #region Constructors

        public LoginSuccessfulMessage() : base("Login erfolgreich")
        {
        }
        #endregion
    }
}
