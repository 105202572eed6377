/*
 * Plain exception type with a no-argument constructor and a message-only one, adding no fields of
 * its own.
 */
using System;

namespace NativeInterop
{
    internal class SyraLorException : Exception
    {
        internal SyraLorException()
        {
        }

        internal SyraLorException(string message) : base(message)
        {
        }
    }
}
