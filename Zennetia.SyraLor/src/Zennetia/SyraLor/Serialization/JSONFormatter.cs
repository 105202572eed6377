using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Nii.JSON;

namespace Zennetia.SyraLor.Serialization
{
    /// <summary>
    /// Facilitates serialization and deserialization of JSON objects.
    /// </summary>
    /// <remarks>
    /// The JSONFormatter is a central component for performing serialization and deserialization of JSON objects.
    /// <para>
    /// JSON framework itself is a language translation component that allows .NET 
    /// types to be converted into JSON formatted strings from an object composed of primitives, 
    /// key value pairs, and arrays.  The framework also provides facilities to convert a JSON
    /// formatted string into an object composed of primitives, key value pairs, and arrays.
    /// <para>Translation of .NET types to JSON formatted strings is performed using the <see cref="M:Serialize(IJSONSerializable)">Serialize(IJSONSerializable)</see> function.
    /// Translation of JSON formatted strings to .NET types is performed using the <see cref="M:Deserialize&lt;T&gt;">Deserialize&lt;T&gt;</see> function.
    /// </para>
    /// <para>
    /// For a .NET type to be translated to/from its JSON form, that type must implement the <see cref="IJSONSerializable">IJSONSerializable</see> interface.
    /// This interface defines two methods, <see cref="M:IJSONSerializable.ToJSON">ToJSON</see> and <see cref="M:IJSONSerializable.FromJSON">FromJSON</see>.
    /// The method <see cref="M:IJSONSerializable.ToJSON">ToJSON</see> must define the process to translate an instance of the .NET type to its JSON form, and the method <see cref="M:IJSONSerializable.FromJSON">FromJSON</see>
    /// must define the process of initializing an instance of the .NET type from its JSON form.
    /// </para>
    /// <para>How a class actually achieves JSON serialization using the JSON framework depends on the implementation of its <see cref="M:IJSONSerializable.ToJSON">ToJSON</see> and <see cref="M:IJSONSerializable.FromJSON">FromJSON</see>
    /// methods. As long as types are always converted to the same format, its up to the specific class to choose how its members are converted to JSON.
    /// For example a .NET class containing a property called X could be converted to JSON a key called X, or a in key called x, the JSON framework
    /// does not impose any restrictions on the specific formatting of properties, except for reserving names begining with <c>"__"</c> for internal use.
    /// However it is strongly recommended that consistent JSON serialization formats be used fo achieving compatibility between .NET and JavaScript code.
    /// </para>
    /// </para>
    /// </remarks>
    /// <example>
    /// Consider the following C# class <c>Class1</c>:
    /// <code>
    /// public class Class1 : IJSONSerializable {
    ///     public object A;
    ///     public int B;
    ///     public IJSONSerializable C;
    ///     
    ///     public string JSONName {
    ///        get { return "Class1"; }
    ///     }
    ///     
    ///     public Class1() { }
    ///     
    ///     public void FromJSON(JSONObject jsonObject) {
    ///         A = jsonObject.Get("A",null);
    ///         B = jsonObject.Get("B",0);
    ///         C = jsonObject.Get("C",null);
    ///     }
    ///     
    ///     public JSONObject ToJSON () {
    ///         var jsonObject = new JSONObject();
    ///         jsonObject["A"] = A;
    ///         jsonObject["B"] = B;
    ///         jsonObject["C"] = C;
    ///         return jsonObject;
    ///     }
    /// }
    /// </code>
    /// 
    /// Assume we have the following C# fragment:
    /// <code>
    /// var c1 = new Class1();
    /// c1.A = "Some string";
    /// c1.B = 123;
    /// c1.C = new Class1(); // Nested Class1
    /// 
    /// string jsonString = JSONFormatter.Serialize(c1);
    /// </code>
    /// Then <c>jsonString</c> will be the following strings:
    /// <code>
    /// { __n: "Class1" , A: "Some string" , B: 123 , C: { __n: "Class1" , B: 0 } }
    /// </code>
    /// If we have the following C# fragment:
    /// <code>
    /// JSONObject jsonObject = new JSONObject();
    /// jsonObject["A"] = "Some String";
    /// jsonObject["B"] = 456;
    /// jsonObject["C"] = new JSONObject(); // Nested Class1 object
    /// jsonObject["__n"] = "Class1"; // Specifies that jsonObject is to be translated to a type "Class1"
    /// 
    /// Class1 c1 = JSONFormatter.Deserialize&lt;Class1&gt;(jsonObject);
    /// </code>
    /// 
    /// Then the variable <c>c1</c> will contain the following members: <c>A = "Some String"</c>, <c>B = 456</c>,
    /// <c>C</c> will contain an object of type <c>Class1</c> and its members will be <c>A = null</c> and <c>B = 0</c>.
    /// 
    /// </example>
    /// <remarks>
    /// <para>Casting from an IJSONSerializableType to an object is not allowed, because the translation of JSON objects
    /// to .NET types is performed using the <see cref="M:IJSONSerializable.FromJSON">FromJSON</see> method.
    /// For example:
    /// <code>
    /// Class1 class1 = new Class1();
    /// class1.A = "stringValue";
    /// 
    /// object x = class1;
    /// 
    /// // This will cause "x" to be deserialized as a JSONObject instead of the class "class1" with member "A" being "stringValue". 
    /// string jsonString = JSONFormatter.Serialize(JSONFormatter.Deserialize&lt;JSONObject&gt; (JSONFormatter.Serialize(x)));  
    /// 
    /// // Results in the jsonString being :   { A : "stringValue" }
    /// </code>
    /// To avoid having the serializer compiler attempt to convert the type to a JSONObject, make the method deserialize explicitly to the type "Class1".
    /// For example:
    /// <code>
    /// Class1 class1 = new Class1();
    /// class1.A = "StringValue";
    /// 
    /// object x = class1;
    /// 
    /// // Deserialize to 'x' to a 'Class1' instead of a JSONObject.
    /// string jsonString = JSONFormatter.Serialize(JSONFormatter.Deserialize&lt;Class1&gt; (JSONFormatter.Serialize(x)));  
    /// 
    /// // Results in the jsonString being : { __n: "Class1", A : "StringValue" }
    /// </code>
    /// </para>
    /// </remarks> 
    /// 
    public static class JSONFormatter
    {
        /// <summary>
        /// <para>The property name prefix used to store type information of serialized class.</para>
        /// <para>An IJSONSerializable object will be annoted with this name space during serialization.
        /// </para>
        /// </summary>
        static private readonly string _typeNamespace = "__";

