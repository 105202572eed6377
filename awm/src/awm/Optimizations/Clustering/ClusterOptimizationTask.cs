using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Optimizations.Clustering
{
    /// <summary>
    /// Optimierungsaufgabe für ein Abfuhrgebiet. Start, Ende und Routenname werden aus dem Gebiet
    /// übernommen und können geändert werden.
    /// </summary>
    public class ClusterOptimizationTask : PropertyChangedNotifier
    {
        /// <summary>
        /// Knoten-Id des künstlichen Startknotens am Betriebshof im Optimierungsgraphen.
        /// </summary>
        public const int FAKE_COMPANY_START_VERTEX = -3;

        private Location start;
        private Location end;
        private GeographicRegion networkRegion;
        private string routeName;

        public ClusterOptimizationTask(Cluster cluster)
        {
            Cluster = cluster;
            start = cluster.Begin;
            end = cluster.End;
            routeName = cluster.Name;
        }

        public Cluster Cluster { get; private set; }

        public Location Start
        {
            get { return start; }
            set { start = value; OnPropertyChanged("Start"); }
        }

        public Location End
        {
            get { return end; }
            set { end = value; OnPropertyChanged("End"); }
        }

        /// <summary>
        /// Schränkt das Streckennetz der Optimierung auf die Region ein (null: ganzes Netz).
        /// </summary>
        public GeographicRegion NetworkRegion
        {
            get { return networkRegion; }
            set { networkRegion = value; OnPropertyChanged("NetworkRegion"); }
        }

        public string RouteName
        {
            get { return routeName; }
            set { routeName = value; OnPropertyChanged("RouteName"); }
        }

        public Intersection StartIntersection { get; set; }

        public Intersection EndIntersection { get; set; }

        public override string ToString()
        {
            return Cluster.Name;
        }
    }
}
