using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NativeInterop;

namespace Zennetia.SyraLor.Nii.JSON
{
    /// <summary>
    /// An ordered JSON object: keys keep the order in which they were first put, unless a
    /// SortOrderKind asks for sorted output.
    /// </summary>
    public class JSONObject
    {
        /// <summary>
        /// The marker stored for a JSON null, so a key can hold null and still be present.
        /// </summary>
        public static readonly object NULL = new JSONNull();

        private readonly Dictionary<string, object> myHashMap = new Dictionary<string, object>();
        private readonly List<string> myKeyIndexList = new List<string>();

        public JSONObject()
        {
        }

        public JSONObject(string source)
            : this(new JSONTokener(source))
        {
        }

        public JSONObject(IDictionary<string, object> map)
        {
            foreach (var pair in map)
                put(pair.Key, pair.Value);
        }

        internal JSONObject(JSONTokener tokener)
        {
            tokener.ReadObjectInto(this);
        }

        public object this[string key]
        {
            get
            {
                object value;
                return myHashMap.TryGetValue(key, out value) ? value : null;
            }
            set { put(key, value); }
        }

        public ICollection<string> Keys
        {
            get { return myKeyIndexList.AsReadOnly(); }
        }

        public int Count
        {
            get { return myKeyIndexList.Count; }
        }

        /// <summary>
        /// The number of keys in the object.
        /// </summary>
        public int Length()
        {
            return myKeyIndexList.Count;
        }

        public JSONObject put(string key, object value)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (!myHashMap.ContainsKey(key))
                myKeyIndexList.Add(key);
            myHashMap[key] = value ?? NULL;
            return this;
        }

        public bool has(string key)
        {
            return myHashMap.ContainsKey(key);
        }

        public T get<T>(string key)
        {
            object value;
            if (!myHashMap.TryGetValue(key, out value))
                throw new KeyNotFoundException("JSONObject[" + JsonHelpers.Quote(key) + "] not found.");
            return Convert<T>(value);
        }

        public T opt<T>(string key, T defaultValue)
        {
            object value;
            if (!myHashMap.TryGetValue(key, out value) || NULL.Equals(value))
                return defaultValue;
            return Convert<T>(value);
        }

        public Dictionary<string, object> getDictionary()
        {
            return myHashMap;
        }

        internal static T Convert<T>(object value)
        {
            if (value is T)
                return (T)value;
            if (value == null || NULL.Equals(value))
                return default(T);
            if (typeof(T) == typeof(string))
                return (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture);
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ToString(SortOrderKind.Unsorted);
        }

        internal string ToString(SortOrderKind sortOrder)
        {
            var writer = new StringWriter(CultureInfo.InvariantCulture);
            WriteAsString(writer, sortOrder);
            return writer.ToString();
        }

        internal void WriteAsString(TextWriter writer, SortOrderKind sortOrder)
        {
            IEnumerable<string> keys = myKeyIndexList;
            if (sortOrder == SortOrderKind.Ascending)
                keys = myKeyIndexList.OrderBy(k => k, StringComparer.Ordinal);
            else if (sortOrder == SortOrderKind.Descending)
                keys = myKeyIndexList.OrderByDescending(k => k, StringComparer.Ordinal);

            writer.Write('{');
            bool first = true;
            foreach (var key in keys)
            {
                if (!first)
                    writer.Write(',');
                first = false;
                writer.Write(JsonHelpers.Quote(key, sortOrder));
                writer.Write(':');
                WriteValue(writer, myHashMap[key], sortOrder);
            }
            writer.Write('}');
        }

