// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime): the runtime environment, loading and time extents.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime
{
    public static class ArcGISRuntimeEnvironment
    {
        /// <summary>Kept as given; this stand-in unlocks nothing with it.</summary>
        public static string ApiKey { get; set; }

        /// <summary>The license string last given to <see cref="SetLicense(string)"/>; nothing is unlocked by it.</summary>
        internal static string LicenseKey { get; private set; }

        public static void SetLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }

        public static bool IsDesignMode { get; internal set; }

        /// <summary>The folder of the runtime's files: where this assembly lies (its resources/shaders folder sits beside it).</summary>
        public static string CurrentInstallPath => Path.GetDirectoryName(typeof(ArcGISRuntimeEnvironment).Assembly.Location);

        internal static void OnBeforeFirstUseOfGeneratedWrapper() { }
    }

    /// <summary>Application switches (AppContext) that change how the view controls render.</summary>
    internal static class Switches
    {
        internal static bool DisableSecondaryUIThread => AppContext.TryGetSwitch("Esri.ArcGISRuntime.DisableSecondaryUIThread", out var on) && on;

        internal static bool ForceSoftwareRendering => AppContext.TryGetSwitch("Esri.ArcGISRuntime.ForceSoftwareRendering", out var on) && on;
    }

    public enum LoadStatus
    {
        Loaded = 0,
        Loading = 1,
        FailedToLoad = 2,
        NotLoaded = 3,
    }

    public interface ILoadable
    {
        LoadStatus LoadStatus { get; }
        Exception LoadError { get; }
        Task LoadAsync();
    }

    public sealed class TimeExtent
    {
        public TimeExtent(DateTimeOffset instant) : this(instant, instant) { }

        public TimeExtent(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTimeOffset StartTime { get; }
        public DateTimeOffset EndTime { get; }

        internal TimeExtent CoreTimeExtent => this;

        internal static TimeExtent CreateFromCore(TimeExtent coreTimeExtent) => coreTimeExtent;
    }
}
