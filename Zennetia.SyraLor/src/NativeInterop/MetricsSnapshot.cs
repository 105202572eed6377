/*
 * Plain holder of public numeric fields with no logic; callers set and read them directly.
 */
namespace NativeInterop
{
    using System;

    internal class MetricsSnapshot
    {
        public double Weight, Threshold, Offset;
        public int Count;
        public double Scale;
        public double Ratio;
        public uint Flags;
        public int Index;
        public int Rank;
        public int Depth;
        public int Level;

    }
}
