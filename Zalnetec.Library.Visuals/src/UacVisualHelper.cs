namespace Zalnetec.Library.Visuals
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Shows, hides, locks and unlocks controls by the user's access rights (the caller passes whether the right is
    /// granted).
    /// </summary>
    public static class UacVisualHelper
    {
        /// <summary>
        /// A control without the right is collapsed, so it takes no space. A null element (e.g. a menu item looked up
        /// by name that is not there) is ignored.
        /// </summary>
        public static void SetVisibility(this UIElement element, bool isAllowed)
        {
            if (element != null)
                element.Visibility = isAllowed ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetVisibility(this DataGridColumn column, bool isAllowed)
        {
            if (column != null)
                column.Visibility = isAllowed ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Looks up the named element inside the given element (e.g. a menu item of a context menu).
        /// </summary>
        public static void SetVisibility(this FrameworkElement parent, string name, bool isAllowed)
        {
            if (parent != null)
                SetVisibility(LogicalTreeHelper.FindLogicalNode(parent, name) as UIElement, isAllowed);
        }

        public static void SetEnabled(this UIElement element, bool isAllowed)
        {
            if (element != null)
                element.IsEnabled = isAllowed;
        }

        public static void SetReadOnly(this DataGridColumn column, bool isReadOnly)
        {
            if (column != null)
                column.IsReadOnly = isReadOnly;
        }

        public static void SetReadOnly(this TextBox textBox, bool isReadOnly)
        {
            if (textBox != null)
                textBox.IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// Combo boxes and check boxes have no read-only state that stops a change of the selection, so they are
        /// disabled instead.
        /// </summary>
        public static void SetReadOnly(this Control control, bool isReadOnly)
        {
            if (control != null)
                control.IsEnabled = !isReadOnly;
        }
    }
}
