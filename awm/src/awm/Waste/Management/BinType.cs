/*
 * Describes a bin type as a layer object whose properties all follow one pattern: the setter
 * passes the old and new value to SetDirty before storing and then raises a change notification.
 * Most backing fields are declared together at the end of the class.
 */
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste.Management
{
    public class BinType : LayerObject
    {
        public int Volume
        {
            get { return volume; }
            set
            {
                this.SetDirty(volume, value);
                volume = value;
                this.OnPropertyChanged("Volume");
            }
        }

        public string ExternalId
        {
            get { return externalId; }
            set
            {
                this.SetDirty(externalId, value);
                externalId = value;
                this.OnPropertyChanged("ExternalId");
            }
        }
        /// <summary>
        /// The external id starts empty rather than null.
        /// </summary>
        private string externalId = "";

        public double FillLevelMaxSensorValue
        {
            get { return fillLevelMaxSensorValue; }
            set
            {
                this.SetDirty(fillLevelMaxSensorValue, value);
                fillLevelMaxSensorValue = value;
                this.OnPropertyChanged("FillLevelMaxSensorValue");
            }
        }

        public BinTypeKind Kind
        {
            get { return kind; }
            set
            {
                this.SetDirty(kind, value);
                kind = value;
                this.OnPropertyChanged("Kind");
            }
        }

        public int CollectionTime
        {
            get { return collectionTime; }
            set
            {
                this.SetDirty(collectionTime, value);
                collectionTime = value;
                this.OnPropertyChanged("CollectionTime");
            }
        }

        public BinConstructionType ConstructionType
        {
            get { return constructionType; }
            set
            {
                this.SetDirty(constructionType, value);
                constructionType = value;
                this.OnPropertyChanged("ConstructionType");
            }
        }

        public BinConstructionMaterial Material
        {
            get { return material; }
            set
            {
                // Passing the property instead of the field gives the same current value, since
                // the getter returns material as it is.
                this.SetDirty(Material, value);
                material = value;
                this.OnPropertyChanged("Material");
            }
        }
        /// <summary>
        /// New bin types start with BinConstructionMaterial.Kunststoff; the other properties start
        /// at their type defaults, with Workload at null.
        /// </summary>
        private BinConstructionMaterial material = BinConstructionMaterial.Kunststoff;

        public decimal? Workload
        {
            get { return workload; }
            set
            {
                this.SetDirty(Workload, value);
                workload = value;
                // Only this setter uses nameof; the others pass literal names, which must be
                // edited by hand when a property is renamed, or listeners stop getting its
                // notifications.
                this.OnPropertyChanged(nameof(Workload));
            }
        }

        private int volume;
        private double fillLevelMaxSensorValue;
        private BinTypeKind kind;
        private int collectionTime;
        private BinConstructionType constructionType;
        private decimal? workload;
    }
}
