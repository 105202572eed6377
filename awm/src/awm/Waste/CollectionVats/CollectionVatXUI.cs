using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Eingabemaske für einen Behälter, angezeigt in einer ContentBoxXUI. The caller sets
    /// SelectedObject after Initialize; the bindings write into the bin directly.
    /// </summary>
    public class CollectionVatXUI : UserControl
    {
        private readonly Grid grid = new Grid { Margin = new Thickness(8) };
        private ComboBox cmbFraction;
        private ComboBox cmbType;
        private ComboBox cmbService;

        public CollectionVatXUI()
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            AddRow("Nummer", new TextBox(), TextBox.TextProperty, nameof(CollectionVat.Name));
            AddRow("RFID", new TextBox(), TextBox.TextProperty, nameof(CollectionVat.Chipnumber));
            AddRow("Volumen", new TextBox(), TextBox.TextProperty, nameof(CollectionVat.Volume));
            AddRow("Gewicht", new TextBox(), TextBox.TextProperty, nameof(CollectionVat.Weight));
            cmbFraction = (ComboBox)AddRow("Fraktion", new ComboBox { DisplayMemberPath = "Name" }, Selector.SelectedItemProperty, nameof(CollectionVat.Fraction));
            cmbType = (ComboBox)AddRow("Behältertyp", new ComboBox { DisplayMemberPath = "Name" }, Selector.SelectedItemProperty, nameof(CollectionVat.Type));
            cmbService = (ComboBox)AddRow("Leistung", new ComboBox { DisplayMemberPath = "Name" }, Selector.SelectedItemProperty, nameof(CollectionVat.Service));
            AddRow("Gruppe", new TextBox(), TextBox.TextProperty, nameof(CollectionVat.Group));
            AddRow("Beschreibung", new TextBox(), TextBox.TextProperty, nameof(CollectionVat.Description));

            Content = grid;
        }

        private FrameworkElement AddRow(string label, FrameworkElement editor, DependencyProperty property, string path)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            int row = grid.RowDefinitions.Count - 1;
            var text = new Label { Content = label };
            Grid.SetRow(text, row);
            grid.Children.Add(text);
            editor.Margin = new Thickness(0, 2, 0, 2);
            editor.SetBinding(property, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            grid.Children.Add(editor);
            return editor;
        }

        /// <summary>
        /// Fills the selection lists from the resources.
        /// </summary>
        public void Initialize()
        {
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            cmbType.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<BinType>();
            cmbService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();
        }

        public CollectionVat SelectedObject
        {
            get { return DataContext as CollectionVat; }
            set { DataContext = value; }
        }
    }
}
