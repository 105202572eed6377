/*
 * Wraps native SyraLor entry points for street links, street and geometry lookups, and layer
 * queries as static methods on the partial NativeMethods2 class. Each wrapper first rethrows
 * Settings.LoadError if one is recorded. It then invokes the matching delegate field with out
 * parameters for an error status and a message pointer, and hands both to
 * ErrorHandler.ThrowForError before returning whatever the native call produced. Access violations
 * raised inside native code are caught, which HandleProcessCorruptedStateExceptions permits, and
 * rethrown as new AccessViolationException instances. Query methods send layer names as pinned,
 * null-terminated UTF-8 and return query and cursor handles through out parameters; lookups return
 * raw native pointers that are passed back unchanged.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace NativeInterop;

internal partial class NativeMethods2
{
    /// <summary>
    /// The link struct is passed by reference, so the native unref call works on the caller's own
    /// UnmanagedStreetLink rather than on a copy, and any change it makes to the struct is visible
    /// to the caller afterwards.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static void FreeStreetLink(ref UnmanagedStreetLink link)
    {
        // This check sits before the try block, so a failure recorded while loading the native
        // library is rethrown as the original exception object and no delegate is invoked. Every
        // wrapper in this file opens with the same guard.
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            // error and message are declared without initial values; because they are out
            // arguments, the call must assign them before ThrowForError reads them on the next
            // line.
            syraLorUnrefLink.Invoke(ref link, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            // Only AccessViolationException is caught. Exceptions thrown by ThrowForError, or of
            // any other type, pass through unchanged. The replacement exception carries only the
            // message, so the original stack trace and inner exception are not kept.
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// The native int is returned as-is after the status has been passed to ThrowForError. No range
    /// or sign check is applied here, so any interpretation of the value is left to callers.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static int SyraLorGetCountryForFakeZip(uint fileNo, uint fakeZip)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            int result = syraLorGetCountryForFakeZip.Invoke(fileNo, fakeZip, out error, out message);
            ErrorHandler.ThrowForError(error, message);
            return result;
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// The gb_string is written straight into the caller's out variable by the native lookup. No
    /// copy or UTF-8 decoding happens in this wrapper, so turning it into a managed string is up to
    /// the caller.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static void ReadNamedString(uint tableId, uint stringId, out GBMarshalHelper.gb_string result)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            syraLorLookupString.Invoke(tableId, stringId, out result, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// FeatureInfo is passed by value. The returned gb_street pointer is handed back untouched:
    /// this method neither dereferences nor frees it, so the memory behind it stays under native
    /// control.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe GBMarshalHelper.gb_street* GetStreetFromFeature(FeatureInfo feature)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            GBMarshalHelper.gb_street* street = syraLorLookupStreet.Invoke(feature, out error, out message);
            ErrorHandler.ThrowForError(error, message);
            return street;
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// This takes the same gb_street* type that GetStreetFromFeature and SyraLorNextStreet return,
    /// so their results can be passed here without any conversion.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void FreeStreet(GBMarshalHelper.gb_street* street)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // The native entry point takes an untyped void*. The typed pointer converts to it
            // implicitly, without copying the data.
            GBError error;
            IntPtr message;
            syraLorCleanupQueryStreets.Invoke(street, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// The input and the result share the gb_street* type, so each returned pointer can be fed
    /// straight back in for the following call. The pointer is forwarded without any check in
    /// managed code.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe GBMarshalHelper.gb_street* SyraLorNextStreet(GBMarshalHelper.gb_street* street)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            GBMarshalHelper.gb_street* next = syraLorNextStreet.Invoke(street, out error, out message);
            ErrorHandler.ThrowForError(error, message);
            return next;
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// Unlike FreeStreet, this takes an IntPtr rather than a typed pointer. A gb_street* held by a
    /// caller therefore needs an explicit (IntPtr) cast before it can be passed here.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static void SyraLorFreeStreetResult(IntPtr handle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            syraLorFreeStreetResult.Invoke(handle, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// bounds is passed by ref, so the native call sees the caller's rectangle directly rather than
    /// a copy. features is forwarded as a raw pointer, so the buffer behind it must stay in place
    /// for the whole call. count is also by ref, so the native side can both read it and write a
    /// new value back to the caller.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void QueryFeaturesInRect(ref Rectangle bounds, FeatureInfo* features, ref int count, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            syraLorQueryLinks.Invoke(ref bounds, features, ref count, cancelHandle, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// This returns a native gb_streetpoints pointer without reading from it. The memory it points
    /// to belongs to the native side until it is handed to a native cleanup call.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe GBMarshalHelper.gb_streetpoints* GetStreetPoints(FeatureInfo feature)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            GBMarshalHelper.gb_streetpoints* points = syraLorLookupStreetPoints.Invoke(feature, out error, out message);
            ErrorHandler.ThrowForError(error, message);
            return points;
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// GetStreetPoints returns a typed gb_streetpoints*, but this method takes an IntPtr. Callers
    /// holding the typed pointer must cast it explicitly before passing it in.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static void ReleaseStreetPoints(IntPtr handle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            syraLorFreeStreetPointsResult.Invoke(handle, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// The NativeLineString pointer comes from the native link-ends lookup and is returned
    /// unchanged. No fields are read or copied here.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe GBMarshalHelper.NativeLineString* GetLineString(FeatureInfo feature)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            GBMarshalHelper.NativeLineString* lineString = syraLorLookupLinkEnds.Invoke(feature, out error, out message);
            ErrorHandler.ThrowForError(error, message);
            return lineString;
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// This takes an IntPtr, as ReleaseStreetPoints does, so a NativeLineString* obtained from
    /// GetLineString needs an explicit cast before it is passed in.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static void DestroyLineString(IntPtr handle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            syraLorFreeLinkEndsResult.Invoke(handle, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static void SyraLorEndQuery(IntPtr query)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            // This is the call that ends a query opened by one of the SyraLorQuery wrappers,
            // using the query handle those wrappers return.
            syraLorEndQuery.Invoke(query, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// The rectangle is passed by ref and tolerance is forwarded as given. The query and cursor
    /// handles come back through the out parameters.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryPolygons(out IntPtr query, out IntPtr cursor, string layerName, double tolerance, ref Rectangle bounds, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // Appending "\0" before encoding gives the native side a null-terminated string. For
            // example, "roads" becomes 5 + 1 = 6 bytes. Characters outside ASCII take two to four
            // bytes each in UTF-8. A null layerName becomes just the terminator, because string
            // concatenation treats null as empty. fixed pins the array until the block ends, so
            // the pointer stays valid for the whole Invoke.
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                // query and cursor are passed straight through as out arguments, so the caller's
                // variables receive the native handles directly.
                syraLorQueryPolygons.Invoke(out query, out cursor, name, tolerance, ref bounds, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryLines(out IntPtr query, out IntPtr cursor, string layerName, double tolerance, ref Rectangle bounds, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // This uses the same encoding and pinning as SyraLorQueryPolygons. Because the
            // terminator is counted in the array, an empty layer name is sent as a single zero
            // byte.
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                syraLorQueryLines.Invoke(out query, out cursor, name, tolerance, ref bounds, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// This takes a uint filter in place of a tolerance. The filter is forwarded without
    /// interpretation, and the bounds are still passed by ref.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryPoints(out IntPtr query, out IntPtr cursor, string layerName, uint filter, ref Rectangle bounds, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // The name buffer is pinned for the duration of the native call only. The pointer must
            // not be kept by managed code after the block ends.
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                syraLorQueryPoints.Invoke(out query, out cursor, name, filter, ref bounds, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static void SyraLorQueryPointAddresses(out IntPtr query, out IntPtr cursor, ref Rectangle bounds)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            // This query takes only the bounds, with no layer name or cancel handle, so no string
            // pinning is needed.
            syraLorQueryPointAddresses.Invoke(out query, out cursor, ref bounds, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static void SyraLorQueryPointAddressesDisplay(out IntPtr query, out IntPtr cursor, ref Rectangle bounds)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            GBError error;
            IntPtr message;
            // This has the same shape as SyraLorQueryPointAddresses, but calls the display variant
            // of the point-address query.
            syraLorQueryPointAddressesDisplay.Invoke(out query, out cursor, ref bounds, out error, out message);
            ErrorHandler.ThrowForError(error, message);
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// The nearest variants take a LatLon by value instead of a ref Rectangle, so the location is
    /// copied into the call and the caller's value cannot be changed.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryPolygonsNearest(out IntPtr query, out IntPtr cursor, string layerName, double tolerance, LatLon location, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // Layer names are converted the same way here as in the rectangle queries: UTF-8 plus
            // a trailing zero byte, pinned only while the call runs.
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                syraLorQueryPolygonsNearest.Invoke(out query, out cursor, name, tolerance, location, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// This has the same parameters as SyraLorQueryPolygonsNearest but invokes the line query
    /// delegate. tolerance and location are forwarded unchanged.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryLinesNearest(out IntPtr query, out IntPtr cursor, string layerName, double tolerance, LatLon location, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                syraLorQueryLinesNearest.Invoke(out query, out cursor, name, tolerance, location, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    /// <summary>
    /// This is the only nearest query that takes both a filter and a radius. Both are forwarded as
    /// given, with no validation in managed code.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryPointsNearest(out IntPtr query, out IntPtr cursor, string layerName, uint filter, double radius, LatLon location, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                syraLorQueryPointsNearest.Invoke(out query, out cursor, name, filter, radius, location, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryCustomPolygonsOffsets(out IntPtr query, out IntPtr cursor, string layerName, double tolerance, uint fileNum, uint[] offsets, int offsetCount, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // The offsets array and offsetCount are passed separately. The count is not checked
            // against offsets.Length here, so the caller must keep the two consistent.
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                // Unlike the layer name, the offsets array is not pinned with fixed here. It is
                // handed to the delegate as a managed array together with fileNum.
                syraLorQueryCustomPolygonsOffsets.Invoke(out query, out cursor, name, tolerance, fileNum, offsets, offsetCount, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryCustomLinesOffsets(out IntPtr query, out IntPtr cursor, string layerName, double tolerance, uint fileNum, uint[] offsets, int offsetCount, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // This has the same offset-list contract as the polygon variant: the offsets array plus
            // an explicit count, with the count not compared to the array length.
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                // As with the polygon variant, fileNum selects which file the offsets belong to,
                // and both are forwarded unchanged to the line query.
                syraLorQueryCustomLinesOffsets.Invoke(out query, out cursor, name, tolerance, fileNum, offsets, offsetCount, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void SyraLorQueryCustomPointsOffsets(out IntPtr query, out IntPtr cursor, string layerName, uint fileNum, uint[] offsets, int offsetCount, IntPtr cancelHandle)
    {
        if (Settings.LoadError != null)
            throw Settings.LoadError;
        try
        {
            // The point variant takes no tolerance, only the file number and the offset list.
            fixed (byte* name = Encoding.UTF8.GetBytes(layerName + "\0"))
            {
                GBError error;
                IntPtr message;
                // The call uses the same out handles and the same cancel handle as the other
                // custom-offset queries, and its status passes through ThrowForError before
                // control returns to the caller.
                syraLorQueryCustomPointsOffsets.Invoke(out query, out cursor, name, fileNum, offsets, offsetCount, cancelHandle, out error, out message);
                ErrorHandler.ThrowForError(error, message);
            }
        }
        catch (AccessViolationException ex)
        {
            throw new AccessViolationException(ex.Message);
        }
    }
}
