/*
 * Text table row that stores strings. Its Sum and Average are empty strings, so a Fill behaviour
 * for those cells yields blank cells.
 */
using System.Collections;
using System.Collections.Generic;

namespace zalnetec.awm.Protocols.PrisatraExcel
{
    public class PrisatraExcelTextRow : PrisatraExcelRow
    {
        private List<string> values = new List<string>();

        public PrisatraExcelTextRow(string label)
        {
            Label = label;
        }

        /// <summary>
        /// Each element is converted with ToString. A null element throws NullReferenceException,
        /// and a null sequence throws as well.
        /// </summary>
        public PrisatraExcelTextRow(string label, IEnumerable textValues)
        {
            Label = label;

            foreach (var obj in textValues)
                Add(obj.ToString());
        }

        public void Add(string value)
        {
            values.Add(value);
        }

        public override System.Collections.IEnumerable Values { get { return values; } }

        public override object Sum()
        {
            return string.Empty;
        }

        public override object Average()
        {
            return string.Empty;
        }
    }
}
