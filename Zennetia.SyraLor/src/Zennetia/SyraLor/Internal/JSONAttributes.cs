using System;
using System.Linq;
using Zennetia.SyraLor;
using System.Security;

namespace Zennetia.SyraLor.Internal
{
#pragma warning disable 1717

    /// <summary>
    /// Applies a flag that enums should be serialized as ints
    /// Note, it isn't necessary to mark [Flags] enums this way
    /// but it aligns excactly with the C side.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class JSONSerializeAsInt : Attribute
    {
        /// <summary>
        /// Marker attribute only. It carries no settings.
        /// </summary>
        public JSONSerializeAsInt() { }
    }


    /// <summary>
    /// Specifies optional argument. These arguments don't transfer because of the performance overhead that can be experienced by transfering null strings
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class OptionalMemberAttribute : Attribute
    {
        public OptionalMemberAttribute()
        {
        }
    }

    /// <summary>
    /// Specify toggle for one field or property on a Serializable object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class SerializeAttribute : Attribute
    {
        public SerializeAttribute() { }

        public SerializeAttribute(String serializeAs)
        {
            SerializeAs = serializeAs;
        }

        internal Version m_StartAtVersion = new Version("0.0.0.0");
        /// <summary>
        /// "2147483647.2147483647.2147483647.2147483647" is the largest Version, so by default a
        /// member never stops being serialized.
        /// </summary>
        internal static String MaxPossibleVersion = String.Format("{0}.{0}.{0}.{0}", Int32.MaxValue);
        internal Version m_StopAtVersion = new Version(MaxPossibleVersion);


        public String StartAtVersion
        {
            get { return m_StartAtVersion.ToString(); }
            // The string is parsed with System.Version. A malformed value throws when the setter
            // runs.
            set { m_StartAtVersion = new Version(value); }
        }

        public String StopAtVersion
        {
            get { return m_StopAtVersion.ToString(); }
            set { m_StopAtVersion = new Version(value); }
        }

        public GeoStreamMode OnlyIf { get; set; }

        /// <summary>
        /// Transfers this field or property as xml with this tag instead of the standard metadata members
        /// </summary>
        public String SerializeAs;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false), Unobfuscated]
    public class JSONSerializableAttribute : Attribute
    {
        public JSONSerializableAttribute()
        {
            // Full is set explicitly so an attribute that names no stage still deserializes
            // completely.
            DeserializeStage = JSONDeserializeStage.Full;           // (default, just to be safe)
        }


        public String SerializeAs { get; set; }

        public JSONDeserializeStage DeserializeStage { get; set; }

        public String UseAssembly { get; set; }
    }


    /// <summary>
    /// Applies a tag to rename serialize tags to be backwards
    /// compatible with TM classes in older versions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true/* Special reflection allows non-serializable
                                                                                                                        * classes to be properly identified*/)]
    public class JSONSerializeVersionSpecific : Attribute
    {
        public JSONSerializeVersionSpecific() { }
        /// <summary>
        /// This will replace the default tag for the class
        /// </summary>
        public string SerializeAs { get; set; }
        /// <summary>
        /// This suffix if present will be removed from the default tag to
        /// generate the serialization tag.
        /// </summary>
        public string RemoveSuffix { get; set; }

        /// <summary>
        /// This class will only be serialized as it is if the stream version is less than
        /// this value. If not specified, there is no difference with the version.
        /// </summary>
        public string VersionLessThan { get; set; }

        /// <summary>
        /// Parsed on the first AppliesToVersion call and cached after that. A null VersionLessThan
        /// makes the Version constructor throw ArgumentNullException.
        /// </summary>
        Version _versionLessThan;

        Version CheckCreateVersionLessThan()
        {
            if (_versionLessThan == null)
            {
                _versionLessThan = new Version(this.VersionLessThan);
            }
            return _versionLessThan;
        }

        /// <summary>
        /// Serializer can use this to check if this attribute applies
        /// to a particular stream.
        /// </summary>
        internal bool AppliesToVersion(Version streamVersion)
        {
            // The comparison is strict. For example, with VersionLessThan "2.0", a 2.0 stream does
            // not apply but a 1.9 stream does.
            if (streamVersion < CheckCreateVersionLessThan())
                return true;

            return false;
        }


        /// <summary>
        /// Serializer can use this to resolve the serialization
        /// tag this specific class should be serialized as.
        /// </summary>
        internal string SerializeAsTag(string defaultSerializeAs)
        {
            // An explicit tag takes precedence over suffix removal. For example, "StreetV2" with
            // RemoveSuffix "V2" gives "Street". Without a match, the default tag is returned
            // unchanged.
            if (!string.IsNullOrEmpty(this.SerializeAs))
                return this.SerializeAs;

            if (!string.IsNullOrEmpty(this.RemoveSuffix))
            {
                if (defaultSerializeAs.EndsWith(this.RemoveSuffix))
                    return defaultSerializeAs.Substring(0, defaultSerializeAs.Length - this.RemoveSuffix.Length);
            }
            return defaultSerializeAs;
        }
    }

#pragma warning restore 1717
}
