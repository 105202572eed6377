using System.Collections.Generic;

namespace NativeInterop
{
	/// <summary>
	/// Where collated statistics of one kind (StatisticsType) are kept, one text per key.
	/// Distributed is set when the content is shared between servers.
	/// </summary>
	internal abstract class StatisticsStoreBase
	{
		protected StatisticsStoreBase(string statisticsType)
		{
			StatisticsType = statisticsType;
		}

		internal string StatisticsType { get; private set; }

		internal bool Distributed { get; set; }

		public abstract void Remove(StatisticsCacheKey statistics);
		public abstract void RemoveRange(List<StatisticsCacheKey> statisticsList);
		/// <summary>
		/// Returns true when nothing is stored under the key yet, so the caller may store it.
		/// </summary>
		public abstract bool TryStore(StatisticsCacheKey statisticsKey);
		public abstract string GetContent(StatisticsCacheKey statisticsKey);
		public abstract string GetStoredContent(StatisticsCacheKey statisticsKey);
		public abstract void StoreContent(StatisticsCacheKey statisticsKey, string aggregatedContent);
		public abstract void StoreInner(StatisticsCacheKey statisticsKey, string aggregatedContent);
		public abstract void CacheFromInner(StatisticsCacheKey statisticsKey);
		public abstract string AggregateAndStore(StatisticsCacheKey statisticsKey);
		public abstract List<string> ListServers();
		public abstract Dictionary<string, string> GetServerContents(StatisticsCacheKey statisticsKey);
	}
}
