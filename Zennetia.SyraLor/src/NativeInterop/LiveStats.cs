using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// The statistics of the current five-minute block, read afresh on every call.
	/// </summary>
	internal static class LiveStats
	{
		static Dictionary<string, double> Current()
		{
			Dictionary<string, double> values = null;
			GeoStreamStatistics.Collector.UpdateCurrentStatBlock(block => values = block.CopyStats());
			return values ?? new Dictionary<string, double>();
		}

		/// <summary>
		/// One "name: value" line per statistic, sorted by name.
		/// </summary>
		internal static string GetContent()
		{
			var text = new StringBuilder();
			foreach (var pair in Current().OrderBy(p => p.Key))
				text.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}\n", pair.Key, pair.Value);
			return text.ToString();
		}

		internal static List<Pair<string, object>> GetContentAsProperties()
		{
			return Current().OrderBy(p => p.Key).Select(p => new Pair<string, object>(p.Key, p.Value)).ToList();
		}
	}
}
