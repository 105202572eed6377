/*
 * Editing window for one dump location. The Location setter binds the location as DataContext,
 * enables the window only when a location is present and lists its fraction entries. Buttons
 * geocode the address into a position, reverse-geocode the position into address fields, and add a
 * fraction entry chosen through DumpLocationAddFractionXUI, while a menu item deletes the selected
 * entry. Saving is left to subscribers of ButtonSaveClicked, and the window closes only when the
 * handler returns true. Each handler catches exceptions and shows them through ExceptionXUI.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using Zalnetec.Library;
using Microsoft.Windows.Controls;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geometry;
using System.Windows.Threading;
using zalnetec.awm.Waste;
using zalnetec.awm.Syralor;
using zalnetec.awm.Planning;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Geographic
{
    public partial class DumpLocationXUI : Window
    {
        private DumpLocation location = null;

        public DumpLocationXUI()
        {
            InitializeComponent();

            cmbCountry.ItemsSource = CountryNames.GetAllNames();
            // The amount combo box is filled with the DumpAmount descriptions rather than the enum
            // values.
            cmbFractionDumpAmount.ItemsSource = EnumExtensions.GetDescriptions(typeof(DumpAmount));
            cmbHasParkingLot.ItemsSource = EnumExtensions.GetValues<UnknownBoolean>();
            cmbIsSelfService.ItemsSource = EnumExtensions.GetValues<UnknownBoolean>();

            cmbType.ItemsSource = Impl.Instance.Resources.GetAll<DumpLocationType>(null);
        }

        public DumpLocation Location
        {
            get { return location; }
            set
            {
                location = value;
                // A null location disables the whole window, so its buttons cannot be used until a
                // location is assigned.
                this.IsEnabled = location != null;
                DataContext = location;
                // The list is cleared first so that a null location leaves it empty instead of
                // still showing the previous location's entries.
                listFractions.ItemsSource = null;

                if (location != null)
                {
                    listFractions.ItemsSource = location.Fractions;
                }
            }
        }

        public event BooleanEventHandler ButtonSaveClicked;
        private void OnButtonSaveClicked()
        {
            // With no subscriber, the null-conditional call yields null and ?? turns it into
            // false, so the window stays open; it also stays open when a handler returns false.
            if (!(ButtonSaveClicked?.Invoke() ?? false))
                return;

            Close();
        }
        /// <summary>
        /// Selecting all the text on focus means that typing replaces the whole value.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void buttonRefresh_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (location != null)
                {
                    // The position is overwritten only when the geocoded result passes
                    // IsReallyValid, so a failed lookup keeps the old position.
                    LatLon ll = new ZalnetecGeoCodingService(100d).GeoCode(location.Address);
                    if (ll.IsReallyValid())
                        location.Position = ll;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Geokodieren", ex);
            }
        }

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Without a location, the click does nothing and no subscriber is asked to save.
                if (location != null)
                    OnButtonSaveClicked();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Standortes", ex);
            }
        }

        private void buttonAddFractionEntry_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                List<zalnetec.awm.Waste.Fraction> allItems = Impl.Instance.Resources.GetAll<zalnetec.awm.Waste.Fraction>(null);

                // Each fraction that already has an entry is removed from the full list, so the
                // dialog offers only fractions that are still missing; Remove drops the first
                // element that compares equal.
                foreach (FractionOnDumpLocation fDump in location.Fractions)
                    allItems.Remove(fDump.Fraction);

                // An empty remainder means every fraction already has an entry, so a message is
                // shown instead of the dialog.
                if (allItems.Count > 0)
                {
                    DumpLocationAddFractionXUI dialog = new DumpLocationAddFractionXUI();
                    dialog.Fractions = allItems;

                    if (dialog.ShowDialog() == true)
                    {
                        zalnetec.awm.Waste.Fraction selectedItem = dialog.SelectedItem;

                        FractionOnDumpLocation fillItem = new FractionOnDumpLocation();
                        fillItem.Fraction = selectedItem;
                        // New entries start with the HOUSEHOLD accepted amount.
                        fillItem.AcceptedAmount = DumpAmount.HOUSEHOLD;

                        location.Fractions.Add(fillItem);
                        // Setting ItemsSource to null and back rebinds the list, so it shows the
                        // changed collection.
                        listFractions.ItemsSource = null;
                        listFractions.ItemsSource = location.Fractions;
                    }
                }
                else
                {
                    MessageBox.Show("Sie haben bereits für alle Fraktionen einen Eintrag hinzugefügt!", "Vorgang nicht möglich", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Standortes", ex);
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listFractions.SelectedItem != null)
                {
                    // The selected list item is cast to FractionOnDumpLocation and removed from
                    // the location's own collection, and the list is then rebound the same way as
                    // after an add.
                    location.Fractions.Remove((FractionOnDumpLocation)listFractions.SelectedItem);
                    listFractions.ItemsSource = null;
                    listFractions.ItemsSource = location.Fractions;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen eines Eintrags aus der Fraktionsliste", ex);
            }
        }

        private void buttonReverseGeocode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The current position is reverse-geocoded; a null result leaves the address
                // unchanged, and otherwise all five fields are overwritten, including with empty
                // values from the result.
                AddressInformation ai = new ZalnetecGeoCodingService(100d).ReverseGeoCode(Location.Position);
                if (ai != null)
                {
                    Location.Address.Street = ai.Street;
                    Location.Address.Housenumber = ai.Housenumber;
                    Location.Address.Zipcode = ai.Zipcode;
                    Location.Address.City = ai.City;
                    Location.Address.Country = ai.Country;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Reverse-Geokodieren", ex);
            }
        }
    }
}
