/*
 * Groups a hashtable of items with the UTC time this holder was created.
 */
namespace NativeInterop
{
    using System;
    using System.Collections;

    internal class TimestampedState
    {
        public Hashtable Items = new Hashtable();
        public DateTime CreatedUtc = DateTime.UtcNow;
    }
}
