namespace Zalnetec.Library.Visuals
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Marks the controls of a window whose input is invalid (red border, message as tool tip) until the window's
    /// errors are cleared.
    /// </summary>
    public static class ErrorService
    {
        private class MarkedControl
        {
            public Control Control;
            public Brush BorderBrush;
            public object ToolTip;
        }

        private static readonly ConditionalWeakTable<DependencyObject, List<MarkedControl>> errors =
            new ConditionalWeakTable<DependencyObject, List<MarkedControl>>();

        public static void Add(DependencyObject owner, Control control, string message)
        {
            errors.GetOrCreateValue(owner).Add(new MarkedControl { Control = control, BorderBrush = control.BorderBrush, ToolTip = control.ToolTip });
            control.BorderBrush = Brushes.Red;
            control.ToolTip = message;
        }

        public static void Clear(DependencyObject owner)
        {
            var marked = errors.GetOrCreateValue(owner);
            for (int i = marked.Count - 1; i >= 0; i--)
            {
                marked[i].Control.BorderBrush = marked[i].BorderBrush;
                marked[i].Control.ToolTip = marked[i].ToolTip;
            }
            marked.Clear();
        }

        public static bool HasErrors(DependencyObject owner)
        {
            return errors.GetOrCreateValue(owner).Count > 0;
        }
    }
}
