/*
 * Exposes the native syralor R*-tree operations (create, open, insert, close, free, remove and
 * three kinds of query) as internal static methods. Every wrapper follows one path: it throws the
 * stored Settings.LoadError if one is set. Otherwise it calls the matching private delegate field,
 * passes the returned error code and message pointer to ErrorHandler.ThrowForError, and only then
 * returns. Methods taking a name pass it as a NUL-terminated UTF-8 buffer pinned for the call. A
 * tree handle is set through OpenRStarTree's ref argument, passed by value to insert and query
 * calls, and by ref to CloseRStarTree and FreeRStarTree.
 */
using System;
using System.Text;
using System.Security;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using ASRTDelegates = Zennetia.SyraLor.Internal.RStarTree;

namespace NativeInterop
{
    /// <summary>
    /// This class wraps the interop calls made to the native R*-tree functions of the syralor library.
    /// </summary>
    /// <remarks>
    /// The native functions are bound to the delegate fields below. 
    /// It will also perform the neccessary marshalling of parameters.
    /// </remarks>
    [BindNativeMethods]
    internal class RStarTreeInterop
    {

        /// <summary>
        /// Runs once before the first access to any member, so NativeMethods2.EnsureLoaded is
        /// called before any wrapper below executes.
        /// </summary>
        static RStarTreeInterop()
        {
            NativeMethods2.EnsureLoaded();
        }

