/*
 * Serves as the base for notes attached to a driving event. Each note draws as a circle with its
 * text beside the point Loc, and it zooms and reports points from that single spot instead of from
 * links. Subclasses supply their note type and build their Note through CreateNote, which AddNote
 * calls before storing the note.
 */
namespace Zennetia.SyraLor.Routing
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Internal;
    using System.Drawing;




    [JSONSerializeVersionSpecific(VersionLessThan = "3.5", RemoveSuffix = "Event")]
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Serialization used only")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Serialization used only")]
    [Unobfuscated]
    [JSONSerializable]
    abstract class DrivingNoteEvent : DrivingEvent
    {
        abstract internal NoteType GetNoteType();
        #region Methods - Public

        public override void Render(Graphics graphics, RenderContext rc)
        {
            // Notes draw only in the labelling pass, while the base event's Render does not check
            // the mode.
            if (rc.Mode != RenderMode.Labelling)
                return;
            IMap map = rc.Map;
            int x, y;
            float bubble = 7;
            map.LatLontoXY(out x, out y, this.Loc);
            graphics.DrawEllipse(pen, (int)(x - bubble), (int)(y - bubble), (int)(bubble * 2), (int)(bubble * 2));
            SizeF size = graphics.MeasureString(GetTextDirections(), font);
            graphics.FillRectangle(Brushes.White, (int)(x + bubble + 1), (int)(y + bubble), (int)size.Width, (int)size.Height);
            graphics.DrawRectangle(Pens.Black, (int)(x + bubble), (int)(y + bubble - 1), (int)size.Width + 2, (int)size.Height + 1);
            graphics.DrawString(GetTextDirections(), font, new SolidBrush(Color.Black), x + bubble, y + bubble);
        }

        public abstract Note CreateNote();

        #endregion

        #region Methods - Internal
        [Serialize]
        double noteDistance;

        /// <summary>
        /// This value is kept apart from the inherited distance, which AddNote overwrites with the
        /// parent event's distance.
        /// </summary>
        public double NoteDistance
        {
            get { return noteDistance; }
            set { noteDistance = value; }
        }

        public string GetNoteDistanceString()
        {
            return GetDistanceString(NoteDistance);
        }

        #endregion

        #region Fields

        [Serialize]
        protected LatLon Loc;

        #endregion

        public DrivingNoteEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {

        }

        protected DrivingNoteEvent()
            : base()
        {
        }

        public override void ZoomTo(IMap aMap, bool force)
        {
            // A forced zoom fits a box around Loc inflated by 0.002; otherwise the map is only
            // recentered when Loc is out of view.
            if (force)
            {
                BoundingBox bb = new BoundingBox(new LatLon[] { this.Loc, this.Loc });
                bb.Inflate(0.002);
                aMap.ZoomToBoundingBox(bb, 10);
            }
            else
            {
                if (!aMap.Contains((this.Loc)))
                    aMap.Center = this.Loc;
            }
        }

        public override LatLon[] Points
        {
            get
            {
                // Returns a new one-element array built from Loc instead of the link-based points
                // cache.
                return new LatLon[] { new LatLon(this.Loc) };
            }
        }

    }
}
