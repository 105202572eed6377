/*
 * Abstract base for map styles: subclasses decide whether and how supplements combine, while
 * writing a response is shared and handed to the serialization strategy field.
 */
using System.Collections.Generic;
using System.Web;
using Zennetia.SyraLor.Mapping.VectorStyles;

namespace NativeInterop
{
    abstract class StyleBase : StyleDocument, IMapStyleSupplement, IStyleInfo
    {
        public const string StyleNameKey = "styleName";

        /// <summary>
        /// Each instance builds its own strategy around a new JSONObject until a subclass assigns
        /// another.
        /// </summary>
        protected ISerializationStrategy serializationStrategy = new JsonSerializationStrategy(new Zennetia.SyraLor.Nii.JSON.JSONObject());

        protected StyleBase()
        {
        }

        public abstract bool CanCombine(IStyleSupplement supplement, out string message);

        public abstract IMapStyleSupplement Combine(List<IStyleSupplement> supplements);

        /// <summary>
        /// Output goes through serializationStrategy, which is a JsonSerializationStrategy unless a
        /// subclass replaces it.
        /// </summary>
        public void WriteResponse(HttpResponse response)
        {
            serializationStrategy.WriteToResponse(response);
        }
    }
}
