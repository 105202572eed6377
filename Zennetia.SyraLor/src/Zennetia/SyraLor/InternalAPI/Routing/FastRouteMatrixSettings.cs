/*
 * Holds route-matrix options and converts them to and from JSON-like text. Serialize builds the
 * text by reflection over readable and writable properties. Deserialize expects that same
 * brace-wrapped form, inserts a type marker after the opening brace, and passes the bytes to an
 * external stream deserializer.
 */
namespace Zennetia.SyraLor.InternalAPI.Routing
{
    using System;
    using System.Text;
    using System.Reflection;
    using System.IO;

    using Zennetia.SyraLor.Internal;

    [JSONSerializable]
    public class
        FastRouteMatrixSettings
    {
        #region Constructors

        public FastRouteMatrixSettings()
        {
        }
        #endregion

        #region Public Properties

        [Serialize]
        public bool
            HasAvoidResidentialStreets
        {
            get; set;
        }
        #endregion Public Properties

        #region Public Methods
        public string
            Serialize()
        {
            StringBuilder stringBuilder =
                new StringBuilder("{");

            int count = 0;
            // Each public property with both a getter and a setter becomes one entry, and count
            // decides whether a comma must come before it.
            foreach(PropertyInfo propInfo in GetType().GetProperties())
            {
                if (propInfo.CanRead && propInfo.CanWrite)
                {
                    if (count != 0)
                    stringBuilder.Append(",");

                    // Values are written unquoted and lowercased, so default settings serialize as
                    // {"HasAvoidResidentialStreets":false}.
                    stringBuilder.AppendFormat("\"{0}\":{1}",
                        propInfo.Name,
                        propInfo.GetValue(this, null).ToString().ToLower());

                    count++;
                }
            }
            stringBuilder.Append("}");
            return stringBuilder.ToString();
        }

        public static FastRouteMatrixSettings
            Deserialize(string settings)
        {
            string
                assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

            string
                typeName = typeof(FastRouteMatrixSettings).FullName;

            // Only the first character is dropped, which keeps the closing brace. For
            // {"HasAvoidResidentialStreets":true} this yields {_class:["<type name>","<assembly
            // name>"],"HasAvoidResidentialStreets":true}, with the type name first. An empty
            // string makes Substring throw.
            string
                settingsToDeserialize = string.Format("{0}_class:[\"{2}\",\"{1}\"],{3}",
                "{", assemblyName, typeName, settings.Substring(1, settings.Length - 1));

            byte[] b =
            Encoding.ASCII.GetBytes(settingsToDeserialize);

            using (MemoryStream stm = new MemoryStream(b))
            {
                return global::NativeInterop.StreamSerializer.DeserializeFromStream<FastRouteMatrixSettings>(stm);
            }
        }

        #endregion
    }
}
