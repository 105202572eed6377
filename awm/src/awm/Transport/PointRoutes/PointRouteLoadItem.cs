using zalnetec.awm.Planning.Tours;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// The few columns of a stored point route that the load list shows and filters by; the route
    /// itself is loaded by id or name when chosen.
    /// </summary>
    public class PointRouteLoadItem : PropertyChangedNotifier
    {
        private bool isChecked;

        public PointRouteLoadItem(int id, string name, EditState editState, bool isReleased, Tour tour)
        {
            Id = id;
            Name = name;
            EditState = editState;
            IsReleased = isReleased;
            Tour = tour;
        }

        public int Id { get; }

        public string Name { get; }

        public EditState EditState { get; }

        public bool IsReleased { get; }

        public Tour Tour { get; }

        /// <summary>
        /// Whether the row is ticked in the load list.
        /// </summary>
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
