/*
 * Wraps native routing-library functions, one managed method per native function, covering
 * journals, network iterators, link edits, link classification, vehicle-type rules and routing
 * behaviors. Every wrapper runs the same steps. If Settings.LoadError holds an exception, that
 * exception is thrown before any native code runs. Otherwise the native function is called with
 * trailing out error and out errorInfo slots, ErrorHandler.ThrowForError receives that pair, and
 * only then is any result returned. Handles travel as plain IntPtr values: some methods return one
 * that other methods here take back as an argument, and the wrappers keep no state of their own
 * between calls.
 */
using System;
using System.Text;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Traffic;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Routing.LinkEdit;
using Zennetia.SyraLor.Internal.Routing;

namespace NativeInterop
{
    [BindNativeMethods]
    internal unsafe partial class NativeRouting2
    {
        /// <summary>
        /// On .NET Framework this attribute lets the method catch corrupted-state exceptions such
        /// as AccessViolationException. Without it, such an exception would pass straight through
        /// the catch clause below. Later .NET runtimes do not deliver these exceptions to catch
        /// blocks at all, so the clause has effect only where the attribute is honoured. The same
        /// attribute and catch appear on every wrapper in this class.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingGetIntersectionInfo(System.IntPtr routingHandle, Zennetia.SyraLor.LatLon location, ref Zennetia.SyraLor.GBMarshalHelper.gb_address address, ref Zennetia.SyraLor.GBMarshalHelper.ExtendedAddressInfo extendedInfo)
        {
            // LoadError is read on every call, and null means no load failure was recorded. When
            // it is set, the stored exception is thrown before any native function is reached, so
            // no wrapper ever calls into a library that failed to load.
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    // The native function reports failure through these two slots instead of
                    // throwing. error is a status value and errorInfo a native pointer, and both
                    // go unexamined to ThrowForError.
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    // address and extendedInfo are passed by reference. The caller's structs
                    // therefore carry input in and receive whatever the native side writes. That
                    // writing happens before the status is checked, so after a thrown error they
                    // may already hold partial output.
                    routingGetIntersectionInfo(routingHandle, location, ref address, ref extendedInfo, out error, out errorInfo);
                    // Only AccessViolationException is caught below. An exception of any other
                    // type thrown by ThrowForError reaches the caller unchanged.
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    // The replacement exception carries only the message. It has no inner
                    // exception, and its stack trace starts at this throw, so the caller sees this
                    // wrapper as the origin of the fault.
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                // The same stored instance is thrown on every failing call. Each throw replaces
                // its stack trace with the current one, so every caller sees its own call site.
                // Anything about the original load failure survives only in what the instance
                // itself carries.
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// record is an int passed through unchanged, with no range check or flag conversion. The
        /// native side alone decides which values it accepts, and a rejected value comes back as an
        /// error status.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingSetRecordJournal(System.IntPtr routingHandle, int record)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingSetRecordJournal(routingHandle, record, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingSetJournalFile(System.IntPtr routingHandle, string fileName)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    // The file name is encoded as UTF-8 with a zero byte appended, which gives the
                    // native side a terminated string. For example, "a.jnl" becomes 6 bytes, and
                    // "é.jnl" becomes 7 because é takes two bytes. A null fileName concatenates to
                    // "\0", so the native call receives an empty string rather than a null
                    // pointer. The array is pinned only while the fixed block runs. ThrowForError
                    // is called inside the block, so the bytes stay pinned until the status has
                    // been read.
                    fixed (byte* fileNameBytes = System.Text.Encoding.UTF8.GetBytes(fileName + "\0"))
                    {
                        Zennetia.SyraLor.Internal.GBError error;
                        System.IntPtr errorInfo;
                        routingSetJournalFile(routingHandle, fileNameBytes, out error, out errorInfo);
                        ErrorHandler.ThrowForError(error, errorInfo);
                    }
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes the routing handle plus a separate strategy pointer and returns the native stop
        /// count through stopCount. When ThrowForError throws, the method never returns normally,
        /// so a caller that catches the exception cannot rely on the count.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingReplayJournal(System.IntPtr routingHandle, System.IntPtr strategy, out int stopCount, System.IntPtr cancelHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    // stopCount is an out parameter, and the native call is what assigns it. This
                    // satisfies definite assignment, so the wrapper itself never writes it. The cancel
                    // handle is passed through unchanged; the caller owns the memory it points to.
                    routingReplayJournal(routingHandle, strategy, out stopCount, cancelHandle, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// stops is a caller-provided pointer passed through unchanged. The wrapper neither
        /// allocates nor sizes it, so the memory behind it has to be large enough for whatever the
        /// native side writes there.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingGetFullStops(System.IntPtr routingHandle, System.IntPtr stops)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingGetFullStops(routingHandle, stops, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Only the routing handle is passed, and no managed state is involved. Whatever is resumed
        /// is held behind routingHandle on the native side.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingResumeJournal(System.IntPtr routingHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingResumeJournal(routingHandle, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Neither fullStops nor stopCount is checked here, against each other or against zero. A
        /// null pointer with a count of 0, for example, reaches the native function exactly as
        /// given.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingEndJournal(System.IntPtr routingHandle, System.IntPtr fullStops, int stopCount)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    // fullStops and stopCount are passed together. stopCount should describe the
                    // memory behind fullStops.
                    routingEndJournal(routingHandle, fullStops, stopCount, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// location is a LatLon passed by value, so the native side works on a copy. Nothing is
        /// returned: the outcome shows only in whether ThrowForError throws.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingEnsureIntersectionExists(System.IntPtr routingHandle, Zennetia.SyraLor.LatLon location)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingEnsureIntersectionExists(routingHandle, location, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Forwards to routingStrategyEnhanceShortestRouting and passes the routing handle, not a
        /// strategy pointer, as the first argument. level is not range-checked here. The native
        /// side alone accepts or rejects a value such as 0 or a negative number.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetEnhancedShortestRouting(System.IntPtr routingHandle, int level)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingStrategyEnhanceShortestRouting(routingHandle, level, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// ratio is forwarded as given, without clamping. Negative values, NaN and infinity all
        /// reach the native function, which decides whether they produce an error status.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetExtraProcessingRatio(System.IntPtr routingHandle, float ratio)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingStrategyExtraProcessingRatio(routingHandle, ratio, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// The native call returns an iterator pointer that is handed back only after the status
        /// check passes. If ThrowForError throws, the caller never receives it.
        /// RoutingNetworkIteratorNext and RoutingDeleteNetworkIterator both take such a value as
        /// their iterator argument.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr RoutingCreateNetworkIterator(System.IntPtr routingHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    result = routingCreateNetworkIterator(routingHandle, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes only the iterator and no routing handle, so releasing it does not involve
        /// routingHandle at all.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingDeleteNetworkIterator(System.IntPtr iterator)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingDeleteNetworkIterator(iterator, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// The iterator comes first and the routing handle second, the reverse of the argument
        /// order in RoutingCreateNetworkIterator. Each call returns one pointer from the native
        /// side. The wrapper applies no end-of-sequence test to it, so the caller interprets the
        /// returned value.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr RoutingNetworkIteratorNext(System.IntPtr iterator, System.IntPtr routingHandle)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    result = routingNetworkIteratorNext(iterator, routingHandle, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes a strategy pointer rather than the routing handle, together with a linkEdits
        /// pointer such as the one LinkEditCreate returns. No reference to either pointer is kept
        /// after the call.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetLinkEdits(System.IntPtr strategy, System.IntPtr linkEdits)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingStrategySetLinkEdits(strategy, linkEdits, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no arguments. The returned pointer is the kind of linkEdits value that
        /// LinkEditBuild, LinkEditLookup, SetLinkEdits and LinkEditDelete accept. As with the other
        /// creating wrappers, it is returned only once ThrowForError has not thrown.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr LinkEditCreate()
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    result = linkEditCreate(out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// The two delegates, of types WarningCallback and PolygonQueryCallback, are passed in that
        /// order and converted to native function pointers for the call. Such a pointer stays valid
        /// only while its delegate is reachable, and this method holds neither delegate after it
        /// returns. If the native side keeps the pointers past the call, the caller has to keep
        /// both delegates alive for as long as they may be invoked.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void LinkEditBuild(System.IntPtr linkEdits, System.IntPtr database, Zennetia.SyraLor.Routing.LinkEdit.CompiledLinkEdits.WarningCallback primaryCallback, Zennetia.SyraLor.Routing.LinkEdit.CompiledLinkEdits.PolygonQueryCallback secondaryCallback)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    linkEditBuild(linkEdits, database, primaryCallback, secondaryCallback, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// One native call, keyed on linkId and direction, produces both the int return value and
        /// value. The wrapper passes both back without interpreting either. The native side alone
        /// defines what the return code means for whether value is usable. On an error status,
        /// neither reaches the caller through a normal return.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static int LinkEditLookup(System.IntPtr linkEdits, ulong linkId, Zennetia.SyraLor.Traffic.TrafficDirectionType direction, out int value)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    result = linkEditLookup(linkEdits, linkId, direction, out value, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void LinkEditDelete(System.IntPtr linkEdits)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    linkEditDelete(linkEdits, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// parameters is passed by value, so any change the native side makes to its copy never
        /// reaches the caller. A null radii array arrives at the native function as a null pointer.
        /// For radii {100, 200}, a radiusCount of 2 covers both entries.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void LinkClassifierClassify(Zennetia.SyraLor.Internal.LinkClassifierParams parameters, int radiusCount, uint[] radii)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    // radiusCount is passed separately from the array. Keep it no larger than
                    // radii.Length, because the native side cannot see the managed length.
                    linkClassifierClassify(parameters, radiusCount, radii, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// No handle, path or option is passed. What the native function reads and where it saves
        /// are therefore chosen entirely by native state, and this wrapper only turns its status
        /// into an exception.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void CreateCompositeLinksAndSaveForGBFS()
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    createCompositeLinksAndSaveForGBFS(out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// callback is a raw function pointer, unlike the typed delegates LinkEditBuild takes, so
        /// no delegate marshalling happens here. The caller produces the pointer, for example with
        /// Marshal.GetFunctionPointerForDelegate. The caller also keeps its source delegate alive
        /// for as long as native code may call it. bounds is copied by value.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingQuerySuperLinkInfo(Zennetia.SyraLor.Rectangle bounds, System.IntPtr callback)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingQuerySuperLinkInfo(bounds, callback, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Has the same shape as RoutingQuerySuperLinkInfo: bounds is passed by value, and the
        /// caller manages the lifetime of the raw callback pointer. The two wrappers differ only in
        /// the native function they forward to.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingQueryNewLinkClassificationInfo(Zennetia.SyraLor.Rectangle bounds, System.IntPtr callback)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingQueryNewLinkClassificationInfo(bounds, callback, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// The file name is marshalled the same way as in RoutingSetJournalFile: UTF-8,
        /// zero-terminated, and pinned only for the call, with a null name arriving as an empty
        /// string. No routing handle is involved. repositoryId is forwarded unchanged.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void UtilsRTreeIdxToWKT(string fileName, uint repositoryId)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* fileNameBytes = System.Text.Encoding.UTF8.GetBytes(fileName + "\0"))
                    {
                        Zennetia.SyraLor.Internal.GBError error;
                        System.IntPtr errorInfo;
                        utilsRTreeIdxToWKT(fileNameBytes, repositoryId, out error, out errorInfo);
                        ErrorHandler.ThrowForError(error, errorInfo);
                    }
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// GetAllowedVehicleTypes takes the same strategy and functionalClass pair and returns a
        /// VehicleType through an out slot. The enum value given here is forwarded as is, without
        /// validation against its defined members.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetAllowedVehicleTypes(System.IntPtr strategy, uint functionalClass, Zennetia.SyraLor.Routing.VehicleType vehicleType)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    // functionalClass is passed through unchecked. Any range rule for it is enforced
                    // only by the native side, and its error is reported through ThrowForError.
                    routingStrategySetAllowedVehicleTypes(strategy, functionalClass, vehicleType, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// vehicleType is assigned only by the native call. The wrapper supplies no default, so the
        /// value seen after a thrown error is whatever the native side left there.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void GetAllowedVehicleTypes(System.IntPtr strategy, uint functionalClass, out Zennetia.SyraLor.Routing.VehicleType vehicleType)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingStrategyGetAllowedVehicleTypes(strategy, functionalClass, out vehicleType, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// calcInfo is a caller-owned pointer that the native side fills. The wrapper neither
        /// allocates, sizes nor reads it.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void RoutingGetCalcInfo(System.IntPtr routingHandle, System.IntPtr calcInfo)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingGetCalcInfo(routingHandle, calcInfo, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no arguments and returns a behavior pointer of the kind SetBehavior accepts.
        /// DestroyContractionHierarchyRoute forwards any such pointer to routingDeleteBehavior.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr RoutingUnmanagedBehaviorDijkstra()
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    result = routingUnmanagedBehaviorDijkstra(out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Forwards to routingUnmanagedBehaviorContractionHierarchy, and hierarchyFunc is converted
        /// to a native function pointer for the call. If the returned behavior invokes
        /// hierarchyFunc after this method returns, the caller must keep the delegate reachable
        /// until DestroyContractionHierarchyRoute has released the behavior. Otherwise the function
        /// pointer becomes invalid.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static System.IntPtr CreateContractionHierarchyRoute(Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.ContractionHierarchyRoute.ContractionHierarchyFunc hierarchyFunc)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result = default(System.IntPtr);
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    result = routingUnmanagedBehaviorContractionHierarchy(hierarchyFunc, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                    return result;
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Attaches a behavior pointer, such as one from RoutingUnmanagedBehaviorDijkstra or
        /// CreateContractionHierarchyRoute, to routingHandle. Nothing is recorded on the managed
        /// side about which behavior is currently set on which handle.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void SetBehavior(System.IntPtr routingHandle, System.IntPtr behavior)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingSetBehavior(routingHandle, behavior, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }

        /// <summary>
        /// Forwards any behavior pointer to routingDeleteBehavior, whichever wrapper created it.
        /// Nothing here checks where the pointer came from, or whether it is still attached to a
        /// routing handle through SetBehavior.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal static void DestroyContractionHierarchyRoute(System.IntPtr behavior)
        {
            if (Zennetia.SyraLor.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.SyraLor.Internal.GBError error;
                    System.IntPtr errorInfo;
                    routingDeleteBehavior(behavior, out error, out errorInfo);
                    ErrorHandler.ThrowForError(error, errorInfo);
                }
                catch (System.AccessViolationException ex)
                {
                    throw new System.AccessViolationException(ex.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.SyraLor.Settings.LoadError;
            }
        }
    }
}
