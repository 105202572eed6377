using Zalnetec.Library.Data;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Validation.Problems
{
    /// <summary>
    /// Base of all problems a road network validator finds: a description for the list, a
    /// selection flag that decides whether it is highlighted, and its extent on the map.
    /// </summary>
    public abstract class AbstractRoadNetworkValidationProblem : PropertyChangedNotifier
    {
        private bool isSelected;

        /// <summary>
        /// Text shown in the problem list.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Whether the problem is highlighted on the map.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// The object the highlights are registered under (the validation window).
        /// </summary>
        public object Owner { get; set; }

        /// <summary>
        /// Extent of the problem on the map.
        /// </summary>
        public abstract BoundingBox GetBoundingBox();

        /// <summary>
        /// Draws the problem's highlight under <see cref="Owner"/>; problems without a highlight of
        /// their own draw nothing.
        /// </summary>
        public virtual void UpdateHighlight()
        {
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
