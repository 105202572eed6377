/*
 * Location subtype with two extra flags, pause and co-driver drop-off. Both start false and use
 * the base's setter pattern: report the change to SetDirty, store the value, then raise
 * PropertyChanged.
 */
using Zalnetec.Library.Data;

namespace zalnetec.awm.Geographic.Locations
{
    /// <summary>
    /// Stellt einen Touren spezifischen Ort dar
    /// </summary>
    public class TourLocation : Location
    {
        private bool isPause=false;
        private bool isCoDriverDropOff=false;

        public bool IsPause
        {
            get { return isPause; }
            set { SetDirty(isPause, value); isPause = value; OnPropertyChanged("IsPause"); }
        }

        public bool IsCoDriverDropOff
        {
            get { return isCoDriverDropOff; }
            set { SetDirty(isCoDriverDropOff, value); isCoDriverDropOff = value; OnPropertyChanged("IsCoDriverDropOff"); }
        }
    }
}
