namespace Zennetia.SyraLor
{
    using Zennetia.SyraLor.Compiler.Assembler;
    using Zennetia.SyraLor.Exceptions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    
    /// <summary>
    /// Class to represent a fully compiled map style.  
    /// <para>
    /// MapStyles can be created using the <see cref="O:Zennetia.SyraLor.MapStyle.Create"/> methods which can create a
    /// MapStyle directly from a text file (ending in .mdl) or a compiled/encrypted file (ending in .ecm).
    /// </para>
    /// <para>
    /// MapStyles can be loaded dynamically, either from the filesystem or a stream.  Loading the style from a stream
    /// is the way to load embedded MapStyles.
    /// </para>
    /// <para>
    /// Each style has different parameters that effect the display of the map.  Parameters can be set using
    /// the <see cref="O:Zennetia.SyraLor.MapStyle.SetParameter"/> methods.
    /// </para>
    /// </summary>
    public class MapStyle
    {
        /// <summary>
        /// The source bytes of the style (as read, before decryption)
        /// </summary>
        internal byte[] SourceBytes;

        internal bool IsEncrypted;

        // Hash of the style source, used as the Id when the style has no name or version
        internal string ContentHash;

        internal int[] ParameterValues;

        /// <summary>
        /// Binary translation of style
        /// </summary>
        internal byte[] CompiledBytes;

        /// <summary>
        /// The symbol table tracks the parameter names used, and assigns each one a number (starting at 0), which is used to reference parameter
        /// values at runtime
        /// </summary>
        internal SymbolTable Symbols;

        /// <summary>
        /// Maps the names of the parameters exposed by the style to their index in the parameter values
        /// </summary>
        internal Hashtable ParameterIndices;

        /// <summary>
        /// The properties defined in the style
        /// </summary>
        internal Hashtable Properties;

        internal NativeInterop.TextStyleCompiler Compiler;

        internal Dictionary<string, object> TemplateVariables;

        private int numParameters;

        private bool isSigned;

        private static MapStyle defaultStyle;

        private static MapStyle transparent;

        private static MapStyle mobileStyle;

        private static MapStyle mainLegacyStyle;

        private static MapStyle vectorDefaultStyle;

        private static MapStyle speedLimitsStyle;

        private static MapStyle trafficStyle;

        /// <summary>
        /// Initializes a new instance of the MapStyle class.
        /// </summary>
        /// <param name="rawCode">The raw code.</param>
        /// <param name="symbols">The symbols.</param>
        /// <param name="paramNames">The param names.</param>
        /// <param name="properties">The properties.</param>
        private MapStyle(byte[] rawCode, SymbolTable symbols, Hashtable paramNames, Hashtable properties)
        {
            CompiledBytes = rawCode;
            this.Symbols = symbols;
            this.ParameterIndices = paramNames;
            this.Properties = properties;

            TemplateVariables = new Dictionary<string, object>();

            // Sized from the symbol table, not from the exposed parameters, so every symbol gets a
            // slot and indices from ParameterIndices always fall inside this array.
            ParameterValues = new int[symbols.Count];
            for (int i = 0; i < ParameterValues.Length; i++)
            {
                // -1.0 is the "unset" marker for every parameter slot; SetParameter rejects
                // negative values, so a client can never store it, and ClearParameter writes it
                // back. Values are kept as raw float bits so they can be handed over as ints.
                ParameterValues[i] = NativeInterop.NativeMapHandle.FloatToIntBits(-1.0f);
            }
        }

