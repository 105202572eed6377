using System.IO;
using System.Net;

namespace NativeInterop
{
	/// <summary>
	/// Sorts HTTP status codes by their class (Level1 for 1xx up to Level5 for 5xx server
	/// errors), and opens web addresses for reading.
	/// </summary>
	internal static class StatusCodeClassifier
	{
		public static PriorityLevel Classify(HttpStatusCode statusCode)
		{
			int level = (int)statusCode / 100;
			if (level < 1) level = 1;
			if (level > 5) level = 5;
			return (PriorityLevel)level;
		}

		/// <summary>
		/// The body of the answer to a GET of url; a failed request throws WebException.
		/// </summary>
		public static Stream OpenStream(string url)
		{
			var response = WebRequest.Create(url).GetResponse();
			var body = new MemoryStream();
			using (response)
			using (var stream = response.GetResponseStream())
			{
				stream.CopyTo(body);
			}
			body.Position = 0;
			return body;
		}
	}
}
