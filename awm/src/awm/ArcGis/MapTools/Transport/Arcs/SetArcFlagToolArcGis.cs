/*
 * Marks or unmarks the road arc nearest a click as preferred, backwards-preferred or disabled. The
 * three Change* properties form a mode switch, and CreateImplementation and DeleteImplementation
 * set or clear the flag of whichever mode is on. Preferred and backwards-preferred are kept on
 * only one direction of an arc pair: marking one arc unmarks its reverse, and marking an
 * already-marked arc offers to move the mark to the reverse. Disabled has no such pairing. In that
 * mode, Ctrl combined with Shift or Alt applies the change to the reverse as well, passed along
 * through the setReverse field.
 */
using System.Windows.Forms;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.RoadNetworks;
using System.Windows.Input;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Arcs
{
    /// <summary>
    /// Tool zum Setzen von Attributen zu einem Abschnitt
    /// </summary>
	public class SetArcFlagToolArcGis : LineObjectToolArcGis<Arc>
    {
        /// <summary>
        /// Backing fields of the mode switch. At most one is true, because each setter that turns
        /// its mode on clears the other two; turning a mode off can leave all three false.
        /// </summary>
        private bool changePreferred;
        private bool changeBackwardsPreferred;
        private bool changeDisabled;
        /// <summary>
        /// A per-click flag. It is set only by the Ctrl combinations in MapClick and is read when
        /// SetDisabled is called.
        /// </summary>
        private bool setReverse;

        /// <summary>
        /// Änderung der Eigenschaft "preferred"
        /// </summary>
        public bool ChangePreferred
        {
            get => changePreferred;
            set
            {
                changePreferred = value;
                if (changePreferred)
                {
                    changeBackwardsPreferred = false;
                    changeDisabled = false;
                }
            }
        }

        /// <summary>
        /// Änderung der Eigenschaft "backwards preferred"
        /// </summary>
        public bool ChangeBackwardsPreferred
        {
            get => changeBackwardsPreferred;
            set
            {
                changeBackwardsPreferred = value;
                if (changeBackwardsPreferred)
                {
                    changePreferred = false;
                    changeDisabled = false;
                }
            }
        }

        /// <summary>
        /// Änderung der Eigenschaft "disabled"
        /// </summary>
        public bool ChangeDisabled
        {
            get => changeDisabled;
            set
            {
                changeDisabled = value;
                if (changeDisabled)
                {
                    changePreferred = false;
                    changeBackwardsPreferred = false;
                }
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="renderingService">RenderingSevice</param>
        /// <param name="clickRadius">Radius für das Erkennen eines Abschnitts in Metern</param>
        public SetArcFlagToolArcGis(EsriRenderingService renderingService, int clickRadius) :
            base("Streckenabschnitte bevorzugen", renderingService, clickRadius)
        {
            // Both setting and clearing flags depend on the "RoadNetworks.Change" permission.
            HasCreateUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change");
        }

        /// <summary>
        /// Karte wurde geklickt
        /// </summary>
        /// <param name="e"><see cref="GeoViewTappedEventArgs"/></param>
        public override void MapClick(GeoViewTappedEventArgs e)
        {
            // Reset on every click, so a previous Ctrl click cannot make a later plain click also
            // change the reverse arc.
            setReverse = false;

            // The base tool handles the click first; the Ctrl combinations below are then acted on
            // here, and only in disabled mode.
            base.MapClick(e);

            // For example, Ctrl+Shift in disabled mode calls Create with setReverse true, so both
            // directions of the pair end up disabled. In the preferred modes these combinations
            // trigger nothing here.
            if (e.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && IsCreateEnabled && ChangeDisabled)
            {
                setReverse = true;
                Create(e.Location);
            }
            // A separate if rather than else-if, but the modifiers cannot equal both combinations,
            // so at most one branch runs.
            if (e.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control) && IsDeleteEnabled && ChangeDisabled)
            {
                setReverse = true;
                Delete(e.Location);
            }
        }

        /// <summary>
        /// <see cref="ArcGisToolBase.Create"/>
        /// </summary>
        /// <param name="p"><see cref="MapPoint"/></param>
        protected override void CreateImplementation(MapPoint p)
        {
            // Takes the nearest candidate arc within ClickRadius metres; null means no arc lies in
            // range.
            var(nearest, _, _) = ArcGisHelper.GetNearestLine( p, Candidates, ClickRadius);

            if (nearest == null)
            {
                OnError($"Es wurde kein Abschnitt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // Modes are checked in a fixed order. With no mode on, a hit arc is left unchanged and
            // no message appears.
            if (ChangePreferred)
            {
                SetPreferred(nearest);
            }
            else if (ChangeBackwardsPreferred)
            {
                SetBackwardsPreferred(nearest);
            }
            else if (ChangeDisabled)
            {
                // setReverse is true only when this call came from the Ctrl+Shift branch of
                // MapClick.
                SetDisabled(nearest, true, setReverse);
            }
        }

        /// <summary>
        /// <see cref="ArcGisToolBase.Delete"/>
        /// </summary>
        /// <param name="p"><see cref="MapPoint"/></param>
        protected override void DeleteImplementation(MapPoint p)
        {
            var(nearest, _, _) = ArcGisHelper.GetNearestLine(p, Candidates, ClickRadius);

            if (nearest == null)
            {
                OnError($"Es wurde kein Abschnitt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            if (ChangePreferred)
            {
                SetNotPreferred(nearest);
            }
            else if (ChangeBackwardsPreferred)
            {
                SetNotBackwardsPreferred(nearest);
            }
            else if (ChangeDisabled)
            {
                SetDisabled(nearest, false, setReverse);
            }
        }

        /// <summary>
        /// If the arc is already preferred and has a reverse, a Yes/No dialog offers to move the
        /// mark across; answering No changes nothing and shows no message. Otherwise the arc is
        /// marked and its reverse unmarked, so the pair never carries the mark twice.
        /// </summary>
        private void SetPreferred(Arc arc)
        {
            if (arc.IsPreferred)
            {
                if (arc.Reverse != null)
                {
                    if (MessageBox.Show(
                            "Dieser Streckenabschnitt ist bereits als 'bevorzugt' markiert.\r\nWollen Sie stattdessen die Gegenfahrbahn als 'bevorzugt' markieren?",
                            "Streckenabschnitt als bevorzugt markieren", MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        arc.Reverse.IsPreferred = true;
                        arc.IsPreferred = false;
                        OnMessage("Gegenfahrbahn ist nun als 'bevorzugt' markiert");
                    }
                }
                else
                {
                    OnError("Streckenabschnitt ist bereits als 'bevorzugt' markiert");
                }
            }
            else
            {
                arc.IsPreferred = true;
                if (arc.Reverse != null)
                {
                    arc.Reverse.IsPreferred = false;
                }
                OnMessage("Streckenabschnitt ist nun als 'bevorzugt' markiert");
            }
        }

        /// <summary>
        /// Clears the arc's own mark or, if it has none, the reverse's mark, so an Alt click on
        /// either direction removes the pair's mark. If neither is marked, nothing happens and no
        /// message is shown.
        /// </summary>
        private void SetNotPreferred(Arc arc)
        {
            if (arc.IsPreferred)
            {
                arc.IsPreferred = false;
                OnMessage("Streckenabschnitt ist nicht mehr als 'bevorzugt' markiert");
            }
            else if (arc.Reverse != null && arc.Reverse.IsPreferred)
            {
                arc.Reverse.IsPreferred = false;
                OnMessage("Gegenfahrbahn ist nicht mehr als 'bevorzugt' markiert");
            }
        }

        /// <summary>
        /// Same rules as SetPreferred, applied to the backwards-preferred flag: on an
        /// already-marked arc, offers to move the mark to the reverse; otherwise marks the arc and
        /// unmarks its reverse.
        /// </summary>
        private void SetBackwardsPreferred(Arc arc)
        {
            if (arc.IsBackwardsPreferred)
            {
                if (arc.Reverse != null)
                {
                    if (MessageBox.Show(
                        "Dieser Streckenabschnitt ist bereits als 'rückwärts' markiert.\r\nWollen Sie stattdessen die Gegenfahrbahn als 'rückwärts' markieren?",
                        "Streckenabschnitt als rückwärts markieren", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        arc.Reverse.IsBackwardsPreferred = true;
                        arc.IsBackwardsPreferred = false;
                        OnMessage("Gegenfahrbahn ist nun als 'rückwärts' markiert");
                    }
                }
                else
                {
                    OnError("Streckenabschnitt ist bereits als 'rückwärts' markiert");
                }
            }
            else
            {
                arc.IsBackwardsPreferred = true;
                if (arc.Reverse != null)
                {
                    arc.Reverse.IsBackwardsPreferred = false;
                }
                OnMessage("Streckenabschnitt ist nun als 'rückwärts' markiert");
            }
        }

        /// <summary>
        /// Same fallback as SetNotPreferred: clears the arc's own backwards mark, otherwise the
        /// reverse's, and does nothing silently if neither is marked.
        /// </summary>
        private void SetNotBackwardsPreferred(Arc arc)
        {
            if (arc.IsBackwardsPreferred)
            {
                arc.IsBackwardsPreferred = false;
                OnMessage("Streckenabschnitt ist nicht mehr als 'rückwärts' markiert");
            }
            else if (arc.Reverse != null && arc.Reverse.IsBackwardsPreferred)
            {
                arc.Reverse.IsBackwardsPreferred = false;
                OnMessage("Gegenfahrbahn ist nicht mehr als 'rückwärts' markiert");
            }
        }

        /// <summary>
        /// Unlike the preferred flags, disabling is not exclusive within a pair: the reverse
        /// receives the same value, but only when requested and only if it exists. The message is
        /// the same either way.
        /// </summary>
        private void SetDisabled(Arc arc, bool isDisabled, bool reverse)
        {
            arc.IsDisabled = isDisabled;
            if (arc.Reverse != null && reverse)
            {
                arc.Reverse.IsDisabled = isDisabled;
            }
            OnMessage(isDisabled ? "Streckenabschnitt ist nun als 'gesperrt' markiert" : "Streckenabschnitt ist nicht mehr als 'gesperrt' markiert");
        }

        /// <summary>
        /// Gibt einen Hinweis für den User zurück
        /// </summary>
        /// <returns>Hint</returns>
        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;

            // Checked in the same order as the mode dispatch; with no mode on, the hint is empty.
            if (ChangePreferred)
            {
                return "Mit Shift + Klick Streckenabschnitt als 'bevorzugt' markieren und mit Alt + Klick Markierung löschen";
            }
            if (ChangeBackwardsPreferred)
            {
                return "Mit Shift + Klick Streckenabschnitt als 'rückwärts' markieren und mit Alt + Klick Markierung löschen";
            }
            if (ChangeDisabled)
            {
                return "Mit Shift + Klick Streckenabschnitt als 'gesperrt' markieren, mit Alt + Klick Markierung löschen und zusätzlich Strg für die Gegenfahrbahn";
            }
            return string.Empty;
        }
    }
}
