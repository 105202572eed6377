/*
 * Writes a held JSON object into the HTTP response body, serialized with descending sort order,
 * and marks the response as application/json.
 */
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
    internal class JsonSerializationStrategy : Zennetia.SyraLor.Mapping.VectorStyles.ISerializationStrategy
    {
        private readonly JSONObject json;

        public JsonSerializationStrategy(JSONObject json)
        {
            this.json = json;
        }

		public void WriteToResponse(System.Web.HttpResponse response)
		{
            response.Write(json.ToString(SortOrderKind.Descending));
			response.ContentType = "application/json";
		}
    }
}
