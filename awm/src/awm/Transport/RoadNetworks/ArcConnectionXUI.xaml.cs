/*
 * A window that sets the turn rule for one pair of arcs, from the incoming arc to the outgoing
 * one. On construction it reads the existing connection attribute and paints the matching button
 * light green. A button click or a hotkey then replaces that connection with a new attribute and
 * calls DoClose. A forbidden turn is stored as cost int.MaxValue and an allowed turn as cost 0, so
 * the same turn type maps to two different buttons. Key presses reach HandleHotKey through the
 * KeyUp handler wired in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Controllers;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaction logic for ArcConnectionXUI.xaml
    /// </summary>
    public partial class ArcConnectionXUI : Window, IHotKeyHandler
    {
        /// <summary>
        /// The connection attribute lives on the incoming arc and is looked up by the outgoing arc.
        /// </summary>
        private Arc incoming;
        private Arc outgoing;

        public ArcConnectionXUI(Arc incoming, Arc outgoing)
        {
            this.InitializeComponent();
            this.incoming = incoming;
            this.outgoing = outgoing;
            // Without this subscription the hotkeys in HandleHotKey would not fire while the
            // window has focus.
            this.KeyUp += ArcConnectionXUI_KeyUp;
            SetButtonStyle();
        }

        private void ArcConnectionXUI_KeyUp(object sender, KeyEventArgs e)
        {
            this.HandleHotKey(e.Key);
        }

        private void SetButtonStyle()
        {
            // At most one button is highlighted; if the arcs have no attribute yet, all buttons
            // keep their default background.
            ArcConnectionAttribute ac = incoming.GetConnectionAttributes(outgoing);
            if (ac != null)
            {
                switch (ac.TurnType)
                {
                    // Straight ahead has only an allowed button, so its cost is not checked here.
                    case TurnType.STRAIGHT_AHEAD:
                        buttonStraightAllowed.Background = Brushes.LightGreen;
                        break;
                    case TurnType.LEFT:
                        // Only a cost of exactly int.MaxValue counts as forbidden; any other cost,
                        // such as 0 or 5, lights the allowed button.
                        if (ac.Costs == int.MaxValue)
                        {
                            buttonLeftForbidden.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            buttonLeftAllowed.Background = Brushes.LightGreen;
                        }
                        break;
                    case TurnType.RIGHT:
                        if (ac.Costs == int.MaxValue)
                        {
                            buttonRightForbidden.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            buttonRightAllowed.Background = Brushes.LightGreen;
                        }
                        break;
                    case TurnType.UTURN:
                        if (ac.Costs == int.MaxValue)
                        {
                            buttonUTurnForbidden.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            buttonUTurnAllowed.Background = Brushes.LightGreen;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Nothing happens and the window stays open if either arc is null. On an exception the
        /// error dialog is shown and the window also stays open.
        /// </summary>
        private void SetTurnType(TurnType type, int costs = 0)
        {
            try
            {
                if (incoming != null && outgoing != null)
                {
                    // Removing first means a rule that already exists is replaced, so no second
                    // attribute for the same pair is left behind.
                    incoming.RemoveConnection(outgoing);
                    incoming.AddConnection(outgoing, new ArcConnectionAttribute() { Costs = costs, TurnType = type }, true);
                    // This is reached only after both calls succeed.
                    this.DoClose();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen des Abbiegetyps", ex);
            }
        }

        private void buttonUturnForbidden_Click(object sender, RoutedEventArgs e)
        {
            this.SetTurnType(TurnType.UTURN, int.MaxValue);
        }

        private void buttonUturnAllowed_Click(object sender, RoutedEventArgs e)
        {
            this.SetTurnType(TurnType.UTURN, 0);
        }

        private void buttonStraightAllowed_Click(object sender, RoutedEventArgs e)
        {
            this.SetTurnType(TurnType.STRAIGHT_AHEAD, 0);
        }

        private void buttonRightForbidden_Click(object sender, RoutedEventArgs e)
        {
            this.SetTurnType(TurnType.RIGHT, int.MaxValue);
        }

        private void buttonRightAllowed_Click(object sender, RoutedEventArgs e)
        {
            this.SetTurnType(TurnType.RIGHT, 0);
        }

        private void buttonLeftForbidden_Click(object sender, RoutedEventArgs e)
        {
            this.SetTurnType(TurnType.LEFT, int.MaxValue);
        }

        private void buttonLeftAllowed_Click(object sender, RoutedEventArgs e)
        {
            this.SetTurnType(TurnType.LEFT, 0);
        }

        public void HandleHotKey(Key key)
        {
            // Keys not listed here are ignored. Q and A are left forbidden and left allowed, W is
            // straight ahead, S and X are U-turn allowed and forbidden, and D and E are right
            // allowed and forbidden.
            switch (key)
            {
                case Key.A:
                    this.SetTurnType(TurnType.LEFT, 0);
                    break;
                case Key.Q:
                    this.SetTurnType(TurnType.LEFT, int.MaxValue);
                    break;
                case Key.W:
                    this.SetTurnType(TurnType.STRAIGHT_AHEAD, 0);
                    break;
                case Key.S:
                   this.SetTurnType(TurnType.UTURN, 0);
                    break;
                case Key.X:
                    this.SetTurnType(TurnType.UTURN, int.MaxValue);
                    break;
                case Key.D:
                    this.SetTurnType(TurnType.RIGHT, 0);
                    break;
                case Key.E:
                    this.SetTurnType(TurnType.RIGHT, int.MaxValue);
                    break;
            }
        }
    }
}
