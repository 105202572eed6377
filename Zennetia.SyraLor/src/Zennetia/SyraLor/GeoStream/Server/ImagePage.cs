/*
 * Base page for image requests. OnInit requires the GeoStream server license and, only when a
 * "type" query value is present, registers an async task for the pre-render-complete stage. That
 * task runs AsynchronousOperation through a delegate's BeginInvoke on another thread, passing the
 * request's HttpContext along. Only "type=legend" with a non-empty "layer" value can produce a PNG
 * body; lookup failures write a text message with a 404 or 500 status.
 */
using System;
using System.Drawing;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.UI;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.ImageUtils;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Image Page that SyraLor aspx pages that render images derive from.
	/// </summary>
	public class ImagePage : Page
	{
		private const string TypeString = "type";
		private const string LegendString = "legend";
		private const string LayerString = "layer";

		protected override void OnInit(EventArgs e)
		{
            SyraLorLicense.RequireGeoStreamServer();

			base.OnInit(e);

			var check = Request[TypeString];

			// Without a "type" value, no async work is registered and the page renders normally.
			if (check == null)
			{
				return;
			}

			AddOnPreRenderCompleteAsync(BeginAsynchronousOperation, EndAsynchronousOperation);
		}

		private void AsynchronousOperation(HttpContext settings)
		{
			// The delegate runs off the request thread, so the captured context is installed as
			// HttpContext.Current before Server, Request and Response are used.
			HttpContext.Current = settings;

			string serverPath = settings.Server.MapPath("");

			Image img = null;

			string type = Request[TypeString];
			if (type == LegendString)
			{
				string layerName = Request[LayerString];
				if (!String.IsNullOrEmpty(layerName))
				{
					try
					{
						img = LayerHandler.GetLegend(layerName, serverPath);
					} catch (LayerHandler.LayerNotFoundException)
					{
						Response.Write("Unknown layer name provided.");
						Response.StatusCode = 404;
					} catch (LayerHandler.LegendNotAvailableException)
					{
						Response.Write("No legend exists for the requested layer.");
						Response.StatusCode = 404;
					} catch (Exception ex)
					{
						LogError(ex);
						img = null;
						Response.Write(ex.Message);
						Response.StatusCode = 500;
					}
				}
			}

			// img stays null for other "type" values, for an empty layer name and after every
			// caught error, so nothing else is written in those cases.
			if (img != null)
			{
				Response.ContentType = "image/png";
                ASPGraphicsUtils.WriteToOutputAsPNG(img, Response);
			}
		}

		private void LogError(Exception exception)
		{
			Log.LogException(exception, "Image exception during request {0}", HttpUtility.UrlDecode(Request.RawUrl));
		}

		private delegate void RenderLegendDelegate(HttpContext context);

		private IAsyncResult BeginAsynchronousOperation(object sender, EventArgs e, AsyncCallback cb, object extraData)
		{
			RenderLegendDelegate caller = AsynchronousOperation;
			return caller.BeginInvoke(HttpContext.Current, cb, extraData);
		}

		private void EndAsynchronousOperation(IAsyncResult result)
		{
			// The delegate is recovered from the AsyncResult so that EndInvoke can complete the
			// call; EndInvoke also rethrows any exception raised on the worker thread.
			var caller = (RenderLegendDelegate)((AsyncResult)result).AsyncDelegate;
			caller.EndInvoke(result);
		}
	}
}
