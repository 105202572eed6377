using System;
using System.Collections.Generic;
using System.Data;
using NativeInterop;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Util;
using System.Threading;

namespace Zennetia.SyraLor.DataSources
{
    /// <summary>
    /// Provides a DataSource given an IDataReader (i.e. via an ADO.NET data adaptor for your Database.)
    /// </summary>
    public class ADODataSource : IPointFeatureSource
    {
		private Function<List<IPointFeature>> refresh;
		private TimeSpan refreshRate;
		private List<IPointFeature> features;
		/// <summary>
		/// Starting at the current time makes the first query on a refreshing source load its data
		/// at once.
		/// </summary>
		private DateTime expireTime = DateTime.Now;
		private GetTimeDelegate getTimeDelegate = delegate { return DateTime.Now; };
		private ReaderWriterLock locker = new ReaderWriterLock();

		/// <summary>Create a static ADODataSource from a datareader</summary>
		/// <param name="reader">A data reader with at the very least all entries having x and y columns.</param>
		/// <param name="latlonParser">A function to turn a given point into a latlon</param>
		public ADODataSource(IDataReader reader, LatLonDataDelegate latlonParser)
        {
            features = Parse(reader, latlonParser);
            // A negative rate marks a static source; refresh stays null here, so ShouldRefresh is
            // always false and the features never change.
            refreshRate = TimeSpan.FromSeconds(-1);
            // The reader is consumed and disposed here, so the caller must not reuse it.
            reader.Dispose();
        }

        /// <summary>
        /// Create a dynamic ADODataSource that will refresh all the points at the given interval
        /// </summary>
        /// <param name="newReader">A function to refresh itself. It must success.</param>
        /// <param name="latlonParser">A function to turn a given ADOFeature into a latlon</param>
        /// <param name="expiresAfter">How long after the last successful query should the query be refreshed?</param>
        public ADODataSource(ADORefreshDelegate newReader, LatLonDataDelegate latlonParser, TimeSpan expiresAfter)
        {
			refresh = delegate
			          	{
			          		// A new reader is opened on every refresh and disposed even if Parse
			          		// throws.
			          		using (IDataReader recordReader = newReader())
			          		{
			          			return Parse(recordReader, latlonParser);
			          		}
			          	};
            refreshRate = expiresAfter;
        }

        /// <summary>
        /// Change the function used to get the current time, defaults to DateTime.Now
        /// </summary>
        public GetTimeDelegate GetTimeDelegate
        {
            set
            {
                getTimeDelegate = value;
                // Resetting the expiry to the new clock's "now" makes the next query refresh under
                // that clock.
                expireTime = getTimeDelegate();
            }
        }

        #region IPointFeatureSource Members

        ///<summary>Begin an asynchronous query</summary>
        public IAsyncResult BeginQuery(BoundingBox queryBounds, AsyncCallback callback, object state)
        {
			using (new ReaderLockScope(locker))
			{
				// The writer lock is taken only when a refresh is due, so ordinary queries share
				// the reader lock.
				if (LockHelpers.TryUpgradeLock(locker, ShouldRefresh))
				{
					features = refresh();
					// The expiry counts from the end of the refresh, e.g. a refresh finishing at
					// 12:00:05 with a 30 s rate expires at 12:00:35.
					expireTime = getTimeDelegate() + refreshRate;
				}
                // FindAll copies the matches into a new list, so a later refresh that replaces
                // features does not change this result.
                IEnumerable<IPointFeature> match = features.FindAll(df => queryBounds.Contains(df.Location));
                // The matches are already computed here, so the work is done before BeginQuery
                // returns.
                return new SyncResult<IEnumerable<IPointFeature>>(callback, state, match);
			}
        }

        ///<summary>End an asynchronous query.</summary>

        public IEnumerable<IPointFeature> EndQuery(IAsyncResult asyncResult)
        {
            // Only results from this class's BeginQuery can be passed in; any other IAsyncResult
            // fails the cast.
            return ((SyncResult<IEnumerable<IPointFeature>>)asyncResult).Result;
        }

        #endregion

        private static List<IPointFeature> Parse(IDataReader rdr, LatLonDataDelegate latlonParser)
        {
            var val = new List<IPointFeature>();
            while (rdr.Read())
            {
                var datum = new Dictionary<string, object>();
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    // Column names become keys, so two columns with the same name make Add throw
                    // ArgumentException.
                    datum.Add(rdr.GetName(i), rdr[i]);
                }
                // The parser sees the full row, so it can use whatever column names hold the
                // coordinates.
                LatLon loc = latlonParser(datum);
                val.Add(new ADOFeature(loc, datum));
            }
            return val;
        }

        /// <summary>How long do we wait before refreshing the data.</summary>
        public TimeSpan RefreshRate { get { return refreshRate; } }

        private bool ShouldRefresh()
        {
            // Due once the clock reaches the expiry time; equality counts as expired.
            return refresh != null && getTimeDelegate() >= expireTime;
        }
    }
}
