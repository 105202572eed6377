/*
 * Shows each collection point that is either on a cluster's route or carries the cluster's tour,
 * next to its route position and its sequence in that tour, and can export this table to an Excel
 * file. The constructor builds one row per point, and the export reads those rows back from the
 * list.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste;
using zalnetec.awm.Planning;
using Zalnetec.Library.Serialization;
using System;
using zalnetec.awm.Planning.Tours;
using Microsoft.Win32;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering
{
	/// <summary>
	/// Interaction logic for CompareRouteTourSequencesXUI.xaml
	/// </summary>
	public partial class CompareRouteTourSequencesXUI : Window
	{
		private Cluster cluster;
		private List<RouteTourSequenceComparison> items;

		public CompareRouteTourSequencesXUI(Cluster cluster)
		{
			InitializeComponent();
			this.cluster = cluster;

			items = new List<RouteTourSequenceComparison>();
			// Union and Distinct merge points reached both ways into one row each, so points only
			// on the route or only on the tour still appear.
			foreach (var point in cluster.Route.GetCollectionPoints(cluster.Set.Scenario, cluster)
				.Union(Impl.Instance.Resources.GetAll<CollectionPoint>().Where(x => x.TourList.Contains(cluster.Tour))).Distinct().ToList())
			{
				var comparison = new RouteTourSequenceComparison();
				comparison.Point = point;
				// IndexOf gives -1 for a point not on the route, so its RouteIndex becomes 0; the
				// third route point gets 3.
				comparison.RouteIndex = cluster.Route.GetCollectionPoints(cluster.Set.Scenario, cluster).ToList().IndexOf(point) + 1;
				// Stays null when the point has no sequence entry for this tour.
				comparison.TourSequence = point.TourSequences.FirstOrDefault(x => x.Tour == cluster.Tour);
				items.Add(comparison);
			}
			list.ItemsSource = items;

			columnRouteIndex.Header = PrisatraLibraryConfiguration.Instance.Clustering.CompareTourSequenceRouteColumnNameRouteIndex;
			columnTourSequence.Header = PrisatraLibraryConfiguration.Instance.Clustering.CompareTourSequenceRouteColumnNameTourSequence;
		}

		private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Column names double as row keys below, so header and key must use the same
				// configured strings.
				DataTable excel = new DataTable();
				excel.Columns.Add(PrisatraLibraryConfiguration.Instance.Clustering.CompareTourSequenceRouteColumnNameTourSequence);
				excel.Columns.Add(PrisatraLibraryConfiguration.Instance.Clustering.CompareTourSequenceRouteColumnNameRouteIndex);
				excel.Columns.Add("Straße");
				excel.Columns.Add("Hausnummer");
				excel.Columns.Add("PLZ");
				excel.Columns.Add("Ort");

				foreach (RouteTourSequenceComparison item in list.ItemsSource)
				{
					DataRow row = excel.NewRow();
					row[PrisatraLibraryConfiguration.Instance.Clustering.CompareTourSequenceRouteColumnNameRouteIndex] = item.RouteIndex.ToString();
					row[PrisatraLibraryConfiguration.Instance.Clustering.CompareTourSequenceRouteColumnNameTourSequence] = item.TourSequence?.Sequence.ToString();
					row["Straße"] = item.Point?.Address.Street;
					row["Hausnummer"] = item.Point?.Address.Housenumber;
					row["PLZ"] = item.Point?.Address.Zipcode;
					row["Ort"] = item.Point?.Address.City;
					excel.Rows.Add(row);
				}

				SaveFileDialog sfd = new SaveFileDialog();
				// The suggested name joins the tour name and today's date as dd.MM.yyyy;
				// cancelling the dialog writes nothing.
				sfd.FileName = $"{cluster.Tour.Name} Toursequenzen-Vergleich {DateTime.Now.ToString("dd.MM.yyyy")}.xlsx";
				if(sfd.ShowDialog().GetValueOrDefault())
					new DataTableExcelSerializer().Write(excel, sfd.FileName, 0, "Toursequenzen");
			}
			catch(Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		public class RouteTourSequenceComparison
		{
			public CollectionPoint Point { get; set; }
			public int RouteIndex { get; set; }
			public TourSequence TourSequence { get; set; }
		}

	}
}
