/*
 * Exposes a native library's repository, B-tree, file-reader, routing and intersection entry
 * points as internal static methods that pass raw IntPtr handles in and out. Each entry point sits
 * in a private static delegate field tagged with NativeLibrary. A matching wrapper method first
 * rethrows Settings.LoadError, then invokes the field and hands the native error code and message
 * pointer to ErrorHandler.ThrowForError before it returns anything. String arguments are encoded
 * as NUL-terminated UTF-8 and pinned only for the length of one call, and access violations are
 * rethrown as new managed exceptions. The static constructor runs NativeMethods2.EnsureLoaded
 * before any wrapper can execute.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
    /// <summary>
    /// The class holds no instance state and keeps no record of which handles are live. Any pairing
    /// of open and free calls, such as OpenDiskBTree with CloseDiskBTree or QueryIntersections with
    /// FreeIntersections, is therefore left entirely to callers and to native code.
    /// </summary>
    [BindNativeMethods]
    internal class RepositoryNative
    {
        #region Delegates

        /// <summary>
        /// Every delegate ends with an out GBError and an out IntPtr message, and each wrapper
        /// hands both to ErrorHandler.ThrowForError right after the call. The TypeName strings read
        /// as native C types, such as IRepository* or BTree*, and show which kind of handle each
        /// IntPtr parameter is meant to carry.
        /// </summary>
        private delegate int IsMultiDelegate([TypeName("IRepository*")] IntPtr repos,
                                             out GBError delegateError,
                                             out IntPtr delegateErrorMessage);

        /// <summary>
        /// Besides the two error outputs this delegate takes no arguments, as do
        /// GetThreadCurrentDelegate, GetThreadCurrentOrNullDelegate, ConstructRepositoryDelegate
        /// and CreateUserRepositoryDelegate. Whatever these return depends only on state held on
        /// the native side.
        /// </summary>
        private delegate IntPtr GetDefaultDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The file name is declared as byte* rather than string, so no marshaler conversion takes
        /// place. The wrapper fixes both the encoding (UTF-8) and the terminating zero byte, and
        /// these do not depend on platform defaults.
        /// </summary>
        private unsafe delegate int HasFileDelegate([TypeName("IRepository*")] IntPtr repos,
                                                    byte* _filename,
                                                    out GBError delegateError,
                                                    out IntPtr delegateErrorMessage);

        private delegate IntPtr CreateUserRepositoryDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The hash arrives as a plain native int. Nothing on the managed side derives it or caches
        /// it.
        /// </summary>
        private delegate int GetDatasetHashCodeDelegate([TypeName("IRepository*")] IntPtr repos,
                                                        out GBError delegateError,
                                                        out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes two handles of the same declared kind, the container and the sub-repository, in
        /// that order. AddRepositoryDelegate has the identical shape, so swapping the arguments
        /// would still compile.
        /// </summary>
        private delegate void RemoveRepositoryDelegate([TypeName("IRepository*")] IntPtr repos,
                                                       [TypeName("IRepository*")] IntPtr sub,
                                                       out GBError delegateError,
                                                       out IntPtr delegateErrorMessage);

        private unsafe delegate int FileExistsDelegate([TypeName("IRepository*")] IntPtr repos,
                                                       byte* _filename,
                                                       out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The callback carries UnmanagedType.FunctionPtr, which is the layout used when a managed
        /// delegate is passed as a native function pointer. SetNearestQueryDelegate annotates its
        /// callback the same way.
        /// </summary>
        private delegate void SetRectangleQueryDelegate([TypeName("UserRepository*")] IntPtr repos,
                                                        [MarshalSpec(UnmanagedType.FunctionPtr)] TableQueryCallback del,
                                                        out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The handler has no marshaling annotation. By default, delegate parameters in platform
        /// invoke are passed as function pointers, so it reaches native code in the same form as
        /// the annotated callbacks.
        /// </summary>
        private delegate void QueryDiskBTreeDelegate([TypeName("BTree*")] IntPtr native, [TypeName("uint64")] ulong key,
                                                     LocalRepository.BTreeResultHandler handler, out GBError delegateError,
                                                     out IntPtr delegateErrorMessage);

        /// <summary>
        /// Country id in, int out. Here the country is a plain int, while
        /// InitRoutingManifestDelegate takes the Country type.
        /// </summary>
        private delegate int GetCountryByIdDelegate([TypeName("IRepository*")] IntPtr repos,
                                                    int countryId,
                                                    out GBError delegateError,
                                                    out IntPtr delegateErrorMessage);

        private unsafe delegate IntPtr LoadFolderDelegate(byte* _path, out GBError delegateError,
                                                          out IntPtr delegateErrorMessage);

        private delegate void SetDefaultDelegate([TypeName("IRepository*")] IntPtr native, out GBError delegateError,
                                                 out IntPtr delegateErrorMessage);

        /// <summary>
        /// Returns a raw pointer chosen by the int flag. The delegate signature gives no length or
        /// element type, so the caller must know how to read it.
        /// </summary>
        private delegate IntPtr GetFullFlagsDelegate([TypeName("IRepository*")] IntPtr repos, int flag,
                                                     out GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate void QueryBTreeDelegate([TypeName("IRepository*")] IntPtr native, byte* _filename,
                                                        [TypeName("uint64")] ulong key,
                                                        LocalRepository.BTreeResultHandler handler,
                                                        out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void FreeFileReaderDelegate([TypeName("IRepository*")] IntPtr repos,
                                                     [TypeName("GBFS_FILE")] IntPtr file,
                                                     out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// A bool parameter with no marshaling attribute is passed by default as a 4-byte Win32
        /// BOOL, not as a 1-byte C bool, and the native side has to expect that width. The same
        /// applies to loadedBefore here, to isNlc and to hasBoundingBoxes.
        /// </summary>
        private unsafe delegate void InitRoutingManifestDelegate([TypeName("Repository*")] IntPtr repository, Country country,
                                                                 void* _manifest, bool loadedBefore, out GBError delegateError,
                                                                 out IntPtr delegateErrorMessage);

        /// <summary>
        /// The annotation asks for an array of char* pointers, one NUL-terminated narrow string per
        /// element. Unlike the byte* parameters elsewhere, the text encoding is left to that
        /// marshaling and is not fixed to UTF-8. The array length is not sent, which is why
        /// nbFilenames exists as a separate argument.
        /// </summary>
        private delegate IntPtr OpenDesktopRepositoryDelegate([TypeName("const char **")] [MarshalSpec(
            UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] filenames, int nbFilenames, uint nbRetry, uint retryInterval,
                                                              out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// data is a caller-supplied address typed as BTreeUlongKeyValue*. len comes back through
        /// an out int, which the native side writes.
        /// </summary>
        private unsafe delegate void GetAllKeysAndPagesDelegate([TypeName("IRepository*")] IntPtr native,
                                                                byte* _filename,
                                                                [TypeName("BTreeUlongKeyValue*")] IntPtr data, out int len,
                                                                out GBError delegateError,
                                                                out IntPtr delegateErrorMessage);

        private delegate void ReleaseDelegate([TypeName("IRepository*")] IntPtr repos, out GBError delegateError,
                                              out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes two coordinate pairs and no repository handle. The two trailing addresses are
        /// typed uint64** and uint64*, so the native side writes through them and does not receive
        /// values.
        /// </summary>
        private delegate void QueryIntersectionsDelegate(double lat1, double lon1, double lat2, double lon2,
                                                         [TypeName("uint64**")] IntPtr allocatedIntersections,
                                                         [TypeName("uint64*")] IntPtr qty,
                                                         out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void AddRepositoryDelegate([TypeName("IRepository*")] IntPtr repos,
                                                    [TypeName("IRepository*")] IntPtr sub,
                                                    out GBError delegateError,
                                                    out IntPtr delegateErrorMessage);

        private delegate void SetThreadCurrentDelegate([TypeName("IRepository*")] IntPtr repos, out GBError delegateError,
                                                       out IntPtr delegateErrorMessage);

        private delegate IntPtr GetThreadCurrentDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int GetRepositoryCountDelegate([TypeName("IRepository*")] IntPtr repos,
                                                        out GBError delegateError,
                                                        out IntPtr delegateErrorMessage);

        private delegate IntPtr ConstructRepositoryDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void AddRefDelegate([TypeName("IRepository*")] IntPtr repos, out GBError delegateError,
                                             out IntPtr delegateErrorMessage);

        private delegate IntPtr GetRepositoryDelegate([TypeName("IRepository*")] IntPtr repos,
                                                      int index,
                                                      out GBError delegateError,
                                                      out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes the same uint64** kind of address that QueryIntersectionsDelegate receives for
        /// allocatedIntersections.
        /// </summary>
        private delegate void FreeIntersectionsDelegate([TypeName("uint64**")] IntPtr allocatedIntersections, out GBError delegateError,
                                                        out IntPtr delegateErrorMessage);

        private delegate void RegisterRoutingProfileDelegate([TypeName("Repository*")] IntPtr repo,
                                                             [TypeName("RoutingProfile*")] IntPtr profile, int country,
                                                             out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int GetRouteFlagCountDelegate([TypeName("IRepository*")] IntPtr repos,
                                                       out GBError delegateError,
                                                       out IntPtr delegateErrorMessage);

        private delegate void SetHasBoundingBoxesDelegate([TypeName("Repository*")] IntPtr repos, bool hasBoundingBoxes,
                                                          out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void SetNearestQueryDelegate([TypeName("UserRepository*")] IntPtr repos,
                                                      [MarshalSpec(UnmanagedType.FunctionPtr)] NearestCallback del,
                                                      out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate void CloseDiskBTreeDelegate([TypeName("BTree*")] IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr GetFilenameDelegate([TypeName("IRepository*")] IntPtr repos, out GBError delegateError,
                                                    out IntPtr delegateErrorMessage);

        /// <summary>
        /// Combines a pinned UTF-8 index string with two ints and a BOOL-marshaled flag. All of
        /// them pass through without managed checks.
        /// </summary>
        private unsafe delegate void RegisterFixedBoxNetworkBuilderDelegate([TypeName("Repository*")] IntPtr repos,
                                                                            byte* _index,
                                                                            int radius,
                                                                            int routeClass, bool isNlc,
                                                                            out GBError delegateError,
                                                                            out IntPtr delegateErrorMessage);

        private delegate IntPtr FindRepositoryDelegate(int id, out GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate IntPtr OpenDiskBTreeDelegate(byte* _file, out GBError delegateError,
                                                             out IntPtr delegateErrorMessage);

        private delegate IntPtr GetThreadCurrentOrNullDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

        private unsafe delegate IntPtr GetFileReaderDelegate([TypeName("IRepository*")] IntPtr repos,
                                                             byte* _filename,
                                                             out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The id comes back as uint, but FindRepositoryDelegate takes an int. An id above
        /// int.MaxValue, such as 3000000000, becomes -1294967296 under an unchecked cast.
        /// </summary>
        private delegate uint GetRepositoryIdDelegate([TypeName("IRepository*")] IntPtr repos, out GBError delegateError,
                                                      out IntPtr delegateErrorMessage);

        private delegate int GetRefDelegate([TypeName("IRepository*")] IntPtr repos, out GBError delegateError,
                                            out IntPtr delegateErrorMessage);

        /// <summary>
        /// The link id is a uint32. lat and lon are written by native code through out doubles, so
        /// the wrapper returns three values: the int result and the two coordinates.
        /// </summary>
        private delegate int FillLinkLocationFromIdDelegate([TypeName("uint32")] uint linkId, out double lat, out double lon,
                                                            out GBError delegateError,
                                                            out IntPtr delegateErrorMessage);

        #endregion Delegates

        /// <summary>
        /// A static constructor runs once, before the first access to any static member. The load
        /// step therefore precedes every delegate invocation below. If EnsureLoaded throws, the
        /// type fails to initialize and every later use of the class throws
        /// TypeInitializationException.
        /// </summary>
        static RepositoryNative()
        {
            NativeMethods2.EnsureLoaded();
        }

        /// <summary>
        /// The attribute names the library, the exported symbol and the Cdecl convention for this
        /// field. Cdecl means the caller clears the arguments from the stack, which matters here
        /// because the signature mixes arrays, ints and out pointers.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_ReposGetRepositoryDesktop", CallingConvention = CallingConvention.Cdecl)]
        private static OpenDesktopRepositoryDelegate ReposGetRepositoryDesktopPrototype;

        /// <summary>
        /// On .NET Framework this attribute lets the catch block below receive an access violation
        /// raised inside native code. Without it, such corrupted-state exceptions bypass ordinary
        /// catch blocks. On .NET Core and later the attribute has no effect.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr OpenDesktopRepository(string[] filenames, int nbFilenames, uint nbRetry, uint retryInterval)
        {
            // A failure recorded while loading is thrown again on every call, so no native entry
            // point runs once loading has failed. The same exception object is rethrown each time,
            // and its stack trace is reset each time.
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // filenames and nbFilenames are forwarded exactly as given. nbFilenames is not
                // taken from filenames.Length, so the caller must keep the two consistent. nbRetry
                // and retryInterval pass through unchanged as unsigned ints.
                method = ReposGetRepositoryDesktopPrototype(filenames, nbFilenames, nbRetry, retryInterval, out delErr, out delErrMsg);
                // ThrowForError runs before the return. If it throws, the caller never receives
                // the handle that the native call produced.
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                // The replacement exception carries only the original message, without the native
                // stack trace, inner exception or data. Because it is thrown from managed code, it
                // is an ordinary exception that callers without the corrupted-state attribute can
                // catch.
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposGetId", CallingConvention = CallingConvention.Cdecl)]
        private static GetRepositoryIdDelegate ReposGetIdPrototype;

        /// <summary>
        /// Same wrapper pattern as OpenDesktopRepository: check the load error, call the native
        /// function, check the error outputs, then return.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static uint GetRepositoryId(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                uint method;
                GBError delErr;
                IntPtr delErrMsg;
                // The repository handle is forwarded without a zero check. A bad handle can only
                // surface as a native error code or as an access violation.
                method = ReposGetIdPrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                // The unsigned id is returned unchanged. Callers passing it on to FindRepository
                // need to convert it to int themselves.
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposGetNumRouteFlags", CallingConvention = CallingConvention.Cdecl)]
        private static GetRouteFlagCountDelegate ReposGetNumRouteFlagsPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static int GetRouteFlagCount(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method;
                GBError delErr;
                IntPtr delErrMsg;
                // The count is returned exactly as native code produced it. Nothing here restricts
                // it to non-negative values.
                method = ReposGetNumRouteFlagsPrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposGetFullFlags", CallingConvention = CallingConvention.Cdecl)]
        private static GetFullFlagsDelegate ReposGetFullFlagsPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetFullFlags(IntPtr repos, int flag)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // flag is forwarded without validation. The returned pointer is handed back as-is,
                // and no data is copied out of it here.
                method = ReposGetFullFlagsPrototype(repos, flag, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposGetCountryById", CallingConvention = CallingConvention.Cdecl)]
        private static GetCountryByIdDelegate ReposGetCountryByIdPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static int GetCountryById(IntPtr repos, int countryId)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method;
                GBError delErr;
                IntPtr delErrMsg;
                // Maps one int to another entirely in native code. An unknown id can only be
                // reported through delErr or through the returned value itself.
                method = ReposGetCountryByIdPrototype(repos, countryId, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposFindRepository", CallingConvention = CallingConvention.Cdecl)]
        private static FindRepositoryDelegate ReposFindRepositoryPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr FindRepository(int id)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // The lookup uses only the id, with no repository handle. Whatever pointer comes
                // back, including IntPtr.Zero, reaches the caller without a null check.
                method = ReposFindRepositoryPrototype(id, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposGetFilename", CallingConvention = CallingConvention.Cdecl)]
        private static GetFilenameDelegate ReposGetFilenamePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetFilename(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // The file name comes back as a raw IntPtr. No conversion to a managed string
                // takes place, and nothing here frees the memory it points to.
                method = ReposGetFilenamePrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposGetDatasetHashCode", CallingConvention = CallingConvention.Cdecl)]
        private static GetDatasetHashCodeDelegate IReposGetDatasetHashCodePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static int GetDatasetHashCode(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method;
                GBError delErr;
                IntPtr delErrMsg;
                // The int hash is returned unchanged and is not mixed with any managed hash.
                method = IReposGetDatasetHashCodePrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposSetThreadCurrent", CallingConvention = CallingConvention.Cdecl)]
        private static SetThreadCurrentDelegate IReposSetThreadCurrentPrototype;

        /// <summary>
        /// Takes a handle and returns nothing. delErr and its message are the only signals of
        /// failure.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetThreadCurrent(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // The value set here is what GetThreadCurrent and GetThreadCurrentOrNull are named
                // to read back. The managed code keeps no copy of the handle.
                IReposSetThreadCurrentPrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposGetThreadCurrent", CallingConvention = CallingConvention.Cdecl)]
        private static GetThreadCurrentDelegate IReposGetThreadCurrentPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetThreadCurrent()
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // The managed path matches GetThreadCurrentOrNull except for the entry point. What
                // comes back when nothing has been set is decided in native code.
                method = IReposGetThreadCurrentPrototype(out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposGetThreadCurrentOrNull", CallingConvention = CallingConvention.Cdecl)]
        private static GetThreadCurrentOrNullDelegate IReposGetThreadCurrentOrNullPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetThreadCurrentOrNull()
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // Same call shape as GetThreadCurrent. A zero return is passed through and not
                // converted into an exception.
                method = IReposGetThreadCurrentOrNullPrototype(out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposIsMulti", CallingConvention = CallingConvention.Cdecl)]
        private static IsMultiDelegate IReposIsMultiPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static int IsMulti(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method;
                GBError delErr;
                IntPtr delErrMsg;
                // The answer stays an int and is not converted to bool, so the caller decides how
                // to interpret nonzero values.
                method = IReposIsMultiPrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_MReposGetRepositoryCount", CallingConvention = CallingConvention.Cdecl)]
        private static GetRepositoryCountDelegate MReposGetRepositoryCountPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static int GetRepositoryCount(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method;
                GBError delErr;
                IntPtr delErrMsg;
                // Count of sub-repositories as reported natively. GetRepository's index argument
                // is forwarded with no comparison against it.
                method = MReposGetRepositoryCountPrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_MReposGetRepository", CallingConvention = CallingConvention.Cdecl)]
        private static GetRepositoryDelegate MReposGetRepositoryPrototype;

        /// <summary>
        /// index is passed through unchecked. Range handling against GetRepositoryCount is left to
        /// the native side.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetRepository(IntPtr repos, int index)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // The handle returned for the index is forwarded as-is. The caller receives it
                // directly, and no AddRef call is made for it here.
                method = MReposGetRepositoryPrototype(repos, index, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposHasFile", CallingConvention = CallingConvention.Cdecl)]
        private static HasFileDelegate ReposHasFilePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe int HasFile(IntPtr repos, string _filename)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method;
                // The string is UTF-8 encoded with a terminating zero byte appended, and then
                // pinned. For example, "ab.dat" becomes 7 bytes, 6 characters plus the terminator,
                // while "é" becomes 3 bytes because é takes two bytes in UTF-8. A null string
                // concatenated with the terminator yields "\0", so native code receives an empty
                // string.
                fixed (byte* pfilename = UnicodeEncoding.UTF8.GetBytes(_filename + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    // pfilename is valid only inside the fixed block. The native side must not
                    // keep the pointer after this call returns, because the array may be moved or
                    // collected afterwards.
                    method = ReposHasFilePrototype(repos, pfilename, out delErr, out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
                // The result was captured inside the fixed block and is returned after the buffer
                // is unpinned. The return does not depend on the buffer.
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_MReposConstruct", CallingConvention = CallingConvention.Cdecl)]
        private static ConstructRepositoryDelegate MReposConstructPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr ConstructRepository()
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // Produces a new native container. The pointer is returned raw and is not wrapped
                // in any managed owner that would release it.
                method = MReposConstructPrototype(out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_MReposAddRepository", CallingConvention = CallingConvention.Cdecl)]
        private static AddRepositoryDelegate MReposAddRepositoryPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void AddRepository(IntPtr repos, IntPtr sub)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // Both handles are forwarded unchanged. The wrapper neither calls AddRef on sub
                // before adding it nor Release after, so any counting happens only natively or in
                // the caller.
                MReposAddRepositoryPrototype(repos, sub, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_MReposRemoveRepository", CallingConvention = CallingConvention.Cdecl)]
        private static RemoveRepositoryDelegate MReposRemoveRepositoryPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void RemoveRepository(IntPtr repos, IntPtr sub)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // Mirrors AddRepository with the same argument order. Removing a sub that was
                // never added can only be reported through delErr.
                MReposRemoveRepositoryPrototype(repos, sub, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposAddRef", CallingConvention = CallingConvention.Cdecl)]
        private static AddRefDelegate IReposAddRefPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void AddRef(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // AddRef, GetRef and Release forward straight to native code. No reference
                // counting happens on the managed side.
                IReposAddRefPrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposGetRef", CallingConvention = CallingConvention.Cdecl)]
        private static GetRefDelegate IReposGetRefPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static int GetRef(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method;
                GBError delErr;
                IntPtr delErrMsg;
                // The count is read natively and returned as an int, and nothing is cached. A
                // value read this way can change as soon as another AddRef or Release runs.
                method = IReposGetRefPrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposRelease", CallingConvention = CallingConvention.Cdecl)]
        private static ReleaseDelegate IReposReleasePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void Release(IntPtr repos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // Once this returns, the handle may no longer be valid. Nothing on the managed
                // side marks it as released or prevents a later call from using it.
                IReposReleasePrototype(repos, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_MReposLoadFolder", CallingConvention = CallingConvention.Cdecl)]
        private static LoadFolderDelegate MReposLoadFolderPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe IntPtr LoadFolder(string _path)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                // The folder path is UTF-8 encoded with a terminator and pinned, the same way file
                // names are. The pointer is not valid after the block ends.
                fixed (byte* ppath = UnicodeEncoding.UTF8.GetBytes(_path + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    // The new handle comes from the path alone, with no existing repository passed
                    // in.
                    method = MReposLoadFolderPrototype(ppath, out delErr, out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposQueryBTree", CallingConvention = CallingConvention.Cdecl)]
        private static QueryBTreeDelegate IReposQueryBTreePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void QueryBTree(IntPtr native, string _filename, ulong key,
                                               LocalRepository.BTreeResultHandler handler)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                // Both the file name and the key go to the native query. The key is a full 64-bit
                // unsigned value and is passed without narrowing.
                fixed (byte* pfilename = UnicodeEncoding.UTF8.GetBytes(_filename + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    // The handler is marshaled to a function pointer for the duration of this
                    // call. Any invocation of it from native code must happen before this call
                    // returns, because the wrapper keeps no reference to it afterwards.
                    IReposQueryBTreePrototype(native, pfilename, key, handler, out delErr, out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposBTreeGetAllKeysAndPagesUlongKey", CallingConvention = CallingConvention.Cdecl)]
        private static GetAllKeysAndPagesDelegate IReposBTreeGetAllKeysAndPagesUlongKeyPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void GetAllKeysAndPages(IntPtr native, string _filename,
                                                       IntPtr data, out int len)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                // Only the file name is pinned. data is an address the caller already owns, and
                // nothing here allocates or sizes it.
                fixed (byte* pfilename = UnicodeEncoding.UTF8.GetBytes(_filename + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    // len is assigned through the out parameter by the native call. Because it is
                    // passed by reference, the caller's variable already holds the native value
                    // even if ThrowForError then throws.
                    IReposBTreeGetAllKeysAndPagesUlongKeyPrototype(native, pfilename, data, out len, out delErr, out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposSetDefault", CallingConvention = CallingConvention.Cdecl)]
        private static SetDefaultDelegate IReposSetDefaultPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void SetDefault(IntPtr native)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // The default handle is handed to native code. This wrapper keeps no managed
                // reference to it and calls no AddRef.
                IReposSetDefaultPrototype(native, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_IReposGetDefault", CallingConvention = CallingConvention.Cdecl)]
        private static GetDefaultDelegate IReposGetDefaultPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GetDefault()
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // Reads back what SetDefault stored on the native side. An unset default is not
                // turned into an exception here.
                method = IReposGetDefaultPrototype(out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_OpenDiskBTree", CallingConvention = CallingConvention.Cdecl)]
        private static OpenDiskBTreeDelegate OpenDiskBTreePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe IntPtr OpenDiskBTree(string _file)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                // The disk file path is UTF-8 encoded and pinned. The returned handle is typed
                // BTree* in the delegates that accept it later.
                fixed (byte* pfile = UnicodeEncoding.UTF8.GetBytes(_file + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    method = OpenDiskBTreePrototype(pfile, out delErr, out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_QueryDiskBTree", CallingConvention = CallingConvention.Cdecl)]
        private static QueryDiskBTreeDelegate QueryDiskBTreePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void QueryDiskBTree(IntPtr native, ulong key, LocalRepository.BTreeResultHandler handler)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // Query by a 64-bit key against a handle from OpenDiskBTree. Unlike QueryBTree,
                // there is no file name, because the handle already identifies the tree.
                QueryDiskBTreePrototype(native, key, handler, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_CloseDiskBTree", CallingConvention = CallingConvention.Cdecl)]
        private static CloseDiskBTreeDelegate CloseDiskBTreePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void CloseDiskBTree(IntPtr native)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // After this call the handle should not be passed to QueryDiskBTree again. Nothing
                // on the managed side records that it has been closed.
                CloseDiskBTreePrototype(native, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposGetFileReader", CallingConvention = CallingConvention.Cdecl)]
        private static GetFileReaderDelegate ReposGetFileReaderPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe IntPtr GetFileReader(IntPtr repos, // IRepository* reposItem
                                                    string _filename)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                fixed (byte* pfilename = UnicodeEncoding.UTF8.GetBytes(_filename + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    // The reader handle is returned as a plain IntPtr. FreeFileReader takes a
                    // handle of the GBFS_FILE kind together with the same repository handle.
                    method = ReposGetFileReaderPrototype(repos, pfilename, out delErr, out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposFreeFileReader", CallingConvention = CallingConvention.Cdecl)]
        private static FreeFileReaderDelegate ReposFreeFileReaderPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void FreeFileReader(IntPtr repos, // IRepository* reposItem
                                            IntPtr file
            )
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // Both the repository and the file handle are forwarded unchanged. Nothing here
                // checks that the file handle came from the same repository.
                ReposFreeFileReaderPrototype(repos, file, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposFileExists", CallingConvention = CallingConvention.Cdecl)]
        private static FileExistsDelegate ReposFileExistsPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe int FileExists(IntPtr repos, // IRepository* reposItem
                                              string _filename)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                int method = 0;
                fixed (byte* pfilename = UnicodeEncoding.UTF8.GetBytes(_filename + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    // Same call shape as HasFile. The int result is returned unchanged, and its
                    // meaning is decided natively.
                    method = ReposFileExistsPrototype(repos, pfilename, out delErr, out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_ReposRegisterRoutingProfile", CallingConvention = CallingConvention.Cdecl)]
        private static RegisterRoutingProfileDelegate ReposRegisterRoutingProfilePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void RegisterRoutingProfile(IntPtr repo, IntPtr profile, int country)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // The country is passed here as a plain int, while InitRoutingManifest takes the
                // Country type. Callers converting between the two must match the native
                // numbering.
                ReposRegisterRoutingProfilePrototype(repo, profile, country, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_UserRepository_Create", CallingConvention = CallingConvention.Cdecl)]
        private static CreateUserRepositoryDelegate UserRepository_CreatePrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateUserRepository()
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                IntPtr method;
                GBError delErr;
                IntPtr delErrMsg;
                // Produces a native handle typed UserRepository* in the delegates that take it.
                // SetRectangleQuery and SetNearestQuery install callbacks on such a handle.
                method = UserRepository_CreatePrototype(out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_UserRepository_SetRectangleQuery", CallingConvention = CallingConvention.Cdecl)]
        private static SetRectangleQueryDelegate UserRepository_SetRectangleQueryPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void SetRectangleQuery(IntPtr repos, TableQueryCallback del)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // The delegate is converted to a function pointer, and this wrapper keeps no
                // reference to it. If native code stores the pointer and calls it later, the
                // caller must keep del reachable for that whole time, or the call may target a
                // collected delegate.
                UserRepository_SetRectangleQueryPrototype(repos, del, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_UserRepository_SetNearestQuery", CallingConvention = CallingConvention.Cdecl)]
        private static SetNearestQueryDelegate UserRepository_SetNearestQueryPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void SetNearestQuery(IntPtr repos, NearestCallback del)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // Same lifetime rule as SetRectangleQuery. del must stay reachable for as long as
                // native code may call back through the stored pointer.
                UserRepository_SetNearestQueryPrototype(repos, del, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_Repository_RegisterFixedBoxNetworkBuilder", CallingConvention = CallingConvention.Cdecl)]
        private static RegisterFixedBoxNetworkBuilderDelegate Repository_RegisterFixedBoxNetworkBuilderPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void RegisterFixedBoxNetworkBuilder(IntPtr repos, string _index,
                                                                   int radius,
                                                                   int routeClass, bool isNlc)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                // The index name is UTF-8 encoded with a terminator and pinned only while the
                // registration call runs.
                fixed (byte* pindex = UnicodeEncoding.UTF8.GetBytes(_index + '\0'))
                {
                    GBError delErr;
                    IntPtr delErrMsg;
                    // radius and routeClass are forwarded without range checks. isNlc crosses as a
                    // 4-byte BOOL because no marshaling attribute is given.
                    Repository_RegisterFixedBoxNetworkBuilderPrototype(repos, pindex, radius, routeClass, isNlc, out delErr,
                                                                       out delErrMsg);
                    ErrorHandler.ThrowForError(delErr, delErrMsg);
                }
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_Repository_SetHasBoundingBoxes", CallingConvention = CallingConvention.Cdecl)]
        private static SetHasBoundingBoxesDelegate Repository_SetHasBoundingBoxesPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void SetHasBoundingBoxes(IntPtr repos, bool hasBoundingBoxes)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // The flag is passed as a BOOL. Nothing on the managed side records the value.
                Repository_SetHasBoundingBoxesPrototype(repos, hasBoundingBoxes, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_Repository_InitRoutingManifest", CallingConvention = CallingConvention.Cdecl)]
        private static InitRoutingManifestDelegate Repository_InitRoutingManifestPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void InitRoutingManifest(IntPtr repository, Country country,
                                                        RepositoryRoutingManifest* manifest, bool loadedBefore)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                // The typed manifest pointer converts implicitly to void*, so no copy or pinning
                // happens here. If the manifest lives in managed memory, the caller must keep it
                // fixed until this call returns.
                void* pmanifest = manifest;
                GBError delErr;
                IntPtr delErrMsg;
                // loadedBefore is passed as a BOOL alongside the country and the manifest. Country
                // is handed over by value with no conversion.
                Repository_InitRoutingManifestPrototype(repository, country, pmanifest, loadedBefore, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_FillLinkLocFromId", CallingConvention = CallingConvention.Cdecl)]
        private static FillLinkLocationFromIdDelegate FillLinkLocFromIdPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static int FillLinkLocationFromId(uint linkId, out double lat, out double lon)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                // The initial 0 is overwritten by the native result before anything is returned.
                var method = 0;

                GBError delErr;
                IntPtr delErrMsg;
                // lat and lon are written through out parameters directly by native code. On a
                // normal return both are set together with the int result.
                method = FillLinkLocFromIdPrototype(linkId, out lat, out lon, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);

                return method;
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_QueryIntersections", CallingConvention = CallingConvention.Cdecl)]
        private static QueryIntersectionsDelegate QueryIntersectionsPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void QueryIntersections(double lat1, double lon1, double lat2, double lon2,
                                                IntPtr allocatedIntersections, IntPtr qty)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // The coordinates are passed as two lat/lon pairs. allocatedIntersections and qty
                // are forwarded as raw addresses, and this wrapper neither allocates them nor
                // reads what native code writes there.
                QueryIntersectionsPrototype(lat1, lon1, lat2, lon2, allocatedIntersections, qty, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }

        [NativeLibrary("syralor", EntryPoint = "_interop_FreeIntersections", CallingConvention = CallingConvention.Cdecl)]
        private static FreeIntersectionsDelegate FreeIntersectionsPrototype;

        [HandleProcessCorruptedStateExceptions]
        internal static void FreeIntersections(IntPtr allocatedIntersections)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;

            try
            {
                GBError delErr;
                IntPtr delErrMsg;
                // Takes the same uint64** address given to QueryIntersections. The managed side
                // does not clear it or track whether it has already been freed.
                FreeIntersectionsPrototype(allocatedIntersections, out delErr, out delErrMsg);
                ErrorHandler.ThrowForError(delErr, delErrMsg);
            }
            catch (AccessViolationException e)
            {
                throw new AccessViolationException(e.Message);
            }
            finally
            {
            }
        }
    }
}
