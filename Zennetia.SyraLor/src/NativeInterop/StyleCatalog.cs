/*
 * Loads vector map style definitions once, from the static constructor, and answers lookups by
 * style name and version. Each subdirectory of the configured style directory becomes one style
 * named after that folder, and every file inside it is offered to the style as a version. Styles
 * with no parseable versions are dropped, and the parsed set replaces the current one only if it
 * contains the configured default style. Load failures are logged instead of escaping the static
 * constructor, which leaves the catalog empty with no default. Supplement lookups go to
 * VectorSupplementLoader, which retries with the default style when the named style is not found.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Zennetia.SyraLor.GeoStream.Server.Config;
using Zennetia.SyraLor.Mapping.VectorStyles;
using static Zennetia.SyraLor.GeoStream.GeoStreamSettings;

#pragma warning disable 1591

namespace NativeInterop
{
    internal class StyleCatalog
    {
        private static Dictionary<string, StyleDefinition> styleDictionary =
            new Dictionary<string, StyleDefinition>();

        /// <summary>
        /// Built lazily on the first StyleVersions read and cached from then on, so it reflects
        /// styleDictionary as it was at that moment.
        /// </summary>
        private static Dictionary<string, VectorStyleVersion[]> stylesDict;

        /// <summary>
        /// Guards only the lazy build of stylesDict, so two concurrent first reads cannot both
        /// populate it.
        /// </summary>
        private static readonly object syncRoot = new object();

        static StyleCatalog()
        {
            try
            {
                // An unset key yields an empty string, so style loading is skipped entirely and
                // Default stays null.
                var styleDir = GetDirectory("VectorStyleDirectory");
                if (!string.IsNullOrEmpty(styleDir))
                {
                    var defaultStyle = ConfigurationManager.AppSettings["DefaultVectorStyle"];
                    LoadStyles(styleDir, defaultStyle);
                }

                // Runs after style loading, so if that loading throws, this line is skipped and
                // SpriteDirectory stays null.
                SpriteDirectory = GetDirectory("VectorSpriteDirectory");
            }
            catch (Exception e)
            {
                GeoStreamLog.LogException(e, "Failed to load vector definitions");
            }
        }

        public static string SpriteDirectory { get; private set; }

        public static string Default { get; private set; }


        /// <summary>
        /// Builds a new dictionary on every read. Style names are the keys of styleDictionary, so
        /// Add cannot hit a duplicate.
        /// </summary>
        [Obsolete]
        public static Dictionary<string, int[]> StyleVersionNumbers
        {
            get
            {
                var styles = new Dictionary<string, int[]>();

                foreach (var style in styleDictionary.Values)
                    styles.Add(style.Name, style.Specs);

                return styles;
            }
        }

        public static Dictionary<string, VectorStyleVersion[]> StyleVersions
        {
            get
            {
                lock (syncRoot)
                {
                    if (stylesDict == null)
                    {
                        stylesDict = new Dictionary<string, VectorStyleVersion[]>();
                        foreach (var style in styleDictionary.Values)
                            stylesDict.Add(style.Name, style.Versions);
                    }
                    return stylesDict;
                }
            }
        }

        public static Dictionary<string, Dictionary<string, VectorStyleVersion[]>> Supplements
        {
            get { return VectorSupplementLoader.SupplementVersions; }
        }

        internal static void LoadStyles(string styleDirectory, string defaultStyle)
        {
            // The default is required whenever a directory is configured, because LoadSupplement
            // falls back to it.
            if (string.IsNullOrEmpty(defaultStyle))
                throw new StyleLoadException("A vector style directory was set without a default style.");


            var style = ParseDirectory(styleDirectory);
            // The parsed set is swapped in with a single reference assignment, so readers see
            // either the old set or the new one. On failure, the previous set and Default are
            // kept.
            if (style.ContainsKey(defaultStyle))
            {
                styleDictionary = style;
                Default = defaultStyle;
            }
            else
                throw new StyleLoadException(
                    "The default vector style does not exist, or contains no versions which could be parsed.");
        }

        private static Dictionary<string, StyleDefinition> ParseDirectory(string directory)
        {
            var styleDirectories = Directory.GetDirectories(directory);
            var styles = new Dictionary<string, StyleDefinition>();

            foreach (var styleDir in styleDirectories)
            {
                // The style name is the folder's last path segment; for example,
                // ".../styles/Night" becomes "Night".
                var style = ReadStyle(styleDir, Path.GetFileName(styleDir));
                // Specs is empty when every file in the folder failed to load or the folder has no
                // files.
                if (style.Specs.Length == 0)
                    GeoStreamLog.Warn("No versions of style '{0}' could be parsed.", style.Name);
                else
                    styles[style.Name] = style;
            }

            return styles;
        }

        internal static StyleDefinition ReadStyle(string path, string name)
        {
            var style = new StyleDefinition
            {
                Name = name,
            };

            // Each file is tried on its own; a file that throws is logged and skipped, so one bad
            // version does not discard the rest of the style.
            foreach (var file in Directory.GetFiles(path))
            {
                try
                {
                    style.LoadStyle(file);
                }
                catch (Exception e)
                {
                    GeoStreamLog.LogException(e, "Could not load version of style '{0}' from {1}", name, file);
                }
            }

            return style;
        }

        private static string GetDirectory(string key)
        {
            var directory = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(directory)) return string.Empty;

            // A relative path is resolved against the folder of the application config file; for
            // example, "styles" with the config at C:\app\web.config becomes C:\app\styles.
            if (!Path.IsPathRooted(directory))
                directory =
                    Path.Combine(
                        Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), directory);

            if (!Directory.Exists(directory))
                throw new StyleLoadException(string.Format("{0} set to non-existent directory {1}", key, directory));

            return directory;
        }

        #region Slow Vectors

        private const string cNoSuchStyle = "No style called '{0}' could be found";
        private const string cNoSVersion = "No version of style '{0}' exists which meets the given requirements";

        /// <summary>
        /// Returns false with an error message either when the name is unknown or when
        /// TryGetAtLeast finds no suitable version. On success, error is an empty string.
        /// </summary>
        public static bool TryGetStyle(string name, VectorStyleVersion version, out IMapStyleSupplement style, out string error)
        {
            StyleDefinition vsd;
            if (!styleDictionary.TryGetValue(name, out vsd))
            {
                style = null;
                error = string.Format(cNoSuchStyle, name);
                return false;
            }

            // On failure style is reset to null here; the reference-number overload leaves it as
            // set by TryGetLatestBetween.
            if (!vsd.TryGetAtLeast(version, out style))
            {
                style = null;
                error = string.Format(cNoSVersion, name);
                return false;
            }

            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Selects a version through TryGetLatestBetween using the two reference numbers, and
        /// reports errors with the same messages as the other overload.
        /// </summary>
        public static bool TryGetStyle(string name, int referenceDevice, int referencePackage, out IMapStyleSupplement style,
            out string error)
        {
            StyleDefinition vsd;
            if (!styleDictionary.TryGetValue(name, out vsd))
            {
                error = string.Format(cNoSuchStyle, name);
                style = null;
                return false;
            }

            if (!vsd.TryGetLatestBetween(referenceDevice, referencePackage, out style))
            {
                error = string.Format(cNoSVersion, name);
                return false;
            }

            error = string.Empty;
            return true;
        }

        #endregion

        public static IStyleSupplement LoadSupplement(string name, string styleName, VectorStyleVersion version)
        {
            try
            {
                return VectorSupplementLoader.FindSupplement(name, styleName, version);
            }
            catch (StyleNotFoundException)
            {
                // If the requested style already is the default, retrying would repeat the same
                // lookup, so the exception is rethrown. A StyleNotFoundException from the fallback
                // lookup also propagates to the caller.
                if (styleName == Default)
                    throw;
                return VectorSupplementLoader.FindSupplement(name, Default, version);
            }
        }
    }
}
