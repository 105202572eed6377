using zalnetec.awm.Data;
using Zalnetec.Library.Visuals;
using System.Windows.Forms;
using Zennetia.SyraLor;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Maps.Tools.Transport
{
    /// <summary>
    /// Removes points which are neighbours to the click action.
    /// </summary>
    public class RemovePointBaseTool<T> : MapTool where T : PointBase
    {
        /// <summary>
        /// Removals act directly on the sequence passed in.
        /// </summary>
        private IPointBaseSequence<T> candidates;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemovePointBaseTool{T}"/> class with the name <paramref name="name"/>,
        /// the <see cref="MapTool.ClickRadius"/> <paramref name="clickRadius"/> and the <paramref name="candidates"/>.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="clickRadius"></param>
        /// <param name="candidates"></param>
        public RemovePointBaseTool(string name, int clickRadius, IPointBaseSequence<T> candidates) : base(name, clickRadius)
        {
            this.candidates = candidates;
            StartupHint = "Verwenden Sie Alt + Klick zum Wegpunkte löschen";
        }

        /// <summary>
        /// Sets <see cref="Tool.StartupHint"/> as status message on left mouse click.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // A plain click only repeats the hint; deleting needs Alt.
            OnError(StartupHint);
        }

        /// <summary>
        /// Uses Alt + Click to delete the nearest neighbour. Without Alt, <see cref="Tool.StartupHint"/> will be set as status message.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Alt))
            {
                // Only the single nearest point within ClickRadius is removed on each click.
                T point = KDTreeController.Instance.GetNearestNeighbour(c, ClickRadius, candidates);
                if (point != null)
                {
                    candidates.Remove(point);
                    OnMessage("Punkt wurde gelöscht");
                }
                else
                    OnError("Es wurde kein Punkt im Umkreis von {0} Metern gefunden", ClickRadius);
            }
            else OnError(StartupHint);
        }
    }
}
