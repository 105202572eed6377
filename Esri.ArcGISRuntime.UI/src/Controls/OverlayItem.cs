using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// An item in an <see cref="OverlayItemsControl"/> that is presented inside a <see cref="MapView"/>.
    /// </summary>
    internal class OverlayItem : ContentPresenter
    {
        /// <summary>
        /// Creates a new instance of an <see cref="OverlayItem"/> object.
        /// </summary>
        /// <param name="content">The content to display in the <see cref="OverlayItem"/>.</param>
        /// <param name="contentTemplate">The template used to display the content.</param>
        /// <param name="selector">The optional template selector.</param>
        public OverlayItem(object content, DataTemplate contentTemplate, DataTemplateSelector selector = null)
        {
            // The template is assigned before the content, so the content is presented with this
            // template as soon as it is set. The selector is applied last and may be null.
            ContentTemplate = contentTemplate;
            Content = content;
            ContentTemplateSelector = selector;
        }

        internal MapPoint ProjectedAnchorPoint { get; set; }

        /// <summary>
        /// Resets the anchor value
        /// </summary>
        internal void InvalidateAnchor()
        {
            // A null anchor is the signal for the anchor point to be worked out again on the next
            // layout pass.
            ProjectedAnchorPoint = null;
            // if the parent is a MapOverlayPanel and the content has been generated, lay it out again
            // as we are not using normal content presenter binding
            if (Parent != null)
            {
                // Only a MapOverlayPanel parent positions this item from its anchor, so no other
                // parent is asked to re-arrange.
                var maplayer = Parent as MapOverlayPanel;
                if (maplayer != null)
                {
                    // get content of content presenter
                    var child = VisualTreeHelper.GetChildrenCount(this) > 0 ? VisualTreeHelper.GetChild(this, 0) as FrameworkElement : null;
                    // The check on the first visual child means the panel is only re-arranged once
                    // the template has produced content.
                    if (child != null)
                    {
                        // The panel is re-arranged rather than this presenter, because the panel
                        // decides where each item sits on the map.
                        maplayer.InvalidateArrange();
                    }
                }
            }
        }
    }
}
