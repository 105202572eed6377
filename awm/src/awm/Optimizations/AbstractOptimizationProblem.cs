/*
 * Base for optimization problems: it adds a GUID identifier and database settings to a layer
 * object, and gives a text summary that subclasses can extend. The identifier setter passes the
 * old value to SetDirty before storing the new one.
 */
using System;
using System.Text;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Optimizations
{
    [Serializable]
    public abstract class AbstractOptimizationProblem : LayerObject
    {
        /// <summary>
        /// Guid.Empty until a value is assigned.
        /// </summary>
        private Guid identifier = Guid.Empty;

        public Guid Identifier
        {
            get { return identifier; }
            set
            {
                this.SetDirty(identifier, value);
                identifier = value;
                OnPropertyChanged("Identifier");
            }
        }

        public Zalnetec.Library.Database.DatabaseAccessConfiguration DatabaseAccess { get; set; }

        /// <summary>
        /// Returns one tab-separated "Name:" line; overrides can append more lines.
        /// </summary>
        public virtual string ToOptimizationDataString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Name:\t" + Name);
            return stringBuilder.ToString();
        }
    }
}
