// Stand-in for the ArcGIS Runtime renderer: the DirectX surfaces the views draw into. There is no renderer, so a
// surface is an empty element that only pulses its view once a frame (which applies pending resizes).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RuntimeCoreNet;

namespace Esri.ArcGISRuntime.UI
{
    internal interface IDxSurfaceImage
    {
        FrameworkElement SurfaceContainer { get; }
        event EventHandler DpiChanged;
        bool IsSurfaceLocked { get; }
        bool IsSurfaceInitialized { get; }
        void StartRendering();
        void StopRendering();
        void LockSurfaceRequested(bool wasResized, bool dpiChanged);
        void UnlockSurfaceRequested(bool wasResized);
        void Pause();
    }

    /// <summary>A surface for the secondary render thread; here frames are pulsed with WPF's rendering event.</summary>
    internal class HostedSurfaceElement : IDxSurfaceImage
    {
        private readonly IDxSurfaceSource _source;
        private readonly SurfaceBorder _container = new SurfaceBorder();
        private bool _isRendering;

        public HostedSurfaceElement(IDxSurfaceSource source)
        {
            _source = source;
            _container.DpiChanged += (s, e) => DpiChanged?.Invoke(this, EventArgs.Empty);
        }

        public FrameworkElement SurfaceContainer => _container;

        public event EventHandler DpiChanged;

        public bool IsSurfaceLocked => false;

        public bool IsSurfaceInitialized { get; private set; }

        public void StartRendering()
        {
            if (_isRendering)
                return;
            _isRendering = true;
            IsSurfaceInitialized = true;
            CompositionTarget.Rendering += OnRendering;
        }

        public void StopRendering()
        {
            _isRendering = false;
            CompositionTarget.Rendering -= OnRendering;
        }

        public void Pause() => StopRendering();

        public void LockSurfaceRequested(bool wasResized, bool dpiChanged) { }

        public void UnlockSurfaceRequested(bool wasResized) { }

        private void OnRendering(object sender, EventArgs e)
        {
            try
            {
                _source.Pulse();
            }
            catch (Exception ex)
            {
                _source.OnDrawException("Pulse failed", ex);
            }
        }

        private sealed class SurfaceBorder : Border
        {
            public event EventHandler DpiChanged;

            protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
            {
                base.OnDpiChanged(oldDpi, newDpi);
                DpiChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A surface drawn on the UI thread; it behaves as the hosted one.</summary>
    internal sealed class LegacySurface : HostedSurfaceElement
    {
        public LegacySurface(IDxSurfaceSource source) : base(source)
        {
        }
    }

    internal static class DpiHelper
    {
        /// <summary>Physical pixels per device independent pixel of the screen the visual is on (1 before it is shown).</summary>
        internal static double GetScaleFactor(Visual visual)
        {
            var source = PresentationSource.FromVisual(visual);
            return source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
        }

        [DllImport("shcore.dll")]
        private static extern int GetProcessDpiAwareness(IntPtr process, out int awareness);

        /// <summary>True when the process declared itself per-monitor DPI aware (awareness level 2).</summary>
        internal static bool IsProcessPerMonitorDpiAware
        {
            get
            {
                try
                {
                    return GetProcessDpiAwareness(IntPtr.Zero, out var awareness) == 0 && awareness == 2;
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }
    }
}
