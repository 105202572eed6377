using Zalnetec.Library.Data.Layers;
using System;
using System.Drawing;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Gibt die Art der Sammelstelle an.
    /// </summary>
    public class CollectionPointType : LayerObject, IComparable
    {
        private CollectionPointTypeCategory category;

        private CollectionPointTypeIcon icon;

        private int size;

        private string externalId;

        /// <summary>
        /// Kategorie, zu der der Behältertyp gehört.
        /// </summary>
        public CollectionPointTypeCategory Category
        {
            get { return category; }
            // SetDirty is given the old and new value before the field is overwritten; the same
            // order applies to every setter here.
            set { SetDirty(category, value); category = value; OnPropertyChanged("Category"); }
        }

        /// <summary>
        /// Das Icon, das in der Karte angezeigt wird.
        /// </summary>
        public CollectionPointTypeIcon Icon
        {
            get { return icon; }
            set { SetDirty(icon, value); icon = value; OnPropertyChanged("Icon"); }
        }

        /// <summary>
        /// Die Größe des Icons in der Karte.
        /// </summary>
        public int Size
        {
            get { return size; }
            set { SetDirty(size, value); size = value; OnPropertyChanged("Size"); }
        }

        /// <summary>
        /// New types start with a blue icon and empty text unless they are set otherwise.
        /// </summary>
        private Color color = Color.Blue;

        /// <summary>
        /// Die Farbe des Icons in der Karte.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { SetDirty(color, value); color = value; OnPropertyChanged("Color"); }
        }

        private string text = "";

        /// <summary>
        /// Der Text, der angezeigt wird.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { SetDirty(text, value); text = value; OnPropertyChanged("Text"); }
        }

        /// <summary>
        /// Eine eindeutige Identifikation, die z.B. beim Import verwendet werden kann.
        /// </summary>
        public string ExternalId
        {
            get { return externalId; }
            set { SetDirty(externalId, value); externalId = value; OnPropertyChanged("ExternalId"); }
        }

        /// <summary>
        /// Types are ordered by Id; null sorts after any type because this instance reports itself
        /// as smaller.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj != null)
            {
                // An object of another type makes this cast throw an InvalidCastException.
                var a = (CollectionPointType)obj;
                return Id.CompareTo(a.Id);
            }
            else
                return -1;
        }
    }
}
