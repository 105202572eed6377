// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Internal): helpers the view controls use to bridge
// core values (colors, times, lazily read core objects) and WPF.
using System;
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.Internal
{
    internal static class DesignTime
    {
        private static readonly Lazy<bool> s_isDesignMode = new Lazy<bool>(() => DesignerProperties.GetIsInDesignMode(new DependencyObject()));

        /// <summary>True inside a XAML designer.</summary>
        internal static bool IsDesignMode => s_isDesignMode.Value;
    }

    internal static class GraphicUtils
    {
        internal static CoreColor FromColorToCore(System.Drawing.Color color) => new CoreColor { A = color.A, R = color.R, G = color.G, B = color.B };

        internal static CoreColor FromColorToCore(this System.Windows.Media.Color color) => new CoreColor { A = color.A, R = color.R, G = color.G, B = color.B };

        internal static System.Windows.Media.Color FromCoreToPlatformColor(this CoreColor color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

        internal static DateTimeOffset ToDateTime(this CoreDateTime dateTime) => dateTime?.Value ?? DateTimeOffset.MinValue;

        /// <summary>Without a time zone the value is taken as UTC.</summary>
        internal static CoreDateTime ToCoreDateTime(this DateTimeOffset dateTime, bool hasTimeZone) =>
            new CoreDateTime(hasTimeZone ? dateTime : new DateTimeOffset(dateTime.DateTime, TimeSpan.Zero));

        /// <summary>Copies 32-bit BGRA pixels (row by row, no padding) into the bitmap.</summary>
        internal static void LoadFromBytes(this WriteableBitmap bitmap, byte[] pixels) =>
            bitmap.WritePixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), pixels, bitmap.PixelWidth * 4, 0);

        /// <summary>Queues the action on the dispatcher (BeginInvoke or InvokeAsync) without waiting for it.</summary>
        internal static void RunAsyncAction(this Dispatcher dispatcher, Action action, bool shouldBeginInvoke)
        {
            if (shouldBeginInvoke)
                dispatcher.BeginInvoke(action);
            else
                dispatcher.InvokeAsync(action);
        }
    }

    /// <summary>Reads a value from a core object on first use and keeps it until it is cleared.</summary>
    internal static class RuntimeLazy
    {
        internal static T Get<T, TCore>(ref T field, ref bool initialized, object lockObject, TCore core, Func<TCore, T> factory)
        {
            lock (lockObject)
            {
                if (!initialized)
                {
                    field = core == null ? default(T) : factory(core);
                    initialized = true;
                }
                return field;
            }
        }

        internal static void Clear<T>(out T field, out bool initialized, object lockObject)
        {
            lock (lockObject)
            {
                field = default(T);
                initialized = false;
            }
        }
    }

    /// <summary>
    /// Lets an instance listen to a source's event without the source keeping the instance alive: once the instance
    /// is collected, the next event detaches the listener.
    /// </summary>
    internal sealed class WeakEventListener<TInstance, TSource, TEventSender, TEventArgs> where TInstance : class where TSource : class
    {
        private readonly WeakReference<TInstance> _weakInstance;
        private TSource _source;

        public WeakEventListener(TInstance instance, TSource source)
        {
            _weakInstance = new WeakReference<TInstance>(instance ?? throw new ArgumentNullException(nameof(instance)));
            _source = source;
        }

        public Action<TInstance, TEventSender, TEventArgs> OnEventAction { get; set; }

        public Action<TInstance, TSource, WeakEventListener<TInstance, TSource, TEventSender, TEventArgs>> OnDetachAction { get; set; }

        public void OnEvent(TEventSender sender, TEventArgs e)
        {
            if (_weakInstance.TryGetTarget(out var instance))
                OnEventAction?.Invoke(instance, sender, e);
            else
                Detach();
        }

        public void Detach()
        {
            var source = _source;
            _source = null;
            if (source != null && OnDetachAction != null)
            {
                _weakInstance.TryGetTarget(out var instance);
                OnDetachAction(instance, source, this);
            }
        }
    }

    /// <summary>Plays audio attachments of identify results; identify finds nothing in this stand-in, so nothing is hooked.</summary>
    internal static class AudioPlayer
    {
        internal static void Register() { }
    }
}

namespace Esri.ArcGISRuntime.Internal.Tracing
{
    /// <summary>Frame timings of the views as an event source (visible in PerfView and Performance Monitor).</summary>
    [EventSource(Name = "Esri-ArcGISRuntime-RenderingMetrics")]
    internal sealed class RenderingMetrics : EventSource
    {
        internal static readonly RenderingMetrics Log = new RenderingMetrics();

        [Event(1, Level = EventLevel.Verbose)]
        public void FrameMetrics(double frameBegin, double frameEnd, double renderBegin, double renderEnd, long viewHandle)
        {
            WriteEvent(1, frameBegin, frameEnd, renderBegin, renderEnd, viewHandle);
        }
    }
}

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Nullable-analysis attribute that .NET Framework lacks: the return is not null if the named parameter is not.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
    internal sealed class NotNullIfNotNullAttribute : Attribute
    {
        public NotNullIfNotNullAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
