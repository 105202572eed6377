/*
 * Sealed exception carrying a message and, through the second constructor, an optional underlying
 * cause.
 */
using System;

namespace Zalnetec.Gip;

public sealed class GipDataSetQueryException : Exception
{
    public GipDataSetQueryException(string message)
        : base(message)
    {
    }

    public GipDataSetQueryException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
