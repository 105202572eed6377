/*
 * Abstract base for routing problems. It adds a scenario plus begin and end locations to an
 * optimization problem, together with dirty tracking for them.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Planning.Scenarios;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace zalnetec.awm.Optimizations
{
    [Serializable]
    public abstract class RoutingProblem : AbstractOptimizationProblem
    {
        #region Fields
        protected Scenario scenario;
        private Location begin;
        private Location end;
        
        #endregion
        #region Constructors

        protected RoutingProblem() : base()
        {
        }
        
        #endregion
        #region Properties

        /// <summary>
        /// True when the base flag is set, or when Begin or End is dirty itself or has dirty
        /// components; a null location counts as clean, and Scenario is not consulted. The value is
        /// computed on read and left out of XML, and the setter writes only the base flag.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override bool HasDirtyComponents { get => base.HasDirtyComponents || (Begin != null && (Begin.IsDirty || Begin.HasDirtyComponents)) || (End != null && (End.IsDirty || End.HasDirtyComponents)); protected set => base.HasDirtyComponents = value; }

        public Scenario Scenario
        {
            get { return scenario; }
            set
            {
                // SetDirty receives the old and new values, so it must run before the field is
                // replaced; Begin and End follow the same order.
                this.SetDirty(scenario, value);
                scenario = value;
                OnPropertyChanged("Scenario");
            }
        }

        public Location Begin
        {
            get { return begin; }
            set
            {
                this.SetDirty(begin, value);
                begin = value;
                OnPropertyChanged("Begin");
            }
        }

        public Location End
        {
            get { return end; }
            set
            {
                this.SetDirty(end, value);
                end = value;
                OnPropertyChanged("End");
            }
        }
        #endregion



    }
}
