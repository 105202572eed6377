/*
 * Writes the serialized content to an ASP.NET HttpResponse.
 */
namespace Zennetia.SyraLor.Mapping.VectorStyles
{
    public interface ISerializationStrategy
    {
        void WriteToResponse(System.Web.HttpResponse response);
    }
}
