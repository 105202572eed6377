/*
 * Owns a native contraction-hierarchy route object built from a managed route callback. The native
 * object is created lazily on the first Handle read and destroyed through Dispose or the
 * finalizer.
 */
using System;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
namespace NativeInterop
{
  internal class ContractionHierarchyRouteHandle : NativeResource
  {
    private ContractionHierarchyRoute.ContractionHierarchyFunc _routeFunc;
    private IntPtr _handle = IntPtr.Zero;
  
    private ContractionHierarchyRouteHandle()
            : base()
    {}
    
    internal ContractionHierarchyRouteHandle(ContractionHierarchyRoute.ContractionHierarchyFunc routeFunc)
    {
      _routeFunc = routeFunc;
    }
  
    internal override IntPtr Handle
    {
      get
      {
        // After Dispose resets the handle to zero, a later read creates a fresh native route.
        if (_handle == IntPtr.Zero)
          _handle = NativeRouting2.CreateContractionHierarchyRoute(_routeFunc);
        return _handle;
      }
    }
  
    private void Dispose(bool disposing)
    {
      if (_handle != IntPtr.Zero)
      {
        NativeRouting2.DestroyContractionHierarchyRoute(_handle);
        // Zeroing the handle makes a repeated Dispose, or a finalizer run after it, skip the
        // native destroy call.
        _handle = IntPtr.Zero;
      }
      GC.SuppressFinalize(this);
    }
  
    public override void Dispose()
    {
      Dispose(true);
    }
  
    ~ContractionHierarchyRouteHandle()
    {
      Dispose(false);
    }
  }
}
