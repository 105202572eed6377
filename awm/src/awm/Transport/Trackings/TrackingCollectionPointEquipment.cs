/*
 * Assigns collection points read from files to a GPS tracking by marking the tracking's waypoints.
 * Execute reads each file into its own list. Depending on Mode, it then either merges all lists
 * and applies them to a copy of the tracking (OneForAll) or to the tracking itself (AllOnOne), or
 * applies each list to its own copy (OneForEach). Nearby points of the same type are merged before
 * ApplyCollectionPoints snaps the rest to the tracking and returns notes for those it cannot
 * place. Progress, completion and failure go out through the inherited events, and the outcome is
 * kept in Result.
 */
namespace zalnetec.awm.Transport.Trackings
{
	using zalnetec.awm;
	using zalnetec.awm.Data;
	using zalnetec.awm.Syralor;
	using zalnetec.awm.Geographic.Notes;
	using zalnetec.awm.Gis;
	using zalnetec.awm.Waste;
	using zalnetec.awm.Waste.CollectionPoints;
	using Zalnetec.Library;
	using Zalnetec.Library.Controllers;
	using Zalnetec.Library.Extensions;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using Zennetia.SyraLor;

	public class TrackingCollectionPointEquipment : Verbose
	{
		private ResourceManager resources;
		private IEnumerable<Fraction> fractions = new List<Fraction>();
		private Tracking tracking;
		private TrackingCollectionPointEquipmentMode mode;
		private DataMergeStrategy dataMerge;
		private PositionMergeStrategy<CollectionPoint> positionMerge;
		private bool deleteExistingCollectionPoints;
		private bool ignoreCollectionPointsOutOfRange;
		private int minDistanceOfCollectionPoints;
		private int maxDistanceToTracking;
		private IList<string> files = new List<string>();
		private TrackingCollectionPointEquipmentResult result;

		/// <summary>
		/// The constructor does not set MaxSpeed or PositionMerge, so they start at 0 and null
		/// until a caller assigns them.
		/// </summary>
		public TrackingCollectionPointEquipment(ResourceManager resources)
			: base(false)
		{
			this.resources = resources;
			Files = new List<string>();
			Fractions = new List<Fraction>();
			Mode = TrackingCollectionPointEquipmentMode.OneForEach;
			DataMerge = DataMergeStrategy.Maximum;
			MinDistanceOfCollectionPoints = 10;
			MaxDistanceToTracking = 10;
		}

		#region Properties

		public Tracking Tracking
		{
			get { return tracking; }
			set { tracking = value; }
		}

		public IEnumerable<Fraction> Fractions
		{
			get { return fractions; }
			set { fractions = value; }
		}

		public TrackingCollectionPointEquipmentMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public DataMergeStrategy DataMerge
		{
			get { return dataMerge; }
			set { dataMerge = value; }
		}

		public PositionMergeStrategy<CollectionPoint> PositionMerge
		{
			get { return positionMerge; }
			set { positionMerge = value; }
		}

		public bool DeleteExistingCollectionPoints
		{
			get { return deleteExistingCollectionPoints; }
			set { deleteExistingCollectionPoints = value; }
		}

		public bool IgnoreCollectionPointsOutOfRange
		{
			get { return ignoreCollectionPointsOutOfRange; }
			set { ignoreCollectionPointsOutOfRange = value; }
		}

		public bool IgnoreFirstLine { get; set; }

		public int MinDistanceOfCollectionPoints
		{
			get { return minDistanceOfCollectionPoints; }
			set { minDistanceOfCollectionPoints = value; }
		}

		public int MaxDistanceToTracking
		{
			get { return maxDistanceToTracking; }
			set { maxDistanceToTracking = value; }
		}

		public double MaxSpeed { get; set; }

		public IList<string> Files
		{
			get { return files; }
			set { files = value; }
		}

		public bool AllowGenerateNewWaypoints { get; set; }

