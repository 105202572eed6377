/*
 * Fixed-layout record of numbered uint, double, float and enum fields mirroring a native record.
 * Default sequential struct layout puts the fields in declaration order, so the order, the types
 * and the private reserved slots set every offset and the total size. Moving, removing or resizing
 * any field shifts everything after it.
 */
namespace NativeInterop
{
    internal struct NativeRouteRecord
    {
        public uint Uint01;
        public uint Uint02;
        public uint Uint03;
        public uint Uint04;
        public ScreenBounds SegmentInfo;
        public double Double01;
        public double Double02;
        public float Float01;
        public float Float02;
        /// <summary>
        /// After Double02, two four-byte floats add 8 bytes, so Double03 keeps the same 8-byte
        /// alignment as Double02.
        /// </summary>
        public double Double03;
        public float Float03;
        public float Float04;
        public LoadState Kind01;
        /// <summary>
        /// AccessKind declares no underlying type, so it is int-sized and Kind02 takes four bytes.
        /// </summary>
        public AccessKind Kind02;
        public BuildStage Kind03;
        public float Float05;
        public float Float06;
        public float Float07;
        /// <summary>
        /// Uint05 through Uint21 are seventeen uints, 68 bytes, before the first reserved slot.
        /// </summary>
        public uint Uint05;
        public uint Uint06;
        public uint Uint07;
        public uint Uint08;
        public uint Uint09;
        public uint Uint10;
        public uint Uint11;
        public uint Uint12;
        public uint Uint13;
        public uint Uint14;
        public uint Uint15;
        public uint Uint16;
        public uint Uint17;
        public uint Uint18;
        public uint Uint19;
        public uint Uint20;
        public uint Uint21;
        /// <summary>
        /// Private and never read here; it only holds its four bytes between Uint21 and Uint22.
        /// </summary>
        private uint Reserved01;
        /// <summary>
        /// Uint22 through Uint33 are twelve uints, 48 bytes.
        /// </summary>
        public uint Uint22;
        public uint Uint23;
        public uint Uint24;
        public uint Uint25;
        public uint Uint26;
        public uint Uint27;
        public uint Uint28;
        public uint Uint29;
        public uint Uint30;
        public uint Uint31;
        public uint Uint32;
        public uint Uint33;
        /// <summary>
        /// Reserved02 through Reserved33 are thirty-two private uints, 128 bytes of tail. Removing
        /// them would shrink the struct by that much and change its size for interop.
        /// </summary>
        private uint Reserved02;
        private uint Reserved03;
        private uint Reserved04;
        private uint Reserved05;
        private uint Reserved06;
        private uint Reserved07;
        private uint Reserved08;
        private uint Reserved09;
        private uint Reserved10;
        private uint Reserved11;
        private uint Reserved12;
        private uint Reserved13;
        private uint Reserved14;
        private uint Reserved15;
        private uint Reserved16;
        private uint Reserved17;
        private uint Reserved18;
        private uint Reserved19;
        private uint Reserved20;
        private uint Reserved21;
        private uint Reserved22;
        private uint Reserved23;
        private uint Reserved24;
        private uint Reserved25;
        private uint Reserved26;
        private uint Reserved27;
        private uint Reserved28;
        private uint Reserved29;
        private uint Reserved30;
        private uint Reserved31;
        private uint Reserved32;
        private uint Reserved33;
    }
}
