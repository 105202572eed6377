using System.Data.SqlClient;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Services;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Data.Database;
using zalnetec.awm.Data.Database.MsSql;
using zalnetec.awm.Waste.Calendar;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.Dataset;
using zalnetec.awm.Planning.Clustering.Import;
using zalnetec.Library.Serialization.Huffman;
using kmlwriter.libs;
using Zennetia.SyraLor;
using zalnetec.awm.Planning.Clustering.TollFleet;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.Management;
using zalnetec.awm.Waste;
using zalnetec.Library.Visuals.Controls.Rows.Tabler;

namespace zalnetec.awm.Planning.Clustering.Export
{
    /// <summary>
    /// Chooses which tour property is used as the folder title when exporting.
    /// </summary>
    public enum TourFolderTitle
    {
        Tourname = 0,
        Tourbeschreibung = 1,
        Zone = 2
    }
}
