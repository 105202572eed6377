/*
 * Holds one step of a route's driving directions: its location, distance, heading, street names,
 * the run of direction links from FirstLink to LastLink that it covers, and its attached notes,
 * and draws that run on a map. ExtractPoints copies link points once into renderPoints, which then
 * feed Render, the Points cache and ZoomTo. Neighbouring events and the owning Directions are held
 * only through weak references, and the constructor passes the event to
 * Directions.AddEventStrongRef. Units and MessagesBundle refresh from Directions while it is alive
 * and otherwise keep their last value. Several serialized properties compute their value from the
 * live links and intersection, and fall back to stored fields when those are absent.
 */
namespace Zennetia.SyraLor.Routing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using Internal;
    using Internationalization;
    using Navigation;

    [Unobfuscated]
    [JSONSerializable]
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Serialization used only")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Serialization used only")]
    [SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity", Justification = "Not enough time to learn how to fix warning.")]
    abstract class DrivingEvent : IMapRenderer
    {
        #region Fields

        /// <summary>
        /// These drawing objects are static and shared by every event and subclass, so a change to
        /// one, such as Render setting fatpen's caps, applies to all of them.
        /// </summary>
        protected static SolidBrush brush;
        protected static Pen pen, fatpen, thinPen;
        protected static Font font;
        /// <summary>
        /// Sets how many links DrivingEventRouteSectionLinks takes at each end: FirstLink with up
        /// to four links before it, and LastLink with up to four links after it.
        /// </summary>
        public const int NumTrailingLinks = 5;
        /// <summary>
        /// The neighbour links are weak, so an event does not keep adjacent events alive, and a
        /// collected neighbour reads as null.
        /// </summary>
        private WeakReference _weakPrevRef;
        private WeakReference _weak_nextRef;
        [Serialize]
        public double distance;
        [Serialize]
        public double heading;
        [Serialize]
        public LatLon location;
        [Serialize]
        protected ArrayList notes;
        /// <summary>
        /// This reference is weak so the event does not keep its Directions alive; a collected or
        /// unset target makes the directions property return null.
        /// </summary>
        internal WeakReference weakDirsRef;

        #endregion

        static DrivingEvent()
        {
            // The top byte of the literal supplies the alpha and Color.Red supplies the RGB bits;
            // pen, fatpen and thinPen copy this colour at widths 3, 9 and 6.
            brush = new SolidBrush(Color.FromArgb(unchecked((int)0x93FF0000) | (Color.Red.ToArgb() & 0x00FFFFFF)));
            pen = new Pen(brush.Color, 3F);
            fatpen = new Pen(brush.Color, 9F);
            thinPen = new Pen(brush.Color, 6F);
            font = new Font("Arial", 8F, FontStyle.Regular);

            // Round caps on the two wide pens give round ends to the route curve and to the arrow
            // head strokes.
            fatpen.StartCap = LineCap.Round;
            fatpen.EndCap = LineCap.Round;
            thinPen.EndCap = LineCap.Round;
            thinPen.StartCap = LineCap.Round;

        }

        /// <summary>
        /// Holds the intersection's location index only when the intersection has an
        /// IntersectionAppearance; otherwise it is -1.
        /// </summary>
        [Serialize(StartAtVersion = "4.78.0.0")]
        public int directionPointIndex = -1;

        double _rampExitTurnAngle;
        [Serialize(StartAtVersion = "4.78.0.0")]
        internal double RampExitTurnAngle
        {
            // Walks the intersection chain through next to the first RampExit entry and returns
            // its TurnAngle. With no intersection or no ramp exit, it returns the stored value,
            // such as one read back by deserialization.
            get
            {
                if (inter != null)
                {
                    IntersectionDescription tmp = inter;
                    while (tmp != null && tmp.Type != IntersectionType.int_RampExit)
                        tmp = tmp.next;
                    if (tmp != null) return tmp.TurnAngle;
                }
                return _rampExitTurnAngle;
            }
            set
            {
                _rampExitTurnAngle = value;
            }
        }

        StreetNameDetails _firstLinkStreetNameDetails;
        [Serialize(StartAtVersion = "4.78.0.0")]
        public StreetNameDetails FirstLinkStreetNameDetails
        {
            // Live links take priority, so the stored value is used only when FirstLink is absent.
            get
            {
                if (FirstLink != null) return FirstLink.DetailedStreetName; // special logic: return now route directions are not sent thru serialization
                return _firstLinkStreetNameDetails;
            }
            set
            {
                _firstLinkStreetNameDetails = value;
            }
        }

        StreetNameDetails _lastLinkStreetNameDetails;
        [Serialize(StartAtVersion = "4.78.0.0")]
        public StreetNameDetails LastLinkStreetNameDetails
        {
            get
            {
                if (LastLink != null) return LastLink.DetailedStreetName; // special logic: return now route directions are not sent thru serialization
                return _lastLinkStreetNameDetails;
            }
            set
            {
                _lastLinkStreetNameDetails = value;
            }
        }

        string _navMovementStreetName;
        [Serialize(StartAtVersion = "4.78.0.0")]
        public string NavMovementStreetName
        {
            get
            {
                // The value is computed only while none has been set, and it is not stored, so
                // each read recomputes it. When LastLink's street has no first highway shield, the
                // result is empty.
                if (_navMovementStreetName == null)
                {
                    string res = string.Empty;

                    if (LastLinkStreetNameDetails.HighwayNames.Length > 0 && !string.IsNullOrEmpty(LastLinkStreetNameDetails.HighwayNames[0]))
                    {
                        string shield = LastLinkStreetNameDetails.HighwayNames[0];
                        string name = LastLinkStreetNameDetails.PrimaryName;
                        // Joins the shield and the name as "shield / name" unless they match
                        // ignoring case. For example, ("I-5", "Main St") gives "I-5 / Main St" and
                        // ("I-5", "i-5") gives "I-5".
                        Func<string, string, string> formatStreetShieldName = (n, s) => string.Equals(n, s, StringComparison.OrdinalIgnoreCase) ? n : n + " / " + s;

                        // A prefix is added only when FirstLink and LastLink have different,
                        // non-empty names and the link before LastLink is named ramp; that case
                        // gives "<prev name> to ...". Every other case gives the plain shield
                        // text.
                        if (FirstLink == null || string.Equals(FirstLink.Name, LastLink.Name, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(FirstLink.Name))
                            res = formatStreetShieldName(shield, name);
                        else if (string.Equals(LastLink.Prev.Name, "ramp", StringComparison.OrdinalIgnoreCase))
                            res = LastLink.Prev.Name + " to " + formatStreetShieldName(shield, name);
                        else
                            res = formatStreetShieldName(shield, name);
                    }

                    return res;
                }
                else
                    return _navMovementStreetName;
            }
            set
            {
                _navMovementStreetName = value;
            }
        }

        RouteSectionLink[] _drivingEventRouteSectionLinks;
        [Serialize(StartAtVersion = "4.79.0.0")]
        internal RouteSectionLink[] DrivingEventRouteSectionLinks
        {
            get
            {

                // When no list was set and links exist, the list is built on each read and is
                // never stored in the field.
                if (_drivingEventRouteSectionLinks == null && FirstLink != null)
                {
                    // Example with links L1..L10, FirstLink L6 and LastLink L8: the first loop
                    // collects L6, L5, L4, L3, L2, which are reversed to L2..L6. The middle loop
                    // adds L7. The last loop adds L8, L9, L10 and stops at the chain's end, so the
                    // result is L2..L10.
                    int trailing = NumTrailingLinks;

                    DirectionLink tmp = this.FirstLink;
                    List<RouteSectionLink> resLinks = new List<RouteSectionLink>();
                    while (tmp != null && trailing-- > 0)
                    {
                        resLinks.Add(new RouteSectionLink(tmp.LinkId, tmp.m_From.LocationIndex));
                        tmp = tmp.Prev;
                    }
                    // Reversing puts the leading links in route order, ending with FirstLink.
                    resLinks.Reverse();  // last link goes first...
                    // This loop starts after FirstLink, which is already in the list, and stops
                    // before LastLink, which the next loop adds.
                    tmp = this.FirstLink != this.LastLink ? this.FirstLink.Next : null;
                    while (tmp != null && tmp != this.LastLink)
                    {
                        resLinks.Add(new RouteSectionLink(tmp.LinkId, tmp.m_From.LocationIndex));
                        tmp = tmp.Next;
                    }
                    trailing = 0;
                    tmp = this.LastLink;
                    while (tmp != null && trailing < NumTrailingLinks)
                    {
                        resLinks.Add(new RouteSectionLink(tmp.LinkId, tmp.m_From.LocationIndex));
                        tmp = tmp.Next;
                        trailing++;
                    }
                    return resLinks.ToArray();
                }
                return _drivingEventRouteSectionLinks;

            }
            set
            {
                _drivingEventRouteSectionLinks = value;
            }
        }

        #region Methods - Public

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.Labelling; }
        }

        /// <summary>
        /// Above zoom 20 this draws only a circle and a boxed text label at the first point.
        /// Otherwise it draws the covered links as a smoothed Bezier curve with an arrow head at
        /// its end.
        /// </summary>
        public virtual void Render(Graphics graphics, RenderContext rc)
        {
            ExtractPoints();
            IMap map = rc.Map;
            int x = 0, y = 0;

            if (map.Zoom > 20) // cluster
            {
                float bubble = 7;
                map.LatLontoXY(out x, out y, renderPoints[0][0]);
                graphics.DrawEllipse(pen, (int)(x - bubble), (int)(y - bubble), (int)bubble * 2, (int)bubble * 2);
                SizeF size = graphics.MeasureString(GetTextDirections(), font);
                graphics.FillRectangle(Brushes.White, (int)(x + bubble + 1), (int)(y + bubble), (int)size.Width, (int)size.Height);
                graphics.DrawRectangle(Pens.Black, (int)(x + bubble), (int)(y + bubble - 1), (int)size.Width + 2, (int)size.Height + 1);
                graphics.DrawString(GetTextDirections(), font, new SolidBrush(Color.Black), x + bubble, y + bubble);
                return;
            }

            // rp collects Bezier points. The first three map points go in as they are. Each later
            // point adds the midpoint from the previous entry, the point itself twice, and the
            // midpoint toward the following point; the next two points then go in raw. When prepad
            // is 2 at the start of a link, index 0 is skipped, and the look-ahead into the next
            // link uses index 1.
            ArrayList rp = new ArrayList();

            fatpen.EndCap = LineCap.Round;
            fatpen.StartCap = LineCap.Round;

            int prepad = 3;
            if (renderPoints == null)
                return;
            // lastPadding counts what the final link added, 1 per raw point and 4 per smoothed
            // group, and decides below which end loses surplus points.
            int lastPadding = 0;
            for (int i = 0; i < renderPoints.Length; i++)
            {
                for (int j = prepad == 2 ? 1 : 0; j < renderPoints[i].Length; j++)
                {
                    if (prepad > 0)
                    {
                        if (i == renderPoints.Length - 1) lastPadding++;
                        map.LatLontoXY(out x, out y, renderPoints[i][j]);
                        rp.Add(new Point(x, y));
                        prepad--;
                    }
                    else
                    {
                        map.LatLontoXY(out x, out y, renderPoints[i][j]);
                        rp.Add(new Point((x + ((Point)rp[rp.Count - 1]).X) / 2, (y + ((Point)rp[rp.Count - 1]).Y) / 2));
                        rp.Add(new Point(x, y));
                        rp.Add(new Point(x, y));
                        // At the very last point neither branch runs, so x and y still hold that
                        // point and the trailing midpoint equals it.
                        if (j < renderPoints[i].Length - 1)
                            map.LatLontoXY(out x, out y, renderPoints[i][j + 1]);
                        else if (i < renderPoints.Length - 1)
                            map.LatLontoXY(out x, out y, renderPoints[i + 1][1]);
                        rp.Add(new Point((x + ((Point)rp[rp.Count - 1]).X) / 2, (y + ((Point)rp[rp.Count - 1]).Y) / 2));
						if (i == renderPoints.Length - 1) lastPadding += 4;
                        prepad = 2;
                    }
                }
            }

            Point[] rps;

            // DrawBeziers needs 3n+1 points, so a surplus of one or two is cut. It is cut from the
            // end when the final link ended with a smoothed group (lastPadding above 3), and
            // otherwise from the start. Example: with 9 points, 7 are kept, copied from index 0, 1
            // or 2 as lastPadding is above 3, equal to 3, or lower.
            if (rp.Count % 3 == 1)
            {
                rps = new Point[rp.Count];
                rp.CopyTo(rps);
            }
            else if (rp.Count % 3 == 2) //remove one point
            {
                rps = new Point[rp.Count - 1];
                if (lastPadding > 3) rp.CopyTo(0, rps, 0, rp.Count - 1);
                else rp.CopyTo(1, rps, 0, rp.Count - 1);
            }
            else // remove 2 points
            {
                rps = new Point[rp.Count - 2];
                if (lastPadding > 3) rp.CopyTo(0, rps, 0, rp.Count - 2);
                else if (lastPadding > 2) rp.CopyTo(1, rps, 0, rp.Count - 2);
                else rp.CopyTo(2, rps, 0, rp.Count - 2);
            }
            GraphicsState gs = graphics.Save();
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawBeziers(fatpen, rps);

            //Now draw the arrow end if there are atleast two points

            if (rps.Length >= 2)
            {
                // The origin moves to the curve's end, so the arrow head is built around (0,0).
                int tx = x = rps[rps.Length - 1].X;
                int ty = y = rps[rps.Length - 1].Y;
                graphics.TranslateTransform(x, y);
                int stepsBack = 2;
                // Steps back past points equal to the end point to find a direction. If every
                // point is equal, no head is drawn.
                do
                {
                    tx = x = rps[rps.Length - stepsBack].X - rps[rps.Length - 1].X;
                    ty = y = rps[rps.Length - stepsBack].Y - rps[rps.Length - 1].Y;
                    stepsBack++;
                } while (tx == 0 && ty == 0 && stepsBack <= rps.Length);

                if (tx != 0 || ty != 0)
                {
                    // The direction is scaled to length 30, then rotated by plus and minus 30
                    // degrees for the head's arms and by plus and minus 90 degrees for its base.
                    double dist = Math.Sqrt(tx * tx + ty * ty);
                    x = (int)(tx * 30 / dist);
                    y = (int)(ty * 30 / dist);
                    //We've got our vector from the last point now find other points
                    double angle = 30 * (Math.PI / 180);
                    double verticalAngle = 90 * (Math.PI / 180);
                    int strX = (int)(x * Math.Cos(angle) - y * Math.Sin(angle));
                    int strY = (int)(y * Math.Cos(angle) + x * Math.Sin(angle));
                    int neStrX = (int)(x * Math.Cos(-angle) - y * Math.Sin(-angle));
                    int neStrY = (int)(y * Math.Cos(-angle) + x * Math.Sin(-angle));
                    int vertStrX = (int)(x * Math.Cos(verticalAngle) - y * Math.Sin(verticalAngle));
                    int vertStrY = (int)(y * Math.Cos(verticalAngle) + x * Math.Sin(verticalAngle));
                    int neVertStrX = (int)(x * Math.Cos(-verticalAngle) - y * Math.Sin(-verticalAngle));
                    int neVertStrY = (int)(y * Math.Cos(-verticalAngle) + x * Math.Sin(-verticalAngle));

                    // Example: with the previous point 30 below the end, (x,y) is (0,30). The arms
                    // are (15,25) and (-15,25), and the base points are (30,0) and (-30,0). This
                    // gives the points (15,25), (15,12), (7,0), (0,0), (-7,0), (-15,12), (-15,25):
                    // two cubic segments that form a head pointing away from the incoming line.
                    rps = new Point[7];
                    rps[0] = new Point(neStrX, neStrY);
                    rps[1] = new Point((neVertStrX / 2 + neStrX) / 2, (neVertStrY / 2 + neStrY) / 2);
                    rps[2] = new Point(neVertStrX / 4, neVertStrY / 4);       //broke down the external bezier curve into two sections and found the mid point
                    rps[3] = new Point(0, 0);
                    rps[4] = new Point(vertStrX / 4, vertStrY / 4);
                    rps[5] = new Point((vertStrX / 2 + strX) / 2, (vertStrY / 2 + strY) / 2);
                    rps[6] = new Point(strX, strY);

                    graphics.DrawBeziers(thinPen, rps);
                }
                graphics.Restore(gs);
            }

        }

        [Serialize]
        internal Directions directions
        {
            get
            {
                if (weakDirsRef == null || !weakDirsRef.IsAlive)
                    return null;
                return weakDirsRef.Target as Directions;
            }
            set
            {
                weakDirsRef = new WeakReference(value);
            }
        }

        #region units/internationalization

        Zennetia.SyraLor.Navigation.UnitSystem _units;
        internal UnitSystem Units
        {
            // Refreshed from a live Directions on each read. After Directions is collected, the
            // last value seen, or the constructor's Settings value, is returned.
            get
            {
                Directions dir = directions;
                if (dir != null)
                    _units = dir.UnitsEffectiveValue;
                return _units;
            }
        }

        MessagesBundle _messagesBundle;
        internal MessagesBundle MessagesBundle
        {
            // Uses the same fallback as Units; a null bundle makes GetTextDirections prefer the
            // stored English text.
            get
            {
                Directions dir = directions;
                if (dir != null)
                    _messagesBundle = dir.MessagesBundleEffectiveValue;
                return _messagesBundle;
            }
        }
        #endregion
        /// <summary>
        /// The note takes this event's distance; a name-change note also updates last_street so
        /// that later text uses the new street.
        /// </summary>
        /// <summary>This event as a <typeparamref name="T"/>, or null when it is another kind.</summary>
        internal T As<T>() where T : DrivingEvent
        {
            return this as T;
        }

        /// <summary>
        /// The list is created on first use, and CreateNote runs on the note before the note joins
        /// the list.
        /// </summary>
        internal void AddNote(DrivingNoteEvent note)
        {
            if (notes == null)
                notes = new ArrayList();

            note.CreateNote();
            notes.Add(note);
            note.distance = distance;
            if (note is NameChangeNoteEvent) last_street = note.TargetStreet;

        }

        /// <summary>
        /// Returns the live list rather than a copy, creating an empty one first, so callers never
        /// get null and their changes show up in this event.
        /// </summary>
        public ArrayList GetNotes()
        {
            if (notes == null)
                notes = new ArrayList();

            return notes;
        }

        public string GetDistanceString()
        {
            return GetDistanceString(distance);
        }

        public string GetDistanceString(double dist)
        {
            return string.Empty;
        }

        public string TargetStreet
        {
            get
            {
                return _t_street;
            }
            set
            {
                // Setting the target street also resets last_street, which AddNote may later move
                // to a name-change note's street.
                _t_street = value;
                last_street = value;
            }
        }

        DrivingEvent _next
        {
            get
            {
                if (_weak_nextRef == null || !_weak_nextRef.IsAlive) return null;
                return (DrivingEvent)_weak_nextRef.Target;
            }
            set
            {
                _weak_nextRef = new WeakReference(value);
            }
        }

        public virtual DrivingEvent prev
        {
            get
            {
                if (null == _weakPrevRef || !_weakPrevRef.IsAlive)
                    return null;
                else
                    return (DrivingEvent)_weakPrevRef.Target;
            }
            set
            {
                _weakPrevRef = new WeakReference(value);
            }
        }

        public virtual DrivingEvent next
        {
            get
            {
                return _next;
            }
            // Setting next also sets value.prev to this event, while setting prev does not touch
            // next, so links should be made through next.
            set
            {
                _next = value;
                value.prev = this;
            }
        }

        /// <summary>
        /// Serialized under the name _englishDirections. Writing emits the current text from
        /// GetTextDirections, and reading stores that text for use when no message bundle is
        /// available.
        /// </summary>
        [Serialize(SerializeAs = "_englishDirections")]
        protected string TextDirections
        {
            get
            {
                return GetTextDirections();
            }
            set
            {
                _englishDirections = value;
            }
        }

        public string GetTextDirections()
        {
            // Without a message bundle, stored text is preferred and m_Direction is used only when
            // none was stored. With a bundle, the text always comes from m_Direction.
            if (MessagesBundle == null) return _englishDirections ?? m_Direction.GetTextDirections();
            return m_Direction.GetTextDirections();
        }

        public virtual LatLon[] Points
        {
            get
            {
                PopulatePointsCache();
                // A copy is returned, so callers cannot alter the cached array.
                return (LatLon[])points_cache.Clone();
            }
        }

        /// <summary>
        /// Builds the cache once by flattening renderPoints and dropping any point equal to the one
        /// before it, so shared join points appear once. For example, links [A,B] and [B,C] give A,
        /// B, C. When renderPoints is null, the cache holds only location.
        /// </summary>
        private void PopulatePointsCache()
        {
            if (points_cache == null)
            {
                ExtractPoints();
                int npoints = 0;
                LatLon[] result;
                if (renderPoints == null)
                {
                    points_cache = new LatLon[] { location };
                    return;
                }

                for (int i = 0; i < renderPoints.Length; i++)
                    npoints += renderPoints[i].Length;
                result = points_cache = new LatLon[npoints];

                npoints = 0;
                // Remove adjacent duplicate values from final array
                for (int i = 0; i < renderPoints.Length; i++)
                {
                    for (int j = 0; j < renderPoints[i].Length; j++)
                    {
                        bool ok = true;
                        LatLon point = renderPoints[i][j];
                        if (npoints > 0 && point._x == result[npoints - 1]._x && point._y == result[npoints - 1]._y)
                            ok = false;
                        if (ok)
                            result[npoints++] = point;
                    }
                }
                // The array is trimmed only when duplicates were dropped.
                if (npoints != result.Length)
                {
                    points_cache = new LatLon[npoints];
                    Array.Copy(result, 0, points_cache, 0, npoints);
                }
            }
        }

        /// <summary>
        /// Below zoom 20, or when forced, this fits a box spanning the first and last render
        /// points, widened by its own width. Otherwise it only recenters on the first point when
        /// that point is out of view.
        /// </summary>
        public virtual void ZoomTo(IMap aMap, bool force)
        {
            ExtractPoints();
            if (aMap.Zoom < 20 || force)
            {
                if (renderPoints != null)
                {
                    BoundingBox bb = new BoundingBox(new LatLon[] { renderPoints[0][0], renderPoints[renderPoints.Length - 1][renderPoints[renderPoints.Length - 1].Length - 1] });
                    bb.Inflate(bb.P2.x - bb.P1.x);
                    aMap.ZoomToBoundingBox(bb, 10);
                }
            }
            else
            {
                if (!aMap.Contains((renderPoints[0][0])))
                    aMap.Center = renderPoints[0][0];
            }
        }

        #endregion

        protected LatLon[][] _renderPoints;
        [Serialize]
        protected LatLon[][] renderPoints
        {
            get
            {
                ExtractPoints();
                return _renderPoints;
            }
            set { _renderPoints = value; }
        }

        [Serialize]
        public double Time;
        [Serialize]
        [OptionalMember]
        internal double Duration;
        [Serialize]
        string _t_street;
        [Serialize]
        public string last_street;
        [Serialize]
        internal Direction m_Direction;
        protected string _englishDirections;
        /// <summary>
        /// The intersection and both links are serialized only in navigation mode, and the
        /// properties above fall back to their stored fields when these are missing.
        /// </summary>
        [Serialize(OnlyIf = GeoStreamMode.Navigation)]
        internal IntersectionDescription inter;
        [Serialize(OnlyIf = GeoStreamMode.Navigation)]
        public DirectionLink FirstLink;
        [Serialize(OnlyIf = GeoStreamMode.Navigation)]
        public DirectionLink LastLink;
        /// <summary>
        /// Filled by PopulatePointsCache and also serialized, so a deserialized event keeps its
        /// points even without links.
        /// </summary>
        [Serialize]
        LatLon[] points_cache;

        #region Methods - Protected

        /// <summary>
        /// The location and both links come from intr. Units and messages come from directions when
        /// it is given and from Settings otherwise, and the event is passed to
        /// directions.AddEventStrongRef.
        /// </summary>
        internal DrivingEvent(IntersectionDescription intr, Directions directions)
        {
            inter = intr;
            location = intr.loc;
            this.directionPointIndex = inter != null && inter.IntersectionAppearance != null ? inter.LocationIndex : -1;
            weakDirsRef = new WeakReference(directions);
            if (directions != null)
            {
                _units = directions.UnitsEffectiveValue;
                _messagesBundle = directions.MessagesBundleEffectiveValue;
                directions.AddEventStrongRef(this);
            }
            else
            {
                _units = Settings.Units;
                _messagesBundle = Settings.MessagesBundle;
            }
            this.FirstLink = intr.inbound;
            this.LastLink = intr.outbound;
        }

        protected virtual void ExtractPoints()
        {
            // Runs once. It copies each link's point array from FirstLink through LastLink
            // inclusive, or to the chain's end when LastLink is null, so later changes to link
            // arrays do not reach the event. With no FirstLink the result is an empty array, not
            // null.
            if (_renderPoints != null) return;
            ArrayList list = new ArrayList();
            for (DirectionLink Link = FirstLink; Link != null && (LastLink == null || Link != LastLink.Next); Link = Link.Next)
            {
                LatLon[] temp = new LatLon[Link.points.Length];
                Link.points.CopyTo(temp, 0);
                list.Add(temp);
            }
            renderPoints = new LatLon[list.Count][];
            list.CopyTo(renderPoints);
        }

        protected DrivingEvent()
            : base()
        {
        }

        #endregion

        #region Properties - Internal

        internal DistanceValue Distance
        {
            get
            {
                // Pairs the raw distance with the current Units.
                return new DistanceValue(this.distance, Units);
            }
        }
        #endregion
    }

}
