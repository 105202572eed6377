using System;
using System.Web;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// IHttpHandler implementation to support handling cross-origin requests.
	/// See http://www.w3.org/TR/cors/ for more information on CORS.
	/// </summary>
	public class CrossOriginHandler : IHttpHandler
	{
		#region IHttpHandler Members

		/// <summary>
		/// Gets a value indicating whether the request is reusable.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}

		/// <summary>
		/// Set the appropriate HTTP headers on a request that is used to perform a cross-origin resource sharing (CORS) request.
		/// This includes support for preflighting requests (aka OPTIONS requests).
		/// </summary>
		/// <param name="context">Current HTTP context to modify.</param>
		public void ProcessRequest(HttpContext context)
		{
			// Only OPTIONS gets a CORS answer. ToUpper makes that match case-insensitive. Every
			// other method gets 405 with "Allow: OPTIONS".
			var requestMethod = context.Request.HttpMethod.ToUpper();
			if (requestMethod == "OPTIONS")
			{
				// This is a pre-flight request, so we need to return pre-flight headers.
				WriteCORSPreFlightheaders(context);
				// Return only the pre-flight headers and no content.
				SetAllowCrossSiteRequestOrigin(context);
				// Response.End stops further processing of this request, so the OPTIONS branch
				// finishes here.
				context.Response.End();
			}
			else
			{
				context.Response.Headers.Add("Allow", "OPTIONS");
				context.Response.StatusCode = 405;
			}

			// ProcessRequest sets various headers on the assumption the request will handle them, however
			// we know it won't so we must complete the request here.
			context.ApplicationInstance.CompleteRequest();
		}

		#endregion


		/// <summary>
		/// Writes the CORS preflight headers.
		/// </summary>
		/// <param name="context">Current HTTP context to modify.</param>
		static internal void WriteCORSPreFlightheaders(HttpContext context)
		{
			context.Response.AppendHeader("Access-Control-Allow-Methods", "GET,POST");

			// 1 hour in seconds
			context.Response.AppendHeader("Access-Control-Max-Age", "3600");

			// If the client provides a request header indicating what header they are using
			// then we can return those same headers.
			string headers = context.Request.Headers["Access-Control-Request-Headers"];
			// The requested headers are echoed back only when the client sent some. Otherwise this
			// method adds no Allow-Headers header.
			if(!string.IsNullOrEmpty(headers))
			{
				context.Response.AppendHeader("Access-Control-Allow-Headers", headers);
			}
		}

		/// <summary>
		/// Adds the cross-origin headers to the response. GET requests are allowed from any origin,
		/// other requests only from the origin of the current request.
		/// </summary>
		/// <param name="context">Current HTTP context to modify.</param>
		public static void SetAllowCrossSiteRequestOrigin(HttpContext context)
		{
			// This check is case-sensitive, unlike the uppercased match in ProcessRequest.
			bool forceWildcard = context.Request.HttpMethod == "GET";
			SetAllowCrossSiteRequestOrigin(context, forceWildcard);
		}

		/// <summary>
		/// Adds the cross-origin headers to the response.
		/// Uses the origin or referer of the current request, or allows any origin.
		/// </summary>
		/// <param name="context">Current HTTP context to modify.</param>
		/// <param name="forceWildcard">If True - sets allow-origin to wildcard '*'; from any origin. If False, allows only from request origin of current request.</param>
		public static void SetAllowCrossSiteRequestOrigin(HttpContext context, bool forceWildcard)
		{
			string origin = context.Request.Headers["Origin"];
			if (String.IsNullOrEmpty(origin))
			{
				// In older browsers, the origin info is passed only in referer header
				origin = context.Request.Headers["Referer"];
			}

			// The caller's origin is echoed only when one was found, it is not "null" in any
			// casing, and the wildcard is not forced. In every other case "*" is sent. When Origin
			// is absent, the full Referer value is what gets echoed.
			if (!String.IsNullOrEmpty(origin) && String.Compare("null", origin, true) != 0 && !forceWildcard)
			{
				context.Response.AppendHeader("Access-Control-Allow-Origin", origin);
			}
			else
			{
				context.Response.AppendHeader("Access-Control-Allow-Origin", "*");
			}

			// In a preflight response this header follows any Allow-Headers already added by
			// WriteCORSPreFlightheaders, so the response can carry both.
			context.Response.AppendHeader("Access-Control-Allow-Headers", "Content-Type");
		}
	}
}
