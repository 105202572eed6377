/*
 * A window that lists vat movements for one source over a date range and exports them to Excel.
 * The source is a set of collection points, a set of vats or a depot. The range defaults to the
 * current month. An Initialize overload stores its source and loads the list, and the execute
 * button reloads it from that stored source. The main export runs on a background thread, disables
 * the window, and re-enables it when the exporter's Finished or Aborted event is marshalled back
 * through the Dispatcher. The APR and depot count exports run on the UI thread and then close the
 * window.
 */
using ClosedXML.Excel;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using zalnetec.awm.Visuals;
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste.CollectionVatDepots;

namespace zalnetec.awm.Waste.CollectionVats.Serialization
{
  public partial class CollectionVatChangesExportXUI
    : Window
  {
    /// <summary>
    /// Set by the matching Initialize overload. Reloading checks points first, then vats, then
    /// depot.
    /// </summary>
    IReadOnlyCollection<CollectionPoint> points;
    IReadOnlyCollection<CollectionVat> vats;
    CollectionVatDepot depot;

    public CollectionVatChangesExportXUI()
    {
      InitializeComponent();

      fromDate.SelectedDate = DateTimeExtensions.GetFirstDayOfMonth();
      untilDate.SelectedDate = DateTimeExtensions.GetLastDayOfMonth();
    }

    public void Initialize(IReadOnlyCollection<CollectionPoint> points)
    {
      this.points = points;

      // The end date is extended to the end of its day so that movements on the last selected day
      // are included.
      listVatMovements.ItemsSource = Impl.Instance.Resources.GetVatMovements(points, fromDate.SelectedDate.GetValueOrDefault(), untilDate.SelectedDate.GetValueOrDefault().GetEndOfDay());
      // The depot count export is offered only when the window shows a depot.
      menuItemExportDepotMovementCounts.Visibility = Visibility.Collapsed;
    }



    public void Initialize(IReadOnlyCollection<CollectionVat> vats)
    {
      this.vats = vats;

      listVatMovements.ItemsSource = Impl.Instance.Resources.GetVatMovements(vats, fromDate.SelectedDate.GetValueOrDefault(), untilDate.SelectedDate.GetValueOrDefault().GetEndOfDay());
      menuItemExportDepotMovementCounts.Visibility = Visibility.Collapsed;
    }


    public void Initialize(CollectionVatDepot depot)
    {
      this.depot = depot;

      listVatMovements.ItemsSource = Impl.Instance.Resources.GetVatMovements(depot, fromDate.SelectedDate.GetValueOrDefault(), untilDate.SelectedDate.GetValueOrDefault().GetEndOfDay());
      menuItemExportDepotMovementCounts.Visibility = Visibility.Visible;
    }

    private void menuItemExport_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // ItemsSource stays null until an Initialize overload has loaded movements.
        if (listVatMovements.ItemsSource == null)
        {
          MessageBox.Show("Die Behälterbewegungen wurden noch nicht ermittelt! Bitte führen Sie zuerst die Berechnung - mit dem Play-Button in der Menüleiste - durch, bevor Sie die Daten exportieren!", "Behälterbewegungen noch nicht berechnet", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
        var from = fromDate.SelectedDate.GetValueOrDefault();
        var until = untilDate.SelectedDate.GetValueOrDefault();

        var dialog = new SaveFileDialog();

        dialog.Filter = "Excel-Datei (*.xlsx)|*.xlsx";
        dialog.FileName = string.Format("Behälterbewegungen_{0}-{1}.xlsx", from.ToString("ddMMyyyy"), until.ToString("ddMMyyyy"));

        if (dialog.ShowDialog().GetValueOrDefault())
        {
          var exporter = new CollectionVatMovementsExporter();
          exporter.Finished += new Zalnetec.Library.Controllers.DataEventHandler<string>(exporter_Finished);
          exporter.Aborted += new Zalnetec.Library.Controllers.DataEventHandler<Exception>(exporter_Aborted);
          statusbar.VerboseImplementation = exporter;

          // The list is copied on the UI thread before the worker starts, because the worker must
          // not touch the ListView.
          var movements = listVatMovements.ItemsSource.Cast<CollectionVatMovement>().ToList();

          IsEnabled = false;
          // IsEnabled is restored only by the Finished and Aborted handlers, which both invoke
          // back onto the UI thread.
          new Thread(() =>
          {
            try
            {
              exporter.Write(dialog.FileName, movements, string.Format("Behälterbewegungen: {0} - {1}", from.ToString("dd.MM.yyyy"), until.ToString("dd.MM.yyyy")));
            }
            catch (Exception ex)
            {
              Dispatcher.Invoke(new Action(() =>
              {
                ExceptionXUI.Show("Fehler beim Exportieren der Behälterbewegungen", ex);
              }));
            }
          }).Start();
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Exportieren der Behälterbewegungen", ex);
      }
    }

    private void buttonExport_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      buttonExport.ContextMenu.IsOpen = true;
    }

    /// <summary>
    /// Raised by the exporter, so it is dispatched to the UI thread before showing the error and
    /// re-enabling the window.
    /// </summary>
    void exporter_Aborted(object sender, Exception data)
    {
      Dispatcher.Invoke(new Action(() =>
      {
        ExceptionXUI.Show("Fehler beim Exportieren der Behälterbewegungen", data);
        IsEnabled = true;
      }));
    }

    /// <summary>
    /// data is the written file's path, which is opened with its associated application if the user
    /// agrees.
    /// </summary>
    void exporter_Finished(object sender, string data)
    {
      Dispatcher.Invoke(new Action(() =>
      {
        if (MessageBox.Show("Die Behälterbewegungen wurden erfolgreich exportiert. Möchten Sie die Exceldatei nun öffnen?", "Exceldatei öffnen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          System.Diagnostics.Process.Start(data);
        }
        IsEnabled = true;
      }));
    }

    /// <summary>
    /// Re-reads movements for the currently selected dates from whichever source was set.
    /// </summary>
    private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if(points != null)
        {
          Initialize(points);
        }
        else if(vats != null)
        {
          Initialize(vats);
        }
        else if(depot != null)
        {
          Initialize(depot);
        }
      }
      catch(Exception exp)
      {
        ExceptionXUI.Show("Fehler beim Aktualisieren der Behälterbewegungen", exp);
      }
    }

