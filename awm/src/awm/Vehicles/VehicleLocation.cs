/*
 * Represents a vehicle depot as a Location with an extra external id. The copying constructor
 * takes the position as it is and builds new address and region objects from the source's ones
 * only when those are present; ExternalId is not taken from the source and starts as null.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Data;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Xml.Serialization;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;


namespace zalnetec.awm.Vehicles
{
    [Serializable]
    [FriendlyName("Der", "Fahrzeugstandort", "Die", "Fahrzeugstandorte")]
    public class VehicleLocation : Location
    {
        public VehicleLocation()
        {
        }

        public VehicleLocation(Location baseLocation)
        {
            // With no address on the source, Address keeps its default and is not replaced.
            if (baseLocation.Address != null)
            {
                this.Address = new AddressInformation(baseLocation.Address);
            }

            this.Position = baseLocation.Position;
            if (baseLocation.Region != null)
            {
                this.Region = new GeographicRegion(baseLocation.Region);
            }
        }

        private string externalId;

        public string ExternalId
        {
            get { return externalId; }
            set { SetDirty(externalId, value); externalId = value; OnPropertyChanged(nameof(ExternalId)); }
        }
    }
}
