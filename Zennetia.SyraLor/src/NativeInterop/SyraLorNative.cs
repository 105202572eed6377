/*
 * Exposes the native syralor library's mapping functions to managed code through static delegate
 * fields, with internal static wrapper methods that call them. Every wrapper follows the same
 * steps. It rethrows any library load failure stored in Settings.LoadError, then calls the
 * delegate with two trailing out parameters for an error code and a native message pointer. It
 * passes those to ErrorHandler.ThrowForError and returns the native result. Mapper handles are
 * opaque IntPtr values: the create and copy wrappers return them, and callers pass them back into
 * the generation and extraction wrappers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Mapping;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    [BindNativeMethods]
    internal class SyraLorNative
    {
        #region Unmanaged delegate declarations. Messy, but has to exist somewhere. Be careful of arguments, especially arrays!

        /// <summary>
        /// Every delegate here ends with an out error code and an out message pointer, which the
        /// wrappers hand to ErrorHandler.ThrowForError right after the call.
        /// </summary>
        private delegate IntPtr _interop_GBInitMapper(
            int width, int height, Choice engine,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr _interop_GBInitVectorMapper(
            int width, int height, int extent, int extentBuffer,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Declared unsafe because the label lists cross as raw void pointers: the native side
        /// fills _results, while _renderedLabels is only passed in.
        /// </summary>
        private unsafe delegate void _interop_GBRenderLabels(
            [TypeName("gbmap_t*")] IntPtr map,
            ref MapQuery query, IntPtr bits,
            Choice eng,
            FeatureFlags flags,
            [TypeName("LinkedList<LabelInfo*>*")] out void* _results,
            [TypeName("LinkedList<LabelInfo*>*")] void* _renderedLabels,
            [TypeName("Allocator*")] IntPtr labelAllocator,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// mask and overlay are passed by ref, so the native call can replace the caller's
        /// pointers. The two callbacks are marshalled as function pointers that native code can
        /// invoke.
        /// </summary>
        private delegate IntPtr _interop_GBGenMap([TypeName("gbmap_t*")] IntPtr map,
            ref MapQuery query, double zoom,
            Choice eng,
            FeatureFlags flags,
            [TypeName("MdlVm*")] IntPtr vm,
            NativeLinkCallback del,
            [TypeName("NativeLineRenderer*")] IntPtr customrend,
            RenderCallback renderer,
            [TypeName("gbmap_t*")] IntPtr prevMapper,
            [TypeName("Mask*")] ref IntPtr mask,
            [TypeName("Mask*")] ref IntPtr overlay,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// query is passed by ref, so native code gets a pointer to the caller's MapQuery rather
        /// than a copy on the stack.
        /// </summary>
        private delegate int _interop_GBGenVectorMap(
            [TypeName("gbvectormap_t*")] IntPtr map,
            ref MapQuery query, [TypeName("MdlVm*")] IntPtr vm, 
            NativeLinkCallback del,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// time is a 64-bit value matching the native OS_TIME_T type. spec is passed by value.
        /// </summary>
        private delegate int _interop_GBGenVectorMap_SpeedLimit(
            [TypeName("gbvectormap_t*")] IntPtr map,
            ref MapQuery query,
            [TypeName("MdlVm*")] IntPtr vm,
            VehicleSpec spec,
            [TypeName("OS_TIME_T")] long time,
            [TypeName("SyraLor::SpeedLimits::RegionalSpeedLimits*")] IntPtr regionalSpeedLimits,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate int _interop_GBGenVectorMap_VectorTraffic(
            [TypeName("gbvectormap_t*")] IntPtr map,
            ref MapQuery query, 
            [TypeName("MdlVm*")] IntPtr vm,
            [TypeName("OS_TIME_T")] long time,
            [TypeName("Traffic*")] IntPtr traffic,
            out GBError delegateError, out IntPtr delegateErrorMessage);


        /// <summary>
        /// The byte array is marshalled as a pointer to its first element and no length goes with
        /// it, so the native writer depends on the caller having sized the buffer.
        /// </summary>
        private delegate void _interop_GetVectorImageBytes([TypeName("gbvectormap_t*")] IntPtr mapper, [TypeName("byte*")] byte[] imageBytes, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Unlike GetVectorImageBytes, this call carries an explicit length next to the array
        /// pointer.
        /// </summary>
        private delegate void _interop_ValidateVectorImageData([TypeName("const byte*")] byte[] imageBytes, int length, out GBError delegateError, out IntPtr delegateErrorMessage);

        private delegate IntPtr _interop_GBCopyMapper(
            IntPtr handle,
            out GBError delegateError, out IntPtr delegateErrorMessage);

        #endregion

        #region Unmanaged delegate instance variables.

        /// <summary>
        /// Each field binds one export named in EntryPoint with the Cdecl convention, so each
        /// delegate type has to mirror the exported function's parameters exactly.
        /// </summary>
        [NativeLibrary("syralor", EntryPoint = "_interop_GBInitMapper", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBInitMapper GBInitMapper;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBInitVectorMapper", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBInitVectorMapper GBInitVectorMapper;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBGenMap", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBGenMap GBGenMap;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBGenVectorMap", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBGenVectorMap GBGenVectorMap;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBGenVectorMap_SpeedLimit", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBGenVectorMap_SpeedLimit GBGenVectorMap_SpeedLimit;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBGenVectorMap_VectorTraffic", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBGenVectorMap_VectorTraffic GBGenVectorMap_VectorTraffic;

        [NativeLibrary("syralor", EntryPoint = "_interop_GetVectorImageBytes", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GetVectorImageBytes GetVectorImageBytes;

        [NativeLibrary("syralor", EntryPoint = "_interop_ValidateVectorImageData", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_ValidateVectorImageData ValidateVectorImageData;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBRenderLabels", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBRenderLabels GBRenderLabels;

        [NativeLibrary("syralor", EntryPoint = "_interop_GBCopyMapper", CallingConvention = CallingConvention.Cdecl)]
        private static _interop_GBCopyMapper GBCopyMapper;

        #endregion

        #region Static constructor. Ensures the native library is loaded.

        /// <summary>
        /// A static constructor runs before the first access to any static member, so
        /// NativeMethods2.EnsureLoaded always runs before any wrapper or delegate field here is
        /// used.
        /// </summary>
        static SyraLorNative()
        {
            NativeMethods2.EnsureLoaded();
        }

        #endregion



        /// <summary>
        /// This attribute lets the catch below see an AccessViolationException raised in native
        /// code. Without it, the .NET Framework treats that exception as corrupted state and lets
        /// it escape catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateMapper(int width, int height, Choice engine)
        {
            // A stored load failure is rethrown on every call, so this method never invokes the
            // native delegate after loading has failed.
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                // The returned pointer reaches the caller only if ThrowForError does not throw for
                // this call's error code and message.
                IntPtr result = GBInitMapper(width, height, engine, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                return result;
            }
            catch (AccessViolationException ex)
            {
                // The rethrow is a fresh exception that carries only the message, so the original
                // exception object and its stack trace do not reach the caller.
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// Same steps as CreateMapper, for the vector mapper. extent and extentBuffer go to native
        /// code unchanged, with no range check here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr CreateVectorMapper(int width, int height, int extent,int extentBuffer)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                IntPtr result = GBInitVectorMapper(width, height, extent, extentBuffer, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                return result;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the pointer from GBGenMap. Because mask and overlay are passed through by ref,
        /// they may hold different native pointers when this returns.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GenerateMap(IntPtr map, ref MapQuery query,
            double zoom, Choice eng, FeatureFlags flags,
            IntPtr vm, NativeLinkCallback del, IntPtr customrend,
            RenderCallback renderer, IntPtr prevMapper, ref IntPtr mask, ref IntPtr overlay)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                IntPtr result = GBGenMap(map, ref query, zoom, eng, flags, vm, del, customrend, renderer, prevMapper, ref mask, ref overlay, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                return result;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// The native integer is returned as is. Errors are detected through ThrowForError, not by
        /// checking this value.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int GenerateVectorMap(IntPtr map, ref MapQuery query, IntPtr vm, NativeLinkCallback del)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                int result = GBGenVectorMap(map, ref query, vm, del, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                return result;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// Same steps as GenerateVectorMap, with spec, time and the regionalSpeedLimits pointer
        /// forwarded unchanged to the speed-limit export.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int GenerateVectorMapSpeedLimit(IntPtr map, ref MapQuery query, IntPtr vm, VehicleSpec spec, long time, IntPtr regionalSpeedLimits)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                int result = GBGenVectorMap_SpeedLimit(map, ref query, vm, spec, time, regionalSpeedLimits, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                return result;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// Same steps as GenerateVectorMap, with time and the traffic pointer forwarded unchanged
        /// to the traffic export.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int GenerateVectorMapTraffic(IntPtr map, ref MapQuery query, IntPtr vm, long time, IntPtr traffic)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                int result = GBGenVectorMap_VectorTraffic(map, ref query, vm, time, traffic, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                return result;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// Fills buffer in place and returns nothing, so the caller reads the image from its own
        /// array once the call succeeds.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void ExtractVectorImage(IntPtr mapper, byte[] buffer)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                GetVectorImageBytes(mapper, buffer, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns nothing, so the outcome reaches the caller only as an exception from
        /// ThrowForError or as a normal return.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void ValidateVectorImage(byte[] imageBytes, int length)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                ValidateVectorImageData(imageBytes, length, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns whatever pointer GBCopyMapper produces for handle. handle is passed in
        /// unchanged, and this code does not release it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr DuplicateMapper(
            IntPtr handle)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                IntPtr result = GBCopyMapper(handle, out delegateError, out delegateErrorMessage);
                ErrorHandler.ThrowForError(delegateError, delegateErrorMessage);
                return result;
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
        }
    }
}
