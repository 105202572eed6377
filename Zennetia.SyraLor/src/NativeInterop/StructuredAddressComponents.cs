/*
 * Turns structured autocomplete arguments into an ordered list of AddressComponent objects, one
 * for each supplied field, and keeps direct references to the unit, street number, cross street,
 * street name and postcode entries as well. Area names from subregions and then regions are split
 * on commas, and each nonblank piece becomes an Other component. The copy constructor clones every
 * component, so changing Order on the copy leaves the source untouched. ApplyNormalizationProfile
 * can move the street number and re-sorts the list, and GetPrecedingLength measures text offsets
 * in the list's current order.
 */
namespace NativeInterop {
    using System.Collections;
    using System.Collections.Generic;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Addresses;
    using Zennetia.SyraLor.Geocoding;
    using Zennetia.SyraLor.Normalization;

    internal class StructuredAddressComponents : IEnumerable<AddressComponent> {
        private AddressComponent unit;
        private AddressComponent streetNumber;
        private AddressComponent crossStreet;
        private AddressComponent streetName;
        private AddressComponent postcode;
        private readonly List<AddressComponent> components = new List<AddressComponent>();

        /// <summary>
        /// Components are added in rising Order, so the list starts out sorted. The constructor
        /// writes back to args when it moves a cross street into the street name, so the caller
        /// sees that change.
        /// </summary>
        public StructuredAddressComponents(StructuredAutocompleteGeocoderArgs args) {
            
            if (!string.IsNullOrEmpty(args.Units)) {
                var unitType = new AddressUnit(UnitType.Unit, args.Units);
                Unit = new AddressComponent(Progress.Unit, args.Units, 0, AddressMatcher.SubstituteKind.Flag5, unitType);
                components.Add(Unit);
            }

            if (!string.IsNullOrEmpty(args.StreetNumber)) {
                var addressComponent2 = new StreetAddress {
                                                                                  DisplayStreetNumber = args.StreetNumber,
                                                                                  StreetNumber = args.StreetNumber
                                                                              };
                StreetNumber = new AddressComponent(Progress.StreetNumber, args.StreetNumber, 1, AddressMatcher.SubstituteKind.Flag4, addressComponent2);
                components.Add(StreetNumber);
            }

            // A cross street is kept only when a street name is also given. On its own it becomes
            // the street name and CrossStreet is cleared.
            if (!string.IsNullOrEmpty(args.CrossStreet)) {
                if (!string.IsNullOrEmpty(args.StreetName)) {
                    CrossStreet = new AddressComponent(Progress.CrossStreet, args.CrossStreet, 2, AddressMatcher.SubstituteKind.Flag1 | AddressMatcher.SubstituteKind.Flag11, null);
                    components.Add(CrossStreet);
                } else {
                    args.StreetName = args.CrossStreet;
                    args.CrossStreet = null;
                }
            }

            if (!string.IsNullOrEmpty(args.StreetName)) {
                StreetName = new AddressComponent(Progress.StreetName, args.StreetName, 3, AddressMatcher.SubstituteKind.Flag1 | AddressMatcher.SubstituteKind.Flag11, null);
                components.Add(StreetName);
            }

            // Each Other component gets the next Order from 5 upward. For example, subregion
            // "Ealing, London" and region "England" give Orders 5, 6 and 7.
            var otherIndex = 0;
            var areaNames = new List<string>();
            if (args.Subregions != null) {
                areaNames.AddRange(args.Subregions);
            }

            if (args.Regions != null) {
                areaNames.AddRange(args.Regions);
            }

            foreach (var areaName in areaNames) {
                // Blank pieces, such as those from ",," or a trailing comma, are skipped and do
                // not use up an Order value.
                var parts = areaName.Split(new[] {
                                                 ','
                                             });
                foreach (var part in parts) {
                    var trimmedPart = part.Trim();
                    if (!string.IsNullOrEmpty(trimmedPart)) {
                        components.Add(new AddressComponent(Progress.Other, trimmedPart, 5 + otherIndex, AddressMatcher.SubstituteKind.Flag2 | AddressMatcher.SubstituteKind.Flag12, null));
                        otherIndex++;
                    }
                }
            }

            if (!string.IsNullOrEmpty(args.Postcode)) {
                // The postcode takes the Order just after the last Other component: 8 with three
                // area pieces, 5 with none.
                Postcode = new AddressComponent(Progress.Postcode, args.Postcode, 5 + OtherCount, AddressMatcher.SubstituteKind.Flag3, null);
                components.Add(Postcode);
            }
        }

