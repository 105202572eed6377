using System;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream;

namespace NativeInterop
{
	/// <summary>
	/// Decides when a map tile is drawn transparent over an external image underlay: for a
	/// terrain (auxiliary) layer in one of the styles listed in the setting
	/// "TransparentUnderlayStyles" (comma separated), at display scales up to
	/// "TransparentUnderlayMaxDisplayScale" (default 2).
	/// </summary>
	internal static class TransparentUnderlayPolicy
	{
		internal static bool UseExternalTransparentMap(BasemapLayer terrain, int displayScale, string style)
		{
			if (!terrain.IsAuxiliaryLayer || string.IsNullOrEmpty(style)) return false;
			int maxScale = GeoStreamSettings.GetIntSetting("TransparentUnderlayMaxDisplayScale");
			if (displayScale > (maxScale > 0 ? maxScale : 2)) return false;
			var styles = System.Configuration.ConfigurationManager.AppSettings["TransparentUnderlayStyles"] ?? string.Empty;
			return styles.Split(',').Any(s => string.Equals(s.Trim(), style, StringComparison.OrdinalIgnoreCase));
		}
	}
}
