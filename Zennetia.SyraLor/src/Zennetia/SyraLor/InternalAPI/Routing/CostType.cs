namespace Zennetia.SyraLor.InternalAPI.Routing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;

    /// <summary>
    /// Defines the set of optimizations that can be achieved during route calculations.
    /// <br/><br/>
    /// Route calculations have a cost, but the definition of what the cost actually
    /// represents can vary depending on how quickly you want to get the route.
    /// If you wish to select the shortest route possible, you should
    /// use a <see cref="CostTypeDistance"/> instance. If you'd prefer the route that
    /// takes the shortest amount of time to drive, use <see cref="CostTypeTime"/>.
    /// <br/><br/>
    /// Many routing routines are able to make multiple optimizations during one calulations.
    /// For example a route may be optimized based on distance and time. In this
    /// situation, the single cost value this structure represents will actually be a combination
    /// of the two. Routing this way can often result in much quicker routing routines. For example
    /// if the roads between two very close locations all have speed restrictions of 80km/h, it may
    /// be more efficient to find the <i>shortest</i> route rather than the one that takes the least
    /// amount of time. However each trip may take a different amount of time due to intersections etc.
    /// </summary>
    [Serializable]
    public abstract class CostType
    {
        /// <summary>
        /// The number of bytes that will be used when writing this value to a stream.
        /// </summary>
        abstract internal int BinarySize { get; }

        /// <summary>
        /// Used for serialization, the character flag is used to identify the type at
        /// deserialization time.
        /// </summary>
        abstract internal char HeaderFlag { get; }

        /// <summary>
        /// Used internally to read a value from a stream of data.
        /// </summary>
        /// <param name="reader">The reader being used to read from the source.</param>
        /// <param name="sourceCost">
        /// The cost value that the bytes were read from, this is used to obtain the correct index
        /// in the cost array. This will also be modified with the value that was read.
        /// </param>
        abstract internal void ReadValueFromStream(BinaryReader reader,
                                                   ref Cost sourceCost);

        /// <summary>
        /// Used internally to write a cost value to some output stream in an optimized format.
        /// </summary>
        /// <param name="writer">The writer to write the bytes to.</param>
        /// <param name="value">The value to write out.</param>
        [Unobfuscated]
        abstract internal void WriteValueToStream<T>(BinaryWriter writer, T value);

        /// <summary>
        /// Indicate whether some other object is a CostType equal to this one.
        /// </summary>
        /// <param name="costType">
        /// A <see cref="System.Object"/> to be compared to this CostType instance.
        /// </param>
        /// <returns>
        /// True if costType is a CostType instance equal to this instance; otherwise, false.
        /// </returns>
        public override bool Equals(object costType)
        {
            // Equality is by concrete type only; any two instances of the same subclass are equal,
            // which matches the shared static instances.
            return costType != null && GetType() == costType.GetType();
        }

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Each concrete cost type gets a fixed hash. A new subclass must be added here or this
            // throws.
            var type = GetType();
            if (type == typeof(CostTypeDistance))
                return 0;
            else if (type == typeof(CostTypeTime))
                return 1;
            else if (type == typeof(CostTypePenalty))
                return 2;
            else if (type == typeof(CostTypeAbstract))
                return 3;

            throw new InvalidOperationException("BUG: Someone extended the CostType class without updating CostType.GetHashCode!");
        }

        /// <summary>
        /// Gets the total binary size required to represent an array of values.
        /// </summary>
        /// <param name="costTypes">The array to compute the cost for.</param>
        /// <returns>
        /// The number of bytes required to represent the array of
        /// formats. This is the sum of the all the
        /// individual element formats.
        /// </returns>
        public static int GetBinarySize(CostType[] costTypes)
        {
            // An empty array gives 0; a null array throws.
            var result = 0;
            foreach (var format in costTypes)
                result += format.BinarySize;

            return result;
        }

        /// <summary>The cost type as a number for saved matrices: its header flag.</summary>
        public static explicit operator int(CostType costType)
        {
            return costType.HeaderFlag;
        }

        /// <summary>The cost type of a number written by the conversion to int.</summary>
        public static explicit operator CostType(int headerFlag)
        {
            CostType[] types = FromFlags(new[] { (char)headerFlag });
            if (types.Length == 0)
                throw new System.IO.InvalidDataException("Unknown cost type " + headerFlag);
            return types[0];
        }

        /// <summary>
        /// Creates an array of cost type formats from a char array flags.
        /// </summary>
        /// <param name="format">An array of flags as used for serialization.</param>
        /// <returns>The resulting cost type array.</returns>
        public static CostType[] FromFlags(char[] format)
        {
            // Unknown flags are skipped without error, so the result can be shorter than the
            // input.
            var result = new List<CostType>();
            foreach (var flag in format)
            {
                if (flag == CostType.Distance.HeaderFlag)
                    result.Add(CostType.Distance);
                else if (flag == CostType.Time.HeaderFlag)
                    result.Add(CostType.Time);
                else if (flag == CostType.Penalty.HeaderFlag)
                    result.Add(CostType.Penalty);
                else if (flag == CostType.Abstract.HeaderFlag)
                    result.Add(CostType.Abstract);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Represents an optimization based on the time of a route.
        /// </summary>
        public static readonly CostTypeTime Time = new CostTypeTime();

        /// <summary>
        /// Represents an optimization based on the amount of a route that
        /// is unlikely to match the exact path due to complications 
        /// caused by restrictions.
        /// </summary>
        public static readonly CostTypePenalty Penalty = new CostTypePenalty();

        /// <summary>
        /// Represents an optimization based on the distance of a route.
        /// </summary>
        public static readonly CostTypeDistance Distance = new CostTypeDistance();

        /// <summary>
        /// Represents an optimization based on an abstract cost that can vary between
        /// restrictions. Cost is not affected by restrictions in this mode.
        /// </summary>
        public static readonly CostTypeAbstract Abstract = new CostTypeAbstract();

        /// <summary>
        /// Represents a typical default set of cost types.
        /// </summary>
        public static readonly CostType[] Default = FromFlags(new[] { Distance.HeaderFlag,
                                                                      CostType.Time.HeaderFlag,
                                                                      CostType.Abstract.HeaderFlag });

    }

    /// <summary>
    /// Course types indicating an abstract quantity optimization based on whatever.
    /// </summary>
    [Serializable]
    public class CostTypeAbstract : CostType
    {
        /// <summary>
        /// Internal constructors keep callers on the shared static instances.
        /// </summary>
        internal CostTypeAbstract()
        {
        }

        internal override int BinarySize
        {
            get { return 4; }
        }

        internal override char HeaderFlag
        {
            get { return 'A'; }
        }

        internal override void ReadValueFromStream(BinaryReader reader,
                                                   ref Cost sourceCost)
        {
            // Stored on the wire as 4 bytes, so values above uint.MaxValue cannot round-trip
            // through WriteValueToStream.
            sourceCost.AbstractCostValue = Convert.ToUInt64(reader.ReadUInt32());
        }

        internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
        {
            writer.Write(Convert.ToUInt32(value));
        }
    }

    /// <summary>
    /// Course types indicating a distance optimization.
    /// </summary>
    [Serializable]
    public class CostTypeDistance : CostType
    {
        internal CostTypeDistance()
        {
        }

        internal override int BinarySize
        {
            get { return 4; }
        }

        internal override char HeaderFlag
        {
            get { return 'D'; }
        }

        internal override void ReadValueFromStream(BinaryReader reader,
                                                   ref Cost sourceCost)
        {
            // Distance is written as a whole uint, so the fractional part is lost on write, e.g.
            // 12.6 m is written as 13.
            sourceCost.DistanceMeters = Convert.ToDouble(reader.ReadUInt32());
        }

        internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
        {
            writer.Write(Convert.ToUInt32(value));
        }
    }

    /// <summary>
    /// Course types indicating a time optimization.
    /// </summary>
    [Serializable]
    public class CostTypeTime : CostType
    {
        internal CostTypeTime()
        {
        }

            internal override int BinarySize
            {
                get { return 4; }
            }

            internal override char HeaderFlag
            {
                get { return 'T'; }
            }

            internal override void ReadValueFromStream(BinaryReader reader,
                                                       ref Cost sourceCost)
            {
                // Time is stored as a 4-byte float, so the double loses precision when written and
                // read back.
                sourceCost.TimeSeconds = Convert.ToDouble(reader.ReadSingle());
            }

            internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
            {
                writer.Write(Convert.ToSingle(value));
            }
    }

    /// <summary>
    /// Course types indicating a penalty optimization.
    /// </summary>
    [Serializable]
    public class CostTypePenalty : CostType
    {
        internal CostTypePenalty()
        {
        }

        internal override int BinarySize
        {
            get { return 4; }
        }

        internal override char HeaderFlag
        {
            get { return 'P'; }
        }

        internal override void ReadValueFromStream(BinaryReader reader,
                                                   ref Cost sourceCost)
        {
            sourceCost.PenaltyValue = reader.ReadUInt32();
        }

        internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
        {
            writer.Write(Convert.ToUInt32(value));
        }
    }
}
