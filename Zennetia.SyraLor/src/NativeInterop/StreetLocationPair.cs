#region Using directives


using Zennetia.SyraLor;

#endregion

namespace NativeInterop
{
	/// <summary>
	/// Contains an object representing a street
	/// and a point on that street.
	/// </summary>
    internal class StreetLocationPair
    {
        private Street _street;
        private LatLon _point;

        public StreetLocationPair(Street street, LatLon point)
        {
            _street = street;
            _point = point;
        }

        public Street Street
        {
            get
            {
                return _street;
            }
        }

        public LatLon Point
        {
            get
            {
                return _point;
            }
        }
    }
}
