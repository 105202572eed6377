/*
 * Sends a style file's contents as the HTTP response body and sets the content type from the
 * file's extension.
 */
using System.Web;
using Zennetia.SyraLor.Mapping.VectorStyles;

namespace NativeInterop
{
    internal class FileSerializationStrategy : ISerializationStrategy
    {
        private readonly string stylePath;

        public FileSerializationStrategy(string style)
        {
            stylePath = style;
        }

        public void WriteToResponse(HttpResponse response)
        {
            response.WriteFile(stylePath);
            // Path.GetExtension keeps the dot and == is case-sensitive, so only a lowercase
            // ".json" gives application/json; ".JSON" and every other extension are sent as
            // text/plain.
            response.ContentType = System.IO.Path.GetExtension(stylePath) == ".json" ? "application/json" : "text/plain";
        }
    }
}
