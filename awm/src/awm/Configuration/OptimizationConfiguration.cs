using System.Collections.Generic;
using Zalnetec.Library.Configuration;
using zalnetec.awm.Optimizations;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Holds the list of optimisation server logins.
    /// </summary>
    public class OptimizationConfiguration : ConfigurationBase
    {
        private List<OptimizationServerAccess> servers = new List<OptimizationServerAccess>();

        public OptimizationConfiguration()
            : base()
        {
            // All three entries share the same user name and port and differ only in host.
            OptimizationServerAccess cplexServer = new OptimizationServerAccess()
            {
                Hostname = "cplex.example",
                Username = "optimizer",
                Password = "<password>",
                Port=OptimizationServerConfiguration.SERVER_PORT,
            };

            OptimizationServerAccess localhostServer = new OptimizationServerAccess()
            {
                Hostname = "localhost",
                Username = "optimizer",
                Password = "<password>",
                Port=OptimizationServerConfiguration.SERVER_PORT,
            };

            OptimizationServerAccess internalServer = new OptimizationServerAccess()
            {
                Hostname = "optimizer-intern.example",
                Username = "optimizer",
                Password = "<password>",
                Port=OptimizationServerConfiguration.SERVER_PORT,
            };

            // The order of insertion sets the order the list is read in: the internal host first,
            // then the cplex host, then localhost.
            servers.Add(internalServer);
            servers.Add(cplexServer);            
            servers.Add(localhostServer);        
        }

		/// <summary>
		/// Gets the server definitions.
		/// </summary>
		public IEnumerable<OptimizationServerAccess> Servers {
			// Exposed read-only as IEnumerable, so callers cannot add or remove servers through
			// this property.
			get {
				return servers;
			}
		}

        /// <summary>
        /// Validates the configured settings (e.g. a selected optimizer service was set)
        /// </summary>
        public override void Validate()
        {
            // The list is created when the field is declared and is never replaced, so this check
            // always passes.
            if (Servers == null)
            {
                throw new Zalnetec.Library.ValidationException("Es wurde kein Standard-Optimierungsserver festgelegt!");
            }
        }
    }
}
