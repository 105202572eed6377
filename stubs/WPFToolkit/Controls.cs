// Stand-in for the WPF Toolkit (assembly WPFToolkit): only the types and members awm's XAML and code
// use, each built on the control WPF itself has since .NET 4.0. The toolkit's own types relate as in
// the toolkit: its columns derive from its DataGridColumn and make their cells, its grid makes its rows.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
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

        // The grid's rows are the toolkit's rows.
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataGridRow;
        }
    }

    /// <summary>
    /// The toolkit's column: a WPF column whose cells the toolkit's column types below make themselves.
    /// </summary>
    public abstract class DataGridColumn : wpf.DataGridColumn
    {
    }

    /// <summary>
    /// A column showing one bound value of the row's item; all its cells share the binding, and sorting follows its
    /// path unless the column names another.
    /// </summary>
    public abstract class DataGridBoundColumn : DataGridColumn
    {
        private BindingBase binding;

        public BindingBase Binding
        {
            get { return binding; }
            set
            {
                binding = value;
                var path = (value as Binding)?.Path?.Path;
                if (string.IsNullOrEmpty(SortMemberPath) && !string.IsNullOrEmpty(path))
                    SortMemberPath = path;
                NotifyPropertyChanged("Binding");
            }
        }

        /// <summary>
        /// Binds the cell's element (shown or editing) to the column's binding.
        /// </summary>
        protected abstract FrameworkElement Bind(FrameworkElement element);

        protected override void RefreshCellContent(FrameworkElement element, string propertyName)
        {
            var content = (element as wpf.DataGridCell)?.Content as FrameworkElement;
            if (propertyName == "Binding" && content != null)
                Bind(content);
            else
                base.RefreshCellContent(element, propertyName);
        }
    }

    public class DataGridTextColumn : DataGridBoundColumn
    {
        protected override FrameworkElement GenerateElement(wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new wpf.TextBlock { Margin = new Thickness(2, 0, 2, 0) });
        }

        protected override FrameworkElement GenerateEditingElement(wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new wpf.TextBox { BorderThickness = new Thickness(0) });
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var textBox = editingElement as wpf.TextBox;
            if (textBox == null)
                return null;
            textBox.Focus();
            textBox.SelectAll();
            return textBox.Text;
        }

        protected override FrameworkElement Bind(FrameworkElement element)
        {
            var property = element is wpf.TextBox ? wpf.TextBox.TextProperty : wpf.TextBlock.TextProperty;
            if (Binding == null)
                BindingOperations.ClearBinding(element, property);
            else
                BindingOperations.SetBinding(element, property, Binding);
            return element;
        }
    }

    public class DataGridCheckBoxColumn : DataGridBoundColumn
    {
        protected override FrameworkElement GenerateElement(wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new wpf.CheckBox { IsHitTestVisible = false, Focusable = false, HorizontalAlignment = HorizontalAlignment.Center });
        }

        protected override FrameworkElement GenerateEditingElement(wpf.DataGridCell cell, object dataItem)
        {
            return Bind(new wpf.CheckBox { HorizontalAlignment = HorizontalAlignment.Center });
        }

        // The click that starts editing toggles the box at once.
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var checkBox = (wpf.CheckBox)editingElement;
            var unedited = checkBox.IsChecked;
            if (editingEventArgs is System.Windows.Input.MouseButtonEventArgs)
                checkBox.IsChecked = unedited != true;
            return unedited;
        }

        protected override FrameworkElement Bind(FrameworkElement element)
        {
            if (Binding == null)
                BindingOperations.ClearBinding(element, ToggleButton.IsCheckedProperty);
            else
                BindingOperations.SetBinding(element, ToggleButton.IsCheckedProperty, Binding);
            return element;
        }
    }

    /// <summary>
    /// A column choosing the row's value from <see cref="ItemsSource"/>: the cell shows the chosen item (its
    /// <see cref="DisplayMemberPath"/>), editing it opens a combo box.
    /// </summary>
    public class DataGridComboBoxColumn : DataGridColumn
    {
        public BindingBase SelectedItemBinding { get; set; }

        public string DisplayMemberPath { get; set; }

        public IEnumerable ItemsSource { get; set; }

        protected override FrameworkElement GenerateElement(wpf.DataGridCell cell, object dataItem)
        {
            var text = new wpf.TextBlock { Margin = new Thickness(2, 0, 2, 0) };
            if (SelectedItemBinding != null)
                BindingOperations.SetBinding(text, FrameworkElement.DataContextProperty, SelectedItemBinding);
            text.SetBinding(wpf.TextBlock.TextProperty, new Binding(string.IsNullOrEmpty(DisplayMemberPath) ? "." : DisplayMemberPath));
            return text;
        }

        protected override FrameworkElement GenerateEditingElement(wpf.DataGridCell cell, object dataItem)
        {
            var comboBox = new wpf.ComboBox { ItemsSource = ItemsSource, DisplayMemberPath = DisplayMemberPath };
            if (SelectedItemBinding != null)
                BindingOperations.SetBinding(comboBox, Selector.SelectedItemProperty, SelectedItemBinding);
            return comboBox;
        }
    }

    /// <summary>
    /// A column whose cells show the row's item through <see cref="CellTemplate"/>, in editing too.
    /// </summary>
    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }

        protected override FrameworkElement GenerateElement(wpf.DataGridCell cell, object dataItem)
        {
            var presenter = new wpf.ContentPresenter { ContentTemplate = CellTemplate };
            presenter.SetBinding(wpf.ContentPresenter.ContentProperty, new Binding());
            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(wpf.DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }

    public class DataGridRow : wpf.DataGridRow
    {
    }

    public class DatePicker : wpf.DatePicker
    {
    }
}
