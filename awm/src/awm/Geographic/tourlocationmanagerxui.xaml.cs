/*
 * Panel that lists tour locations, lets the user edit, save, release and delete them, and draws
 * them on the map as an IMapRenderer. Initialize must be called once with the map host before any
 * map-related button, menu item or hot key is used, since they all go through that host. After
 * Initialize, every change in the tour location layer refreshes the list and redraws the map, so
 * the save and delete actions here never update the list themselves. Context-menu actions work on
 * the list's current selection, and most handlers catch errors and show them in an exception
 * dialog.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Visuals;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zennetia.SyraLor;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Addresses;
using System.Drawing;
using System.Xml.Serialization;
using Zennetia;
using zalnetec.awm.Geographic.Locations;

namespace zalnetec.awm.Geographic
{
	/// <summary>
	/// TourLocationManagerXUI.xaml 的交互逻辑
	/// </summary>
	public partial class TourLocationManagerXUI : UserControl, IMapRenderer, IHotKeyHandler
	{
		/// <summary>
		/// Guards Initialize against a second call; it is set only after all setup steps have run.
		/// </summary>
		private bool isInitialized = false;

		/// <summary>
		/// Map host passed to Initialize; it is null until then.
		/// </summary>
		private IMapHost mapHost;
		private LocationRenderer locationRenderer;

		public TourLocationManagerXUI()
		{
			InitializeComponent();
		}

		public void Initialize(IMapHost mapHost)
		{
			// A second call would subscribe to ItemsChanged again, so every change would refresh
			// the list and redraw the map twice.
			if (isInitialized)
				throw new Exception("Initialize may only be called once");

			this.mapHost = mapHost;
			Impl.Instance.Resources.GetILayer<TourLocation>().ItemsChanged += TourLocationLayer_ItemsChanged;

			// The save-all button and the delete menu item are shown only if the current user has
			// the matching permission; the delete item is found by name inside the context menu
			// resource.
			UacVisualHelper.SetVisibility(buttonSaveAll, Impl.Instance.IsUacAllowed("TourLocations.Change"));
			UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(Resources["ItemContextMenu"] as ContextMenu, "menuItemDelete") as MenuItem, Impl.Instance.IsUacAllowed("TourLocations.Delete"));

			UpdateTourLocations();
			this.isInitialized = true;
		}
		/// <summary>
		/// Runs on every add, change or delete in the layer, keeping both the list and the map in
		/// step with the stored data.
		/// </summary>
		private void TourLocationLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer layer)
		{
			UpdateTourLocations();
			mapHost.UpdateMap();
		}


		public void UpdateTourLocations()
		{
			// Dispatcher.Invoke runs the update on the UI thread, whichever thread raised the
			// layer change.
			this.Dispatcher.Invoke(() =>
			{
				// Clearing ItemsSource first forces a full rebind, even when GetAll returns the
				// same collection object.
				listLocations.ItemsSource = null;
				listLocations.ItemsSource = Impl.Instance.Resources.GetAll<TourLocation>();
				listLocations.Items.Refresh();
			});
		}


		/// <summary>
		/// Only warns that a moved location with a region may need that region checked; nothing is
		/// changed here.
		/// </summary>
		void tool_Moved(object sender, TourLocation data)
		{
			try
			{
				if(data.Region != null)
					MessageBox.Show("Der Tourenstandort verfügt über eine Region, bitte prüfen Sie ob die Region noch gültig ist und passen Sie die Region ggf. an!");
			}
			catch(Exception e)
			{
				ExceptionXUI.Show("Fehler beim Anzeigen einer Meldung nach dem Verschieben eines Tourstandortes!", e);
			}
		}


		private void HandleSelected(object sender, TourLocation location)
		{
			try
			{
				// A null location clears the selection, and scrolling is skipped for it.
				listLocations.SelectedItem = location;
				if(location != null)
					listLocations.ScrollIntoView(location);
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Auswählen des Tourstandortes", ex);
			}
		}
		private void HandleCreated(object sender, TourLocation location)
		{
			try
			{
				// Opened modeless, so the user can keep working with the map while editing the new
				// location.
				TourLocationXUI view = new TourLocationXUI { Location = location };
				view.Show();
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Tourstandort'", ex);
			}
		}
		private void HandleDeleteRequested(object sender, TourLocation location)
		{
			try
			{
				// Deletes only after a Yes; the list then updates through the layer's ItemsChanged
				// event.
				if(MessageBox.Show(string.Format("Sind Sie sicher, dass Sie den Tourstandort\r\n{0}\r\nlöschen möchten?", location.ToString()), "Fahrzeugstandort löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					Impl.Instance.Resources.Delete<TourLocation>(location);
				}
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show(string.Format("Fehler beim Löschen des Tourstandortes '{0}'", location.ToString()), ex);
			}
		}
		private void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var layer = Impl.Instance.Resources.GetILayer<TourLocation>();
				// Saves every location in the layer through the shared resource store.
				layer.SaveAll(Impl.Instance.Resources);
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Speichern aller Tourenstandorte", ex);
			}
		}

		private void buttonShowAll_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var layer = Impl.Instance.Resources.GetILayer<TourLocation>();
			// The map is redrawn right after, so the changed layer visibility appears.
			layer.Activate();
			mapHost.UpdateMap();
		}

		private void buttonShowNone_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var layer = Impl.Instance.Resources.GetILayer<TourLocation>();
			layer.Deactivate();
			mapHost.UpdateMap();
		}

		private void menuItemSetNotReleased_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				TourLocation loc = listLocations.SelectedItem as TourLocation;
				if(loc != null)
				{
					// The flag is changed and saved at once, with no separate save step.
					loc.IsReleased = false;
					Impl.Instance.Resources.Save(loc);
				}
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Sperren des Tourstandortes", ex);
			}
		}

		private void menuItemSetReleased_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				TourLocation loc = listLocations.SelectedItem as TourLocation;
				if(loc != null)
				{
					loc.IsReleased = true;
					Impl.Instance.Resources.Save(loc);
				}
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Freigeben des Tourstandortes", ex);
			}
		}

		public void Render(System.Drawing.Graphics graphics, RenderContext rc)
		{
			// Draws each stored location whose IsActive is true through locationRenderer and skips
			// inactive ones.
			foreach(TourLocation location in Impl.Instance.Resources.GetAll<TourLocation>())
			{
				if(location.IsActive)
					locationRenderer.Render(location, graphics, rc);
			}
		}

		public RenderMode RequiredRendermodes
		{
			get
			{
				return SyralorHelper.DefaultRenderMode;
			}
		}

		private void menuItemDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// With nothing selected there is nothing to do; the edit, jump and save handlers
				// use the same guard.
				if(listLocations.SelectedItem == null)
					return;
				if(MessageBox.Show("Sind Sie sicher, dass Sie diesen Tourstandort löschen möchten?", "Tourstandort löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					Impl.Instance.Resources.Delete<TourLocation>(listLocations.SelectedItem as TourLocation);
				}
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen des Tourstandortes", ex);
			}
		}

		private void menuItemEdit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(listLocations.SelectedItem == null)
					return;
				// Opened modally here, unlike after creation, so this handler waits until editing
				// ends.
				TourLocationXUI view = new TourLocationXUI { Location = listLocations.SelectedItem as TourLocation };
				view.ShowDialog();
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Bearbeiten des Tourenstandortes", ex);
			}
		}

		private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(listLocations.SelectedItem == null)
					return;
				// Moves the map view to the selected location's position.
				mapHost.JumpToPlace((listLocations.SelectedItem as TourLocation).Position);
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Springen zum Tourstandort", ex);
			}
		}

		private void menuItemSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(listLocations.SelectedItem == null)
					return;
				Impl.Instance.Resources.Save(listLocations.SelectedItem as TourLocation);
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Speichern des Tourstandortes", ex);
			}
		}

		public void HandleHotKey(Key key)
		{
			// Only F3 is handled, and it fits the map view to the selected location's bounding
			// box; other keys and an empty selection do nothing.
			if(listLocations.SelectedItem == null)
				return;
			if(key == Key.F3)
			{
				mapHost.BestViewForBounds((listLocations.SelectedItem as TourLocation).GetBoundingBox());
			}
		}
	}
}
