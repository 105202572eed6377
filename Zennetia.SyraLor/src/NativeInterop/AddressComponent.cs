/*
 * Holds one piece of a parsed address (its kind, its text, a sort position, a substitution kind
 * and an optional attached object) and compares pieces by Order alone, so a list of them sorts
 * into address sequence. Clone is shallow: a clone gets its own Order but shares Value and
 * ExtraData with the original.
 */
namespace NativeInterop {
    using System;
    using Zennetia.SyraLor.Normalization;

    internal class AddressComponent : IComparable, IComparable<AddressComponent> {
        /// <summary>
        /// StructuredAddressComponents uses the same numbers as literals: unit 0, street number 1
        /// (or 4 when the number comes last), cross street 2, street name 3, and area names from 5
        /// upward.
        /// </summary>
        public const int UnitRank = 0;
        public const int StreetNumberRank = 1;
        public const int CrossStreetRank = 2;
        public const int StreetNameRank = 3;
        public const int ReservedRank = 4;
        public const int OtherRank = 5;
        private Progress type;
        private string value;
        private int order;
        private AddressMatcher.SubstituteKind substituteType;
        private object extraData;

        public AddressComponent(Progress type, string value, int order, AddressMatcher.SubstituteKind substituteType, object extraData = null) {
            Type = type;
            Value = value;
            Order = order;
            SubstituteType = substituteType;
            ExtraData = extraData;
        }

        public Progress Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }

        public string Value {
            get {
                return this.value;
            }
            set {
                this.value = value;
            }
        }

        public int Order {
            get {
                return order;
            }
            set {
                order = value;
            }
        }

        public AddressMatcher.SubstituteKind SubstituteType {
            get {
                return substituteType;
            }
            set {
                substituteType = value;
            }
        }

        public object ExtraData {
            get {
                return extraData;
            }
            set {
                extraData = value;
            }
        }

        public AddressComponent Clone() {
            return (AddressComponent) MemberwiseClone();
        }

        /// <summary>
        /// An argument that is not an AddressComponent becomes null through the cast, so it
        /// compares as null and returns 1 instead of throwing.
        /// </summary>
        public int CompareTo(object obj) {
            var component = obj as AddressComponent;
            return CompareTo(component);
        }

        /// <summary>
        /// A non-null component always sorts after null. Equal Order values compare as 0.
        /// </summary>
        public int CompareTo(AddressComponent other) {
            if (other != null) {
                return Order.CompareTo(other.Order);
            }

            return 1;
        }
    }
}
