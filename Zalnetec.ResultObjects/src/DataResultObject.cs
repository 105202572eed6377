/*
 * Data-carrying variant of ResultObject: Success stores a typed payload, while Error records the
 * message key and untyped error data and leaves Data at its default.
 */
using System;

namespace Zalnetec.ResultObjects
{
    public class DataResultObject<TMessage, TData> : ResultObject<TMessage> where TMessage : Enum
    {
        public TData Data { get; protected set; }

        /// <summary>
        /// Hides the base Success so that calls through this type return the data-carrying
        /// subclass; Data defaults to default(TData) when no argument is passed.
        /// </summary>
        public new static DataResultObject<TMessage, TData> Success(TData data = default)
        {
            return new DataResultObject<TMessage, TData>()
            { 
                IsSuccess = true,
                Data = data
            };
        }

        public new static DataResultObject<TMessage, TData> Error(TMessage message, object errorData = null)
        {
            return new DataResultObject<TMessage, TData>()
            { 
                IsSuccess = false,
                ErrorData = errorData,
                ResultMessage = message
            };
        }
    }
}
