namespace Zalnetec.Library.Visuals
{
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public static class VisualExtensions
    {
        /// <summary>
        /// Closes the window on its own dispatcher, so it may be called from a worker thread.
        /// </summary>
        public static void DoClose(this Window window)
        {
            if (window.Dispatcher.CheckAccess())
                window.Close();
            else
                window.Dispatcher.Invoke(new Action(window.Close));
        }

        /// <summary>
        /// The nearest ancestor of the given type, through the visual tree and, where an element has no visual parent
        /// (e.g. inside a popup), through the logical tree. Null if there is none.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found)
                    return found;
                parent = GetParent(parent);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            DependencyObject parent = null;
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(child);
            return parent ?? LogicalTreeHelper.GetParent(child);
        }

        public static BitmapSource Convert(this Bitmap bitmap)
        {
            return BitmapHelper.Convert(bitmap);
        }
    }
}
