using System.Collections;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Nii.JSON;

namespace Zennetia.SyraLor.Serialization
{
    /// <summary>
    /// A data structure used for serializing lists of objects.
    /// </summary>
    /// <remarks>
    /// JSON arrays are used to store lists of objects. They extend <see cref="IList{T}">IList(Of Object)</see>, where 
    /// each item of the list is one of the types allowed for JSON objects.  
    /// This means the objects that can be added to a JSON array are: null, <see cref="JSONObject"/> objects, <see cref="JSONArray"/> objects, 
    /// strings, primitives, and 
    /// all <see cref="IJSONSerializable"/> objects.
    /// </remarks>
    public class JSONArray : IList<object>
    {
        /// <summary>
        /// Tag is not read or written by this class itself.
        /// </summary>
        internal object Tag;
        IList<object> _objects = new List<object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONArray"/> class.
        /// </summary>
        public JSONArray()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONArray"/> class by coping a collection of objects.
        /// </summary>
        /// <remarks>
        /// The copying constructor works by copying one key value pair at a time into the new object.
        /// By copying one object at a time, an ArgumentException is thrown if an object fails to copy.
        /// </remarks>
        /// <param name="copy">The collection to copy into this instance.</param>
        /// <exception cref="System.ArgumentException"><paramref name="copy"/> contains unsupported types.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="copy"/> is null.</exception>
        public JSONArray(IEnumerable<object> copy)
        {
            foreach (var value in copy)
            {
                Add(value);
            }
        }

        /// <summary>
        /// Nested native objects and arrays are wrapped recursively; every other value is added
        /// unchanged.
        /// </summary>
        internal JSONArray(JsonArray nativeJSONArray)
        {
            foreach (var value in nativeJSONArray.Values)
            {
                var translatedValue = value;
                if (value is Zennetia.SyraLor.Nii.JSON.JSONObject)
                {
                    translatedValue = new JSONObject(value as Zennetia.SyraLor.Nii.JSON.JSONObject);
                }

                if (value is JsonArray)
                {
                    translatedValue = new JSONArray(value as JsonArray);
                }

                Add(translatedValue);
            }
        }
        #region IList<object> Members

        /// <summary>
        /// Returns the index of the first occurrence of a value in the list.
        /// </summary>
        /// <param name="item"></param>
        /// <returns><c>Integer</c> value containing the index of the first occurrence of <paramref name="item"/>.</returns>
        public int IndexOf(object item)
        {
            // Lookups use the list's default equality, which is reference equality for nested
            // objects.
            return _objects.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the list at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the list.</param>
        /// <exception cref="System.ArgumentException"><paramref name="item"/> is an unsupported type.</exception>
        public void Insert(int index, object item)
        {
            JSONObject.ValidateValue(item);
            _objects.Insert(index, item);
        }

        /// <summary>
        /// Removes the list item at the specified index.
        /// </summary>
        /// <param name="index">The index of the list item to remove.</param>
        public void RemoveAt(int index)
        {
            // Removal needs no validation, since every stored value passed ValidateValue when
            // added.
            _objects.RemoveAt(index);
        }

        /// <summary>
        /// Gets or sets the list item at the specified index.
        /// </summary>
        /// <param name="index">The index of the list item wished.</param>
        /// <returns>An object at <paramref name="index"/></returns>
        public object this[int index]
        {
            get
            {
                return _objects[index];
            }
            set
            {
                JSONObject.ValidateValue(value);
                _objects[index] = value;
            }
        }

        #endregion

        #region ICollection<object> Members

        /// <summary>
        /// Adds an item to the end of the list
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <exception cref="System.ArgumentException"><paramref name="item"/> is an unsupported type.</exception>
        public void Add(object item)
        {
            JSONObject.ValidateValue(item);
            _objects.Add(item);
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            _objects.Clear();
        }

        /// <summary>
        /// Gets a value indicating if the list contains an item.
        /// </summary>
        /// <param name="item">The item to check if the list contains.</param>
        /// <returns><c>True</c> if the list contains <paramref name="item"/>, otherwise <c>False</c>.</returns>
        public bool Contains(object item)
        {
            return _objects.Contains(item);
        }

        /// <summary>
        /// Copies all the values of the object to an array.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional array that is the destination of the elements copied from the
        /// collection. The array must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in <paramref name="array"/> at which copying begins.
        /// </param>
        /// <exception cref="System.ArgumentNullException">Destination array is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Destination index is negative.</exception>
        /// <exception cref="System.ArgumentException">Count of the items in list is larger than the values values that can be stored in the list.</exception>
        public void CopyTo(object[] array, int arrayIndex)
        {
            // Values are copied by reference; nested objects are shared with the destination.
            _objects.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns all the objects in the list within an array of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The return type of the values.</typeparam>
        /// <returns>Returns an array of type <typeparamref name="T"/> containing all the values in the list.</returns>
        public T[] Values<T>()
        {
            // The cast throws InvalidCastException on the first item not of type T; a null item
            // throws when T is a value type.
            var _values = new T[Count];
            for (int i = 0; i < Count; i++)
            {
                // This is an unboxing cast, so a boxed int read as long throws; no numeric
                // conversion is done.
                _values[i] = (T)_objects[i];
            }
            return _values;
        }

        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        /// <returns>An <c>Integer</c> value containing the current number of list items.</returns>
        public int Count
        {
            get { return _objects.Count; }
        }

        /// <summary>
        /// Get a value indicating if the list is read only.
        /// </summary>
        /// <returns>Always returns <c>False</c>.</returns>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns><c>True</c> if the item was removed successfully, otherwise <c>False</c>.</returns>
        public bool Remove(object item)
        {
            return _objects.Remove(item);
        }

        #endregion

        #region IEnumerable<object> Members

        /// <summary>
        /// Returns an <c>IEnumerator</c> of <c>Objects</c> that is the list of values current in the list.
        /// </summary>
        /// <returns>An <c>IEnumerator</c> collection of <c>Objects</c></returns>
        public IEnumerator<object> GetEnumerator()
        {
            // Changing the list while enumerating throws, as List<T> does.
            return _objects.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        #endregion
    }
}
