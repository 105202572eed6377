/*
 * Matches collection vats read from a file to known collection points, and marks the nearest
 * waypoint of the selected tracking for each match. Callers set Tracking, File and
 * CollectionPoints, may call Validate, and then run Execute directly or through ExecuteAsThread.
 * Execute loads the file and builds a KD tree over the tracking's waypoints, optionally clearing
 * existing stops first. For each vat it finds the point by vat name, gives the nearest waypoint
 * within MaxDistanceToTracking a collection event and a side type, and turns each failure into a
 * note. Progress, completion and failure go out through the Verbose base events, and Result holds
 * the notes.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Collections;
using zalnetec.awm.Data;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionEvents;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.CollectionVats.Serialization;
using Zennetia.SyraLor;
using System.Threading;

namespace zalnetec.awm.Transport.Trackings
{

    public class TrackingCollectionPointVatEquipment : Verbose
    {

        #region Members

        /// <summary>
        /// Passed to CollectionVatTimeSerializer when the file is read.
        /// </summary>
        ResourceManager resources;
        private Tracking tracking;
        private string file;
        List<CollectionPoint> collectionPoints;
        /// <summary>
        /// Stays null until a run of Execute finishes without an exception; an aborted run leaves
        /// the previous value in place.
        /// </summary>
        TrackingCollectionPointEquipmentResult result = null;
        /// <summary>
        /// Search radius handed to GetNearestNeighbour; Validate rejects negative values, and zero
        /// is allowed.
        /// </summary>
        private int maxDistanceToTracking = 10;

        #endregion

        #region Constructor

        public TrackingCollectionPointVatEquipment(ResourceManager resources) : base(false)
        {
            this.resources = resources;
        }

        #endregion

        #region Properties
       
        public Tracking Tracking
        {
            get { return tracking; }
            set { tracking = value; }
        }
        public bool IgnoreFirstLine
        {
            get;
            set;
        }
        /// <summary>
        /// When true, Execute removes the tracking's existing collection points before it assigns
        /// new ones.
        /// </summary>
        public bool DeleteExistingCollectionPoints
        {
            get;
            set;
        }
        public int MaxDistanceToTracking
        {
            get { return maxDistanceToTracking; }
            set { maxDistanceToTracking = value; }
        }
        public string File
        {
            get { return file; }
            set { file = value; }
        }
        /// <summary>
        /// Candidate points, searched by vat name; this must be set before Execute, since a null
        /// list throws inside the loop and the run ends in OnAborted.
        /// </summary>
        public List<CollectionPoint> CollectionPoints
        {
            get { return collectionPoints; }
            set { collectionPoints = value; }
        }
        public TrackingCollectionPointEquipmentResult Result
        {
            get { return result; }
            private set { result = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws a ValidationException for the first failing check, in this order: tracking, then
        /// distance, then file. Execute does not call it, so callers run it first to get these
        /// messages instead of an abort.
        /// </summary>
        public void Validate()
        {
            if (this.Tracking == null)
            {
                throw new ValidationException("Es wurde kein Tracking ausgewählt", "Tracking", new NullReferenceException("The Tracking is null"));
            }

            if (this.MaxDistanceToTracking < 0)
            {
                throw new ValidationException("Der maximale Abstand zwischen Sammelstelle und Tracking muss größer oder gleich 0 sein", "MaxDistanceToTracking", new ArgumentOutOfRangeException("The value must be greater than or equal to zero"));
            }

            if (string.IsNullOrEmpty(this.file))
            {
                throw new ValidationException("Es wurde keine Datei die die Behälterliste beinhaltet angegeben", "File", new ArgumentOutOfRangeException("The filepath must be a valide path to an csv file"));
            }
        }
        /// <summary>
        /// Runs Execute on a new thread and returns at once. The outcome arrives through OnFinished
        /// or OnAborted and Result, so Result cannot be read straight after this call.
        /// </summary>
        public void ExecuteAsThread()
        {
            Thread thread = new Thread(Execute);
            thread.Start();
        }
        /// <summary>
        /// Executes the evaluation with the set data
        /// </summary>
        public void Execute()
        {
            // Every exception in the run, including the NotSupportedException for an unknown side,
            // is caught and passed to OnAborted, so Execute itself does not throw.
            try
            {
                IList<Note> problems = new List<Note>();
                #region Tree filling
                this.OnMessageAnnounced("Sammelstellen aus Dateien laden...");

                CollectionVatTimeSerializer serializer = new CollectionVatTimeSerializer(this.resources);
                // Each entry pairs a vat with a time; only the vat (First) is used below.
                var data = serializer.Read(file);

                // Loading and tree building report 50 and then 100, after which the progress
                // restarts with the per-vat count.
                base.OnProgressChanged(50);

                this.OnMessageAnnounced("Baumstruktur aufbauen...");

                // The tree indexes the tracking's own waypoint objects, so changes made to a
                // returned neighbour change the tracking itself.
                KDTree<TrackingWaypoint> tree = KDTreeController.Instance.GetTree<TrackingWaypoint>(this.Tracking, false);

                base.OnProgressChanged(100);
                #endregion

                // Existing stops are cleared first when asked, so the vats' stops do not pile onto them.
                if (DeleteExistingCollectionPoints)
                {
                    TrackingHelper.DeleteExistingCollectionPoints(this.Tracking);
                }

                int progress = 0;

                // Each vat yields either one collection event or one note. For example, three vats
                // on a point with no waypoint in range give three identical position notes.
                foreach (ValuePair<CollectionVat, DateTime> vat in data)
                {
                    progress++;
                    base.OnProgressChanged(progress, data.Count, true);


                    CollectionPoint point = null;

                    // The first point in list order that holds a vat with the same Name wins;
                    // later points with that name are never checked.
                    foreach (CollectionPoint p in this.collectionPoints)
                    {
                        if (p.Vats.FirstOrDefault(v => v.Name == vat.First.Name) != null)
                        {
                            point = p;
                            break;
                        }
                    }

                    if (point != null)
                    {
                        // Returns null when no waypoint lies within MaxDistanceToTracking of the
                        // point.
                        TrackingWaypoint twp = KDTreeController.Instance.GetNearestNeighbour(point.Position, this.MaxDistanceToTracking, tree);

                        if (twp != null)
                        {
                            #region Sammelereignis vergeben

                            // The event takes its time and position from the waypoint, not from
                            // the file entry, so all vats matched to one waypoint share its time.
                            CollectionEvent e = new CollectionEvent();
                            e.Time = twp.Time;
                            e.Position = twp.Position;
                            e.Vat = vat.First;
                            e.Waypoint = twp;

                            twp.CollectionEvents.Add(e);

                            #endregion

                            #region Ermittle Seite

                            // Left and right side both map to RECHTSSEITIG; only both sides differs. Any
                            // other side aborts the whole run through the catch below.
                            switch (point.Side)
                            {
                                case CollectionSide.Beidseitig:
                                    twp.Type = PointBaseType.BEIDSEITIG;
                                    break;
                                case CollectionSide.Linksseitig:
                                case CollectionSide.Rechtsseitig:
                                    twp.Type = PointBaseType.RECHTSSEITIG;
                                    break;
                                default:
                                    throw new NotSupportedException("The CollectionPointType " + point.Type + " is not supported");
                            }

                            #endregion

                        }
                        else
                        {
                            // Unlike the note for an unmatched vat, this note carries the point's
                            // position.
                            Note note = new Note();
                            note.Position = new LatLon(point.Position);
                            note.Description = "Für diese Sammelstelle konnte kein Referenzpunkt im Tracking gefunden werden";
                            problems.Add(note);
                        }

                    }
                    else
                    {
                        // No position is set because no point, and so no location, is known for
                        // this vat.
                        Note note = new Note();
                        note.Description = "Für diesen Behälter konnte die zugehörige Sammelstelle nicht ermittelt werden";
                        problems.Add(note);
                    }
                }

                // Only Problems is filled; Trackings keeps its empty default list.
                this.Result = new TrackingCollectionPointEquipmentResult { Problems = problems };
                base.OnFinished("Sammelstellen wurden erfolgreich zugewiesen");
            }
            catch (Exception err)
            {
                base.OnAborted(err);
            }
        }

        /// <summary>
        /// Works point by point: every vat on a point gets an event on the nearest waypoint, the
        /// side type is set once, and each point with no waypoint in range gives one note. It
        /// builds its own tree for the tracking it is given and does not catch the
        /// NotSupportedException thrown for an unknown side.
        /// </summary>
        private IList<Note> ApplyCollectionPoints(Tracking t, IList<CollectionPoint> collectionPoints)
        {
            IList<Note> problems = new List<Note>();
            KDTree<TrackingWaypoint> tree = KDTreeController.Instance.GetTree<TrackingWaypoint>(t, false);

            foreach (CollectionPoint point in collectionPoints)
            {
                TrackingWaypoint twp = KDTreeController.Instance.GetNearestNeighbour(point.Position, this.MaxDistanceToTracking, tree);

                if (twp != null)
                {
                    foreach (CollectionVat vat in point.Vats)
                    {
                        CollectionEvent e = new CollectionEvent();
                        e.Time = twp.Time;
                        e.Position = twp.Position;
                        e.Vat = vat;
                        e.Waypoint = twp;

                        twp.CollectionEvents.Add(e);
                    }

                    #region Ermittle Seite

                    switch (point.Side)
                    {
                        case CollectionSide.Beidseitig:
                            twp.Type = PointBaseType.BEIDSEITIG;
                            break;
                        case CollectionSide.Linksseitig:
                        case CollectionSide.Rechtsseitig:
                            twp.Type = PointBaseType.RECHTSSEITIG;
                            break;
                        default:
                            throw new NotSupportedException("The CollectionPointType " + point.Type + " is not supported");
                    }

                    #endregion

                }
                else
                {
                    Note note = new Note();
                    note.Position = new LatLon(point.Position);
                    note.Description = "Für diese Sammelstelle konnte kein Referenzpunkt im Tracking gefunden werden";
                    problems.Add(note);
                }

            }

            return problems;
        }

        #endregion

    }

}
