using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.InternalAPI.Routing.AccessPath;
using NiiJSONObject = Zennetia.SyraLor.Nii.JSON.JSONObject;
using NiiJsonArray = Zennetia.SyraLor.Nii.JSON.JsonArray;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// The JSON form of objects in GeoStream requests and responses. An object is written as a
    /// JSON object whose "_class" member names its type, followed by its members: the [Serialize]
    /// members of a [JSONSerializable] type (those the client's version knows), or what the type's
    /// surrogate writes. Arrays and lists are JSON arrays, enums their names (or numbers, with
    /// [JSONSerializeAsInt]), times and ids tagged strings.
    /// </summary>
    public class InternalJSONFormatter : IDisposable
    {
        public enum JSONFormat
        {
            JSON,
            JSON2,
            Compact,
            StandardJSON,
        }

        /// <summary>
        /// The protocol version of the internal (routing) API.
        /// </summary>
        public static readonly Version INTERNAL_API_VERSION = new Version(4, 0, 0, 0);

        /// <summary>
        /// The first version whose clients read access paths.
        /// </summary>
        public static readonly Version AccessPathJSONVersion = new Version(4, 30, 0, 0);

        /// <summary>
        /// Surrogates with this minimum version are used with every client.
        /// </summary>
        public static readonly Version VersionEverywhere = new Version(0, 0, 0, 0);
        public static readonly Version VersionSeverywhere = VersionEverywhere;
        public static readonly Version VersionAccessPath = AccessPathJSONVersion;

        /// <summary>
        /// The first version whose routing strategy carries custom access keys.
        /// </summary>
        public static readonly Version VersionRoutingStrategychange = new Version(4, 10, 0, 0);

        private const string ClassKey = "_class";
        private const string ValueKey = "_value";

        private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        private readonly Dictionary<Type, IJSONSerializationSurrogate> surrogates = new Dictionary<Type, IJSONSerializationSurrogate>();
        private readonly FormatterConverter converter = new FormatterConverter();

        public InternalJSONFormatter()
        {
            surrogates[typeof(ArrayList)] = new ArrayListSurrogate();
            surrogates[typeof(LatLon[])] = new LatLonArraySurrogate();
            surrogates[typeof(StreetLink)] = new StreetLinkSurrogate(this);
            surrogates[typeof(Street)] = new StreetSurrogate();
            surrogates[typeof(PathPoint)] = new PathPointSurrogate();
            surrogates[typeof(LatLon)] = new LatLonSurrogate();
            surrogates[typeof(System.Drawing.Rectangle)] = new RectangleSurrogate();
            surrogates[typeof(System.Drawing.Point)] = new PointSurrogate();
            surrogates[typeof(Hashtable)] = new HashtableSurrogate();
            surrogates[typeof(BoundingBox)] = new BoundingBoxSurrogate();
            surrogates[typeof(Serialization.JSONObject)] = new JSONObjectSurrogate();
            surrogates[typeof(Serialization.JSONArray)] = new JSONArraySurrogate();
            surrogates[typeof(Exception)] = new ExceptionSurrogate();
            surrogates[typeof(Type)] = new TypeSurrogate();
            surrogates[typeof(Route)] = new RouteSurrogate();
            surrogates[typeof(RouteHighlightData)] = new RouteHighlightDataSurrogate();
        }

        /// <summary>
        /// The version of the client at the other end; null for the current version.
        /// </summary>
        public Version ClientVersion { get; set; }

        /// <summary>
        /// The mode of the request; members marked OnlyIf another mode are left out.
        /// </summary>
        public GeoStreamMode GeoStreamMode { get; set; }

        #region writing

        public void Serialize(Stream stream, object value, JSONFormat format)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            var bytes = new UTF8Encoding(false).GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private void Write(StringBuilder sb, object value)
        {
            if (value == null || Nii.JSON.JSONObject.NULL.Equals(value))
            {
                sb.Append("null");
                return;
            }
            var type = value.GetType();
            if (value is string || value is char)
            {
                WriteString(sb, value.ToString());
                return;
            }
            if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
                return;
            }
            if (type.IsEnum)
            {
                if (type.IsDefined(typeof(JSONSerializeAsInt), false))
                    sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                else
                    WriteString(sb, value.ToString());
                return;
            }
            if (value is float || value is double)
            {
                sb.Append(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            if (type.IsPrimitive || value is decimal)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            if (value is DateTime || value is TimeSpan || value is Guid || value is Version)
            {
                var text = value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) : value.ToString();
                sb.Append('{');
                WriteString(sb, ClassKey);
                sb.Append(':');
                WriteString(sb, type.FullName);
                sb.Append(',');
                WriteString(sb, ValueKey);
                sb.Append(':');
                WriteString(sb, text);
                sb.Append('}');
                return;
            }

            var surrogate = FindSurrogate(type);
            if (surrogate != null)
            {
                var info = new SerializationInfo(type, converter);
                surrogate.Serialize(value, info);
                var members = new List<KeyValuePair<string, object>>();
                foreach (SerializationEntry entry in info)
                    members.Add(new KeyValuePair<string, object>(entry.Name, entry.Value));
                WriteObject(sb, TypeTag(type), members);
                return;
            }

            if (type.IsDefined(typeof(JSONSerializableAttribute), false))
            {
                var members = new List<KeyValuePair<string, object>>();
                foreach (var member in SerializedMembers(type))
                    members.Add(new KeyValuePair<string, object>(member.Name, member.GetValue(value)));
                WriteObject(sb, TypeTag(type), members);
                return;
            }

            if (value is IEnumerable)
            {
                sb.Append('[');
                bool first = true;
                foreach (var item in (IEnumerable)value)
                {
                    if (!first)
                        sb.Append(',');
                    first = false;
                    Write(sb, item);
                }
                sb.Append(']');
                return;
            }

            throw new Exceptions.SerializationException("The type " + type.FullName + " cannot be serialized.");
        }

        private void WriteObject(StringBuilder sb, string tag, List<KeyValuePair<string, object>> members)
        {
            sb.Append('{');
            WriteString(sb, ClassKey);
            sb.Append(':');
            WriteString(sb, tag);
            foreach (var member in members)
            {
                sb.Append(',');
                WriteString(sb, member.Key);
                sb.Append(':');
                Write(sb, member.Value);
            }
            sb.Append('}');
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>
        /// The name the type is written under: its JSONSerializable name (or the name for older
        /// clients), else its full name.
        /// </summary>
        private string TypeTag(Type type)
        {
            string tag = type.FullName;
            var serializable = (JSONSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(JSONSerializableAttribute), false);
            if (serializable != null && !string.IsNullOrEmpty(serializable.SerializeAs))
                tag = serializable.SerializeAs;
            var versionSpecific = (JSONSerializeVersionSpecific)Attribute.GetCustomAttribute(type, typeof(JSONSerializeVersionSpecific), true);
            if (versionSpecific != null && ClientVersion != null && versionSpecific.AppliesToVersion(ClientVersion))
                tag = versionSpecific.SerializeAsTag(tag);
            return tag;
        }

        #endregion

        #region members and surrogates

        private sealed class SerializedMember
        {
            internal string Name;
            internal Type Type;
            internal MemberInfo Member;

            internal object GetValue(object target)
            {
                var field = Member as FieldInfo;
                return field != null ? field.GetValue(target) : ((PropertyInfo)Member).GetValue(target, null);
            }

            internal void SetValue(object target, object value)
            {
                var field = Member as FieldInfo;
                if (field != null)
                    field.SetValue(target, value);
                else
                    ((PropertyInfo)Member).SetValue(target, value, null);
            }
        }

        /// <summary>
        /// The [Serialize] members of the type that this client's version and mode include.
        /// </summary>
        private List<SerializedMember> SerializedMembers(Type type)
        {
            var result = new List<SerializedMember>();
            var seen = new HashSet<string>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var member in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(member is FieldInfo) && !(member is PropertyInfo))
                        continue;
                    var attribute = (SerializeAttribute)Attribute.GetCustomAttribute(member, typeof(SerializeAttribute), true);
                    if (attribute == null)
                        continue;
                    if (ClientVersion != null && (ClientVersion < attribute.m_StartAtVersion || ClientVersion >= attribute.m_StopAtVersion))
                        continue;
                    if (ClientVersion == null && attribute.m_StopAtVersion.ToString() != SerializeAttribute.MaxPossibleVersion)
                        continue;
                    if (attribute.OnlyIf != GeoStreamMode.NotSpecified && (GeoStreamMode & attribute.OnlyIf) == 0)
                        continue;
                    var name = attribute.SerializeAs ?? member.Name;
                    if (!seen.Add(name))
                        continue;
                    var property = member as PropertyInfo;
                    if (property != null && (!property.CanRead || property.GetIndexParameters().Length > 0))
                        continue;
                    result.Add(new SerializedMember
                    {
                        Name = name,
                        Member = member,
                        Type = property != null ? property.PropertyType : ((FieldInfo)member).FieldType,
                    });
                }
            }
            return result;
        }

        private IJSONSerializationSurrogate FindSurrogate(Type type)
        {
            IJSONSerializationSurrogate surrogate;
            for (var t = type; t != null; t = t.BaseType)
            {
                if (surrogates.TryGetValue(t, out surrogate))
                    return Usable(surrogate);
                if (t.IsGenericType)
                {
                    var definition = t.GetGenericTypeDefinition();
                    if (definition == typeof(Dictionary<,>))
                        return Usable(CreateGenericSurrogate(typeof(DictionarySurrogate<,>), t));
                    if (definition == typeof(Set<>))
                        return Usable(CreateGenericSurrogate(typeof(SetSurrogate<>), t));
                }
            }
            return null;
        }

        private IJSONSerializationSurrogate CreateGenericSurrogate(Type surrogateDefinition, Type type)
        {
            IJSONSerializationSurrogate surrogate;
            if (!surrogates.TryGetValue(type, out surrogate))
            {
                surrogate = (IJSONSerializationSurrogate)Activator.CreateInstance(surrogateDefinition.MakeGenericType(type.GetGenericArguments()));
                surrogates[type] = surrogate;
            }
            return surrogate;
        }

        /// <summary>
        /// A surrogate the client's version understands, else null.
        /// </summary>
        private IJSONSerializationSurrogate Usable(IJSONSerializationSurrogate surrogate)
        {
            if (surrogate != null && ClientVersion != null && ClientVersion < surrogate.MinVersion)
                return null;
            return surrogate;
        }

        #endregion

        #region reading

        /// <summary>
        /// Reads JSON text into JSONObject, JSONArray and primitive values.
        /// </summary>
        public static class JSONTokenizer
        {
            public static object Tokenize(Stream stream)
            {
                string text;
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    text = reader.ReadToEnd();
                return TokenizeText(text);
            }

            internal static object TokenizeText(string text)
            {
                text = text.Trim();
                if (text.StartsWith("[", StringComparison.Ordinal))
                    return new Serialization.JSONArray(new NiiJsonArray(text));
                return new Serialization.JSONObject(new NiiJSONObject(text));
            }
        }

        public object Tokenize(Stream stream)
        {
            return JSONTokenizer.Tokenize(stream);
        }

        public object Deserialize(Stream stream)
        {
            return Deserialize(Tokenize(stream), JSONDeserializeStage.Full);
        }

        /// <summary>
        /// Turns tokenized JSON back into objects. The Quick stage reads the same as Full.
        /// </summary>
        public object Deserialize(object tokenized, JSONDeserializeStage stage)
        {
            return Read(tokenized, typeof(object));
        }

        private object Read(object token, Type expected)
        {
            if (token == null || Nii.JSON.JSONObject.NULL.Equals(token))
                return null;

            var obj = token as Serialization.JSONObject;
            if (obj != null)
                return ReadObject(obj, expected);

            var array = token as Serialization.JSONArray;
            if (array != null)
                return ReadArray(array, expected);

            return ConvertPrimitive(token, expected);
        }

        private object ReadArray(Serialization.JSONArray array, Type expected)
        {
            var elementType = typeof(object);
            if (expected.IsArray)
                elementType = expected.GetElementType();
            else if (expected.IsGenericType && expected.GetGenericArguments().Length == 1)
                elementType = expected.GetGenericArguments()[0];

            var items = Array.CreateInstance(elementType, array.Count);
            for (int i = 0; i < array.Count; i++)
                items.SetValue(Read(array[i], elementType), i);

            if (expected.IsArray || expected == typeof(object) || expected.IsAssignableFrom(items.GetType()))
                return items;
            if (typeof(IList).IsAssignableFrom(expected))
            {
                var list = (IList)Activator.CreateInstance(expected);
                foreach (var item in items)
                    list.Add(item);
                return list;
            }
            var constructor = expected.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(elementType) });
            if (constructor != null)
                return constructor.Invoke(new object[] { items });
            return items;
        }

        private object ReadObject(Serialization.JSONObject obj, Type expected)
        {
            object tagValue;
            obj.TryGetValue(ClassKey, out tagValue);
            // The tag may also be [type name, assembly name] (FastRouteMatrixSettings.Deserialize).
            var tagArray = tagValue as Serialization.JSONArray;
            if (tagArray != null && tagArray.Count > 0)
                tagValue = tagArray[0];
            if (!(tagValue is string))
            {
                // Untyped objects stay JSON objects.
                return obj;
            }

            var type = ResolveType((string)tagValue) ?? expected;
            if (type == null || type == typeof(object))
                throw new Exceptions.UnknownJSONTypeException(string.Format("The typename {0} is not known.", tagValue));

            object text;
            if (obj.TryGetValue(ValueKey, out text))
            {
                if (type == typeof(DateTime))
                    return DateTime.Parse((string)text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (type == typeof(TimeSpan))
                    return TimeSpan.Parse((string)text, CultureInfo.InvariantCulture);
                if (type == typeof(Guid))
                    return new Guid((string)text);
                if (type == typeof(Version))
                    return new Version((string)text);
            }

            var surrogate = FindSurrogate(type);
            if (surrogate != null)
            {
                var info = new SerializationInfo(type, converter);
                foreach (var key in obj.Keys)
                {
                    if (key == ClassKey)
                        continue;
                    var value = Read(obj[key], typeof(object));
                    info.AddValue(key, value, value == null ? typeof(object) : value.GetType());
                }
                return surrogate.Deserialize(info, type);
            }

            var instance = SurrogateHelper.CreateInstance(type);
            if (instance == null)
                instance = FormatterServices.GetUninitializedObject(type);
            foreach (var member in SerializedMembers(type))
            {
                object value;
                if (!obj.TryGetValue(member.Name, out value))
                    continue;
                member.SetValue(instance, Read(value, member.Type));
            }
            return instance;
        }

        private object ConvertPrimitive(object value, Type expected)
        {
            if (expected == typeof(object) || expected.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(expected) ?? expected;
            if (target.IsEnum)
            {
                if (value is string)
                    return Enum.Parse(target, (string)value, true);
                return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(char) && value is string)
                return ((string)value).Length > 0 ? ((string)value)[0] : '\0';
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The type a "_class" tag names: a JSONSerializable name or a full type name, looked up
        /// in the loaded assemblies.
        /// </summary>
        private static Type ResolveType(string tag)
        {
            lock (typesByName)
            {
                Type type;
                if (typesByName.TryGetValue(tag, out type))
                    return type;
                type = Type.GetType(tag, false);
                if (type == null)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(tag, false);
                        if (type != null)
                            break;
                    }
                }
                if (type == null)
                {
                    foreach (var candidate in typeof(InternalJSONFormatter).Assembly.GetTypes())
                    {
                        var serializable = (JSONSerializableAttribute)Attribute.GetCustomAttribute(candidate, typeof(JSONSerializableAttribute), false);
                        if (serializable != null && serializable.SerializeAs == tag)
                        {
                            type = candidate;
                            break;
                        }
                    }
                }
                if (type != null)
                    typesByName[tag] = type;
                return type;
            }
        }

        #endregion

        public void Dispose()
        {
            surrogates.Clear();
        }
    }
}
