/*
 * Declares database open flags, data type codes and a Cdecl callback that receives one result row
 * as raw pointers to an argument array and a column-name array.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Database
{
    /// <exclude/>
    [Flags]
    [Unobfuscated]
    enum DBOpenFlags
    {
        /// <summary>
        /// Each member is a single distinct bit, so members can be combined with |; OPEN_READWRITE
        /// | OPEN_CREATE is 0x6.
        /// </summary>
        OPEN_READONLY = 0x1,
        OPEN_READWRITE = 0x2,
        OPEN_CREATE = 0x4,
        OPEN_DELETEONCLOSE = 0x8,
        OPEN_EXCLUSIVE = 0x10,
        OPEN_MAIN_DB = 0x100,
        OPEN_TEMP_DB = 0x200,
        OPEN_TRANSIENT_DB = 0x400,
        OPEN_MAIN_JOURNAL = 0x800,
        OPEN_TEMP_JOURNAL = 0x1000,
        OPEN_SUBJOURNAL = 0x2000,
        OPEN_MASTER_JOURNAL = 0x4000,
    }

    /// <exclude/>
    [Unobfuscated]
    enum SL_DataType
    {
        /// <summary>
        /// Values are explicit, so Text is 3 even though it is declared last.
        /// </summary>
        Integer = 1,
        Float = 2,
        Blob = 4,
        Null = 5,
        Text = 3,
    }

    /// <exclude/>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [Unobfuscated]
    delegate NativeInterop.ErrorCode SL_ReturnResults(IntPtr unused, int argc, IntPtr argv, IntPtr colnames);
}
