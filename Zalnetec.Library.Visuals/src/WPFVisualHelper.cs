namespace Zalnetec.Library.Visuals
{
    using System.Collections.Generic;
    using System.Windows;

    public static class WPFVisualHelper
    {
        /// <summary>
        /// All elements below the given one, depth first. The logical tree is walked, so the content of tabs that were
        /// never shown is included too.
        /// </summary>
        public static IEnumerable<DependencyObject> GetUIElements(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                var element = child as DependencyObject;
                if (element == null)
                    continue;

                yield return element;
                foreach (var descendant in GetUIElements(element))
                    yield return descendant;
            }
        }
    }
}
