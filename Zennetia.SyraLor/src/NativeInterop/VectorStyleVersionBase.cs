/*
 * Base for vector styles whose definition is a JSON document. The path constructor reads the whole
 * file, parses it into Json, and builds a JsonSerializationStrategy over that same object, so
 * responses emit the parsed content rather than the raw file text.
 */
using System.IO;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
    internal abstract class VectorStyleVersionBase : StyleBase
    {
        protected const string JsonKey = "json";

        [Zennetia.SyraLor.Internal.Unobfuscated]
        public JSONObject Json;

        protected VectorStyleVersionBase()
        {
        }

        protected VectorStyleVersionBase(string name, string path)
        {
            Name = name;
            Json = new JSONObject(System.IO.File.ReadAllText(path));
            serializationStrategy = new JsonSerializationStrategy(Json);
        }

        public override string JSONName
        {
            get
            {
                return "__JsonVectorDefinition";
            }
        }
    }
}
