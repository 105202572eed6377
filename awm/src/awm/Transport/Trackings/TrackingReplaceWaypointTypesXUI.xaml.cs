/*
 * Replaces one waypoint type with another throughout a tracking. Both combo boxes list the
 * descriptions of PointBaseType and default to UNBEKANNT and WEGPUNKT. On execute, the selected
 * descriptions are mapped back to enum values and every matching waypoint gets the new type. The
 * change is logged under the current account and the dialog closes with a true result.
 * Notifications stay off during the edit and come back in a finally block, even on error.
 */
using zalnetec.awm.Geographic.Notes;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Transport.Trackings
{
	/// <summary>
	/// Interaction logic for TrackingReplaceWaypointTypesXUI.xaml
	/// </summary>
	public partial class TrackingReplaceWaypointTypesXUI : Window
	{
		private Tracking tracking;

		public TrackingReplaceWaypointTypesXUI(Tracking tracking)
		{
			InitializeComponent();

			this.tracking = tracking;
			this.cmbReplace.ItemsSource = typeof(PointBaseType).GetDescriptions();
			this.cmbReplace.SelectedItem = PointBaseType.UNBEKANNT;

			this.cmbWith.ItemsSource = typeof(PointBaseType).GetDescriptions();
			this.cmbWith.SelectedItem = PointBaseType.WEGPUNKT;
		}

		private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				tracking.IsPropertyChangedNotificationEnabled = false;

				// The selections are description strings, so they are turned back into enum values
				// through their descriptions.
				var oldType = (PointBaseType)typeof(PointBaseType).GetEnumValueForDescription(this.cmbReplace.SelectedItem.ToString());
				var newType = (PointBaseType)typeof(PointBaseType).GetEnumValueForDescription(this.cmbWith.SelectedItem.ToString());

				PointBaseTypes.ReplacePointBaseTypes<TrackingWaypoint>(tracking, oldType, newType);

				// A true DialogResult tells the caller of ShowDialog that the replacement was
				// applied.
				DialogResult = true;
				tracking.LogMessage(Impl.Instance.Account.ToString(), string.Format("Wegpunkttypen ersetzt! Alter Typ: {0} ersetzt durch: {1}", oldType.ToString(), newType.ToString()));
				this.Close();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ersetzen der Wegpunkttypen", ex);
			}
			finally
			{
				// Runs after both success and failure, so the tracking never stays silenced.
				tracking.IsPropertyChangedNotificationEnabled = true;
			}
		}
	}
}
