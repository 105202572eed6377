/*
 * Stores a weight for a fraction and a bin volume, optionally tied to a city, as a layer object.
 * Each setter passes the old and new value to SetDirty, stores the new value and then raises a
 * change notification with the property name.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using System;

namespace zalnetec.awm.Waste.CollectionVats
{
    [FriendlyName("Der", "Behälter-Standardwert", "Die", "Behälter-Standardwerte")]
    public class BinValues : LayerObject
    {
        private double volume;
        private double weight;
        /// <summary>
        /// Starts as an empty string, so City is not null until someone assigns null.
        /// </summary>
        private string city = "";
        private Fraction fraction;

        public double Volume
        {
            get { return volume; }
            set
            {
                // SetDirty is given the old value, so it has to run before the field is
                // overwritten. The same order is used in every setter.
                SetDirty(volume, value);
                volume = value;
                OnPropertyChanged("Volume");
            }
        }

        public string City
        {
            get { return city; }
            set
            {
                SetDirty(city, value);
                city = value;
                OnPropertyChanged("City");
            }
        }

        public double Weight
        {
            get { return weight; }
            set
            {
                SetDirty(weight, value);
                weight = value;
                OnPropertyChanged("Weight");
            }
        }

        public Fraction Fraction
        {
            get { return fraction; }
            set
            {
                SetDirty(fraction, value);
                fraction = value;
                OnPropertyChanged("Fraction");
            }
        }

        public override string ToString()
        {
            // Example: a volume of 240 and a weight of 12.5 give the fraction text followed by
            // "240 Liter => 12.5 kg", with number formatting taken from the current culture.
            return String.Format("{0} {1} Liter => {2} kg", Fraction.ToStringIfNotNull(), Volume, Weight);
        }
    }
}
