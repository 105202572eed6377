/*
 * A window that rewrites the city and/or street of each arc's Address in a given set. The
 * constructor fills the original values from the selected address. It then proposes a replacement
 * street name by spelling "strasse" as "straße" and cutting off a bracketed suffix. If the
 * proposal differs from the original, street renaming is pre-checked. On the rename click, every
 * arc is compared with the original texts according to the checkboxes, the matching fields are
 * overwritten and the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Controllers;
using Microsoft.Win32;
using zalnetec.awm.Geographic.Addresses;
using System.Collections.Generic;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaction logic for RenameStreetsXUI.xaml
    /// </summary>
    public partial class RenameStreetsXUI : Window
    {

        /// <summary>
        /// Enumerated only when the rename button is used; the Address objects of these arcs are
        /// modified in place.
        /// </summary>
        IEnumerable<Arc> arcs;

        public RenameStreetsXUI(IEnumerable<Arc> arcs, AddressInformation selectedAddress)
        {
            this.InitializeComponent();
            this.arcs = arcs;
            txtCityOriginal.Text = selectedAddress.City;
            txtStreetOriginal.Text = selectedAddress.Street;
            // Example: "Hauptstrasse [B1]" becomes "Hauptstraße [B1]", and the cut below leaves
            // "Hauptstraße".
            string ersatz = selectedAddress.Street.Replace("strasse", "straße").Replace("Strasse", "Straße");
            if (ersatz.Contains("["))
            {
                // The length is the index of '[' minus one, so the character just before the
                // bracket, such as a space, is dropped as well.
                ersatz = ersatz.Substring(0, ersatz.IndexOf('[') - 1);
            }
            txtStreetReplacement.Text = ersatz.ToString();
            // The check box is ticked automatically only when the proposal actually changed the
            // name.
            if (selectedAddress.Street != ersatz)
            {
                cbRenameStreet.IsChecked = true;
            }
        }

        private void buttonRename_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string oldCity = txtCityOriginal.Text;
                string newCity = txtCityReplacement.Text;
                string oldStreet = txtStreetOriginal.Text;
                string newStreet = txtStreetReplacement.Text;
                foreach (Arc arc in arcs)
                {
                    bool changeCity = false;
                    bool changeStreet = false;
                    // With both boxes and the match option ticked, an arc changes only if city and
                    // street both match. Without the match option, each field is checked on its
                    // own. With a single box ticked, only that field is compared.
                    if (cbRenameCity.IsChecked == true)
                    {
                        if (cbRenameStreet.IsChecked == true)
                        {
                            if (cbMatchCriteria.IsChecked == true)
                            {
                                // Equals is an exact, case-sensitive string comparison, so
                                // "Berlin" does not match "berlin".
                                if (arc.Address.City.Equals(oldCity) && arc.Address.Street.Equals(oldStreet))
                                {
                                    changeCity = true;
                                    changeStreet = true;
                                }
                            }
                            else
                            {
                                if (arc.Address.City.Equals(oldCity))
                                {
                                    changeCity = true;
                                }
                                if (arc.Address.Street.Equals(oldStreet))
                                {
                                    changeStreet = true;
                                }
                            }
                        }
                        else
                        {
                            if (arc.Address.City.Equals(oldCity))
                            {
                                changeCity = true;
                            }
                        }
                    }
                    else
                    {
                        if (cbRenameStreet.IsChecked == true)
                        {
                            if (arc.Address.Street.Equals(oldStreet))
                            {
                                changeStreet = true;
                            }
                        }
                    }
                    // Both decisions are made before anything is written, so renaming the street
                    // cannot affect the city check on the same arc.
                    if (changeStreet)
                    {
                        arc.Address.Street = txtStreetReplacement.Text;
                    }
                    if (changeCity)
                    {
                        arc.Address.City = txtCityReplacement.Text;
                    }
                }
                // If an exception occurs partway, arcs handled before it keep their new names and
                // the window stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Umbennen der Straßen", ex);
            }
        }
    }
}
