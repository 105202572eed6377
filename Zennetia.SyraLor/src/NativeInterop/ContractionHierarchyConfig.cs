using System;
using System.Configuration;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    /// <summary>
    /// Applies contraction hierarchy settings from the application configuration.
    /// </summary>
    internal class ContractionHierarchyConfig
    {
        private delegate void FlagsHandler(bool allowFallback, bool allowDetour, bool useCH);
        private delegate void ServerAddressHandler(string host, int port);

        /// <summary>
        /// Runs an action with the configured settings applied to the route, restoring the server address afterwards.
        /// </summary>
        internal static void RunWithRouteOverride(Route route, Action callback)
        {
            RunWithRouteOverride<object>(route, () =>
            {
                callback();
                return null;
            });
        }

        /// <summary>
        /// Runs a function with the configured settings applied to the route, restoring the server address afterwards.
        /// </summary>
        internal static T RunWithRouteOverride<T>(Route route, Function<T> callback)
        {
            // The current address is captured before the override so that the finally block can
            // put it back even if the callback throws.
            string hostName = route.ContractionHierarchyServerHostName;
            int port = route.ContractionHierarchyServerPort;
            try
            {
                ApplyRouteSettings(route);
                return callback();
            }
            finally
            {
                // Only the host and port are restored; the routing flags set by ApplyRouteSettings
                // stay on the route after the call.
                route.ContractionHierarchyServerHostName = hostName;
                route.ContractionHierarchyServerPort = port;
            }
        }

        /// <summary>
        /// Runs an action with the configured server address applied, restoring it afterwards.
        /// </summary>
        internal static void RunWithSettingsOverride(IContractionHierarchySettings settings, Action callback)
        {
            RunWithSettingsOverride<object>(settings, () =>
            {
                callback();
                return null;
            });
        }

        /// <summary>
        /// Runs a function with the configured server address applied, restoring it afterwards.
        /// </summary>
        internal static T RunWithSettingsOverride<T>(IContractionHierarchySettings settings, Function<T> callback)
        {
            // The current address is captured before the override so that the finally block can
            // put it back even if the callback throws.
            string hostName = settings.ContractionHierarchyServerHostName;
            int port = settings.ContractionHierarchyServerPort;
            try
            {
                ApplyServerSettings(settings);
                return callback();
            }
            finally
            {
                settings.ContractionHierarchyServerHostName = hostName;
                settings.ContractionHierarchyServerPort = port;
            }
        }

        /// <summary>
        /// Applies the configured server address to the given settings.
        /// </summary>
        public static void ApplyServerSettings(IContractionHierarchySettings settings)
        {
            // The flags handler does nothing here, because the settings interface is only given
            // the server address.
            ApplySettings(
                (host, port) =>
                {
                    settings.ContractionHierarchyServerHostName = host;
                    settings.ContractionHierarchyServerPort = port;
                },
                (allowFallback, allowDetour, useCH) => { });
        }

        /// <summary>
        /// Applies the configured server address and routing flags to the given route.
        /// </summary>
        public static void ApplyRouteSettings(Route route)
        {
            ApplySettings(
                (host, port) =>
                {
                    route.ContractionHierarchyServerHostName = host;
                    route.ContractionHierarchyServerPort = port;
                },
                (allowFallback, allowDetour, useCH) =>
                {
                    route.UseContractionHierarchies = useCH;
                    route.ContractionHierarchyAllowDetour = allowDetour;
                    route.ContractionHierarchyAllowFallback = allowFallback;
                });
        }

        private static void ApplySettings(ServerAddressHandler serverHandler, FlagsHandler flagsHandler)
        {
            string hostName = ConfigurationManager.AppSettings["ContractionHierarchyServerHostName"];
            string portText = ConfigurationManager.AppSettings["ContractionHierarchyServerPort"];
            int port;
            // The address is applied only when both keys are present and the port parses as an
            // integer; otherwise the target keeps its existing host and port.
            if (hostName != null && portText != null && int.TryParse(portText, out port))
            {
                serverHandler(hostName, port);
            }

            string allowDetourText = ConfigurationManager.AppSettings["ContractionHierarchyRouteAllowsDetour"];
            string allowFallbackText = ConfigurationManager.AppSettings["ContractionHierarchyRouteAllowsFallback"];
            string useCHText = ConfigurationManager.AppSettings["UseContractionHierarchies"];
            bool allowDetour, allowFallback, useCH;
            // All three flags are applied together or not at all; if any key is missing or not a
            // valid boolean, none of them change. useCHText has no explicit null check because
            // bool.TryParse returns false for null.
            if (allowDetourText != null && allowFallbackText != null &&
                bool.TryParse(allowDetourText, out allowDetour) &&
                bool.TryParse(allowFallbackText, out allowFallback) &&
                bool.TryParse(useCHText, out useCH))
            {
                // Arguments are passed in the handler's order (fallback, detour, useCH), which
                // differs from the order in which they are read.
                flagsHandler(allowFallback, allowDetour, useCH);
            }
        }
    }
}
