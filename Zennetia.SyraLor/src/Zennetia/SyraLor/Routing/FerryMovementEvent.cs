/*
 * Represents a ferry step of the directions. It records the intersection type and position, trims
 * the exit street name, and maps the type to an embark, disembark or change-ferry movement. It
 * draws only in the post-labelling pass, as a circle with text at Loc. It overrides ExtractPoints
 * to do nothing, so the inherited Points falls back to location unless render points were stored.
 * CreateMovement stores its FerryMovement in m_Direction, which the inherited GetTextDirections
 * reads.
 */
namespace Zennetia.SyraLor.Routing
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using Internal;

    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Serialization used only")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Serialization used only")]
    [Unobfuscated]
    [JSONSerializable]
    class FerryMovementEvent : MovementEvent
    {
        #region Fields

        [Serialize]
        IntersectionType interType;
        [Serialize]
        LatLon Loc;

        #endregion

        public FerryMovementEvent(IntersectionDescription i, Directions directions)
            : base(i, directions)
        {
            interType = i.Type;
            TargetStreet = i.ExitStreetName;
            // Drops a trailing four-character " Fry", so "Bay Fry" becomes "Bay". The value is set
            // through TargetStreet, so last_street follows it.
            if (TargetStreet != null && TargetStreet.EndsWith(" Fry"))
                TargetStreet = TargetStreet.Substring(0, TargetStreet.Length - 4);
            this.Loc = new LatLon(i.Lat, i.Lon);
        }


        protected FerryMovementEvent()
            : base()
        {
        }

        #region Methods - Public

        public override void Render(Graphics graphics, RenderContext rc)
        {
            if (rc.Mode != RenderMode.PostLabelling)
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

        #endregion

        #region Methods - Internal

        /// <summary>
        /// Reverse-geocodes Loc on every read; nothing is cached.
        /// </summary>
        internal String ChangeCity
        {
            get
            {
                Address address = GeoCoder.ReverseGeoCode(Loc);
                return address.City;
            }
        }

        internal override MovementType GetMovementType()
        {
            switch (interType)
            {
                case IntersectionType.int_EmbarkFerry: return MovementType.EmbarkFerry;
                case IntersectionType.int_DisembarkFerry: return MovementType.DisembarkFerry;
                case IntersectionType.int_ChangeFerry: return MovementType.ChangeFerry;
                // Any other intersection type maps to MovementType.None.
                default: return MovementType.None;
            }

        }

        #endregion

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

        /// <summary>
        /// Left empty, so link points are never copied and renderPoints stays null unless it was
        /// deserialized.
        /// </summary>
        protected override void ExtractPoints()
        {
        }

        public override Movement CreateMovement()
        {
            // GetTextDirections reads m_Direction unless stored text exists, so this assignment is
            // what gives the event its text.
            m_Direction = new FerryMovement(this, inter.Type);
            return (Movement)m_Direction;
        }

    }
}