		public TrackingCollectionPointEquipmentResult Result
		{
			get { return this.result; }
			private set { this.result = value; }
		}
		#endregion

		/// <summary>
		/// Execute does not call this, so callers run it beforehand. Each failed check throws a
		/// ValidationException that names the property and wraps a matching inner exception, and
		/// the first failing check wins.
		/// </summary>
		public void Validate()
		{
			if (Tracking == null) throw new ValidationException("Es wurde kein Tracking ausgewählt", "Tracking", new NullReferenceException("The Tracking is null"));
			if (MinDistanceOfCollectionPoints < 0) throw new ValidationException("Der minimale Abstand von Sammelstellen muss größer oder gleich 0 sein", "MaxDistanceOfCollectionPoints", new ArgumentOutOfRangeException("The value must be greater than or equal to zero"));
			if (MaxDistanceToTracking < 0) throw new ValidationException("Der maximale Abstand zwischen Sammelstelle und Tracking muss größer oder gleich 0 sein", "MaxDistanceToTracking", new ArgumentOutOfRangeException("The value must be greater than or equal to zero"));
			if (Files == null) throw new ValidationException("Die Liste der Sammelstellenlisten ist nicht geladen", "Files", new NullReferenceException("The list is null"));
			if (Files.Count == 0) throw new ValidationException("Es wurden keine Sammelstellenlisten ausgewählt", "Files", new ArgumentException("The list is empty"));
			if (Fractions == null) throw new ValidationException("Die Liste der Fraktionen ist nicht geladen", "Fractions", new NullReferenceException("The list is null"));
			if (Fractions.Count() == 0) throw new ValidationException("Es sind keine Fraktionen verfügbar", "Fractions", new ArgumentException("The list is empty"));
		}

		/// <summary>
		/// Returns at once, so the caller learns the outcome only through the Finished or Aborted
		/// events, and Result is not ready before then.
		/// </summary>
		public void ExecuteAsThread()
		{
			new Thread(new ThreadStart(Execute)).Start();
		}

		public void Execute()
		{
			try
			{
				// Holds one list per file, in the order of Files. OneForEach names its tracking
				// copies after this index.
				IList<IList<CollectionPoint>> collectionPointLists = new List<IList<CollectionPoint>>();

				StringBuilder importReport = new StringBuilder();

				OnMessageAnnounced("Sammelstellen aus Dateien laden...");
				CollectionPointSerializer collectionPointSerializer = new CollectionPointSerializer(resources);
				int readCounter = 0;
				foreach (string file in Files)
				{
					readCounter++;
					// Progress counts from 1 here, so three files report 1/3, 2/3 and 3/3, while
					// the mode methods report from 0.
					OnProgressChanged(readCounter, Files.Count);
					collectionPointSerializer.Read(file, 1);
					importReport.AppendFormat("Aus der Sammelstellenliste '{0}' wurden {1} Sammelstellen importiert!\n", file, collectionPointSerializer.ImportedPoints.Count);
					// ToList takes a separate list for each file because the same serializer
					// instance is reused for every file.
					collectionPointLists.Add(collectionPointSerializer.ImportedPoints.ToList());
				}

				// Cleared before the mode runs, so an exception leaves Result null instead of
				// holding an earlier run's result.
				Result = null;

				if (Mode == TrackingCollectionPointEquipmentMode.OneForAll)
				{
					OnMessageAnnounced("Sammelstellenlisten vereinigen und der Aufzeichnung zuweisen...");
					Result = ExecuteOneForAll(collectionPointLists, true);
				}
				else if (Mode == TrackingCollectionPointEquipmentMode.OneForEach)
				{
					OnMessageAnnounced("Sammelstellen der Aufzeichnung zuweisen...");
					Result = ExecuteOneForEach(collectionPointLists);
				}
				else if (Mode == TrackingCollectionPointEquipmentMode.AllOnOne)
				{
					OnMessageAnnounced("Sammelstellenlisten vereinigen und der Original-Aufzeichnung zuweisen...");
					// Because copyTracking is false, the points are written into the selected
					// tracking itself, and the result carries only problems and no tracking.
					Result = ExecuteOneForAll(collectionPointLists, false);
				}
				else
				{
					throw new NotSupportedException("The Mode " + Mode.ToString() + " is not supported");
				}

				if (importReport.Length > 0)
				{
					OnFinished("Beim Zuweisen der Sammelstellen, sind Fehler aufgetreten:\n" + importReport.ToString());
				}
				else
				{
					OnFinished("Sammelstellen wurden erfolgreich zugewiesen");
				}
			}
			catch (Exception ex)
			{
				// Any exception from reading, merging or applying ends the run here, and
				// OnFinished is then not raised.
				OnAborted(ex);
			}
		}

