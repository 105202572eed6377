/*
 * Sets one chosen property to the same value on many AddressInformation objects and returns how
 * many were changed. The enum member names the property, which is found by reflection, and its
 * Description attribute holds a German display label.
 */
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace zalnetec.awm.Geographic.Addresses
{
    public class AddressBatchOperations
    {
        public enum AddressProperties
        {
            [Description("Straße")]
            Street,

            [Description("Hausnummer")]
            Housenumber,

            [Description("Top-Nummer")]
            Topnumber,

            [Description("PLZ")]
            Zipcode,

            [Description("Ortsteil")]
            District,

            [Description("Ort")]
            City,

            [Description("Land")]
            Country,
        }

        /// <summary>
        /// Set a certain property on a group of AddressInformation
        /// instances to the same new value.
        /// </summary>
        public int SetProperty<V>(IEnumerable<AddressInformation> items, AddressProperties setProperty, V value)
        {
            int resultCount = 0;
            // The member name is the lookup key, so it must match a public AddressInformation
            // property exactly, and value must fit that property's type or SetValue throws.
            PropertyInfo propInfo = typeof(AddressInformation).GetProperty(setProperty.ToString());
            foreach (AddressInformation item in items)
            {
                // Null items are skipped and not counted, so three items with one null return 2.
                if (item != null)
                {
                    propInfo.SetValue(item, value, null);
                    resultCount++;
                }
            }

            return resultCount;
        }

    }
}
