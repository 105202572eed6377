using System;
using System.Globalization;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A distance expressed in a unit system: <see cref="Value"/> is in the primary unit of the
    /// system (kilometres for metric, miles for imperial).
    /// </summary>
    [JSONSerializable]
    [Serializable]
    public struct DistanceValue
    {
        [Serialize]
        private double m_value;
        [Serialize]
        private UnitSystem m_units;

        /// <summary>A distance given in radians, expressed in <paramref name="units"/>.</summary>
        public DistanceValue(double radians, UnitSystem units)
        {
            m_units = units;
            m_value = MathUtil.DistToUnits(radians, FindPrimaryDistanceUnit(units));
        }

        /// <summary>The distance in the primary unit of <see cref="Units"/>.</summary>
        public double Value
        {
            get { return m_value; }
        }

        public UnitSystem Units
        {
            get { return m_units; }
        }

        /// <summary>The unit <see cref="Value"/> is given in for a unit system.</summary>
        public static DistanceUnit FindPrimaryDistanceUnit(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.ImperialFeet:
                case UnitSystem.ImperialYards:
                    return DistanceUnit.MILES;
                default:
                    return DistanceUnit.KILOMETERS;
            }
        }

        /// <summary>The unit short distances are told in for a unit system.</summary>
        public static DistanceUnit FindSecondaryDistanceUnit(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.ImperialFeet:
                    return DistanceUnit.FEET;
                case UnitSystem.ImperialYards:
                    return DistanceUnit.YARDS;
                default:
                    return DistanceUnit.METERS;
            }
        }

        /// <summary>
        /// The distance with its unit: below one primary unit in the secondary unit (rounded to
        /// 10), otherwise in the primary unit with one decimal.
        /// </summary>
        public override string ToString()
        {
            DistanceUnit primary = FindPrimaryDistanceUnit(m_units);
            bool metric = primary == DistanceUnit.KILOMETERS;
            if (m_value < 1)
            {
                DistanceUnit secondary = FindSecondaryDistanceUnit(m_units);
                double small = MathUtil.ConvertUnits(m_value, primary, secondary);
                string unit = secondary == DistanceUnit.METERS ? "m" : secondary == DistanceUnit.FEET ? "ft" : "yd";
                return string.Format(CultureInfo.CurrentCulture, "{0:0} {1}", Math.Round(small / 10) * 10, unit);
            }
            return string.Format(CultureInfo.CurrentCulture, "{0:0.#} {1}", m_value, metric ? "km" : "mi");
        }
    }

    /// <summary>A speed with its unit.</summary>
    [JSONSerializable]
    [Serializable]
    public struct SpeedValue
    {
        [Serialize]
        private double m_value;
        [Serialize]
        private SpeedUnit m_units;

        public SpeedValue(double value, SpeedUnit units)
        {
            m_value = value;
            m_units = units;
        }

        public double Value
        {
            get { return m_value; }
        }

        public SpeedUnit Units
        {
            get { return m_units; }
        }

        public override string ToString()
        {
            string unit;
            switch (m_units)
            {
                case SpeedUnit.MilesPerHour: unit = "mph"; break;
                case SpeedUnit.KilometersPerHour: unit = "km/h"; break;
                case SpeedUnit.MetersPerSecond: unit = "m/s"; break;
                case SpeedUnit.CentimetersPerSecond: unit = "cm/s"; break;
                case SpeedUnit.Knots: unit = "kn"; break;
                default: unit = string.Empty; break;
            }
            return string.Format(CultureInfo.CurrentCulture, "{0:0} {1}", m_value, unit).Trim();
        }
    }
}
