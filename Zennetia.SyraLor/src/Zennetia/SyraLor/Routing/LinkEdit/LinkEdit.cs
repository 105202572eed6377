using System;
using Zennetia.SyraLor.Transactional;

namespace Zennetia.SyraLor.Routing.LinkEdit
{
    /// <summary>
    /// A selection of links a link edit applies to, stored in the link edit database as a kind
    /// (<see cref="SelectionType"/>) and a text (<see cref="SelectionText"/>) that the compiler of
    /// the link edits reads.
    /// </summary>
    public interface ILinkEditSelection
    {
        string SelectionType { get; }
        string SelectionText { get; }
    }

    /// <summary>
    /// One edit of a link edit database: the links of a selection get a speed (km/h). Edits with
    /// a higher priority are applied after those with a lower one.
    /// </summary>
    public class LinkEdit
    {
        private readonly Table table;

        internal LinkEdit(Table table, Record record, int priority, ILinkEditSelection selection, int speed, SpeedUnit unit)
            : this(table, record)
        {
            record["priority"] = priority;
            record["type"] = selection.SelectionType;
            record["selection"] = selection.SelectionText;
            record["speed"] = (int)Math.Round(MathUtil.ConvertUnits(speed, unit, SpeedUnit.KilometersPerHour));
        }

        internal LinkEdit(Table table, Record record)
        {
            this.table = table;
            Record = record;
        }

        /// <summary>The database record of the edit.</summary>
        internal Record Record { get; set; }

        public int Priority
        {
            get { return Convert.ToInt32(Record["priority"]); }
            set { Record["priority"] = value; }
        }

        public string SelectionType
        {
            get { return (string)Record["type"]; }
        }

        public string SelectionText
        {
            get { return (string)Record["selection"]; }
        }

        /// <summary>Speed given to the selected links, in km/h.</summary>
        public int SpeedKmh
        {
            get { return Convert.ToInt32(Record["speed"]); }
            set { Record["speed"] = value; }
        }
    }
}
