using System;
using System.IO;
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace zalnetec.awm.WebService
{
    /// <summary>
    ///   Default JSON serializer for request bodies
    ///   Doesn't currently use the SerializeAs attribute, defers to Newtonsoft's attributes
    /// </summary>
    public class NewtonsoftJsonSerializer : ISerializer
    {
        private JsonSerializer _serializer;

        /// <summary>
        /// The defaults write null and default-valued members explicitly, so the server receives
        /// every property. Missing-member handling only matters when reading.
        /// </summary>
        public NewtonsoftJsonSerializer()
        {
            ContentType = "application/json";
            _serializer = new JsonSerializer
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                DefaultValueHandling = DefaultValueHandling.Include
            };
        }

        /// <summary>
        /// The given serializer's settings are used unchanged. ContentType is still fixed to JSON.
        /// </summary>
        public NewtonsoftJsonSerializer(JsonSerializer serializer)
        {
            ContentType = "application/json";
            _serializer = serializer;
        }

        /// <summary>
        ///   Serialize the object as JSON
        /// </summary>
        /// <param name = "obj">Object to serialize</param>
        /// <returns>JSON as String</returns>
        public string Serialize(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    // Output is indented, with double quotes. The text is read before the writers
                    // are disposed.
                    jsonTextWriter.Formatting = Formatting.Indented;
                    jsonTextWriter.QuoteChar = '"';

                    _serializer.Serialize(jsonTextWriter, obj);

                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>
        ///   Unused for JSON Serialization
        /// </summary>
        public string DateFormat { get; set; }

        /// <summary>
        ///   Unused for JSON Serialization
        /// </summary>
        public string RootElement { get; set; }

        /// <summary>
        ///   Unused for JSON Serialization
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        ///   Content type for serialized content
        /// </summary>
        public string ContentType { get; set; }
    }
}