    private void menuItemExportApr_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The file name uses the date pickers' displayed text, not a fixed date format.
        var fileName = string.Format("Behälterbewegungen {0} bis {1}", fromDate.Text, untilDate.Text);
        var dialog = new SaveFileDialog();

        dialog.Filter = "XLSX-Datei|*.xlsx";
        dialog.FileName = fileName;

        if (dialog.ShowDialog().GetValueOrDefault())
        {
          var movements = new List<CollectionVatMovement>();
          // Exports only the selected rows when there are any, otherwise every listed movement.
          if (listVatMovements.SelectedItems.Count == 0)
          {
            movements = listVatMovements.ItemsSource.Cast<CollectionVatMovement>().ToList();
          }
          else
          {
            movements = listVatMovements.SelectedItems.Cast<CollectionVatMovement>().ToList();
          }

          var exporter = new CollectionVatMovementsExporter();
          exporter.ExportApr(dialog.FileName, movements, "Behälterbewegungen", string.Format("{0:dd.MM.yyyy} bis {1:dd.MM.yyyy}", fromDate.SelectedDate.GetValueOrDefault(), untilDate.SelectedDate.GetValueOrDefault()), false);
          Close();
        }
      }
      catch (Exception exp)
      {
        ExceptionXUI.Show("Fehler beim Exportieren der Behälterbewegungen", exp);
      }
    }

    private void menuItemExportDepotMovementCounts_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Does nothing unless the window was initialized with a depot.
        if (depot == null)
        {
          return;
        }
        var fileName = string.Format("Lagerbewegungen {0} bis {1}", fromDate.Text, untilDate.Text);
        var dialog = new SaveFileDialog();

        dialog.Filter = "XLSX-Datei|*.xlsx";
        dialog.FileName = fileName;

        if (dialog.ShowDialog().GetValueOrDefault())
        {
          var exporter = new CollectionVatMovementsExporter();
          exporter.WriteDepotMovements(dialog.FileName, depot, listVatMovements.ItemsSource.Cast<CollectionVatMovement>().ToList());
          Close();
        }
      }
      catch (Exception exp)
      {
        ExceptionXUI.Show("fehler beim Exportieren", exp);
      }
    }
  }
}
