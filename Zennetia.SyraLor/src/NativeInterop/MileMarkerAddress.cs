/*
 * Presents a mile-marker lookup entry as a GeocodeAddress. The entry's highway serves as Street,
 * and its region is both Region and the only subregion. Postal code, city and language fields are
 * always empty. The two-argument constructor copies the entry's country and matched point into the
 * base properties. The parameterless one keeps a default entry with the marker at -1.
 */
using System;
using Zennetia.SyraLor;

namespace NativeInterop
{
	internal class MileMarkerAddress : GeocodeAddress
	{
		private MileMarkerLookup.MileMarkerEntry _val;
		private double _mileMarker = -1;

        public override string PostalCode
        {
            get { return string.Empty; }
			// Writes are discarded, so PostalCode stays empty whatever a caller sets.
			internal set { }
        }
        public override String[] Subregions
        {
            // A new one-element array is built on every read.
            get { return new String[] { _val.Region }; }
        }

        public override String Region
        {
            get { return _val.Region; }
        }

        public override String City
        {
            get { return string.Empty; }
        }

        public override String Street
        {
            get { return _val.Highway; }
        }

        public override String[] GetFields(String lang)
        {
            return new String[] { string.Empty };
        }

        public override String ToString()
        {
            // The 0.## format rounds the marker to at most two decimals, e.g. 12.345 prints as
            // 12.35 and the unset -1 prints as -1.
            return string.Format("(MileMarker:{0:0.##}) {1}, {2}, {3}", _mileMarker, _val.Highway, _val.Region, _val.Country);
        }

		public MileMarkerAddress()
		{
			_val = default(MileMarkerLookup.MileMarkerEntry);
		}
		public MileMarkerAddress(MileMarkerLookup.MileMarkerEntry val, double result)
		{
			_val = val;
			_mileMarker = result;
			Country = val.Country;
			Location = val.MatchedPoint;
		}
	}   
}
