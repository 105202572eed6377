using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
	internal class RouteOptimizer : IComparer
	{
		private const int PopulationSize = 20;

		private Tour[] stopResults;

		private Tour[] tempStopResults;

		private RouteStop[] stops;

		private ITimeCostCalculator costCalculator;

		private DateTime departureTime;

		private OptimizeStopOptions optimizeStopOption;

		private int stopCount;

		public RouteOptimizer(RouteStop[] stops, DateTime departureTime, ITimeCostCalculator costCalculator, RoutingStrategy strategy, OptimizeStopOptions optimizeStopOption)
		{
			stopResults = new Tour[PopulationSize];
			tempStopResults = new Tour[PopulationSize];
			this.stops = stops;
			this.costCalculator = costCalculator;
			this.departureTime = departureTime;
			this.optimizeStopOption = optimizeStopOption;
			StopCount = this.stops.Length;
		}

		/// <summary>
		/// Tour comparer.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int Compare(object x, object y)
		{
			Tour s1 = (Tour)x;
			Tour s2 = (Tour)y;

			if (s1.Cost == s2.Cost)
				return 0;
			if (s1.Cost < s2.Cost)
				return -1;

			return 1;
		}

		internal int StopCount
		{
			set { stopCount = value; }
			get { return stopCount; }
		}

		/// <summary>
		/// Whether the stop index is already used or may not be placed at the current position.
		/// </summary>
		private bool WillBeInTrip(int stopIndex, Tour tour, int currentIndex, int endCount)
		{
			// Indexes reserved for the fixed last stop, or past the end of the order, are never
			// placed by the enumeration.
			if (stopIndex >= tour.order.Length - endCount)
			{
				return true;
			}

			for (int i = 0; i < currentIndex; i++)
			{
				if (tour.order[i] == stopIndex)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Tries every order of the stops from the current index onwards and keeps the cheapest one.
		/// </summary>
		/// <param name="initial"></param>
		/// <param name="currentIndex"></param>
		/// <param name="endCount"></param>
		/// <param name="best"></param>
		public void EnumeratePermutations(
			Tour initial,
			int currentIndex,
			int endCount,
			PermutationSearchResult best)
		{
			// If we are at the end we start costing.
			if (currentIndex + endCount >= initial.order.Length)
			{
				// Passing the best cost so far lets Evaluate skip the full costing for orders that
				// are already worse.
				initial.Evaluate(best.bestCost);
				return;
			}

			// The loop runs up to order.Length inclusive; WillBeInTrip rejects every index at or
			// beyond order.Length - endCount, so only free middle stops are placed here.
			for (int i = 0; i <= initial.order.Length; i++)
			{
				// If the index is not in the trip.
				if (!WillBeInTrip(i, initial, currentIndex, endCount))
				{
					// Then we add it.
					initial.order[currentIndex] = i;
					EnumeratePermutations(initial, currentIndex + 1, endCount, best);

					// Read without the lock first and checked again inside it, so the common case
					// of no improvement takes no lock.
					if (best.bestCost > initial.Cost)
					{
						lock (best.lockObject)
						{
							if (best.bestCost > initial.Cost)
							{
								initial.order.CopyTo(best.bestOrder, 0);
								best.found = true;
								best.bestCost = initial.Cost;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the optimized stops.
		/// </summary>
		/// <param name="hasStart"></param>
		/// <param name="hasEnd"></param>
		/// <param name="tries"></param>
		/// <returns></returns>
		public List<OptimizedStop> Optimize(
			bool hasStart,
			bool hasEnd,
			int tries)
		{
			int ignore = 0;

			if (hasStart)
				ignore++;
			if (hasEnd)
				ignore++;

			// With too few movable stops there is only one order to try, so the random order built
			// by the constructor is returned as it is.
			if (ignore == 0 && StopCount < 2
				||
				(ignore == 1 && StopCount < 3)
				||
				(ignore == 2 && StopCount < 4))
			{
				Tour result = new Tour(this, hasStart, hasEnd);

				return result.ToStops();
			}

			bool useBestCombination = false;

			int startIndex = hasStart ? 1 : 0;
			int endIndex = hasEnd ? 1 : 0;

			// Only try every combination if it will not take too long.
			if (stops.Length - (startIndex + endIndex) <= 9)
			{
				useBestCombination = true;
			}

			// Get the best result.
			double bestTime = double.MaxValue;
			Tour stopResult = null;

			if (!useBestCombination)
			{
				double currentBestTime = bestTime;

				// Each try starts a new population, and only a strictly cheaper result replaces
				// the kept one. If tries is zero, stopResult stays null.
				for (int i = 0; i < tries; i++)
				{
					Tour result = EvolvePopulation(hasStart, hasEnd, out bestTime);

					if (bestTime < currentBestTime)
					{
						currentBestTime = bestTime;
						stopResult = result;
					}
				}

				if (stopResult == null)
				{
					throw new NoOptimalSolutionException();
				}
			}
			else
			{
				stopResult = FindBestTour(hasStart, hasEnd, ref bestTime);
			}

			return stopResult.ToStops();
		}

		/// <summary>
		/// Finds the best possible trip by going through every combination
		/// and computing the cost of each.
		/// </summary>
		/// <param name="hasStart"></param>
		/// <param name="hasEnd"></param>
		/// <param name="exportBestCost"></param>
		/// <returns></returns>
		public Tour FindBestTour(
			bool hasStart,
			bool hasEnd,
			ref double exportBestCost)
		{
			PermutationSearchResult bestResult = new PermutationSearchResult();
			bestResult.bestOrder = new int[StopCount];

			int startIndex = hasStart ? 1 : 0;
			int endCount = hasEnd ? 1 : 0;

			// Position 0 is fixed when there is a start and the last position when there is an
			// end, so the enumeration fills only the positions between them.
			EnumeratePermutations(new Tour(this, hasStart, hasEnd), startIndex, endCount, bestResult);

			Tour tour = new Tour(this, hasStart, hasEnd);

			if (bestResult.found)
			{
				// The copy keeps the best order found so far, because the enumeration goes on
				// changing the order of its working tour.
				tour.order = bestResult.bestOrder;

				// The tour is costed again with no bound so that Cost holds the full cost and not
				// an estimate.
				tour.Evaluate(double.MaxValue);
				return tour;
			}

			throw new NoOptimalSolutionException();
		}

		/// <summary>
		/// Keeps a population of tours, changes the weaker ones at random and keeps
		/// going until the best tour has not improved for a while.
		/// </summary>
		/// <param name="hasStart"></param>
		/// <param name="hasEnd"></param>
		/// <param name="bestCost"></param>
		/// <returns></returns>
		public Tour EvolvePopulation(bool hasStart, bool hasEnd, out double bestCost)
		{
			// Fill the results.
			for (int k = 0; k < PopulationSize; k++)
			{
				stopResults[k] = new Tour(this, hasStart, hasEnd);
				tempStopResults[k] = new Tour(this, hasStart, hasEnd);
			}

			// Work buffer for the tour changes.
			int[] orderedPos = new int[StopCount * 2];

			// Sort This.
			Array.Sort((Array)stopResults, this);

			double bestSoFar = double.MaxValue;

			// Number of rounds without improvement.
			int noImprovement = 0;

			while (true)
			{
				// The arrays are swapped so last round's ranking stays in tempStopResults while it
				// is used as the source for this round.
				Tour[] swapArray = stopResults;
				stopResults = tempStopResults;
				tempStopResults = swapArray;

				// The six best tours go into the next round unchanged, so the best cost can never
				// get worse from round to round.
				for (int k = 0; k < 6; k++)
				{
					stopResults[k].CopyFrom(tempStopResults[k]);
				}

				// Perform random changes on all others.
				for (int k = 6; k < PopulationSize; k++)
				{
					// Every changed tour is a copy of one of the ten best from the last round.
					stopResults[k].CopyFrom(tempStopResults[stopResults[k].random.Next(10)]);

					switch (stopResults[k].random.Next(6))
					{
						case 0:
							{
								stopResults[k].Swap();
								break;
							}
						case 1:
							{
								stopResults[k].ImproveRandomSwaps(orderedPos);
								break;
							}
						case 2:
							{
								stopResults[k].Reverse();
								break;
							}
						case 3:
							{
								stopResults[k].Randomize();
								break;
							}
						case 4:
							{
								stopResults[k].ShiftBlock(orderedPos);
								break;
							}
						case 5:
							{
								stopResults[k].ShiftSingle(orderedPos);
								break;
							}
					}

					// Get the cost of the new results.
					stopResults[k].Evaluate(stopResults[5].Cost);
				}

				// Sort array.
				Array.Sort((Array)stopResults, this);

				// If the result is better
				if (stopResults[0].Cost < bestSoFar)
				{
					bestSoFar = stopResults[0].Cost;
					noImprovement = 0;
				}
				else
				{
					noImprovement++;

					// The search stops after 10000 rounds in a row without a strictly better best
					// tour.
					if (noImprovement == 10000) break;
				}
			}

			bestCost = stopResults[0].Cost;
			return stopResults[0];
		}

		/// <summary>
		/// One order of the route stops and its cost.
		/// </summary>
		public class Tour
		{
			private delegate void LegVisitor(double legCost, DateTime startTime);

			private enum CostMode
			{
				Distance = 0,
				Duration = 1,
			}

			private double result;

			/// <summary>
			/// Order in which the stops are visited.
			/// </summary>
			public int[] order;

			public int rangeStart;

			public int rangeEnd;

			private RouteOptimizer parent;

			public Random random = new Random();

			/// <summary>
			/// Constructor of the tour.
			/// </summary>
			/// <param name="parent"></param>
			/// <param name="hasStart"></param>
			/// <param name="hasEnd"></param>
			public Tour(RouteOptimizer parent, bool hasStart, bool hasEnd)
			{
				this.parent = parent;
				// The order holds one index for each stop in the parent's stops array.
				order = new int[parent.StopCount];
				rangeStart = hasStart ? 1 : 0;
				// rangeStart and rangeEnd mark the half-open range of positions that the changes
				// may touch. They leave out a fixed first and a fixed last stop.
				rangeEnd = hasEnd ? order.Length - 1 : order.Length;
				Randomize();
				Evaluate(double.MaxValue);
			}

			/// <summary>
			/// Returns the Optimized Stops in the order of the tour.
			/// </summary>
			/// <returns></returns>
			public List<OptimizedStop> ToStops()
			{
				List<OptimizedStop> OptimizedOrder = new List<OptimizedStop>();

				DateTime[] startTimes = ComputeTimes();

				for (int i = 0; i < order.Length; i++)
				{
					OptimizedOrder.Add(new OptimizedStop(GetRouteStop(order[i]), startTimes[i]));
				}

				return OptimizedOrder;
			}

			private bool InTrip(int[] trip, int stopIndex)
			{
				for (int i = 0; i < trip.Length; i++)
				{
					if (trip[i] == stopIndex)
						return true;
				}

				return false;
			}

			#region Cost Function (Walk Trip)
			/// <summary>
			/// Sets the cost of the tour.
			/// </summary>
			public void Evaluate(double bestSolutionSoFar)
			{
				if (parent.optimizeStopOption != OptimizeStopOptions.UseTimedTraffic && bestSolutionSoFar != double.MaxValue)
				{
					result = WalkTrip(CostMode.Duration);

					if (result < bestSolutionSoFar)
					{
						// If it is more favorable, do the full costing.
						result = WalkTrip(CostMode.Distance);
						return;
					}
				}
				else
				{
					result = WalkTrip(CostMode.Distance);
				}
			}

			/// <summary>
			/// Gets the cost of the tour.
			/// </summary>
			/// <returns></returns>
			public double Cost
			{
				get { return result; }
			}

			private double WalkTrip(CostMode mode)
			{
				double total = 0;

				WalkTrip(
					delegate(double legCost, DateTime startTime)
					{
						total += legCost;
					},
					mode);

				return total;
			}

			/// <summary>
			/// Returns the arrival time at each stop.
			/// </summary>
			/// <returns></returns>
			public DateTime[] ComputeTimes()
			{
				List<DateTime> times = new List<DateTime>();

				WalkTrip(
					delegate(double legCost, DateTime startTime)
					{
						times.Add(startTime);
					},
					CostMode.Distance);

				return times.ToArray();
			}

			/// <summary>
			/// Returns the cost of each leg.
			/// </summary>
			/// <returns></returns>
			public double[] ComputeLegCosts()
			{
				List<double> costs = new List<double>();

				WalkTrip(
					delegate(double legCost, DateTime startTime)
					{
						costs.Add(legCost);
					},
					CostMode.Distance);

				return costs.ToArray();
			}

			private void WalkTrip(LegVisitor addLeg, CostMode mode)
			{
				DateTime arrivalTime = parent.departureTime;
				DateTime departureTime = arrivalTime;

				// The costing leans on the sort order, and the Duration pass always uses
				// Descending whatever the option is.
				SortOrder sortOrder = parent.optimizeStopOption == OptimizeStopOptions.UseTimedTraffic ? SortOrder.Ascending : SortOrder.Descending;
				if (mode == CostMode.Duration)
				{
					sortOrder = SortOrder.Descending;
				}

				TimeSpan lastRestTime = TimeSpan.Zero;
				DateTime restEndTime = departureTime;
				DateTime unusedDeparture;
				// Whether the last break still has to be costed.
				bool breakCostPending = false;

				// Fill in the arrival times and costs.
				for (int i = 0; i < order.Length; i++)
				{
					RouteStop current = GetRouteStop(order[i]);

					// A break that needs more than its average time is held for its minimum time.
					if (current is Break && ((Break)current).MinimumTime > current.AverageTime)
					{
						current.TimeSpentAtStop = ((Break)current).MinimumTime;
					}
					else
					{
						current.TimeSpentAtStop = current.AverageTime;
					}

					double legCost = 0;

					if (parent.optimizeStopOption != default(OptimizeStopOptions) && mode == CostMode.Distance)
					{
						// If it's the first stop, then there will be no travel time there.
						if (i != 0)
						{
							// Get the last actual stop (ignore breaks);
							int lastIndex = LastOptimizedLocation(i);

							// The next actual stop (ignoring breaks)
							int nextIndex = NextOptimizedLocation(i);

							TimeSpan timeToStop = TimeSpan.Zero;
							double distanceToThisStop = 0;

							// Stops without a location are breaks. They take the else branches,
							// which cast the stop to Break.
							if (current.Location != LatLon.Empty)
							{
								// You can skip a stop so the stop could be the first stop.
								if (GetRouteStop(order[lastIndex]).Location != LatLon.Empty)
								{
									distanceToThisStop = parent.costCalculator.CalculateCost(
											departureTime,
											GetLocationIndex(lastIndex),
											GetLocationIndex(i),
											MatchMode.Fuzzy,
											sortOrder);
								}

								TimeSpan distanceSpan = DoubleToTimeSpan(distanceToThisStop);

								// Rest time that builds up from breaks without a location is taken
								// off this leg's travel time. Any part that is still left over
								// counts as cost.
								timeToStop = TimeWasteAnalyze(distanceSpan, lastRestTime, ref legCost);

								lastRestTime = TimeSpan.Zero;

								if (breakCostPending)
								{
									// A break is costed against its window only once the next stop
									// with a location is reached and the end of the rest is known.
									legCost += GetWindowCost(restEndTime + timeToStop, order[i], out unusedDeparture);
									breakCostPending = false;
								}
							}
							else if (OptimizeResult.IsTimeValid(current.WindowStart)
								&& i != order.Length - 1)
							{
								// The time to the next stop from here.
								double distanceToNextStop = GetStopDistance(lastIndex, nextIndex, departureTime, MatchMode.Fuzzy, sortOrder);

								// The arrival time at the next stop.
								DateTime arrivalTimeNextStop = departureTime + DoubleToTimeSpan(distanceToNextStop) - lastRestTime;

								// If it can be scheduled for the window of the current stop and still make the next stop on time.
								if (
									((Break)current).StartTimeIsFixed
									|| (OptimizeResult.IsTimeValid(current.WindowEnd)
									&& current.WindowStart > departureTime
									&& current.WindowEnd < arrivalTimeNextStop)
									)
								{
									timeToStop = TimeWantedAnalyze(
										current.WindowStart,
										departureTime,
										arrivalTimeNextStop,
										ref legCost);

									// Add any delay.
									lastRestTime += timeToStop;
								}
								else
								{
									// If it would be more ideal to delay do so.
									double early = GetWindowCost(departureTime, order[i], out unusedDeparture);
									double late = GetWindowCost(arrivalTimeNextStop, order[i], out unusedDeparture);

									// If arriving just before the next stop suits the break window
									// better, the break is put off by the travel time to that
									// stop.
									if (late < early)
									{
										timeToStop = DoubleToTimeSpan(distanceToNextStop);
										lastRestTime += timeToStop;
									}
								}

								if (breakCostPending)
								{
									legCost += GetWindowCost(restEndTime + timeToStop, order[i], out unusedDeparture);
								}

								restEndTime = departureTime + timeToStop + current.AverageTime;
								breakCostPending = true;
							}
							else if (((Break)current).StartTimeIsFixed
								&& !OptimizeResult.IsTimeValid(current.WindowStart))
							{
								throw new Exception("Start time is fixed but WindowStart not set");
							}

							arrivalTime += timeToStop;

							legCost += TimeSpanToDouble(timeToStop);

							// Cost the detour of a break that has its own location.
							if (i != order.Length - 1 && current is Break)
							{
								Break currentBreak = (Break)current;
								if (currentBreak.Location != LatLon.Empty
									&& currentBreak.TimeIncludesExtraTravel)
								{
									double distanceFromThisStop = GetStopDistance(i, nextIndex, arrivalTime + currentBreak.AverageTime,
																				  MatchMode.Fuzzy, sortOrder);

									double distanceFromLastStop = GetStopDistance(lastIndex, nextIndex, departureTime, MatchMode.Fuzzy, sortOrder);

									// Difference from driving from the last stop to the next stop and from the last stop to this stop and then the
									// next.
									double difference = distanceToThisStop + distanceFromThisStop - distanceFromLastStop;

									TimeSpan difSpan = DoubleToTimeSpan(difference);
									if (difSpan > TimeSpan.Zero)
									{
										legCost += TimeSpanToDouble(difSpan);

										currentBreak.TimeSpentAtStop -= difSpan;
										if (currentBreak.TimeSpentAtStop < currentBreak.MinimumTime)
										{
											currentBreak.TimeSpentAtStop = currentBreak.MinimumTime;
										}
									}
								}
							}
						}

						// Add the window costs.
						legCost += GetWindowCost(arrivalTime, order[i], out departureTime);
					}
					else if (i != 0)
					{
						// Get the last actual stop (ignore breaks);
						int lastIndex = LastOptimizedLocation(i);

						if ((GetLocationIndex(lastIndex) != -1) && (GetLocationIndex(i) != -1))
						{
							double distance = parent.costCalculator.CalculateCost(
								departureTime,
								GetLocationIndex(lastIndex),
								GetLocationIndex(i),
								MatchMode.Fuzzy,
								sortOrder);

							if (double.IsInfinity(distance))
							{
								legCost += distance;
							}
							else
							{
								arrivalTime += DoubleToTimeSpan(distance);
							}
						}

						GetWindowCost(arrivalTime, order[i], out departureTime);

						// In this mode the leg cost is the travel from the stop just before in the
						// order, even if that stop is a break.
						legCost += GetStopDistance(i - 1, i, departureTime, MatchMode.Fuzzy, sortOrder);
					}

					addLeg(legCost, arrivalTime);

					// The next leg starts when the stop is left, which includes waiting and time
					// spent there.
					arrivalTime = departureTime;
				}
			}

			private int LastOptimizedLocation(int startIndex)
			{
				int i = startIndex - 1;
				// The loop stops at index 0 even when that stop has no location.
				for (; i > 0; i--)
				{
					if (GetRouteStop(order[i]).Location != LatLon.Empty)
						break;
				}

				return i;
			}

			private int NextOptimizedLocation(int startIndex)
			{
				int i = startIndex + 1;
				for (; i < order.Length; i++)
				{
					if (GetRouteStop(order[i]).Location != LatLon.Empty)
						break;
				}

				return i;
			}

			/// <summary>
			/// Works out how much time must pass before the driver should go to the next stop.
			/// </summary>
			/// <param name="startWindow"></param>
			/// <param name="departureTime"></param>
			/// <param name="arrivalTimeNextStop"></param>
			/// <param name="legCost"></param>
			/// <returns></returns>
			private TimeSpan TimeWantedAnalyze(
				DateTime startWindow,
				DateTime departureTime,
				DateTime arrivalTimeNextStop,
				ref double legCost)
			{
				// Both times are turned into spans measured from DateTime.MinValue, so the earlier
				// one can be compared with the time of the last stop.
				TimeSpan time1 = new TimeSpan(startWindow.Ticks);
				TimeSpan time2 = new TimeSpan(arrivalTimeNextStop.Ticks);
				if (time2 < time1)
				{
					time1 = time2;
				}

				return TimeWasteAnalyze(time1, new TimeSpan(departureTime.Ticks), ref legCost);
			}

			private TimeSpan TimeWasteAnalyze(TimeSpan timeWanted, TimeSpan currentTime, ref double legCost)
			{
				TimeSpan restTime = TimeSpan.Zero;

				if (timeWanted < currentTime)
				{
					// Asking for a time that is already past does not rest. The overshoot counts
					// as cost instead.
					legCost = legCost + TimeSpanToDouble(currentTime - timeWanted);
				}
				else
				{
					restTime = timeWanted - currentTime;
				}

				return restTime;
			}

			/// <summary>
			/// Returns the travel cost between two stops of the tour, or zero if either has no location.
			/// </summary>
			/// <param name="lastIndex"></param>
			/// <param name="nextIndex"></param>
			/// <param name="currentTime"></param>
			/// <param name="matchMode"></param>
			/// <param name="sortOrder"></param>
			/// <returns></returns>
			private double GetStopDistance(int lastIndex, int nextIndex, DateTime currentTime, MatchMode matchMode, SortOrder sortOrder)
			{
				if (nextIndex >= order.Length)
				{
					return 0;
				}

				if ((GetRouteStop(order[lastIndex]).Location != LatLon.Empty)
					&& (GetRouteStop(order[nextIndex]).Location != LatLon.Empty))
				{
					return parent.costCalculator.CalculateCost(currentTime,
						GetLocationIndex(lastIndex),
						GetLocationIndex(nextIndex),
						matchMode,
						sortOrder);
				}

				return 0;
			}

			private TimeSpan DoubleToTimeSpan(double timeInSeconds)
			{
				// Cost calculator values are read as seconds. For example, 90.5 gives 905000000
				// ticks.
				return new TimeSpan((long)(timeInSeconds * TimeSpan.TicksPerSecond));
			}

			private double TimeSpanToDouble(TimeSpan time)
			{
				// Integer division by 100000 ticks gives units of 10 ms and drops any remainder.
				// For example, 1 second gives 100.
				return time.Ticks / 100000L;
			}

			/// <summary>
			/// Returns a location index based on a trip index.
			/// Used to grab a number from the master distance matrix which contains all the distances from one stop to another.
			/// </summary>
			/// <param name="index"></param>
			/// <returns></returns>
			private int GetLocationIndex(int index)
			{
				return GetRouteStop(order[index]).FullStopIndex;
			}

			/// <summary>
			/// Evaluates the time the driver will arrive at the stop against the window of the stop.
			/// </summary>
			/// <param name="currStop"></param>
			/// <param name="computedWindowStart"></param>
			/// <returns></returns>
			internal static RouteStopWindowViolation CheckWindow(RouteStop currStop, DateTime computedWindowStart)
			{
				DateTime start = currStop.WindowStart;
				DateTime end = currStop.WindowEnd;

				// A break with a fixed start and no location has to start exactly at WindowStart.
				if (currStop.Location == LatLon.Empty && ((Break)currStop).StartTimeIsFixed)
				{
					end = start;
				}

				// Windows are checked only when the bounds are valid times, and a reversed window
				// throws.
				if (OptimizeResult.IsTimeValid(start) &&
					OptimizeResult.IsTimeValid(end) &&
					start > end)
				{
					throw new InvalidRouteStopWindowException(currStop, currStop.WindowEnd, currStop.WindowStart);
				}

				if (OptimizeResult.IsTimeValid(start) && computedWindowStart < start)
				{
					return RouteStopWindowViolation.TooEarly;
				}
				if (OptimizeResult.IsTimeValid(end) && computedWindowStart > end)
				{
					return RouteStopWindowViolation.TooLate;
				}

				return RouteStopWindowViolation.None;
			}

			/// <summary>
			/// Gets waiting / late costs for a single stop.
			/// </summary>
			/// Arrival time should be compared to the start RouteStopWindow, 
			/// if the arrival time is before it do an early wait.
			/// If the arrival time is after then find the difference 
			/// and multiply it by the late multiplier.
			private double GetWindowCost(DateTime arrivalTime, int stopIndex, out DateTime departureTime)
			{
				RouteStop currStop = GetRouteStop(stopIndex);
				double timeCost = 0;

				switch (CheckWindow(currStop, arrivalTime))
				{
					case RouteStopWindowViolation.TooEarly:
						{
							// Arriving early means waiting until the window opens before the time
							// at the stop starts.
							departureTime = currStop.WindowStart + currStop.TimeSpentAtStop;

							timeCost = TimeSpanToDouble(currStop.WindowStart - arrivalTime);

							// A negative penalty means the wait or lateness is not scaled.
							if (currStop.IdlePenalty >= 0)
							{
								timeCost *= currStop.IdlePenalty;
							}

							break;
						}
					case RouteStopWindowViolation.TooLate:
						{
							// A fixed break counts its lateness from the fixed start and not from
							// the end of the window.
							if (currStop is Break && ((Break)currStop).StartTimeIsFixed)
							{
								timeCost = TimeSpanToDouble(arrivalTime - currStop.WindowStart);
							}
							else
							{
								timeCost = TimeSpanToDouble(arrivalTime - currStop.WindowEnd);
							}

							if (currStop.Penalty >= 0)
							{
								timeCost *= currStop.Penalty;
							}

							departureTime = arrivalTime + currStop.TimeSpentAtStop;
							break;
						}
					case RouteStopWindowViolation.None:
						{
							departureTime = arrivalTime + currStop.TimeSpentAtStop;
						}
						break;
					default:
						{
							throw new Exception("Unknown RouteStopWindowViolation");
						}
				}

				return timeCost;
			}

			/// <summary>
			/// Returns the routestop in a specific stop index.
			/// </summary>
			/// <param name="stopIndex"></param>
			/// <returns></returns>
			private RouteStop GetRouteStop(int stopIndex)
			{
				RouteStop current = parent.stops[stopIndex];
				return current;
			}

			#endregion
			/// <summary>
			/// Copies another tour into this one.
			/// </summary>
			/// <param name="tour"></param>
			public void CopyFrom(Tour tour)
			{
				// The order is copied value by value, so the two tours never share an array.
				tour.order.CopyTo(order, 0);
				result = tour.result;
				parent = tour.parent;
			}

			/// <summary>
			/// Returns a string representation of the tour.
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				StringBuilder builder = new StringBuilder();
				builder.Append("[");
				foreach (int i in order)
				{
					builder.Append(i);
					builder.Append(",");
				}
				if (order.Length > 0)
					builder.Remove(builder.Length - 1, 1);
				builder.Append("]");

				return builder.ToString();
			}

			/// <summary>
			/// Pure random switch.
			/// </summary>
			public void Swap()
			{
				int index1;
				int index2;

				// Select two random indexes in the array that are not equal.
				do
				{
					// Next has an exclusive upper bound, so only movable positions get picked.
					// This needs at least two of them or the loop never ends.
					index1 = random.Next(rangeStart, rangeEnd);
					index2 = random.Next(rangeStart, rangeEnd);
				}
				while (index1 == index2);

				// Switch indicies.
				int temp1 = order[index1];
				int temp2 = order[index2];

				order[index2] = temp1;
				order[index1] = temp2;
			}

			/// <summary>
			/// Tries several random switches and keeps each one that does not make the tour worse.
			/// </summary>
			public void ImproveRandomSwaps(int[] workSet)
			{
				const int NUMBER_ITS = 10;

				for (int i = 0; i < NUMBER_ITS; i++)
				{
					// The order is backed up before each swap. A swap whose cost ties the old cost
					// is kept, but a worse one is undone.
					double tempResult = this.result;
					Array.Copy(order, 0, workSet, 0, order.Length);

					Swap();

					// Get results.
					Evaluate(tempResult);

					// If the result is worse, copy back the old values.
					if (this.result > tempResult)
					{
						Array.Copy(workSet, 0, order, 0, order.Length);
						this.result = tempResult;
					}
				}
			}

			/// <summary>
			/// Reverses a random part of the tour.
			/// </summary>
			public void Reverse()
			{
				// Select a random position and length.
				int selectedPos = random.Next(rangeStart, rangeEnd - 1);
				int selectedLength = random.Next(1, rangeEnd - selectedPos + 1);

				Array.Reverse(order, selectedPos, selectedLength);
			}

			/// <summary>
			/// Moves a random block of stops to a random position.
			/// </summary>
			public void ShiftBlock(int[] orderedPos)
			{
				int selectedPos = random.Next(rangeStart, rangeEnd - 1);
				int selectedLength = random.Next(1, rangeEnd - selectedPos + 1);
				// insertPos is the position of the block after the move, counted within the order
				// with the block taken out.
				int insertPos = random.Next(rangeStart, rangeEnd - selectedLength);

				MoveSegment(order, orderedPos, selectedPos, selectedLength, insertPos);
			}

			/// <summary>
			/// Moves a block of the tour to another position.
			/// </summary>
			/// <param name="original"></param>
			/// <param name="orderedPos"></param>
			/// <param name="selectedPos"></param>
			/// <param name="selectedLength"></param>
			/// <param name="insertPos"></param>
			public static void MoveSegment(int[] original, int[] orderedPos,
				int selectedPos, int selectedLength, int insertPos)
			{
				int copyIndex = 0;
				int i = 0;

				// Copy the part in front of the block.
				for (; i < selectedPos; i++)
				{
					orderedPos[copyIndex++] = original[i];
				}

				// Copy the part behind the block.
				for (i = selectedPos + selectedLength; i < original.Length; i++)
				{
					orderedPos[copyIndex++] = original[i];
				}

				// Copy the block to the end.
				for (i = selectedPos; i < selectedPos + selectedLength; i++)
				{
					orderedPos[copyIndex++] = original[i];
				}

				// Rejoin the arrays with the block at the insert position.
				for (i = 0; i < insertPos; i++)
				{
					original[i] = orderedPos[i];
				}

				// The block sits at the end of orderedPos and is copied back in at insertPos. The
				// remaining stops follow from orderedPos[insertPos] on.
				copyIndex = original.Length - selectedLength;

				for (; i < insertPos + selectedLength; i++)
				{
					original[i] = orderedPos[copyIndex++];
				}

				copyIndex = insertPos;

				for (; i < original.Length; i++)
				{
					original[i] = orderedPos[copyIndex++];
				}
			}

			/// <summary>
			/// Create a random trip.
			/// </summary>
			public void Randomize()
			{
				// Fix the first and the last positions.
				order[0] = 0;
				// The last position is set to the last stop index, which is where a fixed end stop
				// is expected. The loop after this may overwrite it when there is no end stop.
				order[order.Length - 1] = order.Length - 1;

				int i;

				// Fill in the rest of the trip with magic numbers.
				for (i = rangeStart; i < rangeEnd; i++)
				{
					// The free positions are set to int.MaxValue first, so InTrip does not see old
					// indexes there as already used.
					order[i] = int.MaxValue;
				}

				for (i = rangeStart; i < rangeEnd; )
				{
					// Pick a random number.
					int number = random.Next(rangeStart, rangeEnd);

					// Retries go on until an index not yet placed is drawn. The expected number of
					// draws grows with the square of the number of free stops.
					while (InTrip(order, number))
					{
						number = random.Next(rangeStart, rangeEnd);
					}

					order[i] = number;

					i++;
				}
			}

			/// <summary>
			/// Moves a single random stop to a random position.
			/// </summary>
			/// <param name="orderedPos"></param>
			public void ShiftSingle(int[] orderedPos)
			{
				int selectedPos = random.Next(rangeStart, rangeEnd - 1);
				int selectedLength = 1;
				int insertPos = random.Next(rangeStart, rangeEnd - selectedLength);

				MoveSegment(order, orderedPos, selectedPos, selectedLength, insertPos);
			}
		}

		/// <summary>
		/// Best order found while going through every combination.
		/// </summary>
		internal class PermutationSearchResult
		{
			internal int[] bestOrder;

			internal bool found;

			internal double bestCost = double.MaxValue;

			internal object lockObject = new object();
		}
	}
}