        /// <summary>
        /// Initializes a new instance of the MapStyle class from a compiler
        /// </summary>
        /// <param name="rawXml">The source bytes of the style</param>
        /// <param name="decrypted">Whether the source was encrypted</param>
        /// <param name="compiler">The compiler that compiled the style</param>
        /// <param name="rawCode">The compiled code</param>
        /// <param name="isSigned">Whether the decryptor found the source signed</param>
        internal MapStyle(byte[] rawXml, bool decrypted, NativeInterop.TextStyleCompiler compiler, byte[] rawCode, bool isSigned)
            : this(rawCode, compiler.symbols, compiler.paramNames, compiler.properties)
        {
            this.IsEncrypted = decrypted;
            // The hash is taken over the source bytes as read, before decryption, so an encrypted
            // and a plain copy of the same style get different ContentHash values.
            this.ContentHash = EncryptData(rawXml);
            this.Compiler = compiler;
            this.SourceBytes = rawXml;
            // ParameterCount comes from the compiler and is kept apart from the symbol count;
            // SaveToBinary writes it as the count of the third section.
            this.numParameters = compiler.ParameterCount;
            this.isSigned = isSigned;
        }


        /// <summary>
        /// Names of the built-in parameters
        /// </summary>
        internal static readonly List<string> ParameterKeys = new List<string> 
        {	"****UNUSEDSLOT*****",
            "%SCALE",
            "%QUALITY",
            "%CENTER_LAT",
            "%CENTER_LON",
            "%HAVE_GLOBAL",
            "%PLATFORM",
            "%ZOOM",
            "%PSMEQ"
        };

        private static object staticlock = new object();

        /// <summary>
        /// Whether the decryptor found the style source signed
        /// </summary>
        internal bool IsSigned
        {
            get { return isSigned; }
        }


        internal NativeInterop.NativeMapHandle CreateParameterReader()
        {
            return new NativeInterop.NativeMapHandle(this);
        }

        internal int ParameterCount
        {
            get { return numParameters; }
        }

        /// <summary>
        /// Gets the parameters exposed by this style that may be set using the <see cref="O:Zennetia.SyraLor.MapStyle.SetParameter"/> method.
        /// </summary>
        /// <value>The parameters.</value>
        /// <returns>
        /// An array of parameters for this style.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Styles may expose Parameters which may be set be the client code, in order to alter it's visual appearance.
        /// </para>
        /// </remarks>
        public string[] ParameterNames
        {
            get
            {
                ArrayList al = new ArrayList();
                foreach (DictionaryEntry de in ParameterIndices)
                {
                    // Keys are stored with their leading '%', for example "%ZOOM" is reported as
                    // "ZOOM". The order follows the Hashtable and is not stable.
                    al.Add(de.Key.ToString().TrimStart('%'));
                }

                return (string[])al.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Checks whether a given parameter is exposed by the map
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if the style exposes the parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool HasParameter(string name)
        {
            // Lookups go through NormalizeParameterName, so "zoom", "%zoom" and "%ZOOM" all match.
            // An empty name throws instead of returning false.
            return (ParameterIndices[NormalizeParameterName(name)] != null);
        }

        /// <summary>
        /// Sets a template variable, which may be used within the main map.
        /// </summary>
        /// <param name="name">The variable name</param>
        /// <param name="value">Value of the variable, which may be a string, integer, long, or bool</param>
        public void SetTemplateVariable(string name, object value)
        {
            // This only changes this instance's dictionary. The compiled code was produced with
            // the variables given at creation, so a change here does not recompile the style.
            TemplateVariables[name] = value;
        }

        /// <summary>
        /// Gets a template variable
        /// </summary>
        /// <param name="name">The variable name</param>
        public object GetTemplateVariable(string name)
        {
            object val;
            TemplateVariables.TryGetValue(name, out val);
            return val;
        }

        /// <summary>
        /// Gets the current value of a given parameter.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <returns>Current value of the parameter, or zero if <paramref name="name"/> is not a parameter supported by this style</returns>
        public float GetParameterValue(string name)
        {
            object varIndex = ParameterIndices[NormalizeParameterName(name)];
            if (varIndex != null)
            {
                return NativeInterop.NativeMapHandle.IntBitsToFloat(ParameterValues[((int)varIndex)]);
            }
            // An unknown name gives 0, while an exposed but unset parameter gives -1, so callers
            // can tell the two apart.
            return 0.0f;
        }

        /// <summary>
        /// Clears the parameter value (sets to the default)
        /// </summary>
        /// <param name="name"></param>
        public void ClearParameter(string name)
        {
            object varIndex = ParameterIndices[NormalizeParameterName(name)];
            if (varIndex != null)
            {
                ParameterValues[((int)varIndex)] = NativeInterop.NativeMapHandle.FloatToIntBits(-1.0f);
            }
        }

        /// <summary>
        /// Returns the name of the style
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return GetProperty("name");
            }
        }

