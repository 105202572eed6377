/*
 * A dialog that replaces one PointBaseType with another in a route via
 * PointBaseTypes.ReplacePointBaseTypes. It offers UNBEKANNT as the type to replace and WEGPUNKT as
 * the new type by default.
 */
using Zalnetec.Library.Visuals;
using System;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Interaction logic for PointRouteReplaceWaypointTypesXUI.xaml
    /// </summary>
	public partial class PointRouteReplaceWaypointTypesXUI
	{
		private PointRoute route;

		public PointRouteReplaceWaypointTypesXUI(PointRoute route)
		{
			InitializeComponent();
			this.route = route;
			this.cmbReplace.ItemsSource = Enum.GetValues(typeof(PointBaseType));
			this.cmbReplace.SelectedItem = PointBaseType.UNBEKANNT;			
			this.cmbWith.ItemsSource = Enum.GetValues(typeof(PointBaseType));
			this.cmbWith.SelectedItem = PointBaseType.WEGPUNKT;
		}

		private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Change notifications are off during the replacement, and the finally block turns
				// them back on even if it throws.
				this.route.IsPropertyChangedNotificationEnabled = false;
				var replaceType = (PointBaseType)cmbReplace.SelectedItem;
				var withType = (PointBaseType)cmbWith.SelectedItem;
				PointBaseTypes.ReplacePointBaseTypes(route, replaceType, withType);
				// Set only on success, so the caller can tell whether the route changed.
				DialogResult = true;
				Close();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ersetzen der Wegpunkttypen", ex);
			}
			finally
			{
				this.route.IsPropertyChangedNotificationEnabled = true;
			}
		}
	}
}
