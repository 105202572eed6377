// Stand-in for the ArcGIS Runtime core (RuntimeCoreNet.GeneratedWrappers): the core objects the view controls hold.
// There is no native engine: each object keeps its state in managed fields and tasks complete at once.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;

namespace RuntimeCoreNet.GeneratedWrappers
{
    /// <summary>Base of the core objects: an instance id for matching wrappers, and disposal.</summary>
    public class CoreObject : IDisposable
    {
        private static long s_lastInstanceId;

        public long InstanceId { get; } = Interlocked.Increment(ref s_lastInstanceId);

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            DisposeCallbacks();
            PrivateDestroyHandle(out _);
            IsDisposed = true;
        }

        protected virtual void DisposeCallbacks() { }

        protected virtual void PrivateDestroyHandle(out IntPtr errorInfoHandle)
        {
            errorInfoHandle = IntPtr.Zero;
        }
    }

    /// <summary>A render device; the native part is the derived DirectX device of the view controls.</summary>
    public class CoreDevice : CoreObject
    {
        protected CoreDevice(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        protected void SetHandle(IntPtr handle)
        {
            Handle = handle;
        }

        protected override void PrivateDestroyHandle(out IntPtr errorInfoHandle)
        {
            errorInfoHandle = IntPtr.Zero;
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>An operation of the core; here it has always finished when it is handed out.</summary>
    public sealed class CoreTask
    {
        private readonly Task<object> _task;

        private CoreTask(Task<object> task)
        {
            _task = task;
        }

        internal static CoreTask FromResult(object result) => new CoreTask(Task.FromResult(result));

        internal static CoreTask FromException(Exception ex)
        {
            var source = new TaskCompletionSource<object>();
            source.SetException(ex);
            return new CoreTask(source.Task);
        }

        public Task<object> AsTask() => _task;

        public async Task<T> AsTask<T>(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            return (T)await _task.ConfigureAwait(false);
        }
    }

    /// <summary>A list of core objects (identify results of several overlays or layers).</summary>
    public sealed class CoreArray : CoreObject
    {
        internal CoreArray(IEnumerable<object> items)
        {
            Items = new List<object>(items);
        }

        internal IReadOnlyList<object> Items { get; }
    }

    public sealed class CoreLayer : CoreObject
    {
    }

    public sealed class CoreLayerViewState
    {
        internal CoreLayerViewState(Esri.ArcGISRuntime.Mapping.LayerViewStatus status, Exception error)
        {
            Status = status;
            Error = error;
        }

        internal Esri.ArcGISRuntime.Mapping.LayerViewStatus Status { get; }

        internal Exception Error { get; }
    }

    public sealed class CoreLocationDisplay : CoreObject
    {
    }

    public sealed class CoreSelectionProperties : CoreObject
    {
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Cyan;
    }

    public sealed class CoreViewLabelProperties : CoreObject
    {
        public bool AnimateFadeTransitions { get; set; } = true;
    }

    public sealed class CoreBackgroundGrid : CoreObject
    {
        public CoreBackgroundGrid(CoreColor color, CoreColor lineColor, float lineWidth, float gridSize)
        {
            Color = color;
            LineColor = lineColor;
            LineWidth = lineWidth;
            GridSize = gridSize;
        }

        public CoreColor Color { get; set; }
        public CoreColor LineColor { get; set; }
        public float LineWidth { get; set; }
        public float GridSize { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public sealed class CoreIdentifyGraphicsOverlayResult : CoreObject
    {
        internal CoreIdentifyGraphicsOverlayResult(Esri.ArcGISRuntime.UI.IdentifyGraphicsOverlayResult result)
        {
            Result = result;
        }

        internal Esri.ArcGISRuntime.UI.IdentifyGraphicsOverlayResult Result { get; }
    }

    public sealed class CoreIdentifyLayerResult : CoreObject
    {
        internal CoreIdentifyLayerResult(Esri.ArcGISRuntime.Mapping.IdentifyLayerResult result)
        {
            Result = result;
        }

        internal Esri.ArcGISRuntime.Mapping.IdentifyLayerResult Result { get; }
    }

    /// <summary>A point as the core keeps it.</summary>
    public sealed class CorePoint
    {
        public CorePoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public SpatialReference SpatialReference { get; set; }
    }

    /// <summary>
    /// An image: either encoded bytes (PNG, JPEG, ...) decoded on first use with GDI+, or raw 32-bit BGRA pixels.
    /// </summary>
    public sealed class CoreImage : CoreObject
    {
        private readonly byte[] _encoded;
        private byte[] _pixels;
        private int _width;
        private int _height;

        public CoreImage(byte[] data)
        {
            _encoded = data ?? throw new ArgumentNullException(nameof(data));
        }

        internal CoreImage(int width, int height, byte[] bgraPixels)
        {
            _width = width;
            _height = height;
            _pixels = bgraPixels;
        }

        public int Width
        {
            get { Decode(); return _width; }
        }

        public int Height
        {
            get { Decode(); return _height; }
        }

        /// <summary>The pixels, 4 bytes (B, G, R, A) each, row by row.</summary>
        public byte[] GetBuffer()
        {
            Decode();
            return _pixels;
        }

        private void Decode()
        {
            if (_pixels != null)
                return;
            using (var stream = new System.IO.MemoryStream(_encoded))
            using (var bitmap = new System.Drawing.Bitmap(stream))
            {
                var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var pixels = new byte[bitmap.Width * bitmap.Height * 4];
                for (int row = 0; row < bitmap.Height; row++)
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + row * data.Stride, pixels, row * bitmap.Width * 4, bitmap.Width * 4);
                bitmap.UnlockBits(data);
                _width = bitmap.Width;
                _height = bitmap.Height;
                _pixels = pixels;
            }
        }
    }

    /// <summary>An image that is read from a URI when it is loaded.</summary>
    public sealed class CoreLoadableImage : CoreObject
    {
        public CoreLoadableImage(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public sealed class CoreLocationToScreenResult
    {
        internal CoreLocationToScreenResult(CoreCoordinate2D screenPoint, Esri.ArcGISRuntime.UI.LocationVisibility visibility)
        {
            ScreenPoint = screenPoint;
            Visibility = visibility;
        }

        public CoreCoordinate2D ScreenPoint { get; }
        public Esri.ArcGISRuntime.UI.LocationVisibility Visibility { get; }
    }

    /// <summary>A scene camera: a location and the heading, pitch and roll (degrees) it looks in.</summary>
    public sealed class CoreCamera : CoreObject
    {
        public CoreCamera(CorePoint location, double heading, double pitch, double roll)
        {
            Location = location;
            Heading = heading;
            Pitch = pitch;
            Roll = roll;
        }

        public CorePoint Location { get; }
        public double Heading { get; }
        public double Pitch { get; }
        public double Roll { get; }

        public CoreCamera RotateTo(double heading, double pitch, double roll) => new CoreCamera(Location, heading, pitch, roll);

        public CoreCamera MoveTo(CorePoint location) => new CoreCamera(location, Heading, Pitch, Roll);

        /// <summary>Moves along the look direction; the location is taken as planar meters-like units.</summary>
        public CoreCamera MoveForward(double distance)
        {
            var headingRadians = Heading * Math.PI / 180;
            var pitchRadians = Pitch * Math.PI / 180;
            var horizontal = distance * Math.Sin(pitchRadians);
            return new CoreCamera(new CorePoint(Location.X + horizontal * Math.Sin(headingRadians), Location.Y + horizontal * Math.Cos(headingRadians), Location.Z - distance * Math.Cos(pitchRadians)) { SpatialReference = Location.SpatialReference }, Heading, Pitch, Roll);
        }
    }
}
