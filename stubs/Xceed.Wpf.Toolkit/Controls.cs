// Stand-in for the Xceed WPF Toolkit (assembly Xceed.Wpf.Toolkit): only the controls and members awm's XAML and code
// use, built on WPF's own controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class ItemSelectionChangedEventArgs : RoutedEventArgs
    {
        public ItemSelectionChangedEventArgs(RoutedEvent routedEvent, object source, object item, bool isSelected)
            : base(routedEvent, source)
        {
            Item = item;
            IsSelected = isSelected;
        }

        public object Item { get; private set; }
        public bool IsSelected { get; private set; }
    }

    public delegate void ItemSelectionChangedEventHandler(object sender, ItemSelectionChangedEventArgs e);
}

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A list whose items are checked and unchecked by selecting them (each item shows a check box bound to its
    /// selection); every check or uncheck raises <see cref="ItemSelectionChanged"/> for that item.
    /// </summary>
    public class CheckListBox : ListBox
    {
        public static readonly RoutedEvent ItemSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "ItemSelectionChanged", RoutingStrategy.Bubble, typeof(ItemSelectionChangedEventHandler), typeof(CheckListBox));

        public CheckListBox()
        {
            SelectionMode = SelectionMode.Multiple;
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ToggleButton_IsChecked, new System.Windows.Data.Binding("IsSelected")
            {
                RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(ListBoxItem), 1),
                Mode = System.Windows.Data.BindingMode.TwoWay
            });
            check.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding());
            ItemTemplate = new DataTemplate { VisualTree = check };
        }

        private static DependencyProperty ToggleButton_IsChecked
        {
            get { return System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty; }
        }

        public event ItemSelectionChangedEventHandler ItemSelectionChanged
        {
            add { AddHandler(ItemSelectionChangedEvent, value); }
            remove { RemoveHandler(ItemSelectionChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            foreach (var item in e.AddedItems)
                RaiseEvent(new ItemSelectionChangedEventArgs(ItemSelectionChangedEvent, this, item, true));
            foreach (var item in e.RemovedItems)
                RaiseEvent(new ItemSelectionChangedEventArgs(ItemSelectionChangedEvent, this, item, false));
        }
    }

    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
    }
}
