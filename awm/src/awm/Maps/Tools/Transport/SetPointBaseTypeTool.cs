using zalnetec.awm.Transport;
using System.Collections.Generic;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport
{
    /// <summary>
    /// A tool to set the <see cref="PointBaseType"/> of <see cref="PointBase"/> in the <see cref="SelectPointObjectTool{T}.Candidates"/> to <see cref="Type"/>.
    /// </summary>
    public class SetPointBaseTypeTool<T> : SelectPointObjectTool<T> where T : PointBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetPointBaseTypeTool{T}"/> class with the candidates <paramref name="candidates"/> and the <paramref name="type"/> which should be set to the points.
        /// </summary>
        /// <param name="candidates"></param>
        /// <param name="type"></param>
        public SetPointBaseTypeTool(IEnumerable<T> candidates, PointBaseType type) : base("Wegpunkt auf '" + type.ToString() + "' setzen", candidates)
        {
            Type = type;
            // The hint mentions a hazard spot whatever Type is, so it does not match other types.
            StartupHint = "Mit Strg + Klick einen Wegpunkt auf der Karte als Gefahrenstelle markieren";
        }

        /// <summary>
        /// Gets or sets the <see cref="PointBaseType"/> which will be set to a nearby point if Strg + Click activates the tool.
        /// </summary>
        public PointBaseType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Sets a hint as status message on left mouse click.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            OnError("Verwenden Sie Strg + Klick");
        }

        /// <summary>
        /// Uses Strg + Click to set the <see cref="PointBaseType"/> of the nearest <see cref="PointObject"/> in <see cref="SelectPointObjectTool{T}.Candidates"/>.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Control))
            {
                // The search uses the candidates fixed at construction.
                T point = GetNearestPoint(c);
                if (point != null)
                {
                    point.Type = Type;
                    OnMessage("Der Typ des Punktes wurde verändert");
                }
                else
                    OnError("Es wurde kein Punkt im Umkreis von '{0}' Metern gefunden.", ClickRadius);
            }
            else
                OnError("Verwenden Sie Strg + Klick");
        }
    }
}
