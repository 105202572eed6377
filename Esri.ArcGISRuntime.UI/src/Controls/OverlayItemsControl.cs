using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Esri.ArcGISRuntime.Internal;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// A control that is similar to <see cref="ItemsControl"/>, but allows the items to be placed and oriented
    /// at points in a world coordinate system.  This control is used as a base for other controls in this library 
    /// and is not normally used directly.
    /// 
    /// <see cref="OverlayItemsControl"/> is used as a base class for the <see cref="MapOverlayView"/> and is
    /// not normally used directly.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Items")]
    public sealed class OverlayItemsControl : DependencyObject
    {
        /// <summary>
        /// The collection is created once and never replaced, so the CollectionChanged handler
        /// attached in the constructor stays valid for the control's whole life.
        /// </summary>
        private readonly OverlayItemsCollection _collection;
        /// <summary>
        /// The listener is weak, so a long-lived source collection does not keep this control alive
        /// through its event.
        /// </summary>
        private WeakEventListener<OverlayItemsControl, System.Collections.Specialized.INotifyCollectionChanged, object, System.Collections.Specialized.NotifyCollectionChangedEventArgs> _itemsSourceWeakEventListener;

        /// <summary>
        /// Creates a new instance of an <see cref="OverlayItemsControl"/>.
        /// </summary>
        public OverlayItemsControl()
        {
            _collection = new OverlayItemsCollection();
            // Every change to Items, whether manual or driven by the source, reaches the map
            // through this handler.
            _collection.CollectionChanged += Collection_CollectionChanged;
        }

        internal MapOverlayPanel MapLayer { get; set; }

        /// <summary>
        /// Gets the collection used to generate the content.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public OverlayItemsCollection Items
        {
            get { return _collection; }
        }

        /// <summary>
        /// Gets or sets the collection used to generate the content.
        /// </summary>
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> dependency property. 
        /// </summary>
        /// <remarks>
        /// <para>Identifies the
        /// <see cref="ItemsSource" /> dependency property.</para>
        /// </remarks>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
            "ItemsSource",
            typeof(System.Collections.IEnumerable),
            typeof(OverlayItemsControl),
            new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as OverlayItemsControl;

            IEnumerable source = e.NewValue as IEnumerable;
            // Items from the previous source are cleared with the internal call, because the
            // collection is still read-only at this point.
            if (e.OldValue != null)
            {
                control._collection.ClearInternal();
                // unsubscribe from old event if there was one
                if (control._itemsSourceWeakEventListener != null)
                {
                    control._itemsSourceWeakEventListener.Detach();
                    control._itemsSourceWeakEventListener = null;
                }
            }

            if (source != null)
            {
                // Manually added items and a bound source cannot be mixed. A source can only be
                // set once Items is empty.
                if (control.Items.Count > 0) throw new InvalidOperationException("Items must be empty before using Items Source");
                // The current contents are copied before subscribing, so later change events are
                // applied on top of this snapshot.
                control._collection.AddRange((IEnumerable)source);
                var observableItemsSource = source as INotifyCollectionChanged;
                if (observableItemsSource != null)
                {
                    control._itemsSourceWeakEventListener = new WeakEventListener<OverlayItemsControl, INotifyCollectionChanged, object, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(control, observableItemsSource)
                    {
                        OnEventAction = (instance, sender, p) => instance.ItemSourceAsINotifyCollectionChanged_CollectionChanged(sender, p),
                        OnDetachAction = (instance, observable, weakListener) => observable.CollectionChanged -= weakListener.OnEvent
                    };
                    // The subscription is removed again through OnDetachAction when the source is
                    // replaced or cleared.
                    observableItemsSource.CollectionChanged += control._itemsSourceWeakEventListener.OnEvent;
                }
            }

            // if not null then lock off additional manual additions to Items collection
            control._collection.IsReadOnly = source != null;
        }

        private void ItemSourceAsINotifyCollectionChanged_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            System.Collections.IEnumerable newItems = e.NewItems;
            System.Collections.IEnumerable oldItems = e.OldItems;
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // entire collection reset, hence new and old items not set
                newItems = sender as System.Collections.IEnumerable;
                // A Reset carries no item lists, so everything is cleared and the whole sender is
                // re-added below as new items.
                Items.ClearInternal();
            }

            // first remove old items from my items collection
            if (oldItems != null)
            {
                // Removals are done before additions, so a Replace event removes the old item
                // before its successor is appended.
                foreach (var item in oldItems)
                {
                    // must respect that null cannot be an item type in an OverlayItemsControl
                    if (item != null)
                    {
                        Items.RemoveInternal(item);
                    }
                }
            }

            if (newItems != null)
            {
                // New items are appended to the end of Items, whatever position the source
                // reported for them.
                Items.AddRange((System.Collections.IEnumerable)newItems);
            }
        }

        private void Collection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Containers are only built while a panel is attached. Changes made with no panel
            // attached create no elements.
            if (MapLayer != null)
            {
                System.Collections.IEnumerable newItems = e.NewItems;
                System.Collections.IEnumerable oldItems = e.OldItems;
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    // entire collection reset, hence new and old items not set
                    newItems = sender as System.Collections.IList;
                    MapLayer.Children.Clear();
                }
                if (newItems != null)
                    foreach (var item in newItems)
                    {
                        // must respect that null cannot be an item type in an OverlayItemsControl
                        var overlayItem = new OverlayItem(item, ItemTemplate, null);
                        // Each new container takes the ItemTemplate value at the time it is
                        // created.
                        MapLayer.Children.Add(overlayItem);
                    }
                if (oldItems != null)
                    foreach (var item in oldItems)
                    {
                        // Containers are matched to items by reference equality on Content. Only
                        // the first match is removed, so a duplicated item loses one container per
                        // removal.
                        var overlayItem = MapLayer.Children.OfType<OverlayItem>().Where(a => a.Content == item).FirstOrDefault();
                        if (overlayItem != null) MapLayer.Children.Remove(overlayItem);
                    }

            }
        }

        /// <summary>
        /// Gets or sets the template used to display the items.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Existing containers get the new template here. Containers created later take it from
        /// ItemTemplate when they are built.
        /// </summary>
        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (OverlayItemsControl)d;
            DataTemplate template = (DataTemplate)e.NewValue;
            if (control.MapLayer != null)
            {
                var containers = control.MapLayer.Children.OfType<OverlayItem>();
                foreach (var item in containers)
                {
                    // use overlay item which is a container pre-configured with defaults
                    // so that any filling can be done by the overlay item, even if data bound
                    item.ContentTemplate = template;
                }
            }
        }

        /// <summary>
        /// Identifies the <see cref="ItemTemplate"/> dependency property. 
        /// </summary>
        /// <remarks>
        /// <para>Identifies the <see cref="ItemTemplate" /> dependency property.</para>
        /// </remarks>
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(OverlayItemsControl),
            new PropertyMetadata(null, OnItemTemplatePropertyChanged));
    }
}