        /// <summary>
        /// Clones are added in fixed field sequence, not in the source list's order. A copy of a
        /// re-sorted instance is therefore not sorted until ApplyNormalizationProfile runs on it.
        /// </summary>
        public StructuredAddressComponents(StructuredAddressComponents other) {
            if (other.Unit != null) {
                Unit = other.Unit.Clone();
                components.Add(Unit);
            }

            if (other.StreetNumber != null) {
                StreetNumber = other.StreetNumber.Clone();
                components.Add(StreetNumber);
            }

            if (other.CrossStreet != null) {
                CrossStreet = other.CrossStreet.Clone();
                components.Add(CrossStreet);
            }

            if (other.StreetName != null) {
                StreetName = other.StreetName.Clone();
                components.Add(StreetName);
            }

            foreach (var component in other.OtherComponents) {
                components.Add(component.Clone());
            }

            if (other.Postcode != null) {
                Postcode = other.Postcode.Clone();
                components.Add(Postcode);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public IEnumerator<AddressComponent> GetEnumerator() {
            return components.GetEnumerator();
        }

        public int Count {
            get {
                return components.Count;
            }
        }

        public AddressComponent this[int index] {
            get {
                return components[index];
            }
        }

        /// <summary>
        /// Filters the list again on each call and returns a new array in list order. OtherCount
        /// counts the same way, so during construction it reflects only the Others added so far.
        /// </summary>
        public AddressComponent[] OtherComponents {
            get {
                return ArrayUtils.FindAll<AddressComponent>(components, component => component.Type == Progress.Other);
            }
        }

        public int OtherCount {
            get {
                return ArrayUtils.Count<AddressComponent>(components, component => component.Type == Progress.Other);
            }
        }

        public AddressComponent Unit {
            get {
                return unit;
            }
            private set {
                unit = value;
            }
        }

        public AddressComponent StreetNumber {
            get {
                return streetNumber;
            }
            private set {
                streetNumber = value;
            }
        }

        public AddressComponent CrossStreet {
            get {
                return crossStreet;
            }
            private set {
                crossStreet = value;
            }
        }

        public AddressComponent StreetName {
            get {
                return streetName;
            }
            private set {
                streetName = value;
            }
        }

        public AddressComponent Postcode {
            get {
                return postcode;
            }
            private set {
                postcode = value;
            }
        }

        /// <summary>
        /// Without StreetNumLast the number keeps Order 1, between the unit and the cross street.
        /// With it the number takes Order 4, after the street name (3) and before the area names (5
        /// and up). Every Order is distinct, so the result of Sort does not depend on ties.
        /// </summary>
        public void ApplyNormalizationProfile(NormalizationProfile profile) {
            var addressFormatFlags = profile.AddressFormatFlags;
            var order = ((addressFormatFlags & AddressFormatFlags.StreetNumLast) == 0) ? 1 : 4;
            if (StreetNumber != null) {
                StreetNumber.Order = order;
            }

            components.Sort();
        }

        /// <summary>
        /// Adds the length of each component before the given one plus 2 for a ", " separator. For
        /// "12", "Main St", "Springfield", the result for "Springfield" is (2+2)+(7+2)=13, its
        /// start in "12, Main St, Springfield". A component not in the list gives IndexOf -1, so
        /// the result is 0.
        /// </summary>
        public int GetPrecedingLength(AddressComponent component) {
            var index = components.IndexOf(component) - 1;
            var precedingLength = 0;
            while (index >= 0) {
                precedingLength += components[index].Value.Length + 2;
                index--;
            }

            return precedingLength;
        }
    }
}
