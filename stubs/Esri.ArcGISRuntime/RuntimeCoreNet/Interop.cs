// Stand-in for the ArcGIS Runtime core interop layer (RuntimeCoreNet): no native library stands behind it.
using System;
using System.Runtime.InteropServices;

namespace RuntimeCoreNet
{
    /// <summary>A string handed over by native code: a pointer to UTF-8 bytes and their length.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CoreInteropString
    {
        public IntPtr Data;
        public int Length;
    }

    internal static class Interop
    {
        internal static string ConvertString(CoreInteropString value)
        {
            if (value.Data == IntPtr.Zero)
                return null;
            var bytes = new byte[value.Length];
            Marshal.Copy(value.Data, bytes, 0, value.Length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>What a DirectX surface of a view asks of the view that owns it.</summary>
    internal interface IDxSurfaceSource
    {
        Esri.ArcGISRuntime.UI.RenderingMode DxRenderingMode { get; }
        float SurfaceDpi { get; }
        System.Windows.Size SurfaceSize { get; }
        bool IsRemoteDesktop { get; }
        void SetSoftwarePixelBuffer(IntPtr buffer);
        IntPtr GetD3DBackBuffer();
        void Pulse();
        void Pause();
        System.Threading.Tasks.Task ResetDeviceAsync();
        void OnDrawException(string intro, Exception ex);
    }
}

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>How the DirectX device renders (the numbers the native device reports).</summary>
    internal enum RenderingMode
    {
        Unknown = 0,
        Hardware = 1,
        Software = 2,
    }
}
