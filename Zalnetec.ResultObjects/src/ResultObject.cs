using System;

namespace Zalnetec.ResultObjects
{
    /// <summary>
    /// <typeparam name="TMessage">The Type of the ResultMessage.</typeparam>
    /// </summary>
    public class ResultObject<TMessage> where TMessage : Enum
    {
        /// <summary>
        /// false indicates an error 
        /// </summary>
        public bool IsSuccess { get; protected set; }

        /// <summary>
        /// Indicates the type of result message
        /// </summary>
        public TMessage? ResultMessage { get; protected set; }

        /// <summary>
        /// Optional extra payload that only the Error factory sets; null on success.
        /// </summary>
        public object ErrorData { get; protected set; }

        /// <summary>
        /// Leaves ResultMessage and ErrorData unset, so a successful result carries no message.
        /// </summary>
        public static ResultObject<TMessage> Success()
        {
            return new ResultObject<TMessage>()
            {
                IsSuccess = true,
            };
        }

        /// <summary>
        /// errorData is stored as given, may be null, and is not inspected here.
        /// </summary>
        public static ResultObject<TMessage> Error(TMessage message, object errorData = null)
        {
            return new ResultObject<TMessage>()
            {
                IsSuccess = false,
                ResultMessage = message,
                ErrorData = errorData
            };
        }
    }
}