        internal static void WriteValue(TextWriter writer, object value, SortOrderKind sortOrder)
        {
            if (value == null || NULL.Equals(value))
                writer.Write("null");
            else if (value is JSONObject)
                ((JSONObject)value).WriteAsString(writer, sortOrder);
            else if (value is JsonArray)
                ((JsonArray)value).WriteAsString(writer, sortOrder);
            else if (value is string)
                writer.Write(JsonHelpers.Quote((string)value, sortOrder));
            else if (value is bool)
                writer.Write((bool)value ? "true" : "false");
            else if (value is double || value is float)
            {
                var d = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d))
                    throw new ArgumentException("JSON does not allow non-finite numbers.");
                writer.Write(d.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible && value.GetType().IsPrimitive || value is decimal)
                writer.Write(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is IDictionary<string, object>)
                new JSONObject((IDictionary<string, object>)value).WriteAsString(writer, sortOrder);
            else if (value is IEnumerable)
                new JsonArray((IEnumerable)value).WriteAsString(writer, sortOrder);
            else
                writer.Write(JsonHelpers.Quote(value.ToString(), sortOrder));
        }

        private sealed class JSONNull
        {
            public override bool Equals(object obj)
            {
                return obj == null || obj == this;
            }

            public override int GetHashCode()
            {
                return 0;
            }

            public override string ToString()
            {
                return "null";
            }
        }
    }

    /// <summary>
    /// An ordered sequence of JSON values.
    /// </summary>
    public class JsonArray
    {
        private readonly List<object> myArrayList = new List<object>();

        public JsonArray()
        {
        }

        public JsonArray(string source)
        {
            new JSONTokener(source).ReadArrayInto(this);
        }

        public JsonArray(IEnumerable values)
        {
            foreach (var value in values)
                myArrayList.Add(value);
        }

        public object this[int index]
        {
            get { return myArrayList[index]; }
            set { myArrayList[index] = value; }
        }

        /// <summary>
        /// The live list of values.
        /// </summary>
        public IList<object> Values
        {
            get { return myArrayList; }
        }

        public int Count
        {
            get { return myArrayList.Count; }
        }

        public JsonArray put(object value)
        {
            myArrayList.Add(value);
            return this;
        }

        public JsonArray push(object value)
        {
            return put(value);
        }

        public void Add(object value)
        {
            myArrayList.Add(value);
        }

        public override string ToString()
        {
            return ToString(SortOrderKind.Unsorted);
        }

        internal string ToString(SortOrderKind sortOrder)
        {
            var writer = new StringWriter(CultureInfo.InvariantCulture);
            WriteAsString(writer, sortOrder);
            return writer.ToString();
        }

        internal void WriteAsString(TextWriter writer, SortOrderKind sortOrder)
        {
            writer.Write('[');
            for (int i = 0; i < myArrayList.Count; i++)
            {
                if (i > 0)
                    writer.Write(',');
                JSONObject.WriteValue(writer, myArrayList[i], sortOrder);
            }
            writer.Write(']');
        }
    }

    /// <summary>
    /// Reads JSON text. Integers become int, or long when they do not fit; other numbers
    /// become double; null becomes <see cref="JSONObject.NULL"/>.
    /// </summary>
    internal class JSONTokener
    {
        private readonly string mySource;
        private int myIndex;

        internal JSONTokener(string source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            mySource = source;
        }

        private Exception SyntaxError(string message)
        {
            return new FormatException(message + " at character " + myIndex);
        }

        private char NextClean()
        {
            while (myIndex < mySource.Length && char.IsWhiteSpace(mySource[myIndex]))
                myIndex++;
            return myIndex < mySource.Length ? mySource[myIndex++] : '\0';
        }

        private void Back()
        {
            if (myIndex > 0)
                myIndex--;
        }

        internal void ReadObjectInto(JSONObject target)
        {
            if (NextClean() != '{')
                throw SyntaxError("A JSONObject must begin with '{'");
            if (NextClean() == '}')
                return;
            Back();
            while (true)
            {
                char first = NextClean();
                // A key may also stand unquoted (FastRouteMatrixSettings.Deserialize writes _class so).
                if (first != '"' && first != '_' && !char.IsLetter(first))
                    throw SyntaxError("A JSONObject key must be a string");
                int keyStart = myIndex - 1;
                while (first != '"' && myIndex < mySource.Length && mySource[myIndex] != ':' && !char.IsWhiteSpace(mySource[myIndex]))
                    myIndex++;
                var key = first == '"' ? ReadString() : mySource.Substring(keyStart, myIndex - keyStart);
                if (NextClean() != ':')
                    throw SyntaxError("Expected a ':' after a key");
                target.put(key, ReadValue());
                switch (NextClean())
                {
                    case ',':
                        continue;
                    case '}':
                        return;
                    default:
                        throw SyntaxError("Expected a ',' or '}'");
                }
            }
        }

        internal void ReadArrayInto(JsonArray target)
        {
            if (NextClean() != '[')
                throw SyntaxError("A JSONArray must begin with '['");
            if (NextClean() == ']')
                return;
            Back();
            while (true)
            {
                target.put(ReadValue());
                switch (NextClean())
                {
                    case ',':
                        continue;
                    case ']':
                        return;
                    default:
                        throw SyntaxError("Expected a ',' or ']'");
                }
            }
        }

        private object ReadValue()
        {
            char c = NextClean();
            switch (c)
            {
                case '"':
                    return ReadString();
                case '{':
                    Back();
                    var obj = new JSONObject();
                    ReadObjectInto(obj);
                    return obj;
                case '[':
                    Back();
                    var array = new JsonArray();
                    ReadArrayInto(array);
                    return array;
            }
            int start = myIndex - 1;
            while (myIndex < mySource.Length && ",:]}/\\\"[{;=#".IndexOf(mySource[myIndex]) < 0 && !char.IsWhiteSpace(mySource[myIndex]))
                myIndex++;
            var text = mySource.Substring(start, myIndex - start);
            if (text == "true")
                return true;
            if (text == "false")
                return false;
            if (text == "null")
                return JSONObject.NULL;
            int intValue;
            if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
                return intValue;
            long longValue;
            if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
                return longValue;
            double doubleValue;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                return doubleValue;
            throw SyntaxError("Unexpected value '" + text + "'");
        }

        private string ReadString()
        {
            var sb = new StringBuilder();
            while (true)
            {
                if (myIndex >= mySource.Length)
                    throw SyntaxError("Unterminated string");
                char c = mySource[myIndex++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (myIndex >= mySource.Length)
                    throw SyntaxError("Unterminated string");
                c = mySource[myIndex++];
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 't': sb.Append('\t'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'u':
                        if (myIndex + 4 > mySource.Length)
                            throw SyntaxError("Bad unicode escape");
                        sb.Append((char)int.Parse(mySource.Substring(myIndex, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        myIndex += 4;
                        break;
                    default:
                        // '"', '\\', '/', and the '>' and '#' that JsonHelpers.Quote escapes.
                        sb.Append(c);
                        break;
                }
            }
        }
    }
}
