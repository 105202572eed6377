using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Serialization;

namespace NativeInterop
{
	/// <summary>
	/// Adds up the statistics of several servers for one period. Each content holds lines
	/// "index,json" (a stat block per five-minute index); blocks with the same index are summed.
	/// A line that cannot be read is logged and left out.
	/// </summary>
	internal class StatisticsAggregator
	{
		readonly ILogger logger;
		readonly SortedDictionary<int, StatBlock> blocks = new SortedDictionary<int, StatBlock>();

		public StatisticsAggregator(ILogger logger)
		{
			this.logger = logger;
		}

		public void AddStatistics(string content)
		{
			foreach (var line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int comma = line.IndexOf(',');
				int index;
				if (comma < 0 || !int.TryParse(line.Substring(0, comma), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
				{
					logger.Warn("Statistics line left out of the aggregate: {0}", line);
					continue;
				}
				StatBlock block;
				try
				{
					block = JSONFormatter.Deserialize<StatBlock>(line.Substring(comma + 1));
				}
				catch (Exception e)
				{
					logger.LogException(e, "Statistics line left out of the aggregate: {0}", line);
					continue;
				}
				StatBlock sum;
				blocks[index] = blocks.TryGetValue(index, out sum) ? sum + block : block;
			}
		}

		public string AggregatedContent()
		{
			var result = new StringBuilder();
			foreach (var pair in blocks)
				result.AppendFormat(CultureInfo.InvariantCulture, "{0},{1}\r\n", pair.Key, pair.Value);
			return result.ToString();
		}
	}
}
