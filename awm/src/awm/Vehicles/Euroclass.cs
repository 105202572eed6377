/*
 * Holds a fixed set of emission classes, each pairing an EuroclassName with three emission values
 * (Pm, No, Co). The static constructor builds all twelve instances once into a shared list.
 * Because the constructor is private, Values and Get always return those same objects. Get does a
 * linear search by name and returns null for a name that is not in the list. Validate checks one
 * record for negative values.
 */
using System;
using System.Collections.Generic;
using Zalnetec.Library;

namespace zalnetec.awm.Vehicles
{
    [Serializable]
    public class Euroclass
    {
        EuroclassName name;
        double pm;
        double no;
        double co;

        /// <summary>
        /// Shared registry filled only by the static constructor. Get walks it in insertion order,
        /// so if a name appeared twice the first entry would win.
        /// </summary>
        static IList<Euroclass> values = new List<Euroclass>();

        private Euroclass(EuroclassName name, double pm, double nox, double co)
        {
            this.name = name;
            this.pm = pm;
            this.no = nox;
            this.co = co;
        }

        public EuroclassName Name
        {
            get { return name; }
        }

        public double Pm
        {
            get { return pm; }
        }

        public double No
        {
            get { return no; }
        }

        public double Co
        {
            get { return co; }
        }

        [Obsolete( "Move this method to a separate validator" )]
        public void Validate()
        {
            // The checks run in the order Pm, No, Co, so only the first negative value is
            // reported, with its property name. Zero passes, so the all-zero records such as Gas
            // or Elektrisch are valid.
            if (Pm < 0)
                throw new ValidationException("Die Emissionsgröße PM in der Euroklasse muss größer als 0 sein", "Pm");

            if (No < 0)
                throw new ValidationException("Die Emissionsgröße NO in der Euroklasse muss größer als 0 sein", "No");

            if (Co < 0)
                throw new ValidationException("Die Emissionsgröße CO in der Euroklasse muss größer als 0 sein", "Co");
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        static Euroclass()
        {
            // No and Co are given divided by 1000 while Pm is given as is; for Euro0, 15.80 / 1000
            // stores 0.0158 in No.
            values.Add(new Euroclass(EuroclassName.Euro0, 0.001, 15.80 / 1000, 12.90 / 1000));
            values.Add(new Euroclass(EuroclassName.Euro1, 0.00036, 8.00 / 1000, 4.50 / 1000));
            values.Add(new Euroclass(EuroclassName.Euro2, 0.00015, 7.00 / 1000, 4.00 / 1000));
            values.Add(new Euroclass(EuroclassName.Euro3, 0.0001, 5.00 / 1000, 2.1 / 1000));
            values.Add(new Euroclass(EuroclassName.Euro4, 0.00002, 3.5 / 1000, 1.5 / 1000));
            values.Add(new Euroclass(EuroclassName.Euro5, 0.00002, 2.00 / 1000, 1.5 / 1000));
            values.Add(new Euroclass(EuroclassName.Euro6, 0.00002, 2.00 / 1000, 1.5 / 1000));
            values.Add(new Euroclass(EuroclassName.Gas, 0, 0, 0));
            values.Add(new Euroclass(EuroclassName.Hybrid, 0, 0, 0));
            values.Add(new Euroclass(EuroclassName.EEV, 0.00002, 2.00 / 1000, 1.5 / 1000));
            values.Add(new Euroclass(EuroclassName.Elektrisch, 0, 0, 0));
            values.Add(new Euroclass(EuroclassName.Wasserstoff, 0, 0, 0));
        }

        public static IEnumerable<Euroclass> Values
        {
            get
            {
                return values;
            }
        }

        public static Euroclass Get(EuroclassName name)
        {
            foreach (Euroclass euroclass in Values)
            {
                if (euroclass.Name.Equals( name ) )
                {
                    return euroclass;
                }
            }
            // Reached for any name that is not in the list, so callers of Get must handle null.
            return null;
        }
    }
}
