/*
 * Holds collection point display settings: render configurations for right-side, both-sides and
 * pickup point markers, default render switches, a coordinate render shift, a render mode, and
 * three nested option objects for the list view, the sidebar view and the export. Each property
 * with a backing field raises a change notification when assigned. MaxMergeDistance is an
 * auto-property and raises none. Validate accepts the object only when MaxMergeDistance is
 * positive.
 */
using Zalnetec.Library;
using Zalnetec.Library.Configuration;
using Zennetia.SyraLor;
using System.Drawing;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Erscheinungsbild und -verhalten von Sammelpunkten in der Liste, auf der Karte oder im Datenbankexport
    /// </summary>
    public class CollectionPointsConfiguration : ConfigurationBase
    {
        /// <summary>
        /// Both side-specific configurations are built from a PointBaseType, the number 10 and a
        /// colour. Only the type and the colour differ: blue for RECHTSSEITIG and red for
        /// BEIDSEITIG.
        /// </summary>
        PointBaseRenderConfiguration rightSideRendering = new PointBaseRenderConfiguration(PointBaseType.RECHTSSEITIG, 10, Color.Blue);
        public PointBaseRenderConfiguration RightSideRendering
        {
            get { return rightSideRendering; }
            set
            {
                rightSideRendering = value;
                OnPropertyChanged("RightSideRendering");
            }
        }

        PointBaseRenderConfiguration bothSidesRendering = new PointBaseRenderConfiguration(PointBaseType.BEIDSEITIG, 10, Color.Red);
        public PointBaseRenderConfiguration BothSidesRendering
        {
            get { return bothSidesRendering; }
            set
            {
                bothSidesRendering = value;
                OnPropertyChanged("BothSidesRendering");
            }
        }

        /// <summary>
        /// Checks only MaxMergeDistance and passes its name as the second argument to
        /// ValidationException. For example, 0 or -1 throws, while 1 and the initial value pass.
        /// Because MaxMergeDistance is an auto-property, changing it raises no notification.
        /// </summary>
        public override void Validate()
        {
            if (MaxMergeDistance <= 0)
            {
                throw new ValidationException("Der Wert muss größer als 0 sein", "MaxMergeDistance");
            }
        }

        /// <summary>
        /// Maximaler Abstand zwischen zwei Tourpunkten, die zusammebgelegt werden sollen. 
        /// Default soll 5 Meter sein
        /// </summary>
        public int MaxMergeDistance { get; set; } = 5;

        #region Pickup Point Rendering
        /// <summary>
        /// Built with the parameterless constructor, so its settings come from
        /// PointBaseRenderConfiguration's own defaults rather than from a type and colour given
        /// here.
        /// </summary>
        PointBaseRenderConfiguration pickupPointRendering = new PointBaseRenderConfiguration();
        public PointBaseRenderConfiguration PickupPointRendering
        {
            get { return pickupPointRendering; }
            set
            {
                pickupPointRendering = value;
                OnPropertyChanged("PickupPointRendering");
            }
        }

        /// <summary>
        /// A float starting at 2. Like the other setters here, it stores any value, negative ones
        /// included.
        /// </summary>
        float pickupPointLineThickness = 2f;
        public float PickupPointLineThickness
        {
            get
            {
                return pickupPointLineThickness;
            }
            set
            {
                pickupPointLineThickness = value;
                OnPropertyChanged("PickupPointLineThickness");
            }
        }
        #endregion

        #region DefaultRender

        /// <summary>
        /// All six DefaultRender flags start false, written out explicitly. They are independent,
        /// so for example DefaultRenderRadius can be on while DefaultRenderPickupPoints is off.
        /// </summary>
        bool defaultRenderHeadings = false;
        public bool DefaultRenderHeadings
        {
            get { return defaultRenderHeadings; }
            set
            {
                defaultRenderHeadings = value;
                OnPropertyChanged("DefaultRenderHeadings");
            }
        }

        bool defaultRenderInhabitants = false;
        public bool DefaultRenderInhabitants
        {
            get { return defaultRenderInhabitants; }
            set
            {
                defaultRenderInhabitants = value;
                OnPropertyChanged("DefaultRenderInhabitants");
            }
        }

        bool defaultRenderPickupPoints = false;
        public bool DefaultRenderPickupPoints
        {
            get { return defaultRenderPickupPoints; }
            set
            {
                defaultRenderPickupPoints = value;
                OnPropertyChanged("DefaultRenderPickupPoints");
            }
        }

        bool defaultRenderRadius = false;
        public bool DefaultRenderRadius
        {
            get { return defaultRenderRadius; }
            set
            {
                defaultRenderRadius = value;
                OnPropertyChanged("DefaultRenderRadius");
            }
        }

        /// <summary>
        /// This setter and the next use nameof, while the others here pass string literals. A
        /// literal must be kept equal to its property name by hand when the property is renamed.
        /// </summary>
        bool defaultRenderRegions = false;
        public bool DefaultRenderRegions
        {
            get { return defaultRenderRegions; }
            set
            {
                defaultRenderRegions = value;
                OnPropertyChanged(nameof(DefaultRenderRegions));
            }
        }

        bool defaultRenderCollectionVatCount = false;
        public bool DefaultRenderCollectionVatCount
        {
            get { return defaultRenderCollectionVatCount; }
            set
            {
                defaultRenderCollectionVatCount = value;
                OnPropertyChanged(nameof(DefaultRenderCollectionVatCount));
            }
        }

        /// <summary>
        /// Has no initializer, so the shift starts at 0.0.
        /// </summary>
        double coordinateRenderShift;
        public double CoordinateRenderShift
        {
            get { return coordinateRenderShift; }
            set
            {
                coordinateRenderShift = value;
                OnPropertyChanged("CoordinateRenderShift");
            }
        }


        /// <summary>
        /// ListView and SidebarView hold two separate CollectionPointTableViewOptions instances, so
        /// assigning one does not affect the other. Replacing either raises a notification only for
        /// that property, not for edits made inside it.
        /// </summary>
        CollectionPointTableViewOptions listView = new CollectionPointTableViewOptions();
        public CollectionPointTableViewOptions ListView
        {
            get
            {
                return listView;
            }
            set
            {
                listView = value;
                OnPropertyChanged("ListView");
            }
        }

        /// <summary>
        /// Starts from the field defaults of CollectionPointExportOptions through its parameterless
        /// constructor.
        /// </summary>
        CollectionPointExportOptions cpExportView = new CollectionPointExportOptions();
        public CollectionPointExportOptions CpExportView
        {
            get
            {
                return cpExportView;
            }
            set
            {
                cpExportView = value;
                OnPropertyChanged("CpExportView");
            }
        }

        CollectionPointTableViewOptions sidebarView = new CollectionPointTableViewOptions();
        public CollectionPointTableViewOptions SidebarView
        {
            get
            {
                return sidebarView;
            }
            set
            {
                sidebarView = value;
                OnPropertyChanged("SidebarView");
            }
        }

        RenderMode collectionPointRendering = RenderMode.POIS;
        public RenderMode CollectionPointRendering
        {
            get { return collectionPointRendering; }
            set
            {
                collectionPointRendering = value;
                OnPropertyChanged("CollectionPointRendering");
            }
        }

        #endregion
    }
}
