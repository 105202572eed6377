namespace Zalnetec.Library.Visuals
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>
    /// Keeps the user's sort of a data grid when its ItemsSource is replaced (a new source gets a fresh, unsorted
    /// view): read the sort before replacing the source, set it again afterwards.
    /// </summary>
    public class DataGridSortHelper
    {
        private readonly DataGrid grid;
        private List<SortDescription> sortDescriptions = new List<SortDescription>();

        public DataGridSortHelper(DataGrid grid)
        {
            this.grid = grid;
        }

        /// <summary>
        /// Remembers the current sort; when the grid is not sorted, an ascending sort by the given property.
        /// </summary>
        public void GetViewSortDescription(string defaultPropertyName)
        {
            sortDescriptions = grid.Items.SortDescriptions.ToList();
            if (sortDescriptions.Count == 0 && !string.IsNullOrEmpty(defaultPropertyName))
                sortDescriptions.Add(new SortDescription(defaultPropertyName, ListSortDirection.Ascending));
        }

        /// <summary>
        /// Applies the remembered sort to the grid's current view and marks the sorted columns' headers.
        /// </summary>
        public void SetViewSortDescription()
        {
            grid.Items.SortDescriptions.Clear();
            foreach (var sortDescription in sortDescriptions)
                grid.Items.SortDescriptions.Add(sortDescription);

            foreach (var column in grid.Columns)
            {
                var sorted = sortDescriptions.Where(s => s.PropertyName == column.SortMemberPath).ToList();
                column.SortDirection = sorted.Count > 0 ? sorted[0].Direction : (ListSortDirection?)null;
            }
        }
    }
}
