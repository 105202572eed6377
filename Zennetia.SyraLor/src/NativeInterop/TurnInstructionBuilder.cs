using System.Collections.Generic;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
	/// <summary>
	/// Collects the internal routing penalty steps produced while building the instructions, using
	/// the strategy's penalty settings.
	/// </summary>
	internal class TurnInstructionBuilder
	{
		internal RoutingStrategy Strategy;
		internal List<RouteSegmentBase> Steps = new List<RouteSegmentBase>();

		internal TurnInstructionBuilder(RoutingStrategy strategy)
		{
			Strategy = strategy;
		}

		internal void AddRoundaboutStep(IntersectionDescription exit,
				                                 IntersectionDescription entry)
		{
			List<ulong> linkIds = new List<ulong>();
			// Walks the description chain from the step after the entry until the exit location;
			// if the exit is never reached, d eventually becomes null and the loop throws.
			IntersectionDescription d = entry.next;
			while (d.loc != exit.loc)
			{
				d = d.next;
				// Each step's inbound link id is taken after advancing, so the link into the first
				// step after the entry is not included.
				linkIds.Add(d.inbound.LinkId);
			}

			RouteSegmentBase step = new RouteKey(0);
			step.Initialize(entry.outbound.LinkId,
				linkIds,
				exit.loc,
				entry.next.loc,
				exit.loc,
				true);
			Steps.Add(step);
		}

		internal bool AddUTurn(TurnMovementEvent turnEvent)
		{
			return AddUTurn(turnEvent.FirstLink, turnEvent.LastLink);
		}

		internal bool AddUTurn(DirectionLink from, DirectionLink to)
		{
			bool added = false;
			// If we don't allow deadend U-Turns or the deadend penalty is non zero, 
			// then we want to add an internal U-Turn
			// Everytime we add a U-Turn event we log it.
			// Otherwise if we don't allow U-Turns, but it is a deadend, we allow
			// the U-Turn, but we don't add the internal penalty.
			if (Strategy.AllowUTurn(from.ToAppearance.Inter.IsDeadend())
				&& Strategy.InternalUTurnPenaltyCentiseconds > 0)
			{
				Steps.Add(RouteSegmentKey.CreateBetween(from,
					to,
					Strategy.InternalUTurnPenaltyCentiseconds));
				added = true;
			}
			if (!Strategy.AllowUTurn(from.ToAppearance.Inter.IsDeadend()))
			{
				Steps.Add(RouteKey.FromDirectionLinks(from,
					to, 0));
				added = true;
			}

			if (added)
			{
				Steps[Steps.Count - 1].TraceLinks("U-Turn", DebugLogSet.RouteDetail);
			}
			return added;
		}

		internal void AddCrossingTurn(DirectionLink from, DirectionLink to)
		{
			Steps.Add(RouteSegmentKey.CreateFromLinks(from,
						to,
						Strategy.InternalCrossingTurnPenaltyCentiseconds));
			// The step just added is always last, so it is the one traced.
			Steps[Steps.Count - 1].TraceLinks("Traffic Crossing-Turn",
				DebugLogSet.RouteDetail);
		}

		internal void AddForbiddenTurn(DirectionLink from, DirectionLink to)
		{
			Steps.Add(RouteKey.FromLinkPair(from,
				to));
			Steps[Steps.Count - 1].TraceLinks("Forbidden Turn", DebugLogSet.RouteDetail);
		}
	}
}
