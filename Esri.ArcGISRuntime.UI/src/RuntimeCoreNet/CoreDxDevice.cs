/*
 * Wraps a native DirectX rendering state that sits alongside a CoreDevice handle, and routes its
 * calls and callbacks through P/Invoke. The constructor gets both the device handle and a separate
 * DX state handle from one native call. Each later native call passes that DX state handle and
 * sends its returned error handle through DxCheckError, whose handler (set in the static
 * constructor) throws ArcGISDirectXException. Pause-completed and lock/unlock-surface
 * notifications arrive as native calls into private methods, which forward them to weakly held
 * interface objects. Teardown unregisters the callbacks and destroys the DX state after the base
 * class's destroy step.
 */
using System;
using System.Runtime.InteropServices;
using Esri.ArcGISRuntime;
using RuntimeCoreNet.GeneratedWrappers;

namespace RuntimeCoreNet
{
  internal class CoreDxDevice : CoreDevice
  {
    #region Interop
    /// <summary>
    /// Every DllImport below binds to exports of this one native library.
    /// </summary>
    private const string UIInteropDll = "RuntimeCoreNet100_15_6.WPF.dll";

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxDevice_create(out System.IntPtr device, out System.IntPtr dx_state, IntPtr geoViewHandle, bool createWithDepthBuffer, bool forceSoftwareRendering, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxDevice_destroy(System.IntPtr dx_state, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_pause(System.IntPtr dx_state, CoreGraphicsHardwareResources resources, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_setPauseCompletedCallback(System.IntPtr dx_state, PrivateCoreGeoView_PauseCompleted pauseCompleted, out IntPtr outErrorInfo);
    
    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_checkDeviceState(System.IntPtr dx_state, [MarshalAs(UnmanagedType.I1)] out bool isDeviceOk, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_getDxRenderingMode(System.IntPtr dx_state, out int dxRenderingMode, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_setSoftwarePixelBuffer(System.IntPtr dx_state, IntPtr pixel_buffer, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_getD3DSurface(System.IntPtr dx_state, out IntPtr outSurfaceInfo, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_setLockRequestedCallback(System.IntPtr dx_state, PrivateCoreGeoView_LockSurfaceRequested lockRequested, out IntPtr outErrorInfo);

    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxState_setUnlockRequestedCallback(System.IntPtr dx_state, PrivateCoreGeoView_UnlockSurfaceRequested unlockRequested, out IntPtr outErrorInfo);

    /// <summary>
    /// Reads the message and frees the native error object in the same call, so an error handle
    /// must not be passed to native code again afterwards.
    /// </summary>
    [DllImport(UIInteropDll)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern void CoreRT_DxErrorInfo_getInfoAndDestroy(System.IntPtr dx_error_info, out CoreInteropString info);
    #endregion

    private const string UnknownDxErrorString = "Unknown DirectX Error";
    /// <summary>
    /// Static so the static DxCheckError can reach it without an instance; assigned once in the
    /// static constructor.
    /// </summary>
    private static Action<string> _dxErrorHandler;

    /// <summary>
    /// The delegates are held in fields so the garbage collector cannot reclaim them while native
    /// code still holds the function pointers marshaled from them; they are released only after
    /// native code has been given null.
    /// </summary>
    private PrivateCoreGeoView_LockSurfaceRequested _delegateToReceiveNativeCallForLockSurfaceRequestedCallback;
    private PrivateCoreGeoView_UnlockSurfaceRequested _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback;
    /// <summary>
    /// A weak reference, so registering a receiver does not keep it alive; once it is collected,
    /// notifications for it are silently dropped.
    /// </summary>
    private System.WeakReference<ICoreCallback_GeoView_LockSurface> _weakRefToInterfaceFromSetLockSurfaceRequestCallback;
    private PrivateCoreGeoView_PauseCompleted _delegateToReceiveNativeCallForPauseCompletedCallback;
    private System.WeakReference<ICoreCallback_GeoView_PauseCompleted> _weakRefToInterfaceFromPauseCompletedCallback;

    static CoreDxDevice()
    {
      // Any DirectX error that reaches DxCheckError ends here, which throws ArcGISDirectXException
      // carrying the native message.
      _dxErrorHandler = Esri.ArcGISRuntime.ArcGISDirectXException.HandleDxError;
    }

    /// <summary>
    /// Set by the constructor and reset to zero in PrivateDestroyHandle, where the zero value
    /// guards against destroying the state twice.
    /// </summary>
    internal System.IntPtr DxStateHandle { get; private set; }

    internal static void DxCheckError(IntPtr errorInfoHandle, bool throwOnFailure = true)
    {
      // A zero handle means the native call reported no error, so there is no message to read or
      // free.
      if (errorInfoHandle == IntPtr.Zero)
      {
        return;
      }

      CoreInteropString errorInfoRaw;
      CoreRT_DxErrorInfo_getInfoAndDestroy(errorInfoHandle, out errorInfoRaw);
      errorInfoHandle = IntPtr.Zero;

      string errorString = Interop.ConvertString(errorInfoRaw);
      // A null converted message falls back to the fixed text, so the raised exception always
      // carries a message.
      _dxErrorHandler?.Invoke(errorString ?? UnknownDxErrorString);
    }

    public CoreDxDevice(CoreGeoView coreGeoView, bool forceSoftwareRendering = false) : base(System.IntPtr.Zero)
    {
      System.IntPtr dxState;
      System.IntPtr deviceHandle;
      System.IntPtr errorHandle;
      // The flag is true for any view that is not a CoreMapView and is passed as
      // createWithDepthBuffer, so only those views request a depth buffer.
      bool isMapView = !(coreGeoView is CoreMapView);
      CoreRT_DxDevice_create(out deviceHandle, out dxState, coreGeoView.Handle, isMapView, forceSoftwareRendering, out errorHandle);
      // Checked before the handles are stored: if it throws, SetHandle and the DxStateHandle
      // assignment never run and both handles stay zero.
      DxCheckError(errorHandle);
      SetHandle(deviceHandle);
      DxStateHandle = dxState;
    }

    protected override void PrivateDestroyHandle(out IntPtr errorInfoHandle)
    {
      base.PrivateDestroyHandle(out errorInfoHandle);
      if (DxStateHandle != IntPtr.Zero)
      {
        CoreRT_DxDevice_destroy(DxStateHandle, out errorInfoHandle);
      }

      // Cleared even when the state was already zero, so a repeated destroy call skips the native
      // destroy.
      DxStateHandle = IntPtr.Zero;
    }

    protected override void DisposeCallbacks()
    {
      base.DisposeCallbacks();
      // Passing null to each setter unregisters the native callback and drops the stored delegate
      // and weak reference without registering a new one.
      SetPauseCompletedCallback(null);
      SetLockSurfaceCallbacks(null);
    }
    
    #region Pause/Resume
    public void Pause(CoreGraphicsHardwareResources resources)
    {
      System.IntPtr errorHandle = IntPtr.Zero;
      CoreRT_DxState_pause(DxStateHandle, resources, out errorHandle);
      DxCheckError(errorHandle);
    }

    public void SetPauseCompletedCallback(ICoreCallback_GeoView_PauseCompleted pauseCompleted)
    {
      // After disposal the DX state may already be destroyed, so both callback setters do nothing.
      if (IsDisposed)
      {
        return;
      }

      // Dispose existing callback
      if (_weakRefToInterfaceFromPauseCompletedCallback != null)
      {
        IntPtr callbackErrorHandle;
        // The native registration is cleared before the delegate field is released, so native code
        // never holds a pointer to a delegate that could be collected.
        CoreRT_DxState_setPauseCompletedCallback(DxStateHandle, null, out callbackErrorHandle);
        DxCheckError(callbackErrorHandle, false);
        _weakRefToInterfaceFromPauseCompletedCallback = null;
        _delegateToReceiveNativeCallForPauseCompletedCallback = null;
      }

      // Return after setting null callback if pauseCompleted is null
      if (pauseCompleted == null)
      {
        return;
      }

      _weakRefToInterfaceFromPauseCompletedCallback = new System.WeakReference<ICoreCallback_GeoView_PauseCompleted>(pauseCompleted);
      // Stored in a field before being handed to native code, so it stays reachable for as long as
      // native code may call it.
      _delegateToReceiveNativeCallForPauseCompletedCallback = OnPrivateCoreGeoView_PauseCompleted;

      IntPtr errorHandle = IntPtr.Zero;
      CoreRT_DxState_setPauseCompletedCallback(DxStateHandle, _delegateToReceiveNativeCallForPauseCompletedCallback, out errorHandle);
      DxCheckError(errorHandle);
    }

    private void OnPrivateCoreGeoView_PauseCompleted()
    {
      ICoreCallback_GeoView_PauseCompleted callback;
      // Null when no callback is registered, and TryGetTarget fails once the receiver has been
      // collected; in either case the notification is ignored.
      if (_weakRefToInterfaceFromPauseCompletedCallback == null || !_weakRefToInterfaceFromPauseCompletedCallback.TryGetTarget(out callback))
      {
        return;
      }

      callback.PauseCompleted();
    }
    #endregion

    #region Device state
    public bool CheckDeviceState()
    {
      bool deviceOk = false;
      IntPtr errorHandle = IntPtr.Zero;
      // deviceOk is marshaled as a single byte (I1), matching a one-byte native boolean.
      CoreRT_DxState_checkDeviceState(DxStateHandle, out deviceOk, out errorHandle);
      DxCheckError(errorHandle);
      return deviceOk;
    }

    internal static int GetDxRenderingMode(CoreDxDevice device)
    {
      int dxRenderingMode = 0;
      IntPtr errorHandle = IntPtr.Zero;
      // A null device sends IntPtr.Zero as the state handle instead of dereferencing null.
      CoreRT_DxState_getDxRenderingMode(device != null ? device.DxStateHandle : IntPtr.Zero, out dxRenderingMode, out errorHandle);
      DxCheckError(errorHandle);
      return dxRenderingMode;
    }
    #endregion

    public void SetSoftwarePixelBuffer(IntPtr pixelBuffer)
    {
      IntPtr errorHandle;
      CoreRT_DxState_setSoftwarePixelBuffer(DxStateHandle, pixelBuffer, out errorHandle);
      DxCheckError(errorHandle);
    }

    public IntPtr GetD3DSurfaceHandle()
    {
      IntPtr d3dSurfaceHandle;
      IntPtr errorHandle;
      CoreRT_DxState_getD3DSurface(DxStateHandle, out d3dSurfaceHandle, out errorHandle);
      DxCheckError(errorHandle);
      return d3dSurfaceHandle;
    }

    #region Lock Surface
    public void SetLockSurfaceCallbacks(ICoreCallback_GeoView_LockSurface lockSurfaceRequested)
    {
      if (IsDisposed)
      {
        return;
      }

      // Dispose existing callback
      if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback != null)
      {
        IntPtr callbackErrorHandle;

        // Lock and unlock are registered and cleared together because one interface object
        // receives both; they share a single weak reference.
        CoreRT_DxState_setLockRequestedCallback(DxStateHandle, null, out callbackErrorHandle);
        DxCheckError(callbackErrorHandle, false);
        CoreRT_DxState_setUnlockRequestedCallback(DxStateHandle, null, out callbackErrorHandle);
        DxCheckError(callbackErrorHandle, false);

        _weakRefToInterfaceFromSetLockSurfaceRequestCallback = null;
        _delegateToReceiveNativeCallForLockSurfaceRequestedCallback = null;
        _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback = null;
      }

      // Return after setting null callback if lockSurfaceRequested is null
      if (lockSurfaceRequested == null)
      {
        return;
      }

      _weakRefToInterfaceFromSetLockSurfaceRequestCallback = new System.WeakReference<ICoreCallback_GeoView_LockSurface>(lockSurfaceRequested);
      _delegateToReceiveNativeCallForLockSurfaceRequestedCallback = OnPrivateCoreGeoView_LockSurfaceRequested;
      _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback = OnPrivateCoreGeoView_UnlockSurfaceRequested;

      IntPtr errorHandle;
      CoreRT_DxState_setLockRequestedCallback(DxStateHandle, _delegateToReceiveNativeCallForLockSurfaceRequestedCallback, out errorHandle);
      DxCheckError(errorHandle);
      CoreRT_DxState_setUnlockRequestedCallback(DxStateHandle, _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback, out errorHandle);
      DxCheckError(errorHandle);
    }

    private void OnPrivateCoreGeoView_LockSurfaceRequested(bool wasResized)
    {
      ICoreCallback_GeoView_LockSurface callback;
      if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback == null || !_weakRefToInterfaceFromSetLockSurfaceRequestCallback.TryGetTarget(out callback))
      {
        return;
      }

      // wasResized is forwarded unchanged from the native call.
      callback.LockSurfaceRequested(wasResized);
    }

    private void OnPrivateCoreGeoView_UnlockSurfaceRequested(bool wasResized)
    {
      ICoreCallback_GeoView_LockSurface callback;
      if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback == null || !_weakRefToInterfaceFromSetLockSurfaceRequestCallback.TryGetTarget(out callback))
      {
        return;
      }

      // Uses the same weak reference as the lock path, so collecting the receiver silences lock
      // and unlock together.
      callback.UnlockSurfaceRequested(wasResized);
    }
    #endregion
  }
}
