/*
 * Plain holder of two marker characters and two word arrays, with no behaviour of its own.
 */
using Zennetia.SyraLor;

namespace NativeInterop
{
    class LexiconTables
    {
        internal char LeadingMarker;
        internal char TrailingMarker;
        internal string[] TrailingWords;
        internal string[] LeadingWords;
    }
}
