/*
 * Base page for map renderers that draw onto a Graphics with a RenderContext and declare cache
 * settings such as an expiry, a cache id, bounds and render modes. Page_Load validates these
 * settings first and only then hands control to the base Tile page load, so bad settings throw
 * before any tile work starts. TryParseParams is a helper for subclasses that turns
 * "key=value;key=value" text into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A special Tile which defines how to both predicatably and dynamically render maps as an aspx page.
	/// </summary>
	public abstract class GeoStreamRenderer : Tile, IMapRenderer
	{
		private const int MinimumCachePeriodSeconds = 60;

		public abstract TimeSpan ExpiresAfter { get; }

        public abstract void Render(System.Drawing.Graphics graphics, RenderContext rc);

		internal void ValidateSettings()
		{
			// Any expiry below 60 seconds throws, so TimeSpan.FromSeconds(59) is rejected and
			// TimeSpan.FromMinutes(1) passes.
			if (ExpiresAfter.TotalSeconds < MinimumCachePeriodSeconds)
				throw new GSRendererException("ExpiresAfter must be at least 1 minute.");

			// CacheId is checked for filename-invalid characters, which suggests it ends up as
			// part of a file name.
			foreach (char character in System.IO.Path.GetInvalidFileNameChars())
			{
				if (CacheId.IndexOf(character) != -1)
					throw new GSRendererException("CacheId must contain filename-valid characters.");
			}
		}

		/// <summary>
		/// Splits on ';', drops empty entries, then splits each entry on '='. For example " a=1; b
		/// = 2 ;" yields {a:"1", b:"2"}, "a=1=2" or "a" returns false, and an empty string returns
		/// true with an empty dictionary. A repeated key keeps its last value. Any exception, such
		/// as a null input, is caught, and the method then returns false with a null dict.
		/// </summary>
		protected static bool TryParseParams(String keyValuePairs, out IDictionary<String, String> dict)
		{
			try
			{
				var pairs = keyValuePairs.Trim().Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

				dict = new Dictionary<String, String>();
				foreach (var pair in pairs)
				{
					var parts = pair.Split('=');
					if (parts.Length != 2)
					{
						dict = null;
						return false;
					}

					dict[parts[0].Trim()] = parts[1].Trim();
				}

				return true;
			} catch
			{
				dict = null;
				return false;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			ValidateSettings();
			
			base.Page_Load(sender, e);
		}

		public virtual String CacheId
		{
			get { return String.Empty; }
		}

		public virtual bool DataDependentCache
		{
			get { return false; }
		}

		public virtual RenderMode RequiredRendermodes
		{
			get { return RenderMode.PostLabelling; }
		}

		public virtual BoundingBox Bounds
		{
			get { return null; }
		}
	}
}
