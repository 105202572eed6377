/*
 * A point tool that sets the PointBaseType of the nearest candidate. While collection-side setting
 * is enabled, Ctrl+Shift+click sets RECHTSSEITIG and Ctrl+click sets BEIDSEITIG; while waypoint
 * setting is enabled, Alt+click sets WEGPUNKT. It replaces the base MapClick, so the inherited
 * select, create, move, delete and draw actions are not reachable by clicking, though it still
 * uses the base Candidates pool, ClickRadius and hint display. Every change is gated by
 * HasCreateUac, which the constructor takes from the PointRoutes.Change permission.
 */
using System;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.ArcGis.MapTools.Transport
{
    /// <summary>
    /// Enables setting up <see cref="PointBaseType"/> of <see cref="PointBase"/>.
    /// </summary>
    public class SetPointBaseTypeToolArcGis : PointObjectToolArcGis<PointBase>
    {
        public bool IsSetWaypointEnabled { get; set; }

        public bool IsSetCollectionSideEnabled { get; set; }

        public SetPointBaseTypeToolArcGis(EsriRenderingService renderingService, int clickRadius) : base("Sammelstellenmarkierung setzen", renderingService, clickRadius)
        {
            HasCreateUac = Impl.Instance.IsUacAllowed("PointRoutes.Change");
        }

        /// <inheritdoc />
        public override void MapClick(zalnetec.awm.ArcGis.GeoViewTappedEventArgs e)
        {
            ShowHint();

            // Modifiers are matched exactly, so Ctrl+Shift and Ctrl alone lead to different types,
            // and Alt combined with another key does nothing.
            if (e.Modifiers == (System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift) && IsSetCollectionSideEnabled)
            {
                Change(e.Location, PointBaseType.RECHTSSEITIG);
            }
            else if (e.Modifiers == System.Windows.Input.ModifierKeys.Control && IsSetCollectionSideEnabled)
            {
                Change(e.Location, PointBaseType.BEIDSEITIG);
            }
            else if (e.Modifiers == System.Windows.Input.ModifierKeys.Alt && IsSetWaypointEnabled)
            {
                Change(e.Location, PointBaseType.WEGPUNKT);
            }
        }

        private void Change(MapPoint p, PointBaseType type)
        {
            if (!HasCreateUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Bearbeiten'.");
                return;
            }

            ChangeImplementation(p, type);
        }

        private void ChangeImplementation(MapPoint p, PointBaseType type)
        {
            var (obj, _, _) = ArcGisHelper.GetNearestPoint(p, Candidates, ClickRadius);

            if (obj == null)
            {
                OnError($"Es wurde kein Punkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // Confirmation is asked only when the type would change, the point already has a type
            // other than UNBEKANNT, and waypoint setting is enabled. Answering No keeps the old
            // type. With waypoint setting off, collection-side clicks overwrite without asking.
            if (obj.Type != type && IsSetWaypointEnabled && obj.Type != PointBaseType.UNBEKANNT)
            {
                if (System.Windows.Forms.MessageBox.Show("Sind Sie sicher, dass Sie den Typ '" + obj.Type.GetDescription() + "' mit '" + type.GetDescription() + "' überschreiben wollen?", "Typ überschreiben", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                    return;
            }
            
            // The type is written straight to the object; no event is raised and no highlight
            // changes.
            obj.Type = type;
        }

        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint))
                return startupHint;

            var hint = string.Empty;

            if (IsSetCollectionSideEnabled)
            {
                hint += (hint == string.Empty ? "Mit" : " und mit") + " Strg + Klick auf Beidseitig und mit Strg + Shift + Klick auf Rechtsseitig";
            }

            if (IsSetWaypointEnabled)
            {
                hint += (hint == string.Empty ? "Mit" : " und mit") + " Alt + Klick auf Wegpunkt";
            }

            if (!string.IsNullOrEmpty(hint))
            {
                // " setzen" is appended before the split, so it ends the last phrase. With both
                // modes on, the first " und" becomes a comma and the text ends "Rechtsseitig und
                // mit Alt + Klick auf Wegpunkt setzen"; with only collection side on, the single
                // "und" stays.
                hint += " setzen";
                int lastAndIndex = hint.LastIndexOf("und", StringComparison.Ordinal);

                if (lastAndIndex >= 0)
                {
                    hint = hint.Substring(0, lastAndIndex).Replace(" und", ",") + hint.Substring(lastAndIndex);
                }
            }

            return hint;
        }
    }
}
