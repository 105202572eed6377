/*
 * Base for routing cost requests that carries the cost types to compute. It adds a cost_types
 * parameter to the base query string only for protocol versions up to 3.1.
 */
using System;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// A generic cost request used to generate a RouteResult with a set of waypoints.
	/// </summary>
	[Unobfuscated]
	internal abstract class CostRequest : Request
	{
		private const string QueryStringCostTypesKey = "cost_types";

		protected IPenaltyTranscoder penaltyTranscoder = new NullPenaltyTranscoder();
		/// <summary>
		/// Defaults to distance and time; an empty array passed to the constructor keeps this
		/// default.
		/// </summary>
		private CostType[] _costTypes = { CostType.Distance, CostType.Time };

		public CostRequest(CostType[] costTypes, Action<RoutingStrategy, VehicleSpec> metadataCallback) : base(metadataCallback)
		{
			if (costTypes.Length != 0)
				_costTypes = costTypes;
		}

		public CostType[] CostTypes
		{
			// Returns a copy, so callers cannot alter the request's own array.
			get { return (CostType[])_costTypes.Clone(); }
		}

		public override string GetQueryString(Version protocolVersion)
		{
			var sb = new StringBuilder();
			sb.Append(base.GetQueryString(protocolVersion));

			// Above 3.1 no cost_types parameter is appended; the base query string is returned
			// unchanged.
			if (_costTypes.Length == 0 || protocolVersion > ProtocolSupport.Version3_1)
				return sb.ToString();

			// An ampersand is added only when the base query string is non-empty, so the parameter
			// never starts with a stray separator.
			if (sb.Length > 0)
				sb.Append("&");

			sb.Append(QueryStringCostTypesKey + "=");
			foreach (CostType type in _costTypes)
			{
				// Each type's HeaderFlag is appended with no separator, giving "cost_types="
				// followed by the flags in array order.
				sb.Append(type.HeaderFlag);
			}
			return sb.ToString();
		}		
	}
}