		/// <summary>
		/// Points are taken list by list and compared only with points already kept. So the first
		/// point of a cluster stays, and later nearby points of its type are handed to
		/// CollectionPointMerger together with it instead of being added. For example, a glass
		/// point from file 2 found next to one from file 1 is merged, while a paper point at the
		/// same spot is kept.
		/// </summary>
		private TrackingCollectionPointEquipmentResult ExecuteOneForAll(IList<IList<CollectionPoint>> collectionPointLists, bool copyTracking)
		{
			IList<CollectionPoint> mergedCollectionPoints = new List<CollectionPoint>();
			TrackingCollectionPointEquipmentResult result = new TrackingCollectionPointEquipmentResult();

			for (int i = 0; i < collectionPointLists.Count; i++)
			{
				OnProgressChanged(i, collectionPointLists.Count);
				foreach (CollectionPoint sourcePoint in collectionPointLists[i])
				{
					// Only kept points of the same Type are searched, with
					// MinDistanceOfCollectionPoints as the search distance. A null result makes
					// the source point a new entry.
					CollectionPoint existingPoint = GisExtensions.GetNearestPoint(sourcePoint.Position, mergedCollectionPoints.Where(cp => cp.Type == sourcePoint.Type), MinDistanceOfCollectionPoints);

					if (existingPoint != null)
					{
						CollectionPointMerger.Merge(sourcePoint, existingPoint, DataMerge, PositionMerge, true);
					}
					else
					{
						mergedCollectionPoints.Add(sourcePoint);
					}
				}
			}
			Tracking tracking = this.tracking;
			if (copyTracking)
			{
				tracking = new Tracking(this.tracking);
			}

			// If DeleteExistingCollectionPoints is set, existing stops are cleared before applying,
			// so running this again does not pile up markings.
			if (DeleteExistingCollectionPoints)
			{
				TrackingHelper.DeleteExistingCollectionPoints(tracking);
			}
			result.Problems = ApplyCollectionPoints(tracking, mergedCollectionPoints).ToList();

			if (copyTracking)
			{
				result.Trackings.Add(tracking);
			}

			return result;
		}

		/// <summary>
		/// Each list goes to its own copy of the selected tracking, so duplicates are merged only
		/// within one list. Copies are named after the original plus the list index, e.g. 'Route
		/// (0)' and 'Route (1)', and the problems from all lists are gathered into one result.
		/// </summary>
		private TrackingCollectionPointEquipmentResult ExecuteOneForEach(IList<IList<CollectionPoint>> collectionPointLists)
		{
			TrackingCollectionPointEquipmentResult result = new TrackingCollectionPointEquipmentResult();

			for (int i = 0; i < collectionPointLists.Count; i++)
			{
				OnProgressChanged(i, collectionPointLists.Count);
				Tracking tracking = new Tracking(Tracking);
				tracking.Name = String.Format("{0} ({1})", Tracking.Name, i);

				// Cleared on the copy before the points are applied, so the copy carries only this
				// list's markings.
				if (DeleteExistingCollectionPoints)
				{
					TrackingHelper.DeleteExistingCollectionPoints(tracking);
				}

				IList<CollectionPoint> finalPoints = new List<CollectionPoint>();
				foreach (CollectionPoint sourcePoint in collectionPointLists[i])
				{
					CollectionPoint existingPoint = GisExtensions.GetNearestPoint(sourcePoint.Position, finalPoints.Where(cp => cp.Type == sourcePoint.Type), MinDistanceOfCollectionPoints);

					if (existingPoint != null)
					{
						CollectionPointMerger.Merge(sourcePoint, existingPoint, DataMerge, PositionMerge, true);
					}
					else
					{
						finalPoints.Add(sourcePoint);
					}
				}
				result.Problems.AddRange(ApplyCollectionPoints(tracking, finalPoints));
				result.Trackings.Add(tracking);
			}

			return result;
		}