        /// <summary>
        /// Returns the version of the style
        /// </summary>
        public string Version
        {
            get { return GetProperty("version"); }
        }

        /// <summary>
        /// Style Id has a maximum possible length of 32 and this returns
        /// the full style Id or a truncated version of it if is
        /// longer then the maximum length of 32
        /// </summary>
        internal string ShortId
        {
            get
            {
                string styleStyle = Id;
                // For example, a 40-character "name_version" Id becomes its first 32 characters,
                // so two styles whose Ids share a 32-character prefix get the same ShortId.
                if (styleStyle.Length > 32)
                {
                    styleStyle = styleStyle.Substring(0, 32);
                }

                return styleStyle;
            }
        }

        /// <summary>
        /// Gets the Id of the style.
        /// </summary>
        public string Id
        {
            get
            {
                // Compose a path from the name and version properties, or just use the hash if they don't exist
                if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Version))
                {
                    return string.Format("{0}_{1}", Name, Version);
                }
                return ContentHash;
            }
        }

        /// <summary>
        /// Gets an array of all the supported property names.
        /// </summary>
        /// <returns></returns>
        public string[] GetPropertyNames()
        {
            string[] names = new string[Properties.Count];
            Properties.Keys.CopyTo(names, 0);
            return names;
        }

        /// <summary>
        /// Returns the description of the style
        /// </summary>
        public string Description
        {
            get { return GetProperty("description"); }
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <returns>The value of the property, or an empty string if the style does not define it</returns>
        /// <remarks>
        /// <para>
        /// The property name is looked up in lower case.
        /// </para>
        /// </remarks>
        public string GetProperty(string name)
        {
            // Property names are lowered before lookup. A null name throws, and a missing property
            // gives "" rather than null.
            return ((string)Properties[name.ToLower()]) ?? "";
        }

        private static string EncryptData(byte[] rawCode)
        {
            HashAlgorithm hash = new SHA512CryptoServiceProvider();
            byte[] raw = hash.ComputeHash(rawCode);

            StringBuilder sb = new StringBuilder(raw.Length * 2);
            for (int i = 0; i < raw.Length; i++)
            {
                // "X" has no width, so a byte below 16 yields one hex digit instead of two. The
                // string is therefore shorter than 128 characters whenever such bytes occur, and
                // different hashes can map to the same text (0x01,0x23 and 0x12,0x03 both give
                // "123").
                sb.Append(raw[i].ToString("X", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Saves the map to a stream
        /// </summary>
        /// <param name="s">Stream to save to</param>
        public void SaveToBinary(Stream s)
        {
            // Disposing the writer also closes s, so the caller's stream cannot be used after this
            // call.
            using (BinaryWriter writer = new BinaryWriter(s))
            {
                // Write the engine version
                uint version = GbInit.GetManagedVersion();
                // The version comes first so CreateFromBinary can reject a file from another
                // engine version before reading anything else.
                writer.Write(version);


                // The layout is: version, symbols (name, value bits, exposed flag), properties,
                // parameter index entries, then the code length and bytes. CreateFromBinary reads
                // the same sequence, so any change here must be matched there.
                writer.Write(Symbols.Strings.Count);
                for (int i = 0; i < Symbols.Strings.Count; i++)
                {
                    string varName = (string)Symbols.Strings[i];

                    writer.Write(varName);
                    // This writes the current value bits, not the defaults, so parameters set
                    // before saving are restored as set on load.
                    writer.Write(ParameterValues[i]);
                    writer.Write(ParameterIndices.ContainsKey(varName));
                }

                writer.Write(Properties.Count);
                foreach (DictionaryEntry entry in Properties)
                {
                    writer.Write((string)entry.Key);
                    writer.Write(entry.Value.ToString());
                }
                
                writer.Write(ParameterCount);
                for (int i = 0; i < ParameterCount; i++)
                {
                    // Each entry is written as the index as text plus the index itself. The reader
                    // skips these entries, but they must still be written to keep the following
                    // fields aligned.
                    writer.Write(i.ToString(CultureInfo.InvariantCulture));
                    writer.Write(i);
                }

                writer.Write(CompiledBytes.Length);
                writer.Write(CompiledBytes);
            }
        }

        /// <summary>
        /// Creates a Style by loading from a stream
        /// </summary>
        /// <returns></returns>
        /// <exception cref="EndOfStreamException">s did not contain a valid stream</exception>
        /// <exception cref="MapStyleVersionMismatchException">The style was saved by a different version</exception>
        public static MapStyle CreateFromBinary(Stream s)
        {
            // Disposing the reader closes s. A truncated stream ends in EndOfStreamException
            // partway through, and no partial style is returned.
            using (BinaryReader reader = new BinaryReader(s))
            {
                uint managedVersion = reader.ReadUInt32();
                if (managedVersion != GbInit.GetManagedVersion())
                {
                    string message = string.Format("Style created with version {0} but current version of SyraLor is {1}", Settings.FormatVersion(managedVersion), Settings.Version);
                    throw new MapStyleVersionMismatchException(message);
                }

                SymbolTable symbols = new SymbolTable(0);
                Hashtable paramNames = new Hashtable();

                List<int> paramValues = new List<int>();

                {
                    int symbolCount = reader.ReadInt32();
                    for (int i = 0; i < symbolCount; i++)
                    {
                        string symbolName = reader.ReadString();
                        int defaultValue = reader.ReadInt32();
                        bool hasParam = reader.ReadBoolean();

                        // The index is given by position, so symbols are numbered in the order
                        // they were saved, which matches the ParameterValues order written by
                        // SaveToBinary.
                        int varIndex = symbols.Strings.Count;

                        symbols.StringLookup[symbolName] = varIndex;
                        symbols.Strings.Add(symbolName);

                        if (hasParam)
                        {
                            paramNames[symbolName] = varIndex;
                        }

                        paramValues.Add(defaultValue);
                    }
                }

                Hashtable properties = new Hashtable();
                {
                    int propertyCount = reader.ReadInt32();
                    for (int i = 0; i < propertyCount; i++)
                    {
                        string name = reader.ReadString();
                        string value = reader.ReadString();

                        properties[name] = value;
                    }
                }

                // Parameter index entries
                {
                    // These entries are read only to advance the stream; the exposed parameters
                    // are rebuilt from the per-symbol flags read above.
                    int setCount = reader.ReadInt32();
                    for (int s_i = 0; s_i < setCount; s_i++)
                    {
                        reader.ReadString();
                        reader.ReadInt32();
                    }
                }

                int codeLength = reader.ReadInt32();
                byte[] rawCode = reader.ReadBytes(codeLength);

                // The constructor sets every slot to -1, then the initializer overwrites the whole
                // array with the saved values. A style loaded this way has no source, compiler or
                // content hash, so its Id falls back to a null hash when name or version is
                // missing, and Clone would fail on it.
                MapStyle ret = new MapStyle(rawCode, symbols, paramNames, properties)
                {
                    ParameterValues = paramValues.ToArray()
                };

                return ret;
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public MapStyle Clone()
        {
            // A clone recomputes the hash and gets fresh parameter values (all -1) and empty
            // template variables; it shares the compiler and the compiled bytes.
            return new MapStyle(SourceBytes, IsEncrypted, Compiler, CompiledBytes, isSigned);
        }

        /// <summary>
        /// Sets a parameter (generally places some value in a variable to control rendering).
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="val">The val.</param>
        /// <remarks>
        /// <para>
        /// Calls <see cref="O:Zennetia.SyraLor.MapStyle.SetParameter"/> with a float value which is 1 or 0.  
        /// See <see cref="O:Zennetia.SyraLor.MapStyle.SetParameter"/> for additional information.
        /// </para>
        /// </remarks>
        public void SetParameter(string name, bool val)
        {
            SetParameter(name, val ? 1.0f : 0.0f);
        }


        /// <summary>
        /// Sets a parameter (generally places some value in a variable to control rendering).
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="val">The val.</param>
        /// <remarks>
        /// <para>
        /// The parameter name must be the same as that specified in the style (with or without the leading %).
        /// The MapStyle.ParameterNames property can be evaluated to determine the list of parameters exposed by the style.
        /// Names of parameters that the style does not expose are ignored.
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException">val cannot be negative</exception>
        public void SetParameter(string name, float val)
        {
            // A negative value would collide with the -1 "unset" marker, and NaN is not rejected
            // because the comparison is false for it.
            if (val < 0)
            {
                throw new ArgumentOutOfRangeException("val", string.Format("Parameter values must be non-negative ({0})", val));
            }

            SetIndexedParameter(name, NativeInterop.NativeMapHandle.FloatToIntBits(val));
        }

        internal string NormalizeParameterName(string name)
        {
            if (name.Length == 0) throw new UnexpectedArgumentException("Parameter name is an empty string");

            if (name[0] != '%')
            {
                name = "%" + name;
            }

            // ToUpper uses the current culture, so results can differ by locale (for example, the
            // Turkish "i").
            return name.ToUpper();
        }


        internal void SetIndexedParameter(string name, int val)
        {
            object varIndex = ParameterIndices[NormalizeParameterName(name)];
            // A name the style does not expose is ignored silently.
            if (varIndex != null && ParameterValues[((int)varIndex)] != val)
            {
                ParameterValues[((int)varIndex)] = val;
            }
        }

        private static MapStyle ResourceStyle(string resource)
        {
            string path = "Zennetia.SyraLor.MapStyle.MDL." + resource;
            if (resource.EndsWith(".ecm", StringComparison.OrdinalIgnoreCase))
            {
                ArrayList errors;
                // A missing resource passes null into CopyStream, which then throws rather than
                // returning null.
                return CreateFromEncrypted(Assembly.GetExecutingAssembly().GetManifestResourceStream(path), out errors, false);
            }

            return Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(path));
        }

        private static MapStyle ResourceStyle(string resource, bool decode)
        {
            string path = "Zennetia.SyraLor.MapStyle.MDL." + resource;
            if (!decode)
            {
                return Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(path));
            }

            ArrayList errors;
            return CreateFromEncrypted(Assembly.GetExecutingAssembly().GetManifestResourceStream(path), out errors, false);
        }

        private static MapStyle ResourceStyle(string resource, out ArrayList errors, bool DEBUG)
        {
            ArrayList warnings;
            string path = "Zennetia.SyraLor.MapStyle.MDL." + resource;
            if (resource.EndsWith(".ecm", StringComparison.OrdinalIgnoreCase))
            {
                return CreateFromEncrypted(Assembly.GetExecutingAssembly().GetManifestResourceStream(path), out errors, DEBUG);
            }

            return CreateInternal(CopyStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(path)), false, out errors, out warnings, DEBUG);
        }

        /// <summary>
        /// Gets the default style.
        /// </summary>
        /// <value>The default style.</value>
        public static MapStyle DefaultStyle
        {
            get
            {
                // All the standard styles share one lock, so one slow compile blocks the first
                // access to the others.
                lock (staticlock)
                {
                    if (defaultStyle == null)
                    {
                        // Settings.UseLegacyStyle is read only on first access; the style chosen
                        // then is cached for the life of the process.
                        string style = Settings.UseLegacyStyle ? "legacy.ecm" : "navteq.ecm";
                        defaultStyle = LoadStandardStyle("default", style);
                    }

                    return defaultStyle;
                }
            }
        }

        internal static MapStyle VectorStyle
        {
            get
            {
                lock (staticlock)
                {
                    if (vectorDefaultStyle == null)
                    {
                        vectorDefaultStyle = LoadStandardStyle("vector", "vector.ecm");
                    }

                    return vectorDefaultStyle;
                }
            }
        }

        internal static MapStyle SpeedLimitStyle
        {
            get
            {
                lock (staticlock)
                {
                    if (speedLimitsStyle == null)
                    {
                        speedLimitsStyle = LoadStandardStyle("vector-speed-limits", "speedlimits.ecm");
                    }

                    return speedLimitsStyle;
                }
            }
        }

        internal static MapStyle TrafficStyle
        {
            get
            {
                lock (staticlock)
                {
                    if (trafficStyle == null)
                    {
                        trafficStyle = LoadStandardStyle("vector-traffic", "traffic.ecm");
                    }

                    return trafficStyle;
                }
            }
        }

        /// <summary>
        /// Gets the mobile style.
        /// </summary>
        /// <value>The mobile style.</value>
        public static MapStyle MobileStyle
        {
            get
            {
                lock (staticlock)
                {
                    if (mobileStyle == null)
                    {
                        mobileStyle = LoadStandardStyle("mobile", "mobile.ecm");
                    }

                    return mobileStyle;
                }
            }
        }

        /// <summary>
        /// Gets the legacy style.
        /// </summary>
        /// <value>The legacy style.</value>
        public static MapStyle LegacyStyle
        {
            get
            {
                lock (staticlock)
                {
                    if (mainLegacyStyle == null)
                    {
                        mainLegacyStyle = LoadStandardStyle("legacy", "legacy.ecm");
                    }

                    return mainLegacyStyle;
                }
            }
        }

        private static MapStyle LoadStandardStyle(string name, string resourseName)
        {
            MapStyle style = ResourceStyle(resourseName);
            if (style == null)
            {
                // The embedded styles are expected to compile, so a failure is treated as a broken
                // build rather than reported as null.
                throw new InvalidProgramException(string.Format("Could not compile the {0} style", name));
            }

            return style;
        }

        /// <summary>
        /// Gets a dummy style that does not supply any cartography at all.
        /// </summary>
        /// <value>A style useful for creating mapping only interfaces containing no cartography whatsoever.</value>
        /// <remarks>
        /// <para>
        /// The cartography in this style is always empty.
        /// </para>
        /// </remarks>
        public static MapStyle TransparentStyle
        {
            get
            {
                lock (staticlock)
                {
                    if (transparent != null)
                        return transparent;

                    using (MemoryStream s = new MemoryStream())
                    {
                        byte[] buf = Encoding.ASCII.GetBytes(string.Format("BEGIN MAP\nEND MAP"));
                        s.Write(buf, 0, buf.Length);
                        s.Seek(0, SeekOrigin.Begin);
                        // The minimal source "BEGIN MAP\nEND MAP" compiles to a style with no
                        // cartography.
                        transparent = Create(s);
                    }

                    return transparent;
                }
            }
        }


        /// <summary>
        /// Creates a map style from a stream
        /// </summary>
        /// <param name="Chameleon">The stream containing the map text</param>
        /// <returns>The parsed sytle, or <c>null</c> if the stream could not be parsed or compiled</returns>
        /// <remarks>If an uncompiled map.mdl style is created, the map is compiled on each invocation - 
        /// for this reason, a compiled map.ecm should be created wherever possible</remarks>
        public static MapStyle Create(Stream Chameleon)
        {
            ArrayList Errors;
            return Create(Chameleon, out Errors, false);
        }


        /// <summary>
        /// Creates map style from file.   Method automatically recognizes .ECM files as compiled MDL Styles
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="Errors">The errors.</param>
        /// <param name="DebugInfo">if set to <c>true</c> adds debug info styles.</param>
        /// <returns></returns>
        public static MapStyle Create(string filename, out ArrayList Errors, bool DebugInfo)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                string ext = Path.GetExtension(filename).ToLower();
                ArrayList Warnings;
                return CreateInternal(CopyStream(fs), ext == ".ecm", out Errors, out Warnings, DebugInfo);
            }
        }

        /// <summary>
        /// Creates map style from file. Method automatically recognizes .ECM files as compiled MDL Styles
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="Errors">The errors.</param>
        /// <param name="warnings">The warnings.</param>
        /// <param name="DebugInfo">if set to <c>true</c> adds debug info styles.</param>
        /// <returns></returns>
        public static MapStyle Create(string filename, out ArrayList Errors, out ArrayList warnings, bool DebugInfo)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                string ext = Path.GetExtension(filename).ToLower();
                return CreateInternal(CopyStream(fs), ext == ".ecm", out Errors, out warnings, DebugInfo);
            }
        }

        /// <summary>
        /// Creates the specified map from a pre-compiled (but encrypted) map
        /// </summary>
        /// <param name="Chameleon">The Text/Code that describes the map</param>
        /// <param name="Errors">A list of errors that occurred in compiling the map, if any</param>
        /// <param name="DebugInfo">if set to <c>true</c> add source info to the style for debugging purposes</param>
        /// <returns></returns>
        public static MapStyle CreateFromEncrypted(Stream Chameleon, out ArrayList Errors, bool DebugInfo)
        {
            ArrayList Warnings;
            MemoryStream chameleonCopy = CopyStream(Chameleon);
            try
            {
                return CreateInternal(chameleonCopy, true, out Errors, out Warnings, DebugInfo);
            }
            finally
            {
                // The copy is disposed here, but the caller's stream Chameleon is read to its end
                // and left open.
                if (chameleonCopy != null) ((IDisposable)chameleonCopy).Dispose();
            }
        }

        /// <summary>
        /// Creates a map style from file.   Method automatically recognizes .ECM files as compiled MDL Styles
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static MapStyle Create(string filename)
        {
            ArrayList Errors;
            return Create(filename, out Errors, false);
        }

        /// <summary>
        /// Creates the specified map from text
        /// </summary>
        /// <param name="Chameleon">The Text/Code that describes the map</param>
        /// <param name="Errors">A list of errors that occurred in compiling the map, if any</param>
        /// <param name="DebugInfo">if set to <c>true</c> add source info to the style for debugging purposes</param>
        /// <returns></returns>
        public static MapStyle Create(Stream Chameleon, out ArrayList Errors, bool DebugInfo)
        {
            ArrayList dummy;
            return Create(Chameleon, out Errors, out dummy, DebugInfo);
        }

        /// <summary>
        /// Creates the specified map from text
        /// </summary>
        /// <param name="Chameleon">The Text/Code that describes the map</param>
        /// <param name="Errors">A list of errors that occurred in compiling the map, if any</param>
        /// <param name="Warnings">The warnings.</param>
        /// <param name="DebugInfo">if set to <c>true</c> add source info to the style for debugging purposes</param>
        /// <returns></returns>
        public static MapStyle Create(Stream Chameleon, out ArrayList Errors, out ArrayList Warnings, bool DebugInfo)
        {
            using (MemoryStream str = CopyStream(Chameleon))
            {
                return CreateInternal(str, false, out Errors, out Warnings, DebugInfo);
            }
        }

        private static MemoryStream CopyStream(Stream fs)
        {
            MemoryStream str = new MemoryStream();
            int len = 0;
            byte[] buf = new byte[1024];
            // The source is read until Read returns 0, so the stream must be finite; the copy is
            // rewound so readers start at offset 0.
            while ((len = fs.Read(buf, 0, buf.Length)) > 0)
            {
                str.Write(buf, 0, len);
            }

            str.Seek(0, SeekOrigin.Begin);
            return str;
        }

        internal static MapStyle CreateInternal(MemoryStream Chameleon, bool Decode, out ArrayList Errors, out ArrayList Warnings, bool DebugInfo)
        {
            string styleText;
            return Create(Chameleon, null, Decode, out Errors, out Warnings, out styleText, DebugInfo);
        }

        /// <summary>
        /// Runs the template engine over the style source.
        /// </summary>
        /// <param name="Chameleon">The chameleon.</param>
        /// <param name="templateVariables">The template variables.</param>
        /// <param name="Errors">The errors.</param>
        /// <param name="DebugInfo">if set to <c>true</c> [debug info].</param>
        /// <returns>The processed text, or <c>null</c> on error</returns>
        private static string Preprocess(Stream Chameleon, Dictionary<string, object> templateVariables, out ArrayList Errors, bool DebugInfo)
        {
            Errors = null;

            StringBuilder sb = new StringBuilder();

            try
            {
                NativeInterop.TemplateEngine.Render(CopyStream(Chameleon), templateVariables, sb);
            }
            catch (Exception compileErrorException)
            {
                Errors = new ArrayList();
                Errors.Add(compileErrorException.Message);
                return null;
            }

            return sb.ToString();
        }

        private static MapStyle Create(MemoryStream source, Dictionary<string, object> templateVariables, bool decode, out ArrayList Errors, out ArrayList Warnings, out string styleText, bool DebugInfo)
        {
            Errors = null;
            Warnings = null;

            bool isSigned = false;

            Stream text = source;

            // The null check comes after the assignment to text but before any use, so a null
            // source never reaches the decryptor.
            if (source == null) throw new ArgumentNullException("source");

            if (decode)
            {
                // isSigned comes from the decryptor and is stored for IsSigned. Plain sources
                // always leave it false.
                text = CopyStream(NativeInterop.MapStyleDecryptor.Decrypt(source, out isSigned));
            }


            if (templateVariables == null)
            {
                templateVariables = new Dictionary<string, object>();
            }

            styleText = Preprocess(text, templateVariables, out Errors, DebugInfo);

            // A render failure returns null with Errors set, and this path never throws for bad
            // style text.
            if (styleText == null || Errors != null)
            {
                return null;
            }



            MemoryStream emitter = new MemoryStream(Encoding.UTF8.GetBytes(styleText));
            Scanner s = new Scanner(emitter);
            NativeInterop.TextStyleCompiler compiler = new NativeInterop.TextStyleCompiler(s);
            // DEBUG is always forced on here, whatever DebugInfo the caller passed.
            compiler.DEBUG = true;
            compiler.compile();

            // RTL lines are reported as warnings even when compilation later fails, so Warnings
            // can be non-null alongside Errors.
            if (compiler.tokenizer.RtlLineCount > 0)
            {
                Warnings = compiler.tokenizer.LinesHavingRTL;
            }

            if (compiler.errors.count > 0)
            {
                Errors = compiler.errors.ErrorList;
                return null;
            }

            MemoryStream finalize = new MemoryStream();
            compiler.produceExecutableCode(finalize);

            // Code generation can add errors after a clean parse, so the count is checked a second
            // time.
            if (compiler.errors.count > 0)
            {
                Errors = compiler.errors.ErrorList;
                return null;
            }

            // The bytes stored are those of source, the original or encrypted input, not the
            // decrypted or preprocessed text.
            MapStyle ret = new MapStyle(source.ToArray(), decode, compiler, finalize.ToArray(), isSigned);
            if (ret != null)
            {
                foreach (KeyValuePair<string, object> pair in templateVariables)
                {
                    ret.SetTemplateVariable(pair.Key, pair.Value);
                }
            }

            return ret;
        }
    }
}
