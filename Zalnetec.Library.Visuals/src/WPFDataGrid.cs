namespace Zalnetec.Library.Visuals
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The data grid of the awm lists. It is the toolkit's <see cref="Microsoft.Windows.Controls.DataGrid"/>, so the
    /// lists take toolkit columns as well as WPF's own and the toolkit names in code (SelectionMode, CommitEdit,
    /// CellEditEnding) apply to it.
    /// </summary>
    public class WPFDataGrid : Microsoft.Windows.Controls.DataGrid
    {
        /// <summary>
        /// The selected rows' items of the given type, as a new list (it stays as it is when the source is replaced).
        /// </summary>
        public List<T> GetSelectedItems<T>()
        {
            return SelectedItems.OfType<T>().ToList();
        }
    }
}
