using Zalnetec.Library.Visuals;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für CheckedListBox.xaml
    /// </summary>
    public partial class CheckedListBox : UserControl
    {
        #region Variables
        private List<object> itemsSource;
        private ContextMenu itemContextMenu;
        #endregion

        #region Constructor
        /// <summary>
        /// Checked and unchecked events are raised from the start; callers clear AllowCheckedEvents
        /// to silence them during bulk changes.
        /// </summary>
        public CheckedListBox()
        {
            InitializeComponent();

            AllowCheckedEvents = true;
        }
        #endregion

        #region Properties
        public bool ShowScroller
        {
            get
            {
                // The getter always returns false, whatever the scrollbar actually shows.
                return false;
            }
            set
            {
                if (value)
                {
                    scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
                else
                {
                    scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }
            }
        }
        public bool ShowBorder
        {
            get
            {
                // Only the bottom edge is read, which works because the setter always writes a
                // uniform thickness of 1 or 0.
                return border.BorderThickness.Bottom == 1;
            }
            set
            {
                if (value)
                {
                    border.BorderThickness = new Thickness(1);
                }
                else
                {
                    border.BorderThickness = new Thickness(0);
                }
            }
        }


        /// <summary>
        /// sets the data visibility to hidden and the loading label to visible and back.
        /// </summary>
        public bool IsLoading
        {
            set
            {
                // Invoke lets background loaders toggle the loading label without touching the UI
                // from their own thread. Only the label changes; the list stays visible under it.
                this.Dispatcher.Invoke(() => {
                    if (value) //begin loading
                    {
                        lblLoading.Visibility = Visibility.Visible;
                    }
                    else //end loading
                    {
                        lblLoading.Visibility = Visibility.Hidden; ;

                    }
                });
            }
        }
        public bool AllowCheckedEvents { get; set; }

        /// <summary>
        /// Adds items from the given <see cref="IEnumerable"/> list.
        /// Existing elements are being cleared.
        /// The objects ToString method is used as display text.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return itemsSource;
            }
            set
            {
                // Runs on the UI thread so it can be set from a worker. The items are copied
                // first, so later changes to the caller's collection do not reach this list.
                this.Dispatcher.Invoke(() =>
                {
                    list.Children.Clear();

                    // Null clears the list and leaves itemsSource null, so the SetItemChecked
                    // calls that index into it will throw until a new source is set.
                    if (value == null)
                    {
                        itemsSource = null;
                        return;
                    }

                    itemsSource = new List<object>();
                    foreach (var item in value)
                        itemsSource.Add(item);

                    foreach (var item in itemsSource)
                        Add(item);
                });
            }
        }
        #endregion

        #region Events
        public event EventHandler ItemChecked;
        protected void OnItemChecked()
        {
            if(ItemChecked != null)
            {
                ItemChecked(this, EventArgs.Empty);
            }
        }

        public event EventHandler ItemUnchecked;
        protected void OnItemUnchecked()
        {
            if (ItemUnchecked != null)
            {
                ItemUnchecked(this, EventArgs.Empty);
            }
        }

        public event EventHandler ItemIsCheckedChanged;
        protected void OnItemIsCheckedChanged(object item)
        {
            if (ItemIsCheckedChanged != null)
            {
                // The sender here is the CheckBox that changed, not this control. Handlers reach
                // the item through its Tag.
                ItemIsCheckedChanged(item, EventArgs.Empty);
            }
        }
        #endregion

        #region CheckBox Members
        /// <summary>
        /// Is invoked when an item has been unchecked.
        /// </summary>
        void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            // With AllowCheckedEvents false, the checkbox still changes state; only the
            // notifications are suppressed.
            if(AllowCheckedEvents)
            {
                OnItemUnchecked();
                OnItemIsCheckedChanged(sender);
            }
        }


        void cb_Checked(object sender, RoutedEventArgs e)
        {
            if(AllowCheckedEvents)
            {
                OnItemChecked();
                OnItemIsCheckedChanged(sender);
            }
        }

        private void cb_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(itemContextMenu != null)
            {
                itemContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                itemContextMenu.PlacementTarget = this;
                // The menu is placed at the click point relative to this control, so it opens
                // where the user clicked even after scrolling.
                itemContextMenu.PlacementRectangle = new Rect(e.GetPosition(this).X, e.GetPosition(this).Y, 0, 0);
                itemContextMenu.IsOpen = true;
            }
        }

        public ContextMenu ItemContextMenu
        {
            get
            {
                return itemContextMenu;
            }

            set
            {
                itemContextMenu = value;
            }
        }


        #endregion

        #region Public methods


        /// <summary>
        /// Set the corresponding item as checked or unchecked.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        public void SetItemChecked(int index, bool isChecked)
        {
            Dispatcher.Invoke(() => { 
            // Only the upper bound is checked, so a negative index throws. The index refers to
            // display order, which matches itemsSource only while every item came in through
            // ItemsSource.
            if (index < itemsSource.Count)
                (list.Children[index] as CheckBox).IsChecked = isChecked;
            });
        }
        /// <summary>
        /// Item itself
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isChecked"></param>
        public void SetItemChecked(object item, bool isChecked)
        {
            // IndexOf on List uses Equals, so items that compare equal but are different instances
            // still match. An item that is not found is silently ignored.
            int i = itemsSource.IndexOf(item);

            if(i != -1)
            {
                SetItemChecked(i, isChecked);
            }

        }

        /// <summary>
        /// Set all items checkbox.IsChecked to the given checkAll bool value
        /// </summary>
        /// <param name="checkAll"></param>
        public void SetAllItems(bool checkAll)
        {
            Dispatcher.Invoke(() => { 
            for (int i = 0; i < list.Children.Count; i++)
            {
                var cb = list.Children[i] as CheckBox;

                // When events are disabled, the handlers are unhooked around the change. The
                // handlers check the flag anyway, so this is a second guard and has no effect when
                // events are allowed.
                if (!AllowCheckedEvents)
                {
                    cb.Checked -= cb_Checked;
                    cb.Unchecked -= cb_Unchecked;
                }
                cb.IsChecked = checkAll;
                if (!AllowCheckedEvents)
                {
                    cb.Checked += cb_Checked;
                    cb.Unchecked += cb_Unchecked;
                }


            }
            });
        }

        /// <summary>
        /// Returns all checked items.
        /// </summary>
        public Array CheckedItems
        {
            // Collects the Tags of checked boxes on the UI thread, then copies them into an array
            // so the caller gets a snapshot.
            get
            {
                IList<object> items = new List<object>();
                Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < list.Children.Count; i++)
                        if ((list.Children[i] as CheckBox).IsChecked.GetValueOrDefault())
                            items.Add((list.Children[i] as CheckBox).Tag);
                });
                return items.ToArray();
            }
        }

        /// <summary>
        /// Returns all checked items from a specific generic type.
        /// </summary>
        public List<T> GetCheckedItems<T>()
        {
            List<T> items = new List<T>();

            Dispatcher.Invoke(() => {
            for (int i = 0; i < list.Children.Count; i++)
            { 
                    if (((CheckBox)list.Children[i]).IsChecked.GetValueOrDefault())
                    {
                        var box = (CheckBox)list.Children[i];
                        // The cast throws InvalidCastException if any checked Tag is not a T,
                        // including a null Tag when T is a value type.
                        items.Add((T)box.Tag);
                    }
            }
            });

            return items;
        }
        /// <summary>
        /// Returns all items from a specific generic type.
        /// </summary>
        public List<T> GetAllItems<T>()
        {
            List<T> items = new List<T>();
            Dispatcher.Invoke( () =>
            {
                for (int i = 0; i < list.Children.Count; i++)
                {
                    CheckBox box = list.Children[i] as CheckBox;
                    items.Add((T)box.Tag);
                }
            });
            return items;
        }

        /// <summary>
        /// Returns the index of an item.
        /// </summary>
        public int IndexOf(object item)
        {
            int index = 0;

            Dispatcher.Invoke(() => {

                bool found = false;
                foreach (UIElement child in list.Children)
                {
                    // This compares with Equals, like SetItemChecked(object), so a boxed value or
                    // an equal copy is found as well.
                    if (Equals((child as CheckBox).Tag, item))
                    {
                        found = true;
                        break;
                    }
                    index++;
                }

                if (!found)
                    index = -1;
            });

            return index;
        }

        /// <summary>
        /// Returns if any of the list items is checked.
        /// </summary>
        public bool HasCheckedItems
        {
            get
            {
                return CheckedItems.Length > 0;
            }
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        public void Add(object item, bool isChecked = false)
        {
            // The box is built and added to the list on the UI thread, so a call from a non-UI
            // thread is passed on to it.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Add(item, isChecked));
                return;
            }
            //create checkbox
            CheckBox cb = new CheckBox();
            cb.Margin = new Thickness(2);
            cb.Tag = item;
            cb.IsChecked = isChecked;
            cb.Checked += cb_Checked;
            cb.Unchecked += cb_Unchecked;
            cb.MouseRightButtonDown += cb_MouseRightButtonDown;
            // A null item shows a placeholder text and gets no tooltip, but it stays selectable
            // and is returned as null by the getters.
            if (item == null)
                cb.Content = "<Leer>";
            else
            {
                cb.Content = item.ToString();
                cb.ToolTip = item.ToString();
            }
            Dispatcher.Invoke(() => {
                list.Children.Add(cb);
            });
        }

        /// <summary>
        /// Sets be given items as checked or unchecked.
        /// </summary>
        public void SetItemsChecked<T>(IEnumerable<T> objects, bool checkedValue = true)
        {
            foreach (var obj in objects)
                SetItemChecked(obj, checkedValue);
        }


        /// <summary>
        /// Refreshes the identifiers of the displayed items (e.g. if a underlying object changes its ToString value
        /// this function can be useful).
        /// </summary>
        public void Refresh()
        {
            // Reads each item from its checkbox Tag, so items added directly with Add are
            // refreshed as well.
            for(int i = 0; i < list.Children.Count; i++)
            {
                CheckBox box = list.Children[i] as CheckBox;
                if(box != null)
                    box.Content = box.Tag == null ? "<Leer>" : box.Tag.ToString();
            }
        }

        /// <summary>
        /// Can be used to filter the displayed ressources. It needs to return true to diplay the given object or
        /// false to hide it. The predicates parameter is the underlying object instance.
        /// If the predicate is null, all items will be shown again.
        /// </summary>
        public void Filter(Func<object, bool> predicate)
        {
            Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < list.Children.Count; i++)
                {
                    CheckBox box = list.Children[i] as CheckBox;
                    if (box != null)
                    {
                        bool show = predicate == null || predicate(box.Tag);
                        // Collapsed, not Hidden, so filtered items take no space. Their checked
                        // state is kept and still counted by CheckedItems.
                        box.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            });
        }

        #endregion


    }
}
