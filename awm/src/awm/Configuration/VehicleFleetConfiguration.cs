/*
 * Settings for vehicle fleet queries and their track display: hourly costs for vehicle, driver and
 * loader, a position update interval, an inactivity timeout, a history delay and line options. It
 * extends the track base but declares its own RenderArrows on its own field, so code holding a
 * TrackBaseConfiguration reference reads the base value instead. Validate checks only that costs,
 * update interval and timeout are not negative, and it stops at the first violation.
 * TrackThickness and VehicleHistoryDelay are never checked.
 */
using Zalnetec.Library;
using Zalnetec.Library.Visuals.Extensions;
using System;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration für Abfrage von Fahrzeugen.
    /// </summary>
    public class VehicleFleetConfiguration : TrackBaseConfiguration
    {
        // FIELDS
        int inactiveTimeout = 10;
        /// <summary>
        /// Separate from the inherited LineThickness, which the constructor sets to 3.
        /// </summary>
        int trackThickness = 2;
        /// <summary>
        /// Hourly cost defaults of 60, 25 and 10. Validate accepts 0 but rejects negative values.
        /// </summary>
        double costsVehiclePerHour = 60;
        double costsDriverPerHour = 25;
        double costsLoaderPerHour = 10;
        int vehiclePositionUpdateInterval = 60;
        /// <summary>
        /// Defaults to 0 and is set to 0 again by the constructor through the property, which
        /// raises a change notification.
        /// </summary>
        int vehicleHistoryDelay;
        /// <summary>
        /// Backs this class's RenderArrows, not the renderArrows field of TrackBaseConfiguration. A
        /// new instance holds true here, while the base field stays false.
        /// </summary>
        bool renderArrows;

        // CONSTRUCTORS
        public VehicleFleetConfiguration()
        {
            // Assigns this class's Int32 auto-property, which raises no change notification.
            DetailedRenderingZoomLevelThreshold = 7;
            RenderArrows = true;
            // Overwrites the thickness of 2 set by the base constructor, which runs first.
            LineThickness = 3;
            VehicleHistoryDelay = 0;
        }

        // PROPERTIES
        public int VehicleHistoryDelay
        {
            get
            {
                return vehicleHistoryDelay;
            }
            set
            {
                vehicleHistoryDelay = value;
                OnPropertyChanged("VehicleHistoryDelay");
            }
        }
        /// <summary>
        /// Detaillierte Darstellung ab diesem Zoomlevel.
        /// </summary>
        public Int32 DetailedRenderingZoomLevelThreshold { get; set; }
        /// <summary>
        /// Sollen Pfeile gerendert werden, die die Richtung angeben?
        /// </summary>
        public Boolean RenderArrows
        {
            get
            {
                return renderArrows;
            }
            set
            {
                renderArrows = value;
                OnPropertyChanged("RenderArrows");
            }
        }
        /// <summary>
        /// The cost setters store any value, so negative amounts are caught only when Validate is
        /// called.
        /// </summary>
        public double CostsVehiclePerHour
        {
            get
            {
                return costsVehiclePerHour;
            }
            set
            {
                costsVehiclePerHour = value;
                OnPropertyChanged("CostsVehiclePerHour");
            }
        }
        public double CostsDriverPerHour
        {
            get
            {
                return costsDriverPerHour;
            }
            set
            {
                costsDriverPerHour = value;
                OnPropertyChanged("CostsDriverPerHour");
            }
        }
        public double CostsLoaderPerHour
        {
            get
            {
                return costsLoaderPerHour;
            }
            set
            {
                costsLoaderPerHour = value;
                OnPropertyChanged("CostsLoaderPerHour");
            }
        }

        /// <summary>
        /// Die Zeitspanne, nach der ein Fahrzeug als inaktiv deklariert wird und somit nicht mehr im View erscheint.
        /// </summary>
        public int InactiveTimeout
        {
            get
            {
                return inactiveTimeout;
            }
            set
            {
                inactiveTimeout = value;
                OnPropertyChanged("InactiveTimeout");
            }
        }

        /// <summary>
        /// Dicke der Linie im Tracking, in Pixel.
        /// </summary>
        public int TrackThickness
        {
            get
            {
                return trackThickness;
            }
            set
            {
                trackThickness = value;
                OnPropertyChanged("TrackThickness");
            }
        }

        /// <summary>
        /// Updateintervall der Fahrzeugpositionen in Sekunden.
        /// </summary>
        public int VehiclePositionUpdateInterval
        {
            get
            {
                return vehiclePositionUpdateInterval;
            }
            set
            {
                vehiclePositionUpdateInterval = value;
                OnPropertyChanged("VehiclePositionUpdateInterval");
            }
        }

        public override void Validate()
        {
            // The checks form one else-if chain, so only the first negative value is reported. For
            // example, -1 for both vehicle and driver costs reports only the vehicle error.
            if (CostsVehiclePerHour < 0)
            {
                throw new ValidationException("Die Kosten für 'Fahrzeug' müssen 0 oder größer als 0 sein", "CostsVehiclePerHour");
            }
            else if (CostsDriverPerHour < 0)
            {
                throw new ValidationException("Die Kosten für 'Fahrer' müssen 0 oder größer als 0 sein", "CostsDriverPerHour");
            }
            else if (CostsLoaderPerHour < 0)
            {
                throw new ValidationException("Die Kosten für 'Lader' müssen 0 oder größer als 0 sein", "CostsLoaderPerHour");
            }
            else if (VehiclePositionUpdateInterval < 0)
            {
                throw new ValidationException("Das Updateintervall für die Fahrzeugpositionen muss 0 oder größer als 0 Sekunden sein", "VehiclePositionUpdateInterval");
            }
            else if (InactiveTimeout < 0)
            {
                // Last in the chain, reached only when all earlier values are 0 or above.
                throw new ValidationException("Die Zeitspanne für die Inaktivität von Fahrzeugen muss größer als 0 Minuten sein", "InactiveTimeout");
            }
        }
    }
}
