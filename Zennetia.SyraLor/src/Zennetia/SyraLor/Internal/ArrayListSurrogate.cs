/*
 * Converts lists, tables, geometry, routing and exception objects to and from the named members of
 * a SerializationInfo for a JSON formatter, with one surrogate class per handled type. Each
 * surrogate implements IJSONSerializationSurrogate: Serialize casts the object and adds named
 * values, Deserialize reads those names back into a new instance, and MinVersion returns one of
 * the InternalJSONFormatter version constants. Some surrogates call SetType so the stored data
 * names a different class, namely RemoteStreetLink, RemoteStreet or ServerExceptionInfo. Readers
 * that allow optional members walk the entries by name and check the required ones afterwards,
 * while the others call GetValue or GetInt32 directly and throw when a member is absent.
 * StreetLinkSurrogate is the only surrogate with instance state, the parent formatter whose
 * ClientVersion it reads in both directions.
 */
#region
using System;
using System.Collections;
using System.Runtime.Serialization;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.InternalAPI.Routing.AccessPath;
using Zennetia.SyraLor.Routing;
using SerializationException = Zennetia.SyraLor.Exceptions.SerializationException;
#endregion

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Stores an ArrayList as its count plus a plain object array of its elements, and rebuilds it
    /// by appending the array's entries in order.
    /// </summary>
    public class ArrayListSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var arrayList = (ArrayList) obj;
            // Deserialize below never reads "_size"; the element count comes back from the length
            // of "_items" instead.
            info.AddValue("_size", arrayList.Count);
            // CopyTo into a fresh array keeps element order, so index 0 of the list becomes index
            // 0 of "_items".
            var objArray = new object[arrayList.Count];
            arrayList.CopyTo(objArray, 0);
            info.AddValue("_items", objArray);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // SurrogateHelper builds the instance from expectedType, and the cast then requires
            // that type to be ArrayList or derive from it; any other type ends the read with
            // InvalidCastException.
            var arrayList = (ArrayList) SurrogateHelper.CreateInstance(expectedType);
            // GetValue throws when "_items" is absent; otherwise each element is added in array
            // order, so a three-element array yields a list of count 3 in the same order.
            var objArray = (object[]) info.GetValue("_items", typeof (object[]));
            for (var index = 0; index < objArray.Length; ++index)
            {
                arrayList.Add(objArray[index]);
            }
            return arrayList;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Packs a LatLon array into a single string, with each point's ToStringWithZ text followed by
    /// ";", plus the array length, and restores it by splitting that string.
    /// </summary>
    public class LatLonArraySurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        /// <summary>
        /// Fills l in place from the ';'-separated text and returns that same array. Because every
        /// point text ends with ";", Split yields one extra empty piece at the end, which the
        /// Length - 1 bound skips: for two points "a;b;" splits into three pieces and only indexes
        /// 0 and 1 are parsed. The second bound stops writing past l when the text holds more
        /// points than the array.
        /// </summary>
        private static LatLon[] ParseTo(string values, LatLon[] l)
        {
            var latArray = values.Split(';');
            for (var index = 0; index < latArray.Length - 1 && index < l.Length; ++index)
            {
                l[index] = new LatLon(latArray[index]);
            }
            return l;
        }

        public void Serialize(Object obj, SerializationInfo info)
        {
            var array = (LatLon[]) obj;
            var stringBuilder = new System.Text.StringBuilder();
            foreach (var local in array)
            {
                // The separator follows every element, including the last, which is what makes the
                // Length - 1 bound in ParseTo correct; an empty array gives an empty string, which
                // splits into one piece and parses nothing.
                stringBuilder.Append(local.ToStringWithZ());
                stringBuilder.Append(";");
            }
            // "_length" sizes the array on read, separately from how many pieces the string holds.
            info.AddValue("_length", array.Length);
            info.AddValue("_values", stringBuilder.ToString());
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var length = (int) info.GetValue("_length", typeof (int));
            var values = (string) info.GetValue("_values", typeof (string));
            // Negative lengths are rejected, and so is a length above the string's character
            // count, because each point uses at least its ";" separator; length 5 with a
            // four-character string is refused. This also bounds the allocation by the string
            // size.
            if (length < 0 || (values != null && length > values.Length))
                throw new SerializationException("Member '_length' is out of range.");
            // If the string holds fewer points than "_length", the trailing entries keep the
            // default value a new LatLon array starts with.
            var result = new LatLon[length];
            ParseTo(values, result);
            return result;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        /// <summary>
        /// StreetLinkSurrogate compares the client version against this value to decide whether
        /// link data arrives without this array form.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionSeverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Writes a StreetLink under the RemoteStreetLink type and lets the link write its own members
    /// with the parent formatter's client version. It reads such data back as a RemoteStreetLink,
    /// not as a StreetLink.
    /// </summary>
    public class StreetLinkSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// The owning formatter; its ClientVersion is read on every Serialize and Deserialize call,
        /// so it must be non-null.
        /// </summary>
        private readonly InternalJSONFormatter m_Parent;

        public StreetLinkSurrogate(InternalJSONFormatter parent)
        {
            m_Parent = parent;
        }

        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var streetLink = (StreetLink) obj;
            // SetType replaces the type recorded in info with RemoteStreetLink, so the stored data
            // names that class instead of StreetLink.
            info.SetType(typeof (RemoteStreetLink));
            // The context carries the Remoting state with ClientVersion as its additional object,
            // which is how GetObjectData receives the client version.
            var context = new StreamingContext(StreamingContextStates.Remoting, m_Parent.ClientVersion);
            streetLink.GetObjectData(info, context);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var remoteStreetLink = new RemoteStreetLink();
            // A throwaway LatLonArraySurrogate supplies its MinVersion. When the client is older
            // than that version, RemoteStreetLink.Deserialize receives true in
            // lacksStreetLatLonArray.
            var lacksStreetLatLonArray = m_Parent.ClientVersion < new LatLonArraySurrogate().MinVersion;
            // A default StreamingContext is passed, so on this side the client version reaches the
            // link only through that boolean.
            remoteStreetLink.Deserialize(info, default(StreamingContext), lacksStreetLatLonArray);
            return remoteStreetLink;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Writes a Street under the RemoteStreet type through its own GetObjectData and reads the data
    /// back into a new RemoteStreet; neither direction uses a client version.
    /// </summary>
    public class StreetSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var street = (Street) obj;
            info.SetType(typeof (RemoteStreet));
            street.GetObjectData(info, default(StreamingContext));
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var remoteStreet = new RemoteStreet();
            remoteStreet.Deserialize(info, default(StreamingContext));
            return remoteStreet;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    public class PathPointSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        /// <summary>
        /// The four core members are always written. Link IDs are added only for key points that
        /// lie on a street, and each one only when it differs from Link.OffStreetLinkId, so an
        /// on-street key point whose PrevLinkID is off-street stores only "NextLinkId".
        /// </summary>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var pathPoint = (PathPoint) obj;
            info.AddValue("Point", pathPoint.Point);
            info.AddValue("IsOnStreet", pathPoint.IsOnStreet);
            info.AddValue("IsKeyPoint", pathPoint.IsKeyPoint);
            // The point type is stored by its enum name, so the stored text does not depend on the
            // enum's numeric values.
            info.AddValue("Type", pathPoint.Type.ToString());
            if (pathPoint.IsKeyPoint && (pathPoint.IsOnStreet))
            {
                if (pathPoint.PrevLinkID != Zennetia.SyraLor.Routing.Intersection.Link.OffStreetLinkId)
                {
                    info.AddValue("PrevLinkId", pathPoint.PrevLinkID);
                }
                if (pathPoint.NextLinkID != Zennetia.SyraLor.Routing.Intersection.Link.OffStreetLinkId)
                {
                    info.AddValue("NextLinkId", pathPoint.NextLinkID);
                }
            }
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // Every member has a default value and a found flag, so entries can arrive in any
            // order and optional ones can be absent, where GetValue would throw for a missing
            // name.
            var hasPoint = false;
            var point = LatLon.Empty;
            var hasOnStreet = false;
            var onStreet = false;
            var hasKeyPoint = false;
            var keyPoint = false;
            var hasType = false;
            var type = PathPoint.PointType.Control;
            // Absent link IDs fall back to OffStreetLinkId, which reverses the omission in
            // Serialize, so a round trip gives back the same IDs.
            var prevLinkid = Zennetia.SyraLor.Routing.Intersection.Link.OffStreetLinkId;
            var nextLinkid = Zennetia.SyraLor.Routing.Intersection.Link.OffStreetLinkId;

            // Entries are matched by name. Unknown names are ignored, and a repeated name
            // overwrites the earlier value.
            foreach (var serializationEntry in info)
            {
                if (serializationEntry.Name == "Point")
                {
                    // Point is cast, not converted, so the entry must already hold a LatLon object
                    // or the cast throws InvalidCastException.
                    point = (LatLon) serializationEntry.Value;
                    hasPoint = true;
                    continue;
                }
                if (serializationEntry.Name == "IsOnStreet")
                {
                    // Convert.ToBoolean accepts booleans, numbers (zero gives false) and the
                    // strings "true" and "false".
                    onStreet = Convert.ToBoolean(serializationEntry.Value);
                    hasOnStreet = true;
                    continue;
                }
                if (serializationEntry.Name == "IsKeyPoint")
                {
                    keyPoint = Convert.ToBoolean(serializationEntry.Value);
                    hasKeyPoint = true;
                    continue;
                }
                if (serializationEntry.Name == "Type")
                {
                    // Case is ignored, so "control" and "Control" give the same value; a name that
                    // matches no PointType member makes Enum.Parse throw ArgumentException.
                    type = (PathPoint.PointType) Enum.Parse(typeof (PathPoint.PointType),
                                                            Convert.ToString(serializationEntry.Value), true);
                    hasType = true;
                    continue;
                }
                if (serializationEntry.Name == "PrevLinkId")
                {
                    // Convert.ToUInt64 throws OverflowException for a negative value.
                    prevLinkid = Convert.ToUInt64(serializationEntry.Value);
                    continue;
                }
                if (serializationEntry.Name == "NextLinkId")
                {
                    nextLinkid = Convert.ToUInt64(serializationEntry.Value);
                }
            }
            // The required members are checked only after the scan, so their order does not
            // matter; link IDs are never required.
            if (!hasPoint) throw new SerializationException("Member 'Point' was not found.");
            if (!hasOnStreet) throw new SerializationException("Member 'IsOnStreet' was not found.");
            if (!hasKeyPoint) throw new SerializationException("Member 'IsKeyPoint' was not found.");
            if (!hasType) throw new SerializationException("Member 'Type' was not found.");
            return new PathPoint(type, point, onStreet, keyPoint, prevLinkid, nextLinkid);
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionAccessPath; }
        }

        #endregion
    }

    public class LatLonSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        /// <summary>
        /// Serialize writes SerializeLat and SerializeLon, while Deserialize assigns the numbers it
        /// reads to Lat and Lon.
        /// </summary>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var latLon = (LatLon) obj;
            info.AddValue("Lat", latLon.SerializeLat);
            info.AddValue("Lon", latLon.SerializeLon);
            // ZLevel is written only when it is nonzero, so a point at level 0 carries only "Lat"
            // and "Lon".
            if (latLon.ZLevel != 0)
            {
                info.AddValue("ZLevel", latLon.ZLevel);
            }
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // The point starts from the parameterless constructor, so when "ZLevel" is absent the
            // point keeps whatever ZLevel that constructor sets.
            var latLon = new LatLon();
            var hasLat = false;
            var hasLon = false;
            foreach (var serializationEntry in info)
            {
                if (serializationEntry.Name == "Lat")
                {
                    latLon.Lat = Convert.ToDouble(serializationEntry.Value);
                    hasLat = true;
                    continue;
                }
                if (serializationEntry.Name == "Lon")
                {
                    latLon.Lon = Convert.ToDouble(serializationEntry.Value);
                    hasLon = true;
                    continue;
                }
                if (serializationEntry.Name == "ZLevel")
                {
                    // Convert.ToUInt32 throws OverflowException for a negative ZLevel.
                    latLon.ZLevel = Convert.ToUInt32(serializationEntry.Value);
                }
            }
            // Lat and Lon are required; ZLevel is optional.
            if (!hasLat) throw new SerializationException("Member 'Lat' was not found.");
            if (!hasLon) throw new SerializationException("Member 'Lon' was not found.");

            return latLon;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Stores a System.Drawing.Rectangle as four integers; GetInt32 throws when any of "x", "y",
    /// "width" or "height" is absent, so all four are needed to read it back.
    /// </summary>
    public class RectangleSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var rectangle = (System.Drawing.Rectangle) obj;
            info.AddValue("x", rectangle.X);
            info.AddValue("y", rectangle.Y);
            info.AddValue("width", rectangle.Width);
            info.AddValue("height", rectangle.Height);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            return new System.Drawing.Rectangle(info.GetInt32("x"), info.GetInt32("y"), info.GetInt32("width"),
                                                info.GetInt32("height"));
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Stores a System.Drawing.Point as integers "x" and "y"; both are needed, since GetInt32
    /// throws on an absent name.
    /// </summary>
    public class PointSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var point = (System.Drawing.Point) obj;
            info.AddValue("x", point.X);
            info.AddValue("y", point.Y);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            return new System.Drawing.Point(info.GetInt32("x"), info.GetInt32("y"));
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Stores a Hashtable as an array of two-element [key, value] arrays in the table's enumeration
    /// order, and rebuilds it by adding each pair.
    /// </summary>
    public class HashtableSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var hashTable = (Hashtable) obj;
            var objArray = new object[hashTable.Count][];
            var index = 0;

            foreach (DictionaryEntry dictionaryEntry in hashTable)
            {
                // For example, a table holding key "a" with value 1 becomes [["a", 1]].
                objArray[index] = new[] {dictionaryEntry.Key, dictionaryEntry.Value};
                ++index;
            }
            info.AddValue("_items", objArray);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // The instance comes from expectedType through SurrogateHelper, so expectedType must
            // be Hashtable or a subclass of it for the cast to succeed.
            var hashTable = (Hashtable) SurrogateHelper.CreateInstance(expectedType);
            var objArray = (object[]) info.GetValue("_items", typeof (object[]));
            // Each element must itself be an object[]. Add throws ArgumentException for a
            // duplicate key and ArgumentNullException for a null key, so either stops the read.
            foreach (object[] array in objArray)
            {
                hashTable.Add(array[0], array[1]);
            }
            return hashTable;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Generic counterpart of HashtableSurrogate, using the same [key, value] pair layout under
    /// "_items" for a Dictionary of TKey and TValue.
    /// </summary>
    public class DictionarySurrogate<TKey, TValue> : IJSONSerializationSurrogate
    {
        /// <summary>
        /// One member name shared by Serialize and Deserialize, so the two sides cannot drift
        /// apart.
        /// </summary>
        private const string items = "_items";

        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var dictionary = (System.Collections.Generic.Dictionary<TKey, TValue>) obj;
            var objArray = new object[dictionary.Count][];
            var index = 0;

            foreach (var keyValuePair in dictionary)
            {
                objArray[index] = new object[] {keyValuePair.Key, keyValuePair.Value};
                ++index;
            }
            info.AddValue(items, objArray);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var dictionary =
                (System.Collections.Generic.Dictionary<TKey, TValue>) SurrogateHelper.CreateInstance(expectedType);
            var objArray = (object[]) info.GetValue(items, typeof (object[]));
            foreach (object[] array in objArray)
            {
                // The casts unbox or downcast each stored object, so keys and values must already
                // have types matching TKey and TValue: a boxed long does not unbox to int. Add
                // throws ArgumentException for a duplicate key.
                dictionary.Add((TKey) array[0], (TValue) array[1]);
            }
            return dictionary;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Stores the two corners as one flat four-element array in the order P1 lat, P1 lon, P2 lat,
    /// P2 lon, and reads the same positions back.
    /// </summary>
    public class BoundingBoxSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var bounds = (BoundingBox) obj;
            // Only latitude and longitude are written, so the corners' ZLevel values do not
            // survive the round trip.
            info.AddValue("_items", new object[] {bounds.P1.SerializeLat, bounds.P1.SerializeLon, bounds.P2.SerializeLat, bounds.P2.SerializeLon});
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var boundingBox = new BoundingBox();
            // An array with fewer than four elements makes the indexing throw
            // IndexOutOfRangeException; elements past the fourth are ignored.
            var objArray = (object[]) info.GetValue("_items", typeof (object[]));
            boundingBox.P1 = new LatLon(Convert.ToDouble(objArray[0]), Convert.ToDouble(objArray[1]));
            boundingBox.P2 = new LatLon(Convert.ToDouble(objArray[2]), Convert.ToDouble(objArray[3]));
            return boundingBox;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Writes each key of a JSONObject as a member of the same name, with its value, so the
    /// object's keys become the member names directly.
    /// </summary>
    public class JSONObjectSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var instance = (Zennetia.SyraLor.Serialization.JSONObject) obj;
            foreach (var value in instance)
            {
                info.AddValue(value.Key, value.Value);
            }
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            throw new InvalidOperationException();
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Copies a JSONArray's elements into an object array stored under "_items", the same member
    /// name ArrayListSurrogate uses for its elements.
    /// </summary>
    public class JSONArraySurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var array = (Zennetia.SyraLor.Serialization.JSONArray) obj;
            // The JSONArray is only enumerated here, so its elements are collected in a list first
            // and ToArray then gives the object[] layout.
            var list = new System.Collections.Generic.List<object>();
            foreach (var item in array)
            {
                list.Add(item);
            }
            info.AddValue("_items", list.ToArray());
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            throw new InvalidOperationException();
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Writes any Exception under the ServerExceptionInfo type, with five members whose names match
    /// ServerExceptionInfo's serialized fields, so the reading side receives a ServerExceptionInfo
    /// instead of the original exception class.
    /// </summary>
    public class ExceptionSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var e = (Exception)obj;
            info.SetType(typeof(ServerExceptionInfo));
            info.AddValue("Message", e.Message);
            info.AddValue("Source", e.Source);
            // The stack trace is stored under "RemoteStackTrace"; it is null for an exception that
            // was never thrown.
            info.AddValue("RemoteStackTrace", e.StackTrace);
            // Only the short type name, without its namespace, is kept;
            // ServerExceptionInfo.GetRPCException compares this short name.
            info.AddValue("OriginalExceptionType", e.GetType().Name);
            // The inner exception is added as a value, so it is serialized in turn, and it may be
            // null.
            info.AddValue("InnerException", e.InnerException); 
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Stores a Type as its ToString text and turns that text back into a Type with Type.GetType.
    /// </summary>
    public class TypeSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var type = (Type)obj;
            // Type.ToString gives the namespace-qualified name without the assembly, for example
            // "System.String" for typeof(string).
            info.AddValue("type", type.ToString());
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // Type.GetType returns null, rather than throwing, when the name cannot be resolved.
            return Type.GetType((string)info.GetValue("type", typeof(string)));
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Stores the elements of a Set&lt;T&gt; as an array under "values" and rebuilds a new
    /// Set&lt;T&gt; from them.
    /// </summary>
    public class SetSurrogate<T> : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var set = (Set<T>) obj;
            info.AddValue("values", set.ToArray());
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var set = new Set<T>();
            // Each element is cast to T while the list is built, so one element of another type
            // throws InvalidCastException before anything is added to the set.
            var values = (object[]) info.GetValue("values", typeof (object[]));
            var list = new System.Collections.Generic.List<T>();
            foreach (var item in values)
            {
                list.Add((T) item);
            }
            set.AddRange(list);
            return set;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionRoutingStrategychange; }
        }

        #endregion
    }

    /// <summary>
    /// Writes a Route's traffic, vehicle, time, stops, contraction hierarchy and strategy settings
    /// as named members. Reading is lenient: each known member falls back to its own default when
    /// its value has the wrong shape, but Strategy, Start, End and Stops must at least be present.
    /// </summary>
    public class RouteSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var route = (Route) obj;
            info.AddValue("TrafficSource", route.TrafficSource);
            info.AddValue("VehicleSpec", route.VehicleSpec);
            info.AddValue("CurrentTime", route.CurrentTime);
            // The access keys are written as a separate string array next to the Strategy, and
            // Deserialize puts them back on whichever strategy it reads.
            info.AddValue("CustomRoutingAccessKeys", route.Strategy.CustomRoutingAccessKeys.ToArray());
            info.AddValue("Stops", route.Stops);
            info.AddValue("ContractionHierarchyServerHostName", route.ContractionHierarchyServerHostName);
            info.AddValue("ContractionHierarchyServerPort", route.ContractionHierarchyServerPort);
            info.AddValue("UseContractionHierarchies", route.UseContractionHierarchies);
            // The timeout is stored as a millisecond count, so 2.5 seconds becomes 2500.
            info.AddValue("ContractionHierarchiesTimeout", route.ContractionHierarchiesTimeout.TotalMilliseconds);
            info.AddValue("ContractionHierarchyAllowDetour", route.ContractionHierarchyAllowDetour);
            info.AddValue("ContractionHierarchyAllowFallback", route.ContractionHierarchyAllowFallback);
            info.AddValue("ContractionHierarchiesClientProperties", route.ContractionHierarchiesClientProperties);
            info.AddValue("DirectionsCompletion", route.DirectionsCompletion);
            info.AddValue("End", route.End);
            info.AddValue("Start", route.Start);
            info.AddValue("Strategy", route.Strategy);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var route = new Route();
            var hasStops = false;
            var hasStart = false;
            var hasEnd = false;
            var hasStrategy = false;

            // Starts empty so that an absent or unreadable "CustomRoutingAccessKeys" leaves the
            // strategy's own keys untouched after the loop.
            var customRoutingAccessKeys = new string[0];

            // Entries are matched by name in whatever order they arrive. Names the switch does not
            // list are ignored, and members that never appear keep the values new Route() gave
            // them.
            foreach (var serializationEntry in info)
            {
                switch (serializationEntry.Name)
                {
                    case "VehicleSpec":
                        try
                        {
                            // A value that is not a VehicleSpec throws InvalidCastException and is
                            // replaced by a new VehicleSpec.
                            route.VehicleSpec = (VehicleSpec) serializationEntry.Value;
                        }
                        catch
                        {
                            route.VehicleSpec = new VehicleSpec();
                        }
                        break;

                    case "CurrentTime":
                        try
                        {
                            // The literal "now" selects the current local time. Other strings must
                            // match the invariant "u" or "s" pattern; AssumeUniversal reads text
                            // without a zone as UTC, and the parsed result comes back as local
                            // time. A non-string value fails the cast and goes to the catch.
                            var time = (string) serializationEntry.Value;
                            if (time == "now")
                            {
                                route.CurrentTime = DateTime.Now;
                            }
                            else
                            {
                                route.CurrentTime = DateTime.ParseExact(time,
                                                                        new[] {"u", "s"},
                                                                        System.Globalization.CultureInfo
                                                                            .InvariantCulture.DateTimeFormat,
                                                                        System.Globalization.DateTimeStyles
                                                                            .AssumeUniversal);
                            }
                        }
                        catch
                        {
                            // A value that is already a DateTime is used as it is; a failed parse
                            // or any other type gives the current local time.
                            if (serializationEntry.Value is DateTime)
                            {
                                route.CurrentTime = (DateTime) serializationEntry.Value;
                            }
                            else
                            {
                                route.CurrentTime = DateTime.Now;
                            }
                        }
                        break;
                    case "TrafficSource":
                        try
                        {
                            route.TrafficSource = (string) serializationEntry.Value;
                        }
                        catch
                        {
                            route.TrafficSource = string.Empty;
                        }
                        break;
                    case "CustomRoutingAccessKeys":
                        try
                        {
                            // Every element must be a string; a single non-string element throws
                            // away the whole list and leaves the keys empty.
                            var key = (object[]) (serializationEntry.Value);
                            var keys = new System.Collections.Generic.List<string>();
                            foreach (var item in key)
                            {
                                keys.Add((string) item);
                            }
                            customRoutingAccessKeys = keys.ToArray();
                        }
                        catch
                        {
                            customRoutingAccessKeys = new string[0];
                        }
                        break;

                    case "Stops":
                        // The flag is set before the try, so a "Stops" member that is present but
                        // unreadable still counts as present and yields an empty array.
                        hasStops = true;
                        try
                        {
                            var objArr = (object[]) (serializationEntry.Value);
                            var stops = new System.Collections.Generic.List<RouteStop>();
                            foreach (var item in objArr)
                            {
                                stops.Add((RouteStop)item);
                            }
                            route.Stops =  stops.ToArray();
                        }
                        catch
                        {
                            route.Stops = new RouteStop[0];
                        }
                        break;

                    case "DirectionsCompletion":
                        try
                        {
                            route.DirectionsCompletion = (DirectionsCompletionRequest) serializationEntry.Value;
                        }
                        catch
                        {
                            route.DirectionsCompletion = null;
                        }
                        break;

                    case "ContractionHierarchyServerHostName":
                    {
                        try
                        {
                            route.ContractionHierarchyServerHostName = (string)serializationEntry.Value;
                        }
                        catch
                        {
                            route.ContractionHierarchyServerHostName = string.Empty;
                        }
                        break;

                    }
                    case "ContractionHierarchyServerPort":
                    {
                        try
                        {
                            // Unboxing to int needs a boxed int; a boxed long or double, or any
                            // other value, falls back to port 0.
                            route.ContractionHierarchyServerPort = (int)serializationEntry.Value;
                        }
                        catch
                        {
                            route.ContractionHierarchyServerPort = 0;
                        }
                        break;
                    }
                    case "UseContractionHierarchies":
                    {
                        try
                        {
                            route.UseContractionHierarchies = (bool)serializationEntry.Value;
                        }
                        catch
                        {
                            route.UseContractionHierarchies = false;
                        }

                        break;
                    }
                    case "ContractionHierarchiesTimeout":
                    {
                        try
                        {
                            route.ContractionHierarchiesTimeout = TimeSpan.FromMilliseconds(Convert.ToDouble(serializationEntry.Value));
                        }
                        catch
                        {
                            route.ContractionHierarchiesTimeout = TimeSpan.MaxValue;
                        }
                        break;
                    }

                    case "ContractionHierarchyAllowDetour":
                    {
                       try
                       {
                            route.ContractionHierarchyAllowDetour = (bool)serializationEntry.Value;
                       }
                       catch
                       {
                            route.ContractionHierarchyAllowDetour = false;
                       }
                       break;
                   }

                    case "ContractionHierarchyAllowFallback":
                    {
                           try
                           {
                               route.ContractionHierarchyAllowFallback = (bool)serializationEntry.Value;
                           }
                           catch
                           {
                               // Unlike the detour flag, a malformed fallback flag defaults to
                               // true.
                               route.ContractionHierarchyAllowFallback = true;
                           }
                           break;
                    }

                    case "ContractionHierarchiesClientProperties":
                    {
                               try
                               {
                                   // Only an actual Dictionary<string, object> is accepted; any
                                   // other value is replaced by an empty dictionary.
                                   route.ContractionHierarchiesClientProperties =
                                       (System.Collections.Generic.Dictionary<string, object>) serializationEntry.Value;
                               }
                               catch
                               {
                                   route.ContractionHierarchiesClientProperties =
                                       new System.Collections.Generic.Dictionary<string, object>();
                               }
                        break;
                    }


                    case "End":
                        // As with Stops, Start and End count as present even when their value is
                        // replaced by null.
                        hasEnd = true;
                        try
                        {
                            route.End = (RouteStop) serializationEntry.Value;
                        }
                        catch
                        {
                            route.End = null;
                        }
                        break;

                    case "Start":
                        hasStart = true;
                        try
                        {
                            route.Start = (RouteStop) serializationEntry.Value;
                        }
                        catch
                        {
                            route.Start = null;
                        }
                        break;
                    case "Strategy":
                        hasStrategy = true;
                        try
                        {
                            // as yields null for a value that is not a RoutingStrategy, so ??
                            // supplies a RoutingStrategyFastest without any exception being
                            // thrown.
                            route.Strategy = serializationEntry.Value as RoutingStrategy ??
                                                  new RoutingStrategyFastest();
                        }
                        catch
                        {
                            route.Strategy = new RoutingStrategyFastest();
                        }
                        break;
                }
            }
            // The keys are applied after the loop because "Strategy" may come after
            // "CustomRoutingAccessKeys"; applying them inside the loop could put them on a
            // strategy that a later entry replaces.
            if (customRoutingAccessKeys.Length > 0)
                route.Strategy.CustomRoutingAccessKeys = new Set<string>(customRoutingAccessKeys);
            // This check runs last, after every other member has been read. It tests presence
            // only, so a Start or End that fell back to null still passes.
            if (!(hasStrategy && hasStops && hasStart && hasEnd))
                throw new JSONFormatException(
                    "Route needs to be serialized with at least Strategy, Start, End and Stops.");
            return route;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Writes a RouteHighlightData's data URL, stops, strategy, time and access keys, and reads
    /// them back with the same per-member fallbacks as RouteSurrogate, except that no member is
    /// required.
    /// </summary>
    public class RouteHighlightDataSurrogate : IJSONSerializationSurrogate
    {
        #region IJSONSerializationSurrogate Members

        public void Serialize(Object obj, SerializationInfo info)
        {
            var routeHighLightData = (RouteHighlightData)obj;
            info.AddValue("DataUrl", routeHighLightData.DataUrl);
            info.AddValue("Stops", routeHighLightData.Stops);
            info.AddValue("Strategy", routeHighLightData.Strategy);
            info.AddValue("CurrentTime", routeHighLightData.CurrentTime);
            // As in RouteSurrogate, the strategy's access keys are also written as a separate
            // string array.
            info.AddValue("CustomRoutingAccessKeys", routeHighLightData.Strategy.CustomRoutingAccessKeys.ToArray());
            
        }

        /// <summary>
        /// There are no presence flags: any member may be absent, and then the value set by new
        /// RouteHighlightData() stays.
        /// </summary>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var routeHighLightData = new RouteHighlightData();
            var customRoutingAccessKeys = new string[0];

            foreach (var serializationEntry in info)
            {
                switch (serializationEntry.Name)
                {
                    case "DataUrl":
                        try
                        {
                            routeHighLightData.DataUrl = (string)serializationEntry.Value;
                        }
                        catch
                        {
                            routeHighLightData.DataUrl = string.Empty;
                        }
                        break;

                    case "Stops":
                        try
                        {
                            var oArr = (object[])(serializationEntry.Value);
                            var stops = new System.Collections.Generic.List<RouteStop>();
                            foreach (var item in oArr)
                            {
                                stops.Add((RouteStop)item);
                            }
                            routeHighLightData.Stops = stops.ToArray();
                        }
                        catch
                        {
                            routeHighLightData.Stops = new RouteStop[0];
                        }
                        break;

                    case "Strategy":
                        try
                        {
                            routeHighLightData.Strategy = serializationEntry.Value as RoutingStrategy ??
                                                  new RoutingStrategyFastest();
                        }
                        catch
                        {
                            routeHighLightData.Strategy = new RoutingStrategyFastest();
                        }
                        break;

                    case "CurrentTime":
                        try
                        {
                            // Same handling as RouteSurrogate's CurrentTime: "now", the "u" or "s"
                            // patterns read as UTC, then a DateTime value or the current time as
                            // fallback.
                            var time = (string)serializationEntry.Value;
                            if (time == "now")
                            {
                                routeHighLightData.CurrentTime = DateTime.Now;
                            }
                            else
                            {
                                routeHighLightData.CurrentTime = DateTime.ParseExact(time,
                                                                        new[] { "u", "s" },
                                                                        System.Globalization.CultureInfo
                                                                            .InvariantCulture.DateTimeFormat,
                                                                        System.Globalization.DateTimeStyles
                                                                            .AssumeUniversal);
                            }
                        }
                        catch
                        {
                            if (serializationEntry.Value is DateTime)
                            {
                                routeHighLightData.CurrentTime = (DateTime)serializationEntry.Value;
                            }
                            else
                            {
                                routeHighLightData.CurrentTime = DateTime.Now;
                            }
                        }
                        break;
                    case "CustomRoutingAccessKeys":
                        try
                        {
                            var keys = (object[])(serializationEntry.Value);
                            var list = new System.Collections.Generic.List<string>();
                            foreach (var item in keys)
                            {
                                list.Add((string)item);
                            }
                            customRoutingAccessKeys = list.ToArray();
                        }
                        catch
                        {
                            customRoutingAccessKeys = new string[0];
                        }
                        break;
                }
            }

            // As in RouteSurrogate, the keys are applied after the loop, so the order of
            // "Strategy" and "CustomRoutingAccessKeys" does not matter.
            if (customRoutingAccessKeys.Length > 0)
                routeHighLightData.Strategy.CustomRoutingAccessKeys = new Set<string>(customRoutingAccessKeys);
            return routeHighLightData;
        }

        #endregion

        #region IJSONSerializationSurrogate Members

        public Version MinVersion
        {
            get { return InternalJSONFormatter.VersionEverywhere; }
        }

        #endregion
    }

    /// <summary>
    /// Holds the members written by ExceptionSurrogate in its [Serialize] fields and turns them
    /// back into an exception through GetRPCException.
    /// </summary>
    [JSONSerializable]
    public class ServerExceptionInfo : ISerializable
    {
        /// <summary>
        /// These field names must match the member names ExceptionSurrogate writes, or the values
        /// are not filled in.
        /// </summary>
        [Serialize] internal string Message;
        [Serialize] internal string Source;
        [Serialize] internal string RemoteStackTrace;
        [Serialize] internal string OriginalExceptionType;
        /// <summary>
        /// Holds either a nested ServerExceptionInfo or another ISerializable, which
        /// GetRPCException casts to Exception.
        /// </summary>
        [Serialize] internal ISerializable InnerException;
        internal Exception m_OriginalException;

        /// <summary>
        /// Rebuilds an exception on the receiving side. The name "GeoStreamRPCException" gives a
        /// GeoStream.GeoStreamRPCException with only the message and inner exception; any other
        /// name gives a ServerException that also keeps Source, RemoteStackTrace and the type name.
        /// Nested ServerExceptionInfo values are converted recursively, so a chain of three becomes
        /// a chain of three exceptions.
        /// </summary>
        public Exception GetRPCException()
        {
            if (OriginalExceptionType == "GeoStreamRPCException")
            {
                // The inner value maps as follows: null gives null, a ServerExceptionInfo is
                // converted recursively, and anything else is cast to Exception, which throws
                // InvalidCastException for an ISerializable that is not an Exception.
                return new GeoStream.GeoStreamRPCException(Message, InnerException == null ? null : InnerException is ServerExceptionInfo ? (InnerException as ServerExceptionInfo).GetRPCException() : (Exception)InnerException);
            }
            else
            {
                return InnerException is ServerExceptionInfo
                           ? new ServerException(Message,
                                                 InnerException == null
                                                     ? null
                                                     : (InnerException as ServerExceptionInfo).GetRPCException(),
                                                 Source, RemoteStackTrace, OriginalExceptionType)
                           : new ServerException(Message, (Exception)InnerException, Source, RemoteStackTrace,
                                                 OriginalExceptionType);
            }
        }

        #region ISerializable Members

        /// <summary>
        /// Parameterless constructor; every field starts as null until it is filled in.
        /// </summary>
        public ServerExceptionInfo()
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        #endregion
    }

    /// <summary>
    /// Plain holder for two lists of AllocatorUsageInfo entries, AllocatorUsage and
    /// AllocatorUsageHighwater, with no behaviour of its own.
    /// </summary>
    public class InternalMemoryInfo
    {
        public System.Collections.Generic.IList<AllocatorUsageInfo> AllocatorUsage;
        public System.Collections.Generic.IList<AllocatorUsageInfo> AllocatorUsageHighwater;
    }
    /// <summary>
    /// Plain record that pairs an AllocatorType with a page count and an allocator count.
    /// </summary>
    public class AllocatorUsageInfo
    {
        public AllocatorType Type;
        public int PageCount;
        public int AllocatorCount;
    }
}
