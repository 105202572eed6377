/*
 * Finds stretches of backward driving in the active trackings of a map layer, totals their length
 * and count, and draws them as highlighted lines on the map. The constructor subscribes to the
 * layer's activation changes. Each such change, and each change of the minimum length, maximum
 * length or turn switch, reruns UpdateValues, which rebuilds the stretch list and then calls
 * UpdateHighlight. Colour and thickness changes only redraw the existing stretches. Highlights are
 * registered with the window as owner and cleared when it closes.
 */
using zalnetec.awm.Visuals;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Visuals.ColorChooser;
using System.Linq;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Interaktionslogik für TrackingHighlightBackwardsXUI.xaml
    /// </summary>
    public partial class TrackingHighlightBackwardsXUI : Window
    {
        /// <summary>
        /// Sum in kilometres of all collected stretches, reset to zero on every rebuild; TotalCount
        /// is the number of stretches.
        /// </summary>
        public double TotalLength { get; set; }
        public int TotalCount { get; set; }

        /// <summary>
        /// Each inner list is one stretch, in tracking order. The list is rebuilt from scratch by
        /// UpdateValues and only read by UpdateHighlight.
        /// </summary>
        private readonly List<List<TrackingWaypoint>> backwardsSequences = new List<List<TrackingWaypoint>>();
        private readonly LayerBase<Tracking> layer;

        public TrackingHighlightBackwardsXUI(IMapHost map, LayerBase<Tracking> trackingLayer)
        {
            InitializeComponent();
            DataContext = this;
            layer = trackingLayer;
            layer.ItemsIsActiveChanged += Layer_ItemsIsActiveChanged;
            // Assigned to the field, not the property, so the greater-than-zero check and the
            // redraw are skipped here; the field's default of 10 is overwritten because field
            // initializers run before the constructor body.
            lineThickness = Configuration.PrisatraLibraryConfiguration.Instance.Trackings.LineThicknessHighlightBackwardsPreferred;
            UpdateValues();
        }

        private void Layer_ItemsIsActiveChanged(System.Collections.Generic.IEnumerable<LayerObject> objects)
        {
            UpdateValues();
        }

        private void UpdateValues()
        {
            backwardsSequences.Clear();
            TotalLength = 0;
            TotalCount = 0;

            // Only trackings whose IsActive flag is set are scanned; the counters for all of them
            // accumulate over the loop.
            foreach (var activeTracking in layer.All(true).Where(x => x.IsActive))
            {
                List <TrackingWaypoint> currentList = new List<TrackingWaypoint>();
                double currentDistance = 0;
                double lastHeading = 0;
                // Points before the first RÜCKWÄRTS point are ignored, because only that type
                // starts a list and the else branch needs a non-empty one.
                foreach (var waypoint in activeTracking)
                {
                    // Neuen Abschnitt starten
                    if (waypoint.Type == PointBaseType.RÜCKWÄRTS)
                    {
                        // Vorigen auswerten
                        if (currentList.Count > 0 && currentDistance >= MinSequenceLength && currentDistance <= MaxSequenceLength)
                        {
                            // The new RÜCKWÄRTS point closes the previous stretch and also opens
                            // the next one, so adjacent stretches share this point. The previous
                            // stretch is kept only if its distance lies between MinSequenceLength
                            // and MaxSequenceLength.
                            currentList.Add(waypoint);
                            backwardsSequences.Add(currentList);
                            TotalLength += currentList.Distance(Zennetia.SyraLor.DistanceUnit.KILOMETERS, false);
                        }

                        currentList = new List<TrackingWaypoint>();
                        currentDistance = 0;
                        lastHeading = 0;
                        currentList.Add(waypoint);
                    }
                    // Prüfen, ob eine Strecke unterbrochen wird, und wenn ja, als neue Strecke weiterführen
                    else if( currentList.Count > 0)
                    {
                        // Ist eine Kurveneinstufung überschritten?
                        double addDist = currentList.Last().Position.DistanceTo(waypoint.Position, Zennetia.SyraLor.DistanceUnit.METERS);
                        // lastHeading is 0 at the start of each stretch; the Count > 1 check below
                        // keeps that placeholder from counting as a turn on the first step.
                        double heading = Zennetia.SyraLor.MathUtil.GetHeading(currentList.Last().Position, waypoint.Position);
                        var turn = GeographicHelper.GetTurnType(lastHeading, heading, 100);
                        // The stretch is cut when the next step would reach the maximum, or when
                        // DetectTurns is on, a turn is detected and the minimum is already
                        // reached. For example, with a maximum of 500, a current distance of 480
                        // and a step of 30, the total is 510 and the stretch is cut. A stretch cut
                        // this way is kept without the minimum check.
                        if ((currentDistance + addDist >= MaxSequenceLength) || ( DetectTurns && currentList.Count > 1 && turn != TurnType.STRAIGHT_AHEAD && currentDistance >= MinSequenceLength))
                        {
                            // The point that caused the cut is not added; it starts the new
                            // stretch, which goes on from there.
                            backwardsSequences.Add(currentList);
                            TotalLength += currentList.Distance(Zennetia.SyraLor.DistanceUnit.KILOMETERS, false);
                            currentList = new List<TrackingWaypoint> { waypoint };
                            currentDistance = 0;
                            lastHeading = 0;
                        }
                        else
                        {
                            currentList.Add(waypoint);
                            currentDistance += addDist;
                            // A NaN heading is not stored, so the last valid heading stays the
                            // reference for the next turn check.
                            if (!double.IsNaN(heading))
                                lastHeading = heading;
                        }
                    }
                }

                // Letzten auswerten
                if (currentList.Count > 0 && currentDistance >= MinSequenceLength && currentDistance <= MaxSequenceLength)
                {
                    backwardsSequences.Add(currentList);
                    TotalLength += currentList.Distance(Zennetia.SyraLor.DistanceUnit.KILOMETERS, false);
                }
            }
            TotalCount = backwardsSequences.Count;
            // The text fields are written only after all trackings have been processed, so they
            // show the totals for the whole layer.
            txtTotalLength.Text = TotalLength.ToGermanString(2);
            txtTotalCount.Text = TotalCount.ToString();

            UpdateHighlight();
        }

        private void UpdateHighlight()
        {
            // Clearing first by owner keeps repeated calls from stacking highlights on the map.
            Impl.Instance.RenderingService.ClearHighlightedLines(this);
            foreach (var sequence in backwardsSequences)
            {
                // Each stretch becomes its own copied Tracking and is passed alone in a
                // one-element array, one rendering call per stretch.
                var wpCopy = Tracking.CreateWaypointCopy(sequence);
                Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this, new Tracking[] { wpCopy }, LineColor, LineThickness, false);
            }
        }

        /// <summary>
        /// Gets or sets the Line color.
        /// </summary>
        public System.Drawing.Color LineColor
        {
            get { return lineColor; }

            set
            {
                lineColor = value;
                // Converts the System.Drawing colour, alpha included, into a WPF brush for the
                // preview label before redrawing.
                lblLineColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(value.A, value.R, value.G, value.B));
                UpdateHighlight();
            }
        }

        /// <summary>
        /// Gets or sets the Line thickness.
        /// </summary>
        public int LineThickness
        {
            get { return lineThickness; }

            set
            {
                // Zero or negative thickness is rejected before the field changes, so no redraw
                // happens.
                if (value <= 0)
                    throw new Exception("Der Wert muss größer als 0 sein");
                lineThickness = value;
                UpdateHighlight();
            }
        }

        /// <summary>
        /// Gets or sets the minimum sequence length in meters.
        /// </summary>
        public double MinSequenceLength
        {
            get { return minSequenceLength; }

            set
            {
                // Accepts 10 to 500 metres and triggers a full rebuild; MaxSequenceLength accepts
                // 10 to 5000.
                if (value < 10 || value > 500)
                    throw new Zalnetec.Library.ValidationException("Der Wert liegt außerhalb des gültigen Bereichs 10-500");
                minSequenceLength = value;
                UpdateValues();
            }
        }

        /// <summary>
        /// Gets or sets the maximum sequence length in meters.
        /// </summary>
        public double MaxSequenceLength
        {
            get { return maxSequenceLength; }

            set
            {
                if (value < 10 || value > 5000)
                    throw new Zalnetec.Library.ValidationException("Der Wert liegt außerhalb des gültigen Bereichs 10-5000");
                maxSequenceLength = value;
                UpdateValues();
            }
        }

        public bool DetectTurns
        {
            get { return detectTurns; }

            set
            {
                detectTurns = value;
                UpdateValues();
            }
        }

        /// <summary>
        /// The default is yellow with alpha 150 out of 255, so the line under it stays partly
        /// visible.
        /// </summary>
        private System.Drawing.Color lineColor = System.Drawing.Color.FromArgb(150, System.Drawing.Color.Yellow);
        private int lineThickness = 10;
        private double minSequenceLength = 10;
        private double maxSequenceLength = 500;
        private bool detectTurns = true;

        private void labelLineColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ColorChooser colorChooser = new ColorChooser();
                colorChooser.Color = LineColor;
                // Only an OK result applies the colour, and it goes through the property so that
                // the preview label and the highlights refresh.
                if (WinFormsDialogHelper.ShowDialog(colorChooser, this) == System.Windows.Forms.DialogResult.OK)
                {
                    LineColor = colorChooser.Color;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anpassen der Darstellungsoption für die Rückwärtsfahrten", ex);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Highlights are registered with this window as owner, so closing the window
                // removes them from the map. The layer handler goes first, so a later switch does
                // not draw them again.
                layer.ItemsIsActiveChanged -= Layer_ItemsIsActiveChanged;
                Impl.Instance.RenderingService.ClearHighlightedLines(this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Schließen des Dialogs " + statusbar.HelpPage, ex);
            }
        }
    }
}
