/*
 * Turns a packed 32-bit code and a moment into a penalty factor. The code is split into one signed
 * field per eigenvector. Those fields become coordinates that weight the eigenvectors on top of
 * the center profile. The moment then picks one of momentCount slots in the rebuilt week-long
 * profile. All state is set in the constructor, so calls do not affect each other.
 */
using System;

using Zennetia.SyraLor.Internal.Routing;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;

namespace NativeInterop
{
    internal class EigenPenaltyTranscoder : IPenaltyTranscoder
    {
        private uint momentCount;
        private uint eigenvectorCount;

        private uint momentBits;
        private float momentScaler;

        private float[] center;
        private float[,] eigenvectors;

        public EigenPenaltyTranscoder(uint dim1, uint dim2, uint moment_bits, float moment_scaler, float[] center, float[,] eigen)
        {
            momentCount = dim1;
            eigenvectorCount = dim2;
            momentBits = moment_bits;
            momentScaler = moment_scaler;
            // The arrays are copied so later changes by the caller do not reach the profiles.
            // center needs momentCount entries, and eigenvectors needs eigenvectorCount rows of
            // momentCount columns.
            this.center = (float[])center.Clone(); // size = dim1
            eigenvectors = (float[,])eigen.Clone();
        }

        private static readonly TimeSpan week = new TimeSpan(168, 0, 0);

        public float GetPenaltyFactor(DateTime moment, uint code)
        {
            var v = DecodeCoordinates(code);
            var p = Reconstruct(v);
            var i = GetMomentIndex(moment);

            return p[i];
        }

        public PenaltyTranscoderType GetTranscoderType()
        {
            return PenaltyTranscoderType.ApproximatedHistoricalTraffic;
        }

        private float[] Reconstruct(float[] da)
        {
            if (da.Length != eigenvectorCount)
            {
                throw new InvalidOperationException("Coordinates vector length must be equal to number of eigenvectors");
            }

            var p = new float[momentCount];

            // Slot i is center[i] plus the sum of da[k] * eigenvectors[k, i]. Code 0 decodes to
            // all zeros, so it yields the center profile unchanged.
            for (var i = 0; i < momentCount; i++)
            {
                float sum = 0;
                for (var k = 0; k < eigenvectorCount; k++)
                {
                    sum += (da[k] * eigenvectors[k, i]);
                }
                p[i] = sum + center[i];
            }
            return p;
        }

        public float[] DecodeCoordinates(uint code)
        {
            var a = new float[eigenvectorCount];
            if (code == 0)
            {
                for (var i = 0; i < eigenvectorCount; i++)
                {
                    a[i] = 0f;
                }

                return a;
            }

            for (var i = 0; i < eigenvectorCount; i++)
            {
                var field = code;

                // Fields are packed from the high end. With 3 eigenvectors of 8 bits each,
                // coordinate 0 is shifted right by 16 and coordinate 2 by 0.
                field = field >> ((int)momentBits * (int)(eigenvectorCount - 1 - i));

                var sign = (field & SignMask);
                field = field & MagnitudeMask;
                field = field & ~SignMask;

                // The magnitude is taken as a fraction of the mask, so with 8 bits a field of 127
                // gives momentScaler, and a set sign bit negates it.
                a[i] = ((float)field / MagnitudeMask) * momentScaler * (sign != 0 ? -1 : 1);
            }

            return a;
        }

        private uint MagnitudeMask
        {
            get
            {
                uint a = uint.MaxValue;
                // Shifting left and back right by 33 - momentBits keeps the low momentBits - 1
                // bits, e.g. 0x7F for 8 bits, which leaves the field's top bit to SignMask.
                a = a << (32 - (int)momentBits + 1); // remove leading sign bit 
                a = a >> (32 - (int)momentBits + 1);

                return a;
            }
        }

        private uint SignMask
        {
            get
            {
                uint a = 1;
                a = a << ((int)momentBits - 1);

                return a;
            }
        }

        private int GetMomentIndex(DateTime c)
        {
            // DayOfWeek is 0 on Sunday, so the index counts from the most recent Sunday midnight.
            // With momentCount 168 each slot is one hour, and Monday 02:30 gives slot 26.
            var pastSunday = -(int)c.DayOfWeek;

            var day = c.Subtract(c.TimeOfDay);

            var sunday = day.AddDays(pastSunday);
            var du = c.Ticks - sunday.Ticks;
            var q = week.Ticks / momentCount;
            return (int)(du / q);
        }
    }
}
