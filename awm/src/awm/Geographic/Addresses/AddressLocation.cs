using System;
using System.Collections.Generic;
using global::Zalnetec.Library.Data;
using global::Zalnetec.Library.Extensions;
using global::zalnetec.awm.Gis;
using Zennetia.SyraLor;
using System.ComponentModel;
using System.Xml.Serialization;
using Zalnetec.Library;

namespace zalnetec.awm.Geographic.Addresses
{
    /// <summary>
    /// Ein Ort ist ein Adresse inklusive der Position und Einwohnerzahl.
    /// </summary>
    [Serializable]
    [FriendlyName("Der", "Ort", "Die", "Orte")]
    public class AddressLocation : PointObject, IEqualityComparer<AddressLocation>
    {
        private AddressInformation address;
        private double inhabitants;
        private double inhabitants2;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="AddressLocation"/> Klasse.
        /// </summary>
        public AddressLocation()
        {
            Address = new AddressInformation();
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        public AddressInformation Address
        {
            get
            {
                return address;
            }
            // Unhooks from the old address before hooking the new one, so nested changes are never
            // reported twice.
            set
            {
                if (address != null)
                {
                    address.PropertyChanged -= address_PropertyChanged;
                }

                address = value;

                if (address != null)
                {
                    address.PropertyChanged += address_PropertyChanged;
                }

                SetDirty();
                OnPropertyChanged("Address");
                // Raises "Address.Address" as well, so bindings on sub-paths refresh when the
                // whole address is replaced.
                HandleAddressChanged(this, new PropertyChangedEventArgs("Address"));
            }
        }

        /// <summary>
        /// Creates an instance of the Address Location from the address string representation.
        /// </summary>
        public static AddressLocation Parse(string text)
        {
            // Null is returned for empty text or any count of fields other than six.
            AddressLocation result = null;

            if (!string.IsNullOrEmpty(text))
            {
                var splits = text.Split(';');
                // Layout is city;street;housenumber;lat;lon;inhabitants.
                if (splits.Length == 6)
                {
                    result = new AddressLocation();
                    result.Address.City = splits[0];
                    result.Address.Street = splits[1];
                    result.Address.Housenumber = splits[2];
                    result.Position = new LatLon(splits[3].ToDouble(), splits[4].ToDouble());
                    // int.Parse throws on non-integer text, and a negative count throws in the
                    // setter.
                    result.Inhabitants = int.Parse(splits[5]);
                }
            }

            return result;
        }

        #region additional properties


        /// <summary>
        /// Name or description that is easy to display to end users.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
                OnPropertyChanged("NameOrAddress");
            }
        }

        /// <summary>
        /// returns Name if available, if not, addresstext.
        /// </summary>
        public string NameOrAddress
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Name))
                {
                    return this.Name;
                }

                return Address.ToString();
            }
        }

        /// <summary>
        /// When the address is being changed, we signal this to all dependent entities to enable 
        /// automatic validation and binding refresh in the WPF-Gui.
        /// </summary>
        private void address_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Nested edits mark this location as having dirty components without changing its own
            // dirty state.
            this.HasDirtyComponents = true;
            this.HandleAddressChanged(this, e);
            OnPropertyChanged("NameOrAddress");
        }

        /// <summary>
        /// when the address is being changed, we update dependent property in point object
        /// </summary>
        protected virtual void HandleAddressChanged(object sender, PropertyChangedEventArgs e)
        {
            // sub-address is important to notify UI to react properly
            OnPropertyChanged("Address." + e.PropertyName);
        }

        /// <summary>
        /// Gets or sets the inhabitants.
        /// </summary>
        public double Inhabitants
        {
            get
            {
                return inhabitants;
            }
            set
            {
                // Negative values throw before any state or dirty flag changes; zero is allowed.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Die Einwohnerzahl muss 0 oder größer als 0 sein!");
                }
                this.SetDirty(inhabitants, value);
                inhabitants = value;
                OnPropertyChanged("Inhabitants");
            }
        }

        /// <summary>
        /// Gets or sets the inhabitants 2.
        /// </summary>
        public double Inhabitants2
        {
            get
            {
                return inhabitants2;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Die Einwohnerzahl (Nebenwohnsitz) muss 0 oder größer als 0 sein!");
                }
                this.SetDirty(inhabitants2, value);
                inhabitants2 = value;
                OnPropertyChanged("Inhabitants2");
            }
        }
        #endregion

        /// <summary>
        /// Returns a string representation of this address (with all its main values).
        /// </summary>
        public string ToFullString()
        {
            // Longitude is written before latitude, and coordinates use the invariant culture so
            // the separator is always ".".
            return string.Format(
                "{0} {1}, {2}, {3} {4}, {5}, {6}",
                Address.Zipcode,
                Address.City,
                Address.Street,
                Address.Housenumber,
                Position.Lon.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Position.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Inhabitants.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns a string representation of this address (essentially the Address property).
        /// </summary>
        public override string ToString()
        {
            return Address.ToString();
        }

        /// <summary>
        /// Validiert diese Instanz
        /// </summary>
        [System.Obsolete("Move this to an AddressLocationValidator")]
        public void Validate()
        {
            if (address == null)
            {
                throw new ValidationException("Diese Adresse enthält keine Informationen");
            }

            new zalnetec.awm.Validators.AddressInformationValidator().Validate(this.address);
        }

        #region IEqualityComparer

        /// <summary>
        /// Equalses the specified obj.
        /// </summary>
        /// <param name="x">The obj.</param>
        /// <param name="y">The other obj.</param>
        /// <returns>
        /// Returns true if the address of the specified instance equals.
        /// Otherwise returns false.
        /// </returns>
        public bool Equals(AddressLocation x, AddressLocation y)
        {
            // Uses AddressInformation.Equals, which is reference equality, so equal-looking
            // addresses in separate instances differ.
            return x.Address.Equals(y.Address);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>
        /// Hash code of the specified instance.
        /// </returns>
        public int GetHashCode(AddressLocation obj)
        {
            // Hashes the location itself instead of its address, so this hash need not agree with
            // Equals above.
            return obj.GetHashCode();
        }
        #endregion
    }
}