        /// <summary>
        /// <para>The typename key used in serialization and deserialization.</para>
        /// <para>The value of IJSONSerializable.JSONName will be used to associated each object with its type.
        /// </para>
        /// </summary>
        static private readonly string _typeName = _typeNamespace + "n";

        /// <summary>
        /// Maps each JSONName written to "__n" onto the CLR type created on deserialization; writes
        /// are guarded by _typeMappingLock.
        /// </summary>
        static private System.Collections.Generic.Dictionary<string, Type> _typeMapping = new System.Collections.Generic.Dictionary<string, Type>();
        /// <summary>
        /// Limits the fallback rescan of loaded assemblies to a single run for the process.
        /// </summary>
        static bool _haveReRegistered = false;
        static object _typeMappingLock = new Object();
        /// <summary>
        /// Set when this assembly's own types fail to load, so an unknown-type error can name the
        /// likely load problem instead of the type.
        /// </summary>
        static bool _loadFromUnexpectedAssemblyLocation = false;

        static JSONFormatter()
        {
            _loadFromUnexpectedAssemblyLocation = false;
            RegisterIJSONSerializableTypes();
        }

        static private void RegisterIJSONSerializableTypes()
        {
            // Cleared on each full scan so that only the latest scan decides the flag.
            _loadFromUnexpectedAssemblyLocation = false;
            Log.Debug("Registering IJSONSerializable types.");
            // Only assemblies already loaded are scanned; anything loaded later is picked up by
            // the single rescan in DeserializeObject or by a direct call to RegisterAssemblyTypes.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                RegisterAssemblyTypes(assembly);
            }
            var typeNames = new List<string>();
            foreach (var type in _typeMapping.Values)
            {
                typeNames.Add(type.Name);
            }
            Log.Debug("IJSONSerialiazable types registered: {0}.", string.Join(", ", typeNames.ToArray()));
        }

