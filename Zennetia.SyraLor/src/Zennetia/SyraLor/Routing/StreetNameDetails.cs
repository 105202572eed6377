/*
 * Holds the street naming for an address: a location, a street number in numeric and full text
 * forms, and name infos flagging primary and highway names. Display strings are derived on
 * request, either as the primary name followed by the other names or as number-plus-name lines
 * formatted for a culture. Static helpers recognise single-letter compass prefixes and suffixes,
 * which NameMatches strips to decide whether two streets count as the same road at a turn.
 * SingleStreetNameDetails is a one-name variant, also used for the shared empty instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Util;
using NativeInterop;

namespace Zennetia.SyraLor.Routing
{
    [JSONSerializable]
    public class StreetNameDetails
    {
        [Serialize]
        private LatLon _location = LatLon.Empty;

        [OptionalMember]
        [Serialize]
        private Int32 _streetNumber = 0;

        [OptionalMember]
        [Serialize(StartAtVersion = "4.34.0.0")]
        private string _streetNumberFull = null;

        [Serialize]
        private Address.NameInfo[] _underlyingNameInfos = null;

        /// <summary>
        /// Non-primary names joined with a leading space. GetAdditionalNames computes this on first
        /// use and does not refresh it afterwards.
        /// </summary>
        private string _additionalNamesCache = null;

        internal const string RampName = "Ramp";

        private static StreetNameDetails _emptyNameDetails;
        
        /// <summary>
        /// Throws ArgumentException for a null address. A missing RawAddress leaves the location
        /// empty, and missing name infos become an empty array.
        /// </summary>
        public StreetNameDetails(Address address)
        {
            if (address == null)
                throw new ArgumentException("StreetNameDetails cannot be constructed with a null address.");

            if (address.RawAddress != null)
                _location = address.RawAddress.Location;
            else
                _location = LatLon.Empty;

            _streetNumber = address.Number;
            _streetNumberFull = address.StreetNumberFull;
            _underlyingNameInfos = (address.ExtendedNameInfo != null) ? address.ExtendedNameInfo : new Address.NameInfo[0];
        }

        internal StreetNameDetails(AddressEx addrEx): this(addrEx.m_addr)
        {
            
        }

        protected StreetNameDetails()
        {            
        }

        /// <summary>
        /// Builds the shared single-name instance with an empty name, exposed through
        /// EmptyNameDetails.
        /// </summary>
        static StreetNameDetails()
        {
            _emptyNameDetails = new SingleStreetNameDetails(string.Empty);
        }

        public virtual LatLon Location
        {
            get { return _location; }
        }

        /// <summary>
        /// Primary name followed by the cached additional names. If the primary is "Main St" and
        /// the non-primary segment is "Route 5", the result is "Main St Route 5".
        /// </summary>
        public virtual string ConcatenatedName
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                builder.Append(this.PrimaryName);
                builder.Append(GetAdditionalNames());

                return builder.ToString();
            }
        }

        [Obsolete("Use ConcatenatedName")]
        public virtual string CatName
        {
            get { return ConcatenatedName; }
        }

        public virtual string GetConcatenatedNameWithNumber(string culture)
        {
            var formatter = AddressFormatter.Default;
            var address = new StructuredAddressData()
            {
                StreetNumber = this.StreetNumberFull,
                StreetNames = new[] { ConcatenatedName }
            };

            return formatter.GetShortLineForm(address, culture);
        }
        
        [Obsolete("Use GetCatNameWithNumber(string culture)")]
        public virtual string CatNameWithNumber
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                builder.Append(PrimaryNameWithNumber);
                builder.Append(GetAdditionalNames());

                return builder.ToString();
            }
        }

        private string GetAdditionalNames()
        {
            if (_additionalNamesCache == null)
            {
                _additionalNamesCache = Address.GetConcatenatedNonPrimarySegmentFromAllNames(_underlyingNameInfos);

                // A non-empty result gets one leading space so it can be appended directly after
                // the primary name.
                if (!string.IsNullOrEmpty(_additionalNamesCache))
                    _additionalNamesCache = " " + _additionalNamesCache;
            }

            return _additionalNamesCache;
        }

        /// <summary>
        /// Returns NameWithDirection of the name info found with IsPrimaryName set, or an empty
        /// string when none is flagged.
        /// </summary>
        public virtual string PrimaryName
        {
            get
            {
                Address.NameInfo info = ArrayUtils.Find(this._underlyingNameInfos, delegate(Address.NameInfo nameInfo) { return nameInfo.IsPrimaryName; });

                if (info == null)
                    return string.Empty;

                return info.NameWithDirection;
            }
        }

        /// <summary>
        /// Passes the full street number and the primary name to the default address formatter's
        /// short line form for the given culture.
        /// </summary>
        public virtual string GetPrimaryNameWithNumber(string culture)
        {
            var formatter = AddressFormatter.Default;
            var address = new StructuredAddressData()
            {
                StreetNumber = this.StreetNumberFull,
                StreetNames = new[] { PrimaryName }
            };

            return formatter.GetShortLineForm(address, culture);
        }

        [Obsolete("Please use GetPrimaryNameWithNumber(string culture)")]
        public virtual string PrimaryNameWithNumber
        {
            get 
            {
                // We don't have a static culture so we need to keep
                // this "old" behaviour
                return GetPrimaryNameWithNumber("en-US");
            }
        }


        [Obsolete("Please use 'StreetNumberFull'")]
        public virtual int StreetNumber
        {
            get
            {
                return Convert.ToInt32(_streetNumber);
            }
        }

        /// <summary>
        /// Prefers the full text form; otherwise returns a positive number as text. For example 12
        /// gives "12", while 0 or a negative number gives null.
        /// </summary>
        public virtual string StreetNumberFull
        {
            get
            {
                if (_streetNumberFull != null)
                {
                    return _streetNumberFull;
                }

                if (_streetNumber > 0)
                {
                    return _streetNumber.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// Keeps only infos flagged as highway names and returns their NameWithDirection values.
        /// </summary>
        public virtual string[] HighwayNames
        {
            get
            {
                return ArrayUtils.ConvertAll<Address.NameInfo, string>
                (
                    ArrayUtils.FindAll<Address.NameInfo>(this._underlyingNameInfos,
                        delegate(Address.NameInfo info) { return info.IsHighwayName; }),
                    delegate(Address.NameInfo info) { return info.NameWithDirection; }
                );
            }
        }

        public virtual string[] RawNamesArray
        {
            get
            {
                return ArrayUtils.ConvertAll<Address.NameInfo, string>
                (
                    this._underlyingNameInfos,
                    delegate(Address.NameInfo info) { return info.Name; }
                );
            }
        }

        public virtual string[] NamesArrayWithDirection
        {
            get
            {
                return ArrayUtils.ConvertAll<Address.NameInfo, string>
                (
                    this._underlyingNameInfos,
                    delegate(Address.NameInfo info) { return info.NameWithDirection; }
                );
            }
        }

        /// <summary>
        /// Strips a trailing space and letter when that letter is the first character of a
        /// DirectionOnSign member name other than None. If a member name starts with N, "Elm St N"
        /// becomes "Elm St". At most one suffix is removed.
        /// </summary>
        internal static string WithoutDirection(string street)
        {
            foreach (Address.DirectionOnSign direction in Enum.GetValues(typeof(Address.DirectionOnSign)))
            {
                if (direction != Address.DirectionOnSign.None && street.Length > 1 && street[street.Length - 2] == ' ' && street[street.Length - 1] == direction.ToString()[0])
                    return street.Substring(0, street.Length - 2);
            }

            return street;
        }

        public override string ToString()
        {
            return GetConcatenatedNameWithNumber("en-US");
        }

        /// <summary>
        /// Writes fresh copies of this object's name infos into addr, so the address shares no
        /// NameInfo instances with this object. Only the direction, highway, primary and name
        /// values are carried over.
        /// </summary>
        internal void PopulateNameInfos(Address addr)
        {
            List<Address.NameInfo> infos = new List<Address.NameInfo>();

            foreach (Address.NameInfo info in this._underlyingNameInfos ?? new Address.NameInfo[0])
            {
                infos.Add(new Address.NameInfo()
                {
                    DirectionOnSign = info.DirectionOnSign,
                    IsHighwayName = info.IsHighwayName,
                    IsPrimaryName = info.IsPrimaryName,
                    Name = info.Name
                });
            }

            addr.ExtendedNameInfo = infos.ToArray();
        }

        /// <summary>
        /// True for strings of at least three characters ending in a space plus E, N, S or W, such
        /// as "Oak Ave E". A null string throws when Length is read.
        /// </summary>
        internal static bool Suffixed(string s)
        {
            int l = s.Length;

            if (l < 3)
                return false;
            if (s[l - 2] != ' ')
                return false;

            char last = s[l - 1];

            switch (last)
            {
                case 'E':
                case 'N':
                case 'S':
                case 'W':
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same test at the start of the string: "N Main" is prefixed, but "NE Main" is not because
        /// its second character is not a space. Null returns false.
        /// </summary>
        internal static bool Prefixed(string s)
        {
            if (s == null)
                return false;

            int l = s.Length;

            if (l < 3)
                return false;

            if (s.Length < 3)
                return false;
            if (s[1] != ' ')
                return false;

            char first = s[0];

            switch (first)
            {
                case 'E':
                case 'N':
                case 'S':
                case 'W':
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares primary names to decide whether two streets count as the same road. A compass
        /// prefix or suffix is stripped only when the two names do not both carry one. So "N Main
        /// St" and "Main St" both compare as "Main St" and match, while "N Main St" and "S Main St"
        /// keep their letters and differ.
        /// </summary>
        internal bool NameMatches(StreetNameDetails other, double turnAngle)
        {
            string myName = this.PrimaryName;
            string otherName = other.PrimaryName;

            if (!Prefixed(myName) || !Prefixed(otherName))
            {
                if (Prefixed(myName))
                {
                    myName = myName.Substring(2);
                }

                if (Prefixed(otherName))
                {
                    otherName = otherName.Substring(2);
                }
            }

            if (!Suffixed(myName) || !Suffixed(otherName))
            {
                if (Suffixed(myName))
                {
                    myName = myName.Substring(0, myName.Length - 2);
                }

                if (Suffixed(otherName))
                {
                    otherName = otherName.Substring(0, otherName.Length - 2);
                }
            }

            // Returns false only when all of these hold: the names still differ; each name is
            // non-blank or the turn is at least 11 degrees either way; and neither street's raw
            // names contain the other's primary name, original or stripped. A blank name on a 5
            // degree turn therefore counts as a match.
            if (myName != otherName &&
                (!string.IsNullOrWhiteSpace(myName) || Math.Abs(turnAngle) >= 11) &&
                (!string.IsNullOrWhiteSpace(otherName) || Math.Abs(turnAngle) >= 11) &&
                !ArrayUtils.Contains(this.RawNamesArray, other.PrimaryName) &&
                !ArrayUtils.Contains(this.RawNamesArray, otherName) &&
                !ArrayUtils.Contains(other.RawNamesArray, this.PrimaryName) &&
                !ArrayUtils.Contains(other.RawNamesArray, myName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Equal when the location, the full street number, the name infos compared in order, and
        /// the primary name all match. A null name info array counts as empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            StreetNameDetails other = obj as StreetNameDetails;

            if (other == null)
                return false;

            Address.NameInfo[] infos = _underlyingNameInfos ?? new Address.NameInfo[0];
            Address.NameInfo[] otherInfos = other._underlyingNameInfos ?? new Address.NameInfo[0];

            if ((_location != other._location) ||
                (this.StreetNumberFull != other.StreetNumberFull) ||
                (infos.Length != otherInfos.Length))
                return false;

            for (int i = 0; i < infos.Length; i++)
            {
                if (!infos[i].Equals(otherInfos[i]))
                    return false;
            }

            // A single-name instance keeps its name outside the name infos.
            return this.PrimaryName == other.PrimaryName;
        }

        /// <summary>
        /// Starts from the full street number's hash and folds in the location, when not empty, and
        /// then each name info by multiplying by 7 and adding. The primary name is not included, so
        /// single-name instances with different names share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int ret = (this.StreetNumberFull != null) ? this.StreetNumberFull.GetHashCode() : 0;

            if (_location != LatLon.Empty)
                ret = ret * 7 + this._location.GetHashCode();

            foreach (Address.NameInfo info in this._underlyingNameInfos ?? new Address.NameInfo[0])
                ret = ret * 7 + info.GetHashCode();

            return ret;
        }

        internal static StreetNameDetails EmptyNameDetails
        {
            get { return _emptyNameDetails; }
        }

        /// <summary>
        /// Variant whose naming is one string. The primary name, both with-number forms and the raw
        /// names all come from _name, while the location is empty, highway names are empty and the
        /// street number is null.
        /// </summary>
        [JSONSerializable]
        [IncludeAllMembers(AllMembers = true)]
        internal class SingleStreetNameDetails : StreetNameDetails
        {
            [Serialize]
            private string _name = null;

            public SingleStreetNameDetails(string name)
            {
                _name = name;
            }

            private SingleStreetNameDetails()
            {
                _name = string.Empty;
            }

            public override LatLon Location
            {
                get { return LatLon.Empty; }
            }

            public override string GetConcatenatedNameWithNumber(string culture)
            {
                return _name;
            }

            public override string[] HighwayNames
            {
                get { return new string[0]; }
            }

            public override string PrimaryName
            {
                get { return _name; }
            }

            public override string GetPrimaryNameWithNumber(string culture)
            {
                return _name;
            }

            /// <summary>
            /// A null or empty name gives an empty array rather than an array with one empty entry.
            /// </summary>
            public override string[] RawNamesArray
            {
                get
                {
                    if (!string.IsNullOrEmpty(_name))
                        return new string[] { _name };

                    return new string[0];
                }
            }

            public override string StreetNumberFull
            {
                get { return null; }
            }
        }
    }
}
