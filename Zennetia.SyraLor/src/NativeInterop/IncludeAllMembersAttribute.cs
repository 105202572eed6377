/*
 * Declares a marker attribute with one settable AllMembers flag, false unless set.
 */
using System;

namespace NativeInterop
{
    internal class IncludeAllMembersAttribute : Attribute
    {
        public IncludeAllMembersAttribute()
        {
        }

        public bool AllMembers
        {
            get;
            set;
        }
    }
}
