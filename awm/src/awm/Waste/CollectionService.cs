using System.ComponentModel.DataAnnotations;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste
{
    /// <summary>
    /// Modellklasse für LKW-Leerungsdienstleistungen
    /// </summary>
    public class CollectionService : LayerObject
    {
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string description = "";

        public string Description
        {
            get { return description; }
            set
            {
                // SetDirty receives the old value, so it must run before the field is overwritten.
                this.SetDirty(description, value);
                description = value;
                OnPropertyChanged("Description");
            }
        }

        private int serviceTime;

        /// <summary>
        /// Timebased service time.
        /// </summary>
        public int ServiceTime
        {
            get { return serviceTime; }
            set
            {
                this.SetDirty(serviceTime, value);
                serviceTime = value;
                OnPropertyChanged("ServiceTime");
            }
        }

        private decimal workloadFactor;

        /// <summary>
        /// Volumenabhängiger Dienstleistungsfaktor in Minuten pro m³
        /// </summary>
        public decimal WorkloadFactor
        {
            get { return workloadFactor; }
            set
            {
                // Reading WorkloadFactor here returns the old value, as in the other setters.
                this.SetDirty(WorkloadFactor, value);
                workloadFactor = value;
                OnPropertyChanged("WorkloadFactor");
            }
        }
    }
}
