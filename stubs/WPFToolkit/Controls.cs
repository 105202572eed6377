// Stand-in for the WPF Toolkit (assembly WPFToolkit): only the types and members awm's XAML and code
// use, each built on the control WPF itself has since .NET 4.0.
using System;
using System.Windows.Markup;
using wpf = System.Windows.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public enum DataGridSelectionMode
    {
        Single,
        Extended
    }

    public enum DataGridEditingUnit
    {
        Cell,
        Row
    }

    public class DataGridCellEditEndingEventArgs : wpf.DataGridCellEditEndingEventArgs
    {
        public DataGridCellEditEndingEventArgs(wpf.DataGridCellEditEndingEventArgs e)
            : base(e.Column, e.Row, e.EditingElement, e.EditAction)
        {
        }
    }

    public class DataGrid : wpf.DataGrid
    {
        public DataGrid()
        {
            base.CellEditEnding += (sender, e) =>
            {
                var handler = CellEditEnding;
                if (handler == null)
                    return;
                var args = new DataGridCellEditEndingEventArgs(e);
                handler(sender, args);
                e.Cancel = args.Cancel;
            };
        }

        public new event EventHandler<DataGridCellEditEndingEventArgs> CellEditEnding;

        public new DataGridSelectionMode SelectionMode
        {
            get { return (DataGridSelectionMode)base.SelectionMode; }
            set { base.SelectionMode = (wpf.DataGridSelectionMode)value; }
        }

        public bool CommitEdit(DataGridEditingUnit editingUnit, bool exitEditingMode)
        {
            return base.CommitEdit((wpf.DataGridEditingUnit)editingUnit, exitEditingMode);
        }
    }

    public abstract class DataGridColumn : wpf.DataGridColumn
    {
    }

    public class DataGridTextColumn : wpf.DataGridTextColumn
    {
    }

    public class DataGridCheckBoxColumn : wpf.DataGridCheckBoxColumn
    {
    }

    public class DataGridComboBoxColumn : wpf.DataGridComboBoxColumn
    {
    }

    public class DataGridTemplateColumn : wpf.DataGridTemplateColumn
    {
    }

    public class DataGridRow : wpf.DataGridRow
    {
    }

    public class DatePicker : wpf.DatePicker
    {
    }
}
