/*
 * Holds a single enum message key in a settable property.
 */
using System;

namespace Zalnetec.ResultObjects
{
    public class ResultMessage<TMessageKey> where TMessageKey : Enum
    {
        public TMessageKey MessageKey { get; set; }
    }
}
