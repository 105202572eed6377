/*
 * Describes a request for an access path that reaches or leaves a stop through an ordered list of
 * control points. Requests are built directly, from XML written by GetXml, or by the JSON
 * serializer. A Bidirectional request is turned into one-way requests by GetRequest, and
 * CheckForErrors accepts only one-way requests. NeedsReversal and GetEnumerator then walk the
 * control points toward or away from the stop. Each of these steps reads the shared ControlPoints
 * list and StopLocation.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    [JSONSerializable]
    public class AccessPathRequest
    {
        public enum Type
        {
            Invalid = 0,
            Approach = 1,
            Departure = 2,
            Bidirectional = 3
        }

        #region Constructors

        public AccessPathRequest()
        {
            Id = string.Empty;
            PathType = Type.Invalid;
            StopLocation = LatLon.Empty;
        }

        /// <summary>
        /// The caller's list is stored as is, so later changes the caller makes to it show up in
        /// this request; the merge threshold keeps its default of 5 meters.
        /// </summary>
        public AccessPathRequest(string id, Type type, LatLon stopLocation, List<RequestPoint> controlPoints)
        {
            Id = id;
            PathType = type;
            StopLocation = stopLocation;
            ControlPoints = controlPoints;
        }

        public AccessPathRequest(string id, Type type, LatLon stopLocation, List<RequestPoint> controlPoints, float mergeControlPointsThresholdMeter)
        {
            Id = id;
            PathType = type;
            StopLocation = stopLocation;
            ControlPoints = controlPoints;
            MergeControlPointsThresholdMeter = mergeControlPointsThresholdMeter;
        }

        /// <summary>
        /// Reads the shape written by GetXml: PathType is parsed ignoring case and control points
        /// come from child elements named RequestPoint, while other children are skipped. The merge
        /// threshold is not read and stays at 5.
        /// </summary>
        internal AccessPathRequest(XmlElement pathNode)
        {
            Id = pathNode.GetAttribute("Id");

            string pathType = pathNode.GetAttribute("PathType");
            // PathType still holds Invalid here, so GetType yields the enum type that Parse needs.
            PathType = (Type)Enum.Parse(PathType.GetType(), pathType, true);

            string stopLocation = pathNode.GetAttribute("StopLocation");
            StopLocation = new LatLon(stopLocation);

            ControlPoints = new List<RequestPoint>();

            foreach (XmlElement node in pathNode.ChildNodes)
            {
                if (node.Name == "RequestPoint")
                    ControlPoints.Add(new RequestPoint(node));
            }
        }
        #endregion

        #region Properties

        [Serialize, OptionalMember]
        public string Id { get; private set; }

        [Serialize]
        public LatLon StopLocation { get; private set; }

        [Serialize]
        public Type PathType;

        [Serialize]
        public List<RequestPoint> ControlPoints;

        [Serialize, OptionalMember]
        public float MergeControlPointsThresholdMeter = 5f; //meters

        public bool IsApproach
        {
            get { return PathType == Type.Approach || PathType == Type.Bidirectional; }
        }

        public bool IsDeparture
        {
            get { return PathType == Type.Departure || PathType == Type.Bidirectional; }
        }

        public readonly Version MinVersion = InternalJSONFormatter.INTERNAL_API_VERSION;
        #endregion

        #region Methods
        /// <summary>
        /// Can return the same request if they have the correct type.
        /// Splits the request (approach, departure) if the request is bidirectional.
        /// Returns null if the request can't be used for the desired type.
        /// </summary>
        /// <param name="type">Approach or Departure</param>
        /// <returns></returns>
        public AccessPathRequest GetRequest(Type type)
        {
            AccessPathRequest request = null;

            // Asking a request for its own type returns this same instance, so edits to the result
            // change the original. A Bidirectional request asked for Departure yields a new
            // Departure request, and a Departure request asked for Approach yields null.
            if (PathType == type)
            {
                request = this;
            }
            else if (PathType == Type.Bidirectional)
            {
                if (type == Type.Approach || type == Type.Departure)
                {
                    request = new AccessPathRequest(Id, type, StopLocation, CloneControlPoints(), MergeControlPointsThresholdMeter);
                }
            }

            return request;
        }

        /// <summary>
        /// Builds new RequestPoint objects from each point's location, snap behavior and
        /// street-link threshold, so a split request shares no point objects with this one.
        /// </summary>
        private List<RequestPoint> CloneControlPoints()
        {
            var retVal = new List<RequestPoint>();
            foreach (var rp in ControlPoints)
            {
                retVal.Add(new RequestPoint(rp.LatLon, rp.SnapBehavior, rp.SnapStreetLinkThresholdMeter));
            }

            return retVal;
        }

        internal void CheckForErrors()
        {
            // Both flags are false for Invalid and both are true for Bidirectional, so only
            // Approach and Departure requests pass.
            if (IsApproach == IsDeparture)
            {
                throw new InvalidOperationException("AccessPath must be either an approach or a departure.");
            }

            // Check for sequential duplicates
            LatLon previousLatLon = LatLon.Empty;
            // Only neighbours are compared: A, B, B throws at the third point, while A, B, A
            // passes.
            foreach (var control in this.ControlPoints )
            {
                if (previousLatLon != LatLon.Empty && previousLatLon.Equals(control.LatLon))
                    throw new InvalidOperationException("ControlPoints must not contain sequential duplicates.");
                else
                    previousLatLon = control.LatLon;
            }

            // The stop must equal the first or the last control point, which is the end that
            // NeedsReversal and GetControlPointsOrderedFromStop test.
            if (this.ControlPoints[0].LatLon != StopLocation && this.ControlPoints[ControlPoints.Count - 1].LatLon != this.StopLocation)
            {
                throw new InvalidOperationException("Control points must either begin or end at the stop");
            }

            if (StopLocation == LatLon.Empty)
            {
                throw new InvalidOperationException("Stop location can't be empty.");
            }

            // The loop starts at 1 because Insert may appear only at the first point. The message
            // is one-based, so Insert at index 2 of four points reports position 3 of 4.
            for (int i = 1; i < this.ControlPoints.Count; i++)
            {
                if (this.ControlPoints[i].SnapBehavior == RequestPoint.Snap.Insert)
                {
                    throw new InvalidOperationException(string.Format("'Insert' RequestPoint is only allowed at the start not position {0} of {1}.", i + 1, this.ControlPoints.Count));
                }
            }
        }

        /// <summary>
        /// Reversal is needed when the stored order runs the wrong way: a walk toward the stop
        /// needs the stop last, and a walk away from it needs the stop first.
        /// </summary>
        internal bool NeedsReversal(bool towardStop)
        {
            return (towardStop && StopLocation == ControlPoints[0].LatLon)
                || (!towardStop && StopLocation == ControlPoints[ControlPoints.Count - 1].LatLon);
        }

        /// <summary>
        /// Yields points lazily, reading the list only when the result is enumerated. When
        /// reversed, count becomes the stop value -1, so three points yield indices 2, 1 and 0.
        /// </summary>
        internal IEnumerable<RequestPoint> GetEnumerator(bool towardStop)
        {
            int startIndex = 0;
            int count = ControlPoints.Count;
            int increment = +1;
            if (NeedsReversal(towardStop))
            {
                startIndex = count - 1;
                count = -1;
                increment = -1;
            }

            for (int i = startIndex; i != count; i += increment)
            {
                yield return ControlPoints[i];
            }
        }

        /// <summary>
        /// Writes the same attributes and child elements that the XML constructor reads; the merge
        /// threshold is not written.
        /// </summary>
        internal XmlElement GetXml(XmlDocument doc)
        {
            XmlElement path = doc.CreateElement("AccessPathRequest");

            XmlAttribute id = doc.CreateAttribute("Id");
            id.Value = Id;
            path.Attributes.Append(id);

            XmlAttribute type = doc.CreateAttribute("PathType");
            type.Value = PathType.ToString();
            path.Attributes.Append(type);

            XmlAttribute stopLocation = doc.CreateAttribute("StopLocation");
            stopLocation.Value = StopLocation.ToStringWithZ();
            path.Attributes.Append(stopLocation);

            foreach (var controlPoint in ControlPoints)
            {
                var node = controlPoint.GetXml(doc);
                path.AppendChild(node);
            }
            return path;
        }

        /// <summary>
        /// Returns a new list that starts at the stop if the stop is at either end, but the
        /// RequestPoint objects inside it are shared. An empty list, or a stop at neither end,
        /// keeps the stored order.
        /// </summary>
        public List<RequestPoint> GetControlPointsOrderedFromStop()
        {
            if (ControlPoints.Count == 0)
                return new List<RequestPoint>(ControlPoints);

            if (ControlPoints[0].LatLon == StopLocation)
            {
                return new List<RequestPoint>(ControlPoints);
            }

            if (ControlPoints[ControlPoints.Count - 1].LatLon == StopLocation)
            {
                var cps = new List<RequestPoint>(ControlPoints);
                cps.Reverse();
                return cps;
            }
            return new List<RequestPoint>(ControlPoints);
        }

        /// <summary>
        /// The test is inclusive, so with the default threshold of 5, points exactly 5 m apart
        /// count as within merge distance.
        /// </summary>
        public bool PointsWithinMergeDistance(PathPoint p1, PathPoint p2)
        {
            var firstString = p1.Point;
            var secondString = p2.Point;
            return firstString.DistanceTo(secondString, DistanceUnit.METERS) <= MergeControlPointsThresholdMeter;
        }
        #endregion
    }

}
