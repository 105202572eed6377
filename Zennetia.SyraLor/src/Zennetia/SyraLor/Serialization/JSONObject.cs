using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Nii.JSON;

namespace Zennetia.SyraLor.Serialization
{
    /// <summary>
    /// Represents a serializable JSON object containing primitives, key value pairs, or arrays.
    /// </summary>
    public class JSONObject : IDictionary<string, object>
    {
        /// <summary>
        /// Tag is not read or written by this class itself.
        /// </summary>
        internal object Tag;
        IDictionary<string, object> _jsonObject = new Dictionary<string, object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONObject"/> class.
        /// </summary>
        public JSONObject()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONObject"/> class by copying a collection of objects.
        /// </summary>
        /// <remarks>
        /// The copying constructor works by copying one key value pair at a time into the new object.
        /// By copying one object at a time, an ArgumentException is thrown if an object fails to copy.
        /// </remarks>
        /// <exception cref="System.ArgumentException">The copied item is an unsupported type.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="copy"/> is null.</exception>
        public JSONObject(IDictionary<string, object> copy)
        {
            // Items are checked one at a time, so a bad value throws after earlier pairs were
            // added; duplicate keys throw from the dictionary.
            foreach (var keyValue in copy)
                Add(keyValue);
        }

        /// <summary>
        /// Nested native objects and arrays are wrapped recursively so every stored value passes
        /// ValidateValue.
        /// </summary>
        internal JSONObject(Zennetia.SyraLor.Nii.JSON.JSONObject jsonObject)
        {
            foreach (var key in jsonObject.Keys)
            {
                object value = jsonObject[key];
                if (value is Zennetia.SyraLor.Nii.JSON.JSONObject)
                {
                    value = new JSONObject(value as Zennetia.SyraLor.Nii.JSON.JSONObject);
                }

                if (value is JsonArray)
                {
                    value = new JSONArray(value as JsonArray);
                }
                Add(key, value);
            }
        }

        internal static bool IsValidJsonValue(object value)
        {
            // IsPrimitive covers bool, char and the numeric primitives, but not decimal or
            // DateTime, which are rejected.
            var result = value == null
                         || value is JSONObject
                         || value is JSONArray
                         || value is string
                         || value.GetType().IsPrimitive
                         || value is IJSONSerializable;
            // The native JSON null marker is also allowed, so parsed nulls can be stored.
            result |= Zennetia.SyraLor.Nii.JSON.JSONObject.NULL.Equals(value);
            return result;
        }

        internal static void ValidateValue(object value)
        {
            if (!IsValidJsonValue(value))
                throw new ArgumentException("JSON objects may only contain null objects, JSONObject objects, JSONArray objects, strings, and primitives");
        }

        /// <summary>
        /// Returns the live inner dictionary, so changes to it skip ValidateValue.
        /// </summary>
        internal IDictionary<string, object> GetDictionary ()
        {
            return this._jsonObject;
        }

        #region IDictionary<string,object> Members

        /// <summary>
        /// Adds a key value pair to the object.
        /// </summary>
        /// <param name="key">The key of the value to add.</param>
        /// <param name="value">The object to add as the value.</param>
        /// <exception cref="System.ArgumentException"><paramref name="value"/> is an unsupported type.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        public void Add(string key, object value)
        {
            // Duplicate keys throw ArgumentException from the dictionary; use the indexer to
            // replace a value.
            ValidateValue(value);
            _jsonObject.Add(key, value);
        }

        /// <summary>
        /// Returns a value indicating if the object contains a specific key.
        /// </summary>
        /// <param name="key">The key check for.</param>
        /// <returns><c>True</c> if the object contains a value with key <paramref name="key"/>, otherwise <c>False</c>.</returns>
        public bool ContainsKey(string key)
        {
            return _jsonObject.ContainsKey(key);
        }

        /// <summary>
        /// Gets a collection of all the keys currently in the object.
        /// </summary>
        public ICollection<string> Keys
        {
            get { return _jsonObject.Keys; }
        }

        /// <summary>
        /// Removes a key and it's associated value from the object.
        /// </summary>
        /// <param name="key">The key of the value to remove.</param>
        /// <returns><c>True</c> if the object contained <paramref name="key"/> and it was removed, otherwise <c>False</c>.</returns>
        public bool Remove(string key)
        {
            return _jsonObject.Remove(key);
        }

