/*
 * Three choices, Tourname, Tourbeschreibung and Zone, numbered 0 to 2. Tourname is 0, so an unset
 * field holds Tourname.
 */
using System.Data.SqlClient;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionPoints;
using Zennetia.SyraLor;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.Management;
using zalnetec.awm.Waste;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public enum TourFolderTitle
    {
        Tourname = 0,
        Tourbeschreibung = 1,
        Zone = 2
    }
}