        internal static void RegisterAssemblyTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                Log.Error("Failed to load assembly {0}, when registering IJSONSerializble types.\nError message: {1}", assembly.FullName, e.Message);
                // A load failure in this assembly itself is the case reported as a wrong framework
                // or IIS setup.
                if (assembly == Assembly.GetExecutingAssembly())
                {
                    _loadFromUnexpectedAssemblyLocation = true;
                    Log.Error("Ensure the IIS app pool is running with the correct .NET framework version.");
                }
                foreach (var exception in e.LoaderExceptions)
                {
                    Log.LogException(exception, "Loader Exception");
                }
                // The partial type list contains nulls for types that failed to load; the loop
                // below skips them.
                types = e.Types;
            }
            foreach (var type in types)
            {
                // A type is registered only if it implements IJSONSerializable and has a
                // parameterless constructor, because deserialization creates it with
                // Activator.CreateInstance.
                if (type != null 
                    && ArrayUtils.Contains(type.GetInterfaces(), typeof(IJSONSerializable))
                    && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    // An instance is created only to read its JSONName, so that constructor runs
                    // during registration.
                    var instance = (IJSONSerializable)Activator.CreateInstance(type);
                    lock (_typeMappingLock)
                    {
                        if (_typeMapping.ContainsKey(instance.JSONName))
                            Log.Debug("Overridden existing IJSONSerializable type with JSON name: {0}", instance.JSONName);
                        // This assembly may use the reserved "__" prefix; other assemblies may
                        // not. A name registered again, for example on the rescan, replaces the
                        // earlier type.
                        if (assembly == Assembly.GetExecutingAssembly())
                            _typeMapping[instance.JSONName] = type;
                        else if (!instance.JSONName.StartsWith(_typeNamespace))
                            _typeMapping[instance.JSONName] = type;
                        else
                        {
                            // Throwing here stops registration of the remaining types in this
                            // assembly and escapes from the static constructor.
                            throw new InvalidOperationException("Cannot register a JSONName beginning with the reserved prefix \"__\".");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes and returns an instance of an object implementing <see cref="IJSONSerializable"/> from its JSON form.
        /// </summary>
        /// <typeparam name="T">The expected type of <paramref name="jsonString"/></typeparam>
        /// <param name="jsonString">A JSON representation of an IJSONSerializable object.</param>
        /// <returns>
        /// An instance of an object described by <paramref name="jsonString"/>.
        /// </returns>
        /// <exception cref="TypeLoadException">The object is not a valid or supported type. <para>This typically means either the object's type is not IJSONSerializable or does not have a parameterless (default) constructor.</para></exception>
        /// <exception cref="InvalidCastException"><paramref name="jsonString"/> is not the expected IJSONSerializable type.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="jsonString"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="jsonString"/> is an empty string.</exception>
        static public T Deserialize<T>(String jsonString) where T : IJSONSerializable
        {
            var jsonObject = new Zennetia.SyraLor.Nii.JSON.JSONObject(jsonString);
            // The parsed text is converted into this library's JSONObject and JSONArray wrappers
            // before type lookup.
            var retJSONObject = new JSONObject(jsonObject);

            return DeserializeObject<T>(retJSONObject);
        }

        /// <summary>
        /// Return the Json string that represents this JSONObject.
        /// </summary>
        /// <param name="jsonObject"><see cref="JSONObject"/> to serialize</param>
        /// <returns>Json string that represents the serialized JSONObject.</returns>
        static public String Serialize(JSONObject jsonObject)
        {
            var nativeJSONObject = MakeSmartObject(jsonObject);
            return nativeJSONObject.ToString();
        }

        /// <summary>
        /// Serializes an instance of an object implementing <see cref="IJSONSerializable"/>.
        /// </summary>
        /// <param name="serializableObject">An instance of an object implementing <see cref="IJSONSerializable"/> to be serialized.</param>
        /// <returns>JSON string representing the serialized object.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serializableObject"/> is null.</exception>
        /// <exception cref="NullReferenceException">One of the properties within <paramref name="serializableObject"/> is null.</exception>
        static public String Serialize(IJSONSerializable serializableObject)
        {
            JSONObject jsonObject = serializableObject.ToJSON();
            MakeSureKeysAreValidForSerialization(jsonObject);
            // The type tag is added after the key check so the reserved name does not trip it; it
            // is written into the object ToJSON returned.
            jsonObject[_typeName] = serializableObject.JSONName; // Set type namespace information on object
            Zennetia.SyraLor.Nii.JSON.JSONObject smartJsonObject = MakeSmartObject(jsonObject);
            
            return smartJsonObject.ToString();
        }

        internal static T DeserializeObject<T>(JSONObject jsonObject)
        {
            T serializableObject;
            // On a miss, every loaded assembly is scanned once more in case the type's assembly
            // was loaded after the first scan.
            if (TryGetNativeJSONSerializable(jsonObject, out serializableObject))
            {
                return serializableObject;
            }
            // The flag is read and set without a lock, so two threads may both start a rescan.
            if (!_haveReRegistered)
            {
                _haveReRegistered = true;
                Log.Debug("Re-Registering IJSONSerializableTypes");
                RegisterIJSONSerializableTypes();
                if (TryGetNativeJSONSerializable(jsonObject, out serializableObject))
                {
                    return serializableObject;
                }
            }

            // The default text appears only in the error message when the "__n" key is absent.
            var typeName = jsonObject.Get(_typeName, "TypeNameTagNotFound");
            if (_loadFromUnexpectedAssemblyLocation)
            {
                throw new UnknownJSONTypeException("The syralor.net assembly was not correctly loaded, ensure IIS is using the correct .NET Framework version.");
            }
            throw new UnknownJSONTypeException(string.Format("The typename {0} is not IJSONSerializable.", typeName));
        }

        private static bool TryGetNativeJSONSerializable<T>(JSONObject jsonObject, out T serializableObject)
        {
            // A missing or empty "__n" means no lookup, so untagged objects always fail here.
            var typeName = jsonObject.Get(_typeName, string.Empty);
            Type type;
            if (!string.IsNullOrEmpty(typeName) && _typeMapping.TryGetValue(typeName, out type))
            {
                // The cast to T throws InvalidCastException when the tagged type is not T.
                var instance = (T)Activator.CreateInstance(type);
                ((IJSONSerializable)(object)instance).FromJSON(jsonObject);
                serializableObject = instance;
                return true;
            }
            serializableObject = default(T);
            return false;
        }

        private static void MakeSureKeysAreValidForSerialization(JSONObject jsonObject)
        {
            foreach (string key in jsonObject.Keys)
            {
                if (key.StartsWith(_typeNamespace))
                    throw new InvalidJSONNameException("JSON names starting with \"__\" are reserved.");
            }
        }

        private static Zennetia.SyraLor.Nii.JSON.JSONObject MakeSmartObject(JSONObject jsonObject)
        {
            // The set holds the values on the current path from the root, not every value seen, so
            // the same object may appear in two sibling branches.
            Set<object> circularReferenceCheck = new Set<object>();
            return MakeSmartObject(circularReferenceCheck, jsonObject);
        }

        private static JSONObject ToTaggedJSON(IJSONSerializable serializableValue)
        {
            JSONObject subJSONObject = serializableValue.ToJSON();
            MakeSureKeysAreValidForSerialization(subJSONObject);
            subJSONObject[_typeName] = serializableValue.JSONName; // Set type namespace information on object
            return subJSONObject;
        }

        private static Zennetia.SyraLor.Nii.JSON.JSONObject MakeSmartObject(Set<object> circularReferenceCheck, JSONObject jsonObject)
        {
            var smartObject = new Zennetia.SyraLor.Nii.JSON.JSONObject();
            foreach (string key in jsonObject.Keys)
            {
                var value = jsonObject[key];
                // A value already on the path means a cycle, which would otherwise recurse without
                // end.
                if (value != null && circularReferenceCheck.Contains(value))
                    throw new CircularReferenceException("JSONObject contains circular references. This is not allowed.");
                // Each key gets its own copy so sibling keys do not see one another's values.
                var newSuperSet = new Set<object>(circularReferenceCheck);
                
                if (value != null)
                    newSuperSet.Add(value);
                
                if (value is IJSONSerializable)
                {
                    value = MakeSmartObject (newSuperSet, ToTaggedJSON(value as IJSONSerializable));
                }
                else if (value is JSONObject)
                {
                    // Nested JSONObjects recurse with the extended set; arrays recurse with the
                    // parent set.
                    value = MakeSmartObject(newSuperSet, value as JSONObject);
                }
                else if (value is JSONArray)
                {
                    value = SmartifyArray(circularReferenceCheck, value as JSONArray);
                }
                smartObject[key] = value;
            }
            // The result is rebuilt from the native object's dictionary.
            return new Zennetia.SyraLor.Nii.JSON.JSONObject((IDictionary<string, object>)smartObject.getDictionary());
        }

        /// <summary>
        /// Array items that are IJSONSerializable are converted and tagged with their JSONName,
        /// and nothing here checks arrays for cycles.
        /// </summary>
        private static JsonArray SmartifyArray(Set<object> circularReferenceCheck, JSONArray jsonArray)
        {
            var smartObject = new JsonArray();
            foreach (var item in jsonArray)
            {
                object value = item;
                if (value is IJSONSerializable)
                    value = MakeSmartObject (circularReferenceCheck, ToTaggedJSON(value as IJSONSerializable));
                else if (value is JSONObject)
                    value = MakeSmartObject (circularReferenceCheck, value as JSONObject);
                else if (value is JSONArray)
                    value = SmartifyArray (circularReferenceCheck, value as JSONArray);
                smartObject.Add (value);
            }
            return smartObject;
        }
    }
}