        /// <summary>
        /// Gets a value corresponding to a value of a key in the object, if it exists.
        /// </summary>
        /// <param name="key">The key of the value wished.</param>
        /// <param name="value">If the value exists for the key it is stored in this parameter, otherwise this parameter is set to <c>Nothing</c>.</param>
        /// <returns>Returns <c>True</c> if a value is associated with the key and <paramref name="value"/> is set, otherwise <c>False</c></returns>
        public bool TryGetValue(string key, out object value)
        {
            return _jsonObject.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets a value corresponding to a key, if it exists, otherwise provides a default value.
        /// </summary>
        /// <typeparam name="T">The expected type of the value at <paramref name="key"/>.</typeparam>
        /// <param name="key">The key of the value wished.</param>
        /// <param name="defaultValue">A default value to return if the key does not exist.</param>
        /// <returns>The values associated with <paramref name="key"/>, otherwise <paramref name="defaultValue"/>.</returns>
        public T Get<T>(string key, T defaultValue)
        {
            object value;
            if (TryGetValue(key, out value))
            {
                // IJSONSerializable targets not already stored as T are rebuilt from the stored object
                // through its "__n" tag; a value that is not a JSONObject throws InvalidCastException.
                if (typeof(IJSONSerializable).IsAssignableFrom(typeof(T)) && !(value is T))
                {
                    return JSONFormatter.DeserializeObject<T>((JSONObject)value);
                }
                // Convertible values are converted with the invariant culture, so a stored double
                // 3.0 read as int gives 3, and numeric strings parse the same on every machine.
                if (value is IConvertible)
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);

                // Non-convertible values must already be of type T, or the cast throws.
                return (T)value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets a value corresponding to a key, if it exists, otherwise provides a default value.
        /// </summary>
        /// <param name="key">The key of the value wished.</param>
        /// <param name="defaultValue">A default value to return if the key does not exist.</param>
        /// <returns>The values associated with <paramref name="key"/>, otherwise <paramref name="defaultValue"/>.</returns>
        public object Get(string key, object defaultValue)
        {
            object value;
            if (TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets a collection of values in the object.
        /// </summary>
        public ICollection<object> Values
        {
            get { return _jsonObject.Values; }
        }

        /// <summary>
        /// Gets or sets set values associated with keys.
        /// </summary>
        /// <param name="key">The key of the value.</param>
        /// <value>The value associated with <paramref name="key"/>.</value>
        /// <returns>The value associated <paramref name="key"/></returns>
        /// <exception cref="ArgumentException"><paramref name="value"/> is unsupported or <paramref name="key"/> is null</exception>
        public object this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException; use Get or TryGetValue for optional
                // keys.
                return _jsonObject[key];
            }
            set
            {
                ValidateValue(value);
                // Unlike Add, setting an existing key replaces its value.
                _jsonObject[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,object>> Members

        /// <summary>
        /// Adds a key value pair to the JSON object.
        /// </summary>
        /// <param name="item">The key value pair to add.</param>
        /// <exception cref="System.ArgumentException"><paramref name="item"/> contains a supported type value.</exception>
        public void Add(KeyValuePair<string, object> item)
        {
            // Only the value is validated; a null key throws from the dictionary.
            ValidateValue(item.Value);
            _jsonObject.Add(item);
        }

        /// <summary>
        /// Removes all items from the JSON object.
        /// </summary>
        public void Clear()
        {
            _jsonObject.Clear();
        }

        /// <summary>
        /// Checks to see if JSON object contains a specified key value pair.
        /// </summary>
        /// <param name="item">The value pair to check for.</param>
        /// <returns>Returns <c>True</c> if the <c>JSON Object</c> contains <paramref name="item"/>, otherwise <c>False</c></returns>
        public bool Contains(KeyValuePair<string, object> item)
        {
            return _jsonObject.Contains(item);
        }

        /// <summary>
        /// Copies all items in the <c>JSON Object</c> to an array.
        /// </summary>
        /// <param name="array">The array to copy the <c>JSON Object</c>'s values into.</param>
        /// <param name="arrayIndex">The starting index at which <paramref name="array"/> will begin recieving values.</param>
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            _jsonObject.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of items in a <c>JSON Object</c>
        /// </summary>
        /// <value>The number of items in the <c>JSON Object</c></value>
        public int Count
        {
            get { return _jsonObject.Count; }
        }

        /// <summary>
        /// Gets a value indicating if the <c>JSON Object</c> us read only.
        /// </summary>
        /// <value>Always returns <c>False</c></value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes a specific value pair from the <c>JSON Object</c>
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns><c>True</c> if <paramref name="item"/> was removed/found otherwise </returns>
        public bool Remove(KeyValuePair<string, object> item)
        {
            return _jsonObject.Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,object>> Members

        /// <summary>
        /// Gets enumerators ready to enumerate through the key value pairs of an object.
        /// </summary>
        /// <returns>A key value pair enumerator.</returns>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _jsonObject.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return _jsonObject.GetEnumerator();
        }

        #endregion
    }
}
