/*
 * Dialog window for editing one vehicle location through data binding. Setting Location binds the
 * form to that location, and the window stays disabled while it is null. Refresh geocodes the
 * address into a new position, and Save stores the location and closes the window.
 */
#region Namesppaces

using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Logging;

using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Gis;

using Zennetia.SyraLor;

using zalnetec.awm.Maps.Tools.Geographic.Locations;
using Zalnetec.Library;
using zalnetec.awm.Maps.Tools.Geographic.Locations;


using SF = System.Windows.Forms;
using SD = System.Drawing;

#endregion

namespace zalnetec.awm.Geographic
{
    /// <summary>
    /// Interaction logic for VehicleLocationXUI.xaml
    /// </summary>
    public partial class VehicleLocationXUI : Window
    {
        #region Attributes

        VehicleLocation location;

        #endregion

        #region Constructors

        /// <summary>
        /// Country names are loaded before any location is bound, so the combo box already has its
        /// choices.
        /// </summary>
        public VehicleLocationXUI() {
            InitializeComponent();
            cmbCountry.ItemsSource = CountryNames.GetAllNames();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting a location binds the form to it; null disables the whole window.
        /// </summary>
        public VehicleLocation Location {
            get { return location; }
            set {
                location = value;
                IsEnabled = (location != null);
                DataContext = location;
            }
        }

        #endregion

        /// <summary>
        /// Selecting all text on focus lets the user overwrite a field by typing.
        /// </summary>
        void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Geocodes the bound address. The position is replaced only when the result passes
        /// IsReallyValid; otherwise the old position is kept.
        /// </summary>
        void buttonRefresh_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                if (location != null) {
                    LatLon p = new ZalnetecGeoCodingService(100.0).GeoCode(location.Address);
                    if (p.IsReallyValid())
                        location.Position = p;
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Geokodieren", ex);
            }
        }

        /// <summary>
        /// The window closes only after a save that did not throw; on error it stays open with the
        /// edits still in place.
        /// </summary>
        void buttonSave_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                if (location != null) {
                    Impl.Instance.Resources.Save(location);
                    Close();
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Speichern des Fahrzeugstandortes", ex);
            }
        }
    }
}