		/// <summary>
		/// The tracking t is changed in place: matched waypoints get their Type set, and with
		/// AllowGenerateNewWaypoints new waypoints can be inserted. It returns one note per
		/// collection point that found no place, and an empty point list leaves t unchanged.
		/// </summary>
		public IReadOnlyCollection<Note> ApplyCollectionPoints(Tracking t, IList<CollectionPoint> collectionPoints)
		{
			List<Note> errors = new List<Note>();


			// Track nach Punkten mit Geschwindigkeit < X filtern. Alle Punkte dürfen zugeordnet werden
			List<TrackingWaypoint> waypoints = t.Where(x => x.Speed < MaxSpeed).ToList();
			// Tree aus diesen Punkten erstellen
			KDTree<TrackingWaypoint> tree = KDTreeController.Instance.GetTree(waypoints);

			// The tree is built once per call. Because the filter uses a strict less-than, a
			// waypoint whose Speed equals MaxSpeed is never a candidate.
			foreach (CollectionPoint collectionPoint in collectionPoints)
			{
				// Nächsten Punkt finden
				TrackingWaypoint nearestPoint = KDTreeController.Instance.GetNearestNeighbour(collectionPoint.Position, MaxDistanceToTracking, tree);
				if (nearestPoint == null && AllowGenerateNewWaypoints)
				{
					// Wenn kein Punkt in der Nähe gefunden, Segment in der Nähe finden
					double distance = 0;
					// The segment search covers the whole tracking, not only the slow waypoints,
					// and returns the distance to the nearest segment through distance.
					Zalnetec.Library.Data.Collections.ValuePair<TrackingWaypoint, TrackingWaypoint> nearestSegment = SyralorHelper.GetNearestSegment(collectionPoint.Position, t, out distance);
					if (distance <= MaxDistanceToTracking)
					{
						//Neuen Punkt in diesem Segment hinzufügen
						LatLon nearestPointOnSegment = MathUtil.ClosestPoint(collectionPoint.Position, nearestSegment.First.Position, nearestSegment.Second.Position);
						// The new waypoint takes its other values from interpolating the segment
						// ends, and then its position is moved onto the closest point of the
						// segment.
						nearestPoint = TrackingHelper.Interpolate(nearestSegment.First, nearestSegment.Second);
						nearestPoint.Position = nearestPointOnSegment;
						// Inserting at the index of the second end places the new waypoint between
						// the two ends, so the tracking stays in order.
						t.Insert(t.IndexOf(nearestSegment.Second), nearestPoint);
					}
				}

				if (nearestPoint == null)
				{
					// Sammelstelle konnte keinem Punkt zugeordnet werden -> Hinweis erstellen
					Note error = new Note();
					error.Position = new LatLon(collectionPoint.Position);
					error.Description = String.Format("Die Sammelstelle '{0}' konnte nicht zugeordnet werden", collectionPoint.ToString());
					errors.Add(error);
				}
				else
				{
					// Several collection points can mark the same waypoint, which just sets the
					// same type again.
					nearestPoint.Type = PointBaseType.BEIDSEITIG;
				}
			}

			return errors;
		}
	}
}
