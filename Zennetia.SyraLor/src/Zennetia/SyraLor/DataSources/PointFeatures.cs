using System;
using System.Collections.Generic;
using System.Data;

namespace Zennetia.SyraLor.DataSources
{
    /// <summary>
    /// Returns a fresh data reader for a data source.
    /// </summary>
    public delegate IDataReader ADORefreshDelegate();

    /// <summary>
    /// A feature at a single location.
    /// </summary>
    public interface IPointFeature
    {
        /// <summary>
        /// The location of the feature.
        /// </summary>
        LatLon Location { get; }
    }

    /// <summary>
    /// A source of point features.
    /// </summary>
    public interface IPointFeatureSource
    {
        /// <summary>
        /// Begins querying the features within the given bounds.
        /// </summary>
        IAsyncResult BeginQuery(BoundingBox queryBounds, AsyncCallback callback, object state);
        /// <summary>
        /// Ends the query and returns the features found.
        /// </summary>
        IEnumerable<IPointFeature> EndQuery(IAsyncResult asyncResult);
        /// <summary>
        /// How often the source should be refreshed.
        /// </summary>
        TimeSpan RefreshRate { get; }
    }

    /// <summary>
    /// Gets the location of a data row.
    /// </summary>
    public delegate LatLon LatLonDataDelegate(Dictionary<string, object> dataRow);
}