        /// <summary>
        /// Each field is tied by its NativeLibrary attribute to a cdecl export of syralor, and the
        /// wrappers invoke these fields directly. The delegate types at the bottom of the class
        /// must therefore match each export's parameter order and types exactly.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_NoRSTree", 
            CallingConvention = CallingConvention.Cdecl)]
        private static FreeRStarTreeProc freeRStarTree;
        [NativeLibrary("syralor", EntryPoint = "_interop_CreateRST", 
            CallingConvention = CallingConvention.Cdecl)]
        private static CreateRStarTreeProc createRStarTree;
        [NativeLibrary("syralor", EntryPoint = "_interop_OpenRST", 
            CallingConvention = CallingConvention.Cdecl)]
        private static OpenRStarTreeProc openRStarTree;
        [NativeLibrary("syralor", EntryPoint = "_interop_InsertRecord", 
            CallingConvention = CallingConvention.Cdecl)]
        private static InsertRecordProc insertRecord;
        [NativeLibrary("syralor", EntryPoint = "_interop_CloseRST", 
            CallingConvention = CallingConvention.Cdecl)]
        private static CloseRStarTreeProc closeRStarTree;
        [NativeLibrary("syralor", EntryPoint = "_interop_RegionQuery", 
            CallingConvention = CallingConvention.Cdecl)]
        private static RegionQueryProc regionQuery;
        [NativeLibrary("syralor", EntryPoint = "_interop_AllRectQuery", 
            CallingConvention = CallingConvention.Cdecl)]
        private static AllRectQueryProc allRectQuery;
        [NativeLibrary("syralor", EntryPoint = "_interop_AllQuery", 
            CallingConvention = CallingConvention.Cdecl)]
        private static AllQueryProc allQuery;
        [NativeLibrary("syralor", EntryPoint = "_interop_RemoveRST", 
            CallingConvention = CallingConvention.Cdecl)]
        private static RemoveRStarTreeProc removeRStarTree;

        /// <summary>
        /// Frees the native tree. The handle goes by ref, so the native side receives the address
        /// of the caller's variable and may write to it. HandleProcessCorruptedStateExceptions lets
        /// the catch below observe an access violation raised inside native code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            void FreeRStarTree(ref IntPtr rStarTree)
        {
            // A recorded load failure short-circuits the call. Control falls to the final throw of
            // that same stored exception, so no native call is attempted after a failed load.
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError GBError;
                    IntPtr GBErrorMessage;
                    // The native function reports failure only through the two out parameters,
                    // since it returns nothing.
                    freeRStarTree(ref rStarTree, out GBError, out GBErrorMessage);
                    // ThrowForError receives the native code and message pointer; reaching the
                    // return means it came back without throwing.
                    ErrorHandler.ThrowForError(GBError, GBErrorMessage);
                    return;
                }
                catch (AccessViolationException avex)
                {
                    // Throws a new AccessViolationException built from the original message alone.
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            // Reached only when LoadError is set, because every path inside the if either returns
            // or throws.
            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Creates a tree identified by the given name. pagelen and unique are forwarded as C ints,
        /// and the native int result is returned unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            unsafe int CreateRStarTree(string _name, int pagelen, int unique)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0; 

                    // Appending "\0" before encoding yields a C string: for "ab" the array holds
                    // 0x61 0x62 0x00, three bytes. fixed pins the array so the pointer stays valid
                    // until the block ends. A null name concatenates to just "\0", an empty C
                    // string.
                    fixed(byte* utf8_name = Encoding.UTF8.GetBytes(_name + "\0"))
                    {
                        Zennetia.SyraLor.Internal.GBError GBError;
                        IntPtr GBErrorMessage;

                        ret = createRStarTree(utf8_name, pagelen, unique, out GBError, out GBErrorMessage);
                        ErrorHandler.ThrowForError(GBError, GBErrorMessage);
                    }

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Opens the named tree. rStarTree goes by ref so the native open can set the caller's
        /// handle variable, and read_only is forwarded as a C int flag.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            unsafe int OpenRStarTree(ref IntPtr rStarTree, string _name, int read_only)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0;
                    // Same pinned NUL-terminated UTF-8 encoding as CreateRStarTree; the pointer is
                    // valid only inside this block.
                    fixed(byte* utf8_name = Encoding.UTF8.GetBytes(_name + "\0"))
                    {
                        Zennetia.SyraLor.Internal.GBError GBError;
                        IntPtr GBErrorMessage;

                        ret = openRStarTree(ref rStarTree, utf8_name, read_only, out GBError, out GBErrorMessage);
                        ErrorHandler.ThrowForError(GBError, GBErrorMessage);
                    }

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Adds one record to an open tree, passed by value as rstree. bounds and data go by ref as
        /// pointers to the caller's structs, which the native signature names typinterval and
        /// typinfo. inserted goes by ref so the native side can set it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            int InsertRecord(IntPtr rstree, 
                ref ASRTDelegates.typrect bounds, ref ASRTDelegates.typinfo data, ref int inserted)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0;
                    Zennetia.SyraLor.Internal.GBError GBError;
                    IntPtr GBErrorMessage;

                    ret = insertRecord(rstree, ref bounds, ref data, ref inserted, out GBError, out GBErrorMessage);
                    ErrorHandler.ThrowForError(GBError, GBErrorMessage);

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Closes the tree behind handle. handle goes by ref so the native side can update the
        /// caller's variable, and the native int result is returned.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            int CloseRStarTree(ref IntPtr handle)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0;
                    Zennetia.SyraLor.Internal.GBError GBError;
                    IntPtr GBErrorMessage;

                    ret = closeRStarTree(ref handle, out GBError, out GBErrorMessage);
                    ErrorHandler.ThrowForError(GBError, GBErrorMessage);

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Runs a region query. Both rectangles go by ref, and the three callbacks are marshalled
        /// to native function pointers that stay valid while this call runs. pointer and
        /// cancelHandle are forwarded untouched, as a void * and a const int * respectively.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            int RegionQuery(IntPtr rst, ref ASRTDelegates.typrect queryrect1, ref ASRTDelegates.typrect queryrect2, 
                ASRTDelegates.DirQueryProc DirQuery, ASRTDelegates.DataQueryProc DatQuery, ASRTDelegates.QueryManageProc Manage, 
                IntPtr pointer, IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0;
                    Zennetia.SyraLor.Internal.GBError GBError;
                    IntPtr GBErrorMessage;

                    // The argument order here must match RegionQueryProc and the native export,
                    // with the two error outputs last.
                    ret = regionQuery(rst, ref queryrect1, ref queryrect2, DirQuery, DatQuery, Manage, 
                        pointer, cancelHandle, out GBError, out GBErrorMessage);
                    ErrorHandler.ThrowForError(GBError, GBErrorMessage);

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Runs a query over the whole tree. ManageProc is marshalled as a native callback and buf
        /// is handed through as an opaque void *.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            int AllRectQuery(IntPtr rstree, ASRTDelegates.RectQueryManageProc ManageProc, IntPtr buf)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0;
                    Zennetia.SyraLor.Internal.GBError GBError;
                    IntPtr GBErrorMessage;

                    ret = allRectQuery(rstree, ManageProc, buf, out GBError, out GBErrorMessage);
                    ErrorHandler.ThrowForError(GBError, GBErrorMessage);

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Same shape as AllRectQuery, but with a QueryManageProc callback bound to the
        /// _interop_AllQuery export.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            int AllQuery(IntPtr rstree, ASRTDelegates.QueryManageProc ManageProc, IntPtr buf)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0;
                    Zennetia.SyraLor.Internal.GBError GBError;
                    IntPtr GBErrorMessage;

                    ret = allQuery(rstree, ManageProc, buf, out GBError, out GBErrorMessage);
                    ErrorHandler.ThrowForError(GBError, GBErrorMessage);

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }
        /// <summary>
        /// Removes a tree by name without needing a handle; the name is pinned as NUL-terminated
        /// UTF-8 as in CreateRStarTree.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static 
            unsafe int RemoveRStarTree(string _name)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int ret = 0;

                    fixed(byte* utf8_name = Encoding.UTF8.GetBytes(_name + "\0"))
                    {
                        Zennetia.SyraLor.Internal.GBError GBError;
                        IntPtr GBErrorMessage;

                        ret = removeRStarTree(utf8_name, out GBError, out GBErrorMessage);
                        ErrorHandler.ThrowForError(GBError, GBErrorMessage);
                    }

                    return ret;
                }
                catch (AccessViolationException avex)
                {
                    throw new AccessViolationException(avex.Message);
                }
                finally
                {
                }
            }

            throw Zennetia.SyraLor.Settings.LoadError;
        }

        /// <summary>
        /// TypeName records the C type of each native argument. Every signature ends with the out
        /// error code and out message pointer that the wrappers pass to ThrowForError.
        /// </summary>
        private delegate int InsertRecordProc([TypeName("RSTREE")] IntPtr rstree, 
            [TypeName("typinterval")] ref ASRTDelegates.typrect bounds, 
            [TypeName("typinfo")] ref ASRTDelegates.typinfo data, 
            [TypeName("boolean")] ref int inserted, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate int CreateRStarTreeProc([TypeName("char *")] byte* _name, int pagelen, 
            [TypeName("int")] int unique, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int AllRectQueryProc([TypeName("RSTREE")] IntPtr rst, 
            [TypeName("RectQueryManageProc")] ASRTDelegates.RectQueryManageProc ManageProc, 
            [TypeName("void *")] IntPtr buf, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate int RemoveRStarTreeProc([TypeName("char *")] byte* _name, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int AllQueryProc([TypeName("RSTREE")] IntPtr rstree, 
            [TypeName("QueryManageProc")] ASRTDelegates.QueryManageProc ManageProc, 
            [TypeName("void *")] IntPtr buf, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int RegionQueryProc([TypeName("RSTREE")] IntPtr rst, 
            [TypeName("typinterval")] ref ASRTDelegates.typrect queryrect1, 
            [TypeName("typinterval")] ref ASRTDelegates.typrect queryrect2, 
            [TypeName("DirQueryProc")] ASRTDelegates.DirQueryProc DirQuery, 
            [TypeName("DataQueryProc")] ASRTDelegates.DataQueryProc DatQuery, 
            [TypeName("QueryManageProc")] ASRTDelegates.QueryManageProc Manage, 
            [TypeName("void *")] IntPtr pointer, 
            [TypeName("const int *")] IntPtr cancelHandle, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The only native signature returning void, which is why FreeRStarTree has no result to
        /// return.
        /// </summary>
        private delegate void FreeRStarTreeProc([TypeName("RSTREE")] ref IntPtr rStarTree, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate int OpenRStarTreeProc([TypeName("RSTREE")] ref IntPtr rStarTree, 
            [TypeName("char *")] byte* _name, 
            [TypeName("int")] int read_only, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int CloseRStarTreeProc([TypeName("RSTREE")] ref IntPtr handle, 
            out Zennetia.SyraLor.Internal.GBError delegateError, out IntPtr delegateErrorMessage);
    }

}
