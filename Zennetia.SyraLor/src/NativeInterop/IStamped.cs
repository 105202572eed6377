/*
 * Contract for objects that carry a DateTime timestamp which can be read and written.
 */
namespace NativeInterop
{
    using System;
    
    
    internal interface IStamped
    {
        System.DateTime Timestamp {
            get;
            set;
        }
    }
}
