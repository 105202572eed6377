/*
 * Numeric table row that stores one double per column and computes Sum and Average with LINQ over
 * them.
 */
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Protocols.PrisatraExcel
{
    public class PrisatraExcelNumericRow : PrisatraExcelRow
    {
        private List<double> values = new List<double>();

        public PrisatraExcelNumericRow(string label)
        {
            Label = label;
        }
        public void Add(double value)
        {
            values.Add(value);
        }
        /// <summary>
        /// Ints are widened to double, so counts share the list with measured values.
        /// </summary>
        public void Add(int value)
        {
            values.Add(value);
        }

        public override System.Collections.IEnumerable Values { get { return values; } }

        public override object Sum()
        {
            return values.Sum();
        }

        /// <summary>
        /// LINQ's Average throws InvalidOperationException on an empty list, while Sum returns 0.
        /// </summary>
        public override object Average()
        {
            return values.Average();
        }
    }
}
