/*
 * Loads vector style supplement definitions from an XML config file into a static table, then
 * answers lookups and metadata queries from that table. TryReload drives loading: LoadConfig reads
 * the file, and ParseConfig walks each Supplement element, its Versions and their Variants. Helper
 * methods pull in TileJSON, sprite ids, descriptions, tokens and layer files and build
 * MapboxSupplement objects, which are grouped into SupplementDefinition instances. All shared
 * state is static and guarded by one lock object. A failed load sets a flag that makes every
 * reader throw until a later reload succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NativeInterop;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Nii.JSON;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
    public class VectorSupplementLoader
    {
        // Dont't forget to update this if you make changes to vectorsupplement.config
        internal const string SupplementsElement = "Supplements";
        /// <summary>
        /// Element, attribute and file names that the parser looks up in the XML; each lookup
        /// matches the name exactly, so the config file must use the same spelling and case.
        /// </summary>
        internal const string SupplementElement = "Supplement";
        internal const string VersionsElement = "Versions";
        internal const string VersionElement = "Version";
        internal const string TypeAttribute = "Type";
        internal const string MapboxType = "Mapbox";
        internal const string VariantsElement = "Variants";
        internal const string VariantElement = "Variant";
        internal const string StyleAttribute = "Style";
        internal const string IdAttribute = "Id";
        internal const string SpecAttribute = "Spec";
        internal const string FeatureAttribute = "Feature";
        internal const string RevisionAttribute = "Revision";
        internal const string TileJsonElement = "TileJson";
        internal const string SpriteIdElement = "SpriteId";
        internal const string UrlAttribute = "Url";
        internal const string DescriptionElement = "Description";
        internal const string LayersElement = "Layers";
        internal const string TokensElement = "Tokens";
        internal const string PathAttribute = "Path";
        /// <summary>
        /// File that sits in each sprite's directory and holds an integer minor version;
        /// GetSpriteUrl appends that number to the sprite id.
        /// </summary>
        internal const string MinorVersionFileName = "minor_version.txt";
        internal const string TokenElement = "Token";
        internal const string NameAttribute = "Name";
        internal const string DescriptionAttribute = "Description";
        internal const string IsOptionalAttribute = "IsOptional";
        /// <summary>
        /// Keys of the JSON object that GetTokens builds for each token.
        /// </summary>
        internal const string NameKey = "name";
        internal const string DescriptionKey = "description";
        internal const string IsOptionalKey = "isOptional";
        /// <summary>
        /// Set by TryReload when a load throws and cleared when a load succeeds; while it is true,
        /// VerifyNoLoadingErrors makes every public lookup throw, even though the tables from the
        /// last good load may still be in place.
        /// </summary>
        private static bool LoadError = false;
        /// <summary>
        /// Maps supplement Id to its definition; LoadConfig replaces the whole dictionary on reload
        /// rather than editing it, so a reload that fails partway never leaves a half-filled table
        /// here.
        /// </summary>
        private static Dictionary<string, SupplementDefinition> sSupplementDefinitions =
            new Dictionary<string, SupplementDefinition>();
        /// <summary>
        /// Lazily built per-supplement view of VersionsByVariant; LoadConfig sets it to null so
        /// that the SupplementVersions getter rebuilds it from the new definitions.
        /// </summary>
        private static Dictionary<string, Dictionary<string, VectorStyleVersion[]>>
            sVersions = null;
        /// <summary>
        /// Single lock shared by loading and by every reader; C# locks are re-entrant, so the
        /// nested use from GetMetadataForAllVariants through SupplementVersions does not deadlock.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// Runs once, before the first use of any static member, so a load has been attempted
        /// before any lookup; the config source is registered with ConfigFileReloader before it is
        /// asked to reload.
        /// </summary>
        static VectorSupplementLoader()
        {
            VectorSupplementConfigSource
                configSource = new VectorSupplementConfigSource();
            ConfigFileReloader.Instance.AddConfigSource(configSource);
            configSource.TryReload();
        }

        internal static
            Dictionary<string, SupplementDefinition>
            Supplements
        {
            get
            {
                lock (sync)
                {
                    // Throws if the last load failed instead of handing out stale definitions.
                    VerifyNoLoadingErrors();
                    return sSupplementDefinitions;
                }
            }
        }

        internal static
            Dictionary<string, Dictionary<string, VectorStyleVersion[]>>
            SupplementVersions
        {
            get
            {
                lock(sync)
                {
                    VerifyNoLoadingErrors();
                    // Builds the cache on first access after each successful load; a missing
                    // config file instead leaves an empty dictionary here directly.
                    if (sVersions == null)
                    {
                        sVersions =
                            new
                            Dictionary<string, Dictionary<string, VectorStyleVersion[]>>
                            ();
                        // One entry per supplement Id, keyed the same way as
                        // sSupplementDefinitions, so the two tables share the same set of keys.
                        foreach (string supplementName
                            in sSupplementDefinitions.Keys)
                        {
                            sVersions.Add(supplementName,
                                          sSupplementDefinitions[supplementName].
                                              VersionsByVariant);
                        }
                    }
                    return sVersions;
                }
            }
        }

        internal static List<SupplementMetadata> GetSupplementMetadata(string variant)
        {
            lock (sync)
            {
                VerifyNoLoadingErrors();
                List<SupplementMetadata> metadata = new List<SupplementMetadata>();
                // A null or empty variant means no filtering, so metadata for every variant of
                // every supplement is returned.
                bool addAll = string.IsNullOrEmpty(variant);

                foreach (SupplementDefinition supplementDefinition
                    in sSupplementDefinitions.Values)
                {
                    // The list is flattened: each definition may add several entries, and their
                    // order follows the dictionary's enumeration order.
                    metadata.AddRange(addAll
                                          ? supplementDefinition.GetMetadata()
                                          : supplementDefinition.GetMetadata(variant));
                }

                return metadata;
            }
        }

        /// <summary>
        /// Resolves metadata for specific (supplement name, version) pairs instead of listing
        /// everything; a pair that cannot be matched throws StyleNotFoundException from
        /// FindSupplement, which aborts the whole call.
        /// </summary>
        internal static List<SupplementMetadata> GetSupplementMetadata(
            string variant,
            List<KeyValuePair<string, VectorStyleVersion>> requestedVersions)
        {
            lock (sync)
            {
                VerifyNoLoadingErrors();
                List<SupplementMetadata> supplementMetadata =
                    new List<SupplementMetadata>();

                foreach (KeyValuePair<string, VectorStyleVersion>
                    requestedVersion in requestedVersions)
                {
                    string supplementName = requestedVersion.Key;
                    VectorStyleVersion supplementVersion = requestedVersion.Value;

                    // With no variant given, each requested pair expands to one entry per variant
                    // of that supplement; otherwise each pair yields exactly one entry.
                    if (string.IsNullOrEmpty(variant))
                    {
                        supplementMetadata.AddRange(
                            GetMetadataForAllVariants(supplementName,
                                                      supplementVersion));
                    }
                    else
                    {
                        supplementMetadata.Add(
                            GetMetadata(supplementName, variant, supplementVersion));
                    }
                }

                return supplementMetadata;
            }
        }

        /// <summary>
        /// Called while the lock is held. It reads SupplementVersions, which takes the same lock
        /// again, so it must stay on the locking path. The supplement name must already be
        /// configured, because the dictionary indexer throws KeyNotFoundException before
        /// FindSupplement can report a StyleNotFoundException.
        /// </summary>
        private static List<SupplementMetadata> GetMetadataForAllVariants(
            string supplementName,
            VectorStyleVersion desiredVersion)
        {
            List<SupplementMetadata> supplementMetadata =
                new List<SupplementMetadata>();
            // For example, a supplement with variants "day" and "night" gives two metadata
            // entries, each resolved against the same desired version.
            foreach (string variant in SupplementVersions[supplementName].Keys)
            {
                supplementMetadata.Add(FindSupplement(supplementName, variant,
                                                    desiredVersion)
                                           .Metadata);
            }
            return supplementMetadata;
        }

        private static SupplementMetadata GetMetadata(
            string supplementName,
            string variant,
            VectorStyleVersion desiredVersion)
        {
            return
                FindSupplement(supplementName, variant, desiredVersion).Metadata;
        }

        /// <summary>
        /// Looks up the definition under the lock and then asks it for a version matching the
        /// variant and desired version; the version match itself runs outside the lock on the
        /// definition that was taken out.
        /// </summary>
        internal static IStyleSupplement FindSupplement(
            string name,
            string styleVariant,
            VectorStyleVersion desiredVersion)
        {
            SupplementDefinition supplementDefinition;
            lock (sync)
            {
                VerifyNoLoadingErrors();
                // An unknown name and an unmatched version both surface as StyleNotFoundException,
                // with different messages.
                if (!sSupplementDefinitions.TryGetValue(name, out supplementDefinition))
                {
                    throw new StyleNotFoundException(
                        string.Format(
                            "No supplement called '{0}' could be found", name));
                }
            }

            IStyleSupplement supplement;
            if (!supplementDefinition.TryGetVersion(styleVariant,
                                                    desiredVersion,
                                                    out supplement))
            {
                throw new StyleNotFoundException(string.Format(
                            "No version of supplement '{0}' exists which" +
                            " meets the given requirements", name));
            }

            return supplement;
        }

        /// <summary>
        /// Called first by each reader while the lock is held, so it reads the flag as TryReload
        /// last set it.
        /// </summary>
        private static void VerifyNoLoadingErrors()
        {
            if (LoadError)
            {
                throw new VectorSupplementLoaderError(
                    "There is an error in the supplement configuration" +
                    " on this GeoStream");
            }
        }

        /// <summary>
        /// Must be called while the lock is held, because it replaces both static tables; it is
        /// only reached through TryReload.
        /// </summary>
        private static void LoadConfig(string configFile)
        {
            // A missing file is not an error: it clears both tables, logs at Info level and
            // returns normally, so TryReload reports success with no supplements loaded.
            if (!File.Exists(configFile))
            {
                GeoStreamSettings.GeoStreamLog
                    .Info("Vector supplement config file not found at {0}." +
                          " No supplements will be loaded.", configFile);
                sVersions =
                    new
                    Dictionary<string, Dictionary<string, VectorStyleVersion[]>>
                    ();
                sSupplementDefinitions =
                    new Dictionary<string, SupplementDefinition>();
                return;
            }

            XmlDocument document = new XmlDocument();
            document.Load(configFile);
            // The cache is cleared before parsing; sSupplementDefinitions is only replaced if
            // ParseConfig returns, so a parse error keeps the old definitions, which TryReload
            // then hides behind LoadError.
            sVersions = null;
            sSupplementDefinitions = ParseConfig(document);
        }

        /// <summary>
        /// All state and behaviour are static; this constructor does nothing.
        /// </summary>
        public VectorSupplementLoader() {}

        /// <summary>
        /// Expects the document's root element to be Supplements and returns a new dictionary keyed
        /// by supplement Id. Any invalid entry throws VectorSupplementLoaderError or a dictionary
        /// or IO exception, which aborts the whole parse.
        /// </summary>
        internal static
            Dictionary<string, SupplementDefinition>
            ParseConfig(XmlDocument document)
        {
            // The query is relative to the document node, so it only matches when the root element
            // itself is named Supplements.
            XmlElement depthSourceElement =
                (XmlElement)document.SelectSingleNode(
                    SupplementsElement);
            if (depthSourceElement == null)
            {
                throw new VectorSupplementLoaderError(
                    string.Format("{0} is missing the root {1} element",
                                  "vectorsupplement.config",
                                  SupplementElement));
            }

            Dictionary<string, SupplementDefinition>
                supplementDefinitions =
                    new Dictionary<string, SupplementDefinition>();

            // Only direct Supplement children of the root are read; other elements are ignored.
            foreach (XmlNode node
                in depthSourceElement.SelectNodes(SupplementElement))
            {
                LoadSupplement(node, supplementDefinitions);
            }

            return supplementDefinitions;
        }

        /// <summary>
        /// A Supplement without a Versions child is skipped silently, and this check runs before
        /// the Id check, so such an entry is not required to have an Id.
        /// </summary>
        private static void LoadSupplement(
            XmlNode supplementElement,
            Dictionary<string, SupplementDefinition>
                supplementDefinitions)
        {
            XmlNode versionElement = supplementElement.SelectSingleNode(
                VersionsElement);
            if (versionElement == null)
            {
                return;
            }

            string supplementName;
            if (!GetAttribute(supplementElement, IdAttribute, out supplementName))
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement is missing an {0} attribute",
                                  IdAttribute));
            }

            // Starts the description chain; GetDescription later appends the version-level and
            // variant-level descriptions to this text, one line each.
            string description = string.Empty;
            GetDescription(supplementElement, ref description);

            SupplementDefinition supplementDefinition = new SupplementDefinition();
            XmlNodeList variants = versionElement.SelectNodes(VersionElement);
            LoadVersions(variants, supplementDefinition,
                         supplementName, description);
            // Dictionary.Add throws on a duplicate Id, so two Supplement elements with the same Id
            // make the whole load fail.
            supplementDefinitions.Add(supplementName, supplementDefinition);
        }

        private static void LoadVersions(
            XmlNodeList variants,
            SupplementDefinition supplementDefinition,
            string supplementName,
            string description)
        {
            // Each Version element is parsed for its version numbers first, so the error for a
            // missing or unknown Type can name the version.
            foreach (XmlNode node in variants)
            {
                string supplementType;
                VectorStyleVersion supplementVersion = GetVersion(node, supplementName);
                if (!GetAttribute(node, TypeAttribute, out supplementType))
                {
                    throw new VectorSupplementLoaderError(
                        string.Format("Supplement {0}, version {1} has a missing" +
                                      " or empty {2} attribute", supplementName,
                                      supplementVersion, TypeAttribute));
                }

                // Mapbox is the only type that is accepted; any other Type value fails the load.
                if (MapboxType == supplementType)
                {
                    List<IStyleSupplement> newSupplements =
                        LoadMapboxSupplements(
                            node,
                            supplementName,
                            supplementVersion,
                            description);
                    // All variants of one Version element are added to the definition together.
                    supplementDefinition.AddVersions(newSupplements);
                }
                else
                {
                    throw new VectorSupplementLoaderError(
                        string.Format(
                            "Supplement {0}, version {1} is of an unknown type and cannot be loaded",
                            supplementName,
                            supplementVersion));
                }
            }
        }

        /// <summary>
        /// Builds one MapboxSupplement per Variant of a Version. TileJSON, sprite, description and
        /// tokens read at the version level act as defaults that each variant may override. A
        /// Version without a Variants element contributes nothing.
        /// </summary>
        private static List<IStyleSupplement> LoadMapboxSupplements(
            XmlNode versionElement,
            string supplementName,
            VectorStyleVersion desiredVersion,
            string description)
        {
            List<IStyleSupplement> supplements = new List<IStyleSupplement>();
            XmlNode variantsElement =
                versionElement.SelectSingleNode(VariantsElement);
            if (variantsElement == null)
            {
                return supplements;
            }

            // May be empty when the version has no TileJson element; GetVariant then requires each
            // variant to supply its own.
            JSONObject tileJson =
                GetTileJson(versionElement, supplementName);

            string spriteUrl = GetSpriteUrl(versionElement);
            GetDescription(versionElement, ref description);

            // Tokens are checked against the version-level TileJSON here, so Tokens next to a
            // URL-based TileJson fail even if every variant overrides the tile source.
            JsonArray tokens = GetTokens(versionElement, supplementName,
                                         tileJson);

            XmlNodeList variants =
                variantsElement.SelectNodes(VariantElement);

            foreach (XmlNode variant in variants)
            {
                supplements.Add(
                    GetVariant(
                        variant,
                        supplementName,
                        description,
                        spriteUrl,
                        tileJson,
                        desiredVersion,
                        tokens));
            }
            return supplements;
        }

        /// <summary>
        /// Merges variant-level settings over the version defaults and then validates the result. A
        /// variant's own TileJson replaces the base one and also re-reads tokens from the variant,
        /// so version-level tokens are dropped for that variant even if it declares none. A
        /// variant's SpriteId replaces the sprite, and its Description is appended rather than
        /// replacing.
        /// </summary>
        private static IStyleSupplement GetVariant(
            XmlNode variant,
            string supplementName,
            string description,
            string spriteDirectory,
            JSONObject baseTileJson,
            VectorStyleVersion version,
            JsonArray tokens)
        {
            JSONObject tileJson =
                GetTileJson(variant, supplementName);
            // An empty object means the variant has no TileJson element, so the version-level
            // source and tokens are kept.
            if (tileJson.Count > 0)
            {
                baseTileJson = tileJson;
                tokens = GetTokens(variant, supplementName, baseTileJson);
            }

            // For example, supplement "Roads", version "Major", variant "Night" descriptions
            // combine into "Roads\nMajor\nNight"; descriptions that are missing or empty are
            // skipped, with no blank lines.
            GetDescription(variant, ref description);

            string spriteId = GetSpriteUrl(variant);
            if (!string.IsNullOrEmpty(spriteId))
            {
                spriteDirectory = spriteId;
            }

            // Checked after the override, so the load fails only when neither the version nor the
            // variant gives a tile source.
            if (baseTileJson.Count == 0)
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement {0}," +
                                  " version {1} has no tile source specified",
                                  supplementName, version));
            }

            string style;
            if (!GetAttribute(variant, StyleAttribute, out style))
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement {0}, version {1} has a missing or" +
                                  " empty Style attribute", supplementName,
                                  version));
            }

            // The Layers file is read per variant; there is no version-level default for it.
            JsonArray layers = GetTiles(variant, supplementName, version);

            return new MapboxSupplement(supplementName,
                                        description,
                                        style,
                                        baseTileJson,
                                        layers,
                                        version,
                                        spriteDirectory,
                                        tokens);
        }

        /// <summary>
        /// Returns false when the node has no attributes, when the attribute is absent or when its
        /// value is empty, and sets the out value to an empty string or the empty value in those
        /// cases; callers rely on it never being null.
        /// </summary>
        private static bool GetAttribute(XmlNode node, string attributeName,
                                         out string attributeValue)
        {
            attributeValue = string.Empty;
            XmlAttributeCollection attributes = node.Attributes;
            if (attributes == null)
            {
                return false;
            }

            XmlNode attributeItem = attributes.GetNamedItem(attributeName);
            if (attributeItem == null)
            {
                return false;
            }

            attributeValue = attributeItem.InnerText;
            return !string.IsNullOrEmpty(attributeValue);
        }

        /// <summary>
        /// Reads Spec as required, Feature as optional and Revision as optional but only allowed
        /// when Feature is present; missing optional parts default to 0. For example, Spec="2"
        /// Feature="5" gives (2, 5, 0), while Spec="2" Revision="1" fails.
        /// </summary>
        private static VectorStyleVersion GetVersion(XmlNode variant,
                                                     string supplementName)
        {
            XmlAttributeCollection attributesCollection = variant.Attributes;
            if (attributesCollection == null)
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement {0} contains a version with a missing" +
                                  " or empty {1} attribute", supplementName,
                                  SpecAttribute));
            }

            // Zero defaults are what an omitted Feature or Revision becomes in the resulting
            // version.
            int apiRev = 0;
            int layerRev = 0;
            int tileRev = 0;
            XmlNode specAttribute = attributesCollection.GetNamedItem(SpecAttribute);
            XmlNode layerRevAttribute = attributesCollection.GetNamedItem(FeatureAttribute);
            XmlNode tileRevAttribute = attributesCollection.GetNamedItem(RevisionAttribute);

            if (specAttribute == null)
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement {0} contains a version with a missing or empty {1} attribute",
                                  supplementName, SpecAttribute));
            }
            // Unlike GetAttribute, an empty Spec value is not caught by a separate check; it fails
            // here as unparseable.
            if (!int.TryParse(specAttribute.InnerText,
                              out apiRev))
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement {0} contains a {1} value that could not be parsed",
                                  supplementName, SpecAttribute));
            }


            if (layerRevAttribute != null)
            {
                if (!int.TryParse(layerRevAttribute.InnerText,
                                  out layerRev))
                {
                    throw new VectorSupplementLoaderError(
                        string.Format("Supplement {0} contains a {1} value that could not be parsed",
                                      supplementName, FeatureAttribute));
                }
            }

            // A Revision only has meaning under a Feature value, so a Revision without a Feature
            // is rejected rather than defaulting Feature to 0.
            if (tileRevAttribute != null)
            {
                if (layerRevAttribute == null)
                {
                    throw new VectorSupplementLoaderError(
                        string.Format("A version of supplement {0} contains a {1}" +
                                      " attribute but no {2} attribute",
                                      supplementName,
                                      RevisionAttribute,
                                      FeatureAttribute));
                }
                if (!int.TryParse(tileRevAttribute.InnerText,
                                  out tileRev))
                {
                    throw new VectorSupplementLoaderError(
                        string.Format("Supplement {0} contains a {1} value that could not be parsed",
                                      supplementName, RevisionAttribute));
                }
            }
            return new VectorStyleVersion(apiRev, layerRev, tileRev);
        }

        /// <summary>
        /// Returns an empty JSONObject when there is no TileJson element, and callers test Count to
        /// detect that. When both are present, a Path attribute takes precedence over Url.
        /// </summary>
        private static JSONObject GetTileJson(XmlNode versionElement,
                                              string supplementName)
        {
            XmlNode tileJsonNode = versionElement.SelectSingleNode(TileJsonElement);
            JSONObject tileJson = new JSONObject();
            if (tileJsonNode == null)
            {
                return tileJson;
            }
                
            string path;
            if (GetAttribute(tileJsonNode, PathAttribute, out path))
            {
                tileJson = GetTileJsonFromPath(path);
            }
            else
            {
                tileJson = GetTileJsonFromUrl(supplementName,
                                              tileJsonNode);
            }
            return tileJson;
        }

        /// <summary>
        /// Returns an empty string when there is no SpriteId element. Otherwise it returns the id
        /// with the minor version read from disk. For example, id "a_b" reads
        /// SpriteDirectory/a\b/minor_version.txt, and if that file holds "3" the result is "a_b.3".
        /// </summary>
        private static string GetSpriteUrl(XmlNode versionElement)
        {
            XmlNode spriteElement = versionElement.SelectSingleNode(SpriteIdElement);
            if (spriteElement == null)
            {
                return string.Empty;
            }

            string spriteId = spriteElement.InnerText;
            // Underscores in the id become directory separators, so nested sprite folders are
            // addressed by a flat id.
            string minorVersionPath = Path.Combine(spriteId.Replace('_', '\\'),
                MinorVersionFileName);

            string minorVersionDirectory =
                Path.Combine(
                    StyleCatalog.SpriteDirectory,
                    minorVersionPath);
            int minVersion;
            // File.ReadAllText throws when the file is missing; that exception, like the parse
            // failure below, fails the whole load through TryReload.
            if (int.TryParse(File.ReadAllText(minorVersionDirectory),
                             out minVersion))
            {
                return string.Format("{0}.{1}", spriteId, minVersion);
            }

            throw new VectorSupplementLoaderError(string.Format("Sprite at path" +
                                                                " {0} does not" +
                                                                " contain a" +
                                                                " valid {1}" +
                                                                " file",
                                                                minorVersionPath,
                                                                MinorVersionFileName));
        }

        /// <summary>
        /// Relative paths are resolved against the directory of the application's configuration
        /// file, not the process working directory; for example, "tiles/base.json" next to the app
        /// config resolves to that config's folder plus tiles/base.json.
        /// </summary>
        private static JSONObject GetTileJsonFromPath(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(Path.GetDirectoryName(AppDomain
                                                              .CurrentDomain
                                                              .SetupInformation
                                                              .ConfigurationFile),
                                    path);
            }

            if (!File.Exists(path))
            {
                throw new VectorSupplementLoaderError(string.Format("{0} not found",
                                                                    path));
            }
            // The whole file is parsed as one JSON object; the JSONObject constructor decides how
            // malformed content is handled.
            return new JSONObject(File.ReadAllText(path));
        }

        /// <summary>
        /// Used only when the TileJson element has no Path attribute. It builds a two-key object
        /// holding the source type and url instead of fetching anything. The "url" key it writes is
        /// what VerifyNonExistant later checks to reject tokens.
        /// </summary>
        private static JSONObject GetTileJsonFromUrl(string supplementName,
                                                     XmlNode tileJsonNode)
        {
            string url;
            if (!GetAttribute(tileJsonNode, UrlAttribute, out url))
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement {0} contains a TileJSON source" +
                                  " without path or url", supplementName));
            }

            string tileJsonType;
            if (!GetAttribute(tileJsonNode, TypeAttribute, out tileJsonType))
            {
                throw new VectorSupplementLoaderError(string.Format(
                            "TileJSON source for supplement {0}" +
                            " specified by url {1} has a missing" +
                            " or empty {2} attribute", supplementName,
                            url, TypeAttribute));
            }
            JSONObject tileJson = new JSONObject();
            tileJson["type"] = tileJsonType;
            tileJson["url"] = url;
            return tileJson;
        }

        /// <summary>
        /// Appends the element's Description text to the running description, using a newline as
        /// separator. It leaves the value unchanged when the element or its text is missing or
        /// empty, and takes the text as is when nothing came before it.
        /// </summary>
        private static void GetDescription(XmlNode supplementElement,
                                           ref string description)
        {
            XmlNode descriptionElement = supplementElement.SelectSingleNode("Description");
            if (descriptionElement == null)
            {
                return;
            }

            string supplementDescription = descriptionElement.InnerText;
            if (string.IsNullOrEmpty(supplementDescription))
            {
                return;
            }

            if (string.IsNullOrEmpty(description))
            {
                description = supplementDescription;
            }
            else
            {
                description += "\n" + supplementDescription;
            }
        }

        /// <summary>
        /// Reads the Layers element's Path, resolves it the same way as GetTileJsonFromPath and
        /// parses the file as a JSON array; a Layers element is required on every variant.
        /// </summary>
        private static JsonArray GetTiles(XmlNode versionElement,
                                          string name,
                                          VectorStyleVersion version)
        {
            XmlNode layerSourceElement = versionElement.SelectSingleNode(LayersElement);
            if (layerSourceElement == null)
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Supplement {0}, version {1} has no {2} element",
                                  name, version, LayersElement));
            }

            string path;
            if (!GetAttribute(layerSourceElement, PathAttribute, out path))
            {
                throw new VectorSupplementLoaderError(
                    string.Format("Layers source for supplement {0}, version {1} has" +
                                  " a missing or empty {2} attribute",
                                  name, version, PathAttribute));
            }
            
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(Path.GetDirectoryName(AppDomain
                                                              .CurrentDomain
                                                              .SetupInformation
                                                              .ConfigurationFile),
                                    path);
            }

            if (!File.Exists(path))
            {
                throw new VectorSupplementLoaderError(string.Format("{0} not found",
                                                                    path));
            }
            return new JsonArray(File.ReadAllText(path));
        }

        /// <summary>
        /// Any TileJSON object carrying a "url" key, which GetTileJsonFromUrl always adds, is
        /// rejected once tokens are present.
        /// </summary>
        private static void VerifyNonExistant(JSONObject tileJson)
        {
            if (tileJson.has("url"))
            {
                throw new VectorSupplementLoaderError(
                    "Tokens are not compatible with TileJSON loaded from a URL");
            }
        }

        /// <summary>
        /// Returns an empty array when there is no Tokens element, and only then skips the TileJSON
        /// check. Each Token element becomes a JSON object with name, description and isOptional. A
        /// missing Name or an IsOptional value that is not a boolean fails the load.
        /// </summary>
        private static JsonArray GetTokens(XmlNode versionElement,
                                           string supplementName,
                                           JSONObject tileJson)
        {
            JsonArray tokens = new JsonArray();
            XmlNode tokensNode = versionElement.SelectSingleNode(TokensElement);
            if (tokensNode == null)
            {
                return tokens;
            }
            
            VerifyNonExistant(tileJson);
            XmlNodeList tokenArray = tokensNode.SelectNodes(TokenElement);
            foreach (XmlNode token in tokenArray)
            {
                string name;
                if (!GetAttribute(token, NameAttribute, out name))
                {
                    throw new VectorSupplementLoaderError(
                        string.Format("Supplement {0} contains a token without a" +
                                      " name attribute", supplementName));
                }
                string isOptionalString;
                if (!GetAttribute(token, IsOptionalAttribute, out isOptionalString))
                {
                    // An absent IsOptional attribute counts as not optional.
                    isOptionalString = "false";
                }

                bool isOptional;
                // Parsing only validates the value; the stored isOptional entry is the original
                // string, so IsOptional="True" is stored as "True" and an absent attribute as
                // "false".
                if (!bool.TryParse(isOptionalString, out isOptional))
                {
                    throw new VectorSupplementLoaderError(
                        string.Format("Supplement {0} isOptional attribute does not convert" +
                                      " to a boolean", supplementName));
                }
                
                string description;
                // The return value is ignored, so a missing description is stored as an empty
                // string rather than left out.
                GetAttribute(token, DescriptionElement, out description);

                Dictionary<string, object> definition = new Dictionary<string, object> {
                    { NameKey, name },
                    { DescriptionKey, description },
                    { IsOptionalKey, isOptionalString }
                };
                JSONObject tokenJson = new JSONObject(definition);
                tokens.Add(tokenJson);
            }
            return tokens;
        }

        /// <summary>
        /// Holding the lock for the whole load means readers wait until both tables are replaced,
        /// never seeing a mix of old and new state. It catches every exception, records it in
        /// LoadError and the log, and returns false instead of throwing. A later successful call
        /// clears the flag.
        /// </summary>
        internal static bool TryReload(string vectorSupplementFilePath)
        {
            lock (sync)
            {
                try
                {
                    LoadConfig(vectorSupplementFilePath);
                    LoadError = false;
                    return true;
                }
                catch (Exception ex)
                {
                    LoadError = true;
                    GeoStreamSettings.GeoStreamLog.LogException(
                        ex,
                        string.Format(
                            "Failed to load supplements from {0}. Exception: {1}",
                            vectorSupplementFilePath, ex.Message));
                    return false;
                }
            }
        }
    }
}
