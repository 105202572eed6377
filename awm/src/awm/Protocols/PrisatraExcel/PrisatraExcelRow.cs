/*
 * Abstract base for one table line: a label plus a sequence of values, serialized as a single
 * semicolon-separated line. Each call to Serialize chooses what goes into the label, sum and
 * average cells.
 */
using System.Collections;
using System.Collections.Generic;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Protocols.PrisatraExcel
{
    public abstract class PrisatraExcelRow
    {
        /// <summary>
        /// Fill writes the row's own content. Empty writes a bare separator. Variable writes
        /// VariableValue, or a bare separator when that is null or empty. Skip has no case in
        /// Serialize, so nothing is written for that position.
        /// </summary>
        public enum CellFillBehavior { Fill, Skip, Empty, Variable };

        public string Label { get; set; }
        public int Nr { get; set; }
        public string VariableValue { get; set; }
        public abstract System.Collections.IEnumerable Values { get; }

        public abstract object Sum();
        public abstract object Average();


        /// <summary>
        /// Values are formatted with the current culture, each followed by a separator. For
        /// example, label Fill, sum and average Skip, and values 1.5 and 2 give "Strecke
        /// [km];1.5;2;" before RemoveLast runs.
        /// </summary>
        public string Serialize(CellFillBehavior labelBehavior, CellFillBehavior sumBehavior, CellFillBehavior averageBehavior)
        {
            var builder = new System.Text.StringBuilder();
            switch (labelBehavior)
            {
                case CellFillBehavior.Empty: builder.Append(";"); break;
                case CellFillBehavior.Fill: builder.AppendFormat("{0};", Label); break;
                case CellFillBehavior.Variable:
                    if (string.IsNullOrEmpty(VariableValue)) builder.Append(";");
                    else builder.AppendFormat("{0};", VariableValue);
                    break;
            }
            switch (sumBehavior)
            {
                case CellFillBehavior.Empty: builder.Append(";"); break;
                case CellFillBehavior.Fill: builder.AppendFormat("{0};", Sum()); break;
                case CellFillBehavior.Variable:
                    if (string.IsNullOrEmpty(VariableValue)) builder.Append(";");
                    else builder.AppendFormat("{0};", VariableValue);
                    break;
            }
            switch (averageBehavior)
            {
                case CellFillBehavior.Empty: builder.Append(";"); break;
                case CellFillBehavior.Fill: builder.AppendFormat("{0};", Average()); break;
                case CellFillBehavior.Variable:
                    if (string.IsNullOrEmpty(VariableValue)) builder.Append(";");
                    else builder.AppendFormat("{0};", VariableValue);
                    break;
            }
            foreach (var item in Values)
                builder.AppendFormat("{0};", item);
            builder.RemoveLast();

            return builder.ToString();
        }
    }
}
