using System;
using System.Runtime.InteropServices;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// Description of a vehicle for routing: its type, dimensions, weights, axles and the loads it
    /// carries. Handed to the routing engine by value, so its layout is sequential. The public
    /// int fields are read and written by name (XML, JSON and query parameters strip the _cm and
    /// _kg suffixes); a value of 0 means "not given".
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VehicleSpec
    {
        /// <summary>Number of load slots a vehicle spec holds.</summary>
        public const int MaxLoads = 8;

        public VehicleType VehicleType;

        public int Height_cm;
        public int Width_cm;
        public int Length_cm;
        public int MaxTrailerLength_cm;
        public int TractorLength_cm;
        public int KingpinToLastAxle_cm;
        public int KingpinToMiddleOfLastTandem_cm;
        public int KingpinToEnd_cm;

        public int GrossWeight_kg;
        public int MaxAxleWeight_kg;
        public int UnladenWeight_kg;
        public int MaxTandemAxleWeight_kg;
        public int MaxTridemAxleWeight_kg;
        public int WeightPerInchWidthOfTire_kg;

        public int NumberOfAxles;
        public int NumberOfAxlesOnTrailers;
        public int NumberOfWheels;
        public int NumberOfTrailers;

        private fixed int loadTypes[MaxLoads];
        private fixed uint loadAmounts[MaxLoads];

        public VehicleSpec(VehicleType type)
            : this()
        {
            VehicleType = type;
        }

        /// <summary>Number of load slots (filled or not).</summary>
        public int LoadCount
        {
            get { return MaxLoads; }
        }

        /// <summary>
        /// Reads load slot <paramref name="index"/>; an empty slot gives LoadType.None and 0.
        /// </summary>
        public void GetLoadInfo(int index, out LoadType type, out uint amount)
        {
            CheckLoadIndex(index);
            fixed (int* types = loadTypes)
            fixed (uint* amounts = loadAmounts)
            {
                type = (LoadType)types[index];
                amount = amounts[index];
            }
        }

        /// <summary>
        /// Sets load slot <paramref name="index"/> to a load type and its amount (kg).
        /// </summary>
        public void SetLoadInfo(int index, LoadType type, uint amount)
        {
            CheckLoadIndex(index);
            fixed (int* types = loadTypes)
            fixed (uint* amounts = loadAmounts)
            {
                types[index] = (int)type;
                amounts[index] = amount;
            }
        }

        private static void CheckLoadIndex(int index)
        {
            if (index < 0 || index >= MaxLoads)
                throw new ArgumentOutOfRangeException("index", index, "A vehicle spec holds " + MaxLoads + " loads");
        }

        public override string ToString()
        {
            return VehicleType.ToString();
        }
    }
}
