/*
 * Restricts collection point editing to creation: only Shift+click calls Create, and every other
 * click repeats the startup hint as an error.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Waste.CollectionPoints;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Waste.CollectionPoints
{
    public class CreateCollectionPointTool : EditCollectionPointsTool
    {
        public CreateCollectionPointTool(ResourceManager resources) : base(resources) 
        {
            this.StartupHint = "Verwenden Sie Shift + Klick zum Erstellen einer neuen Sammelstelle!";
            // Delete, move and select are switched off so that creation is the only action.
            IsDeleteEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;
            HelpPage = "Neue_Sammelstelle_erstellen";
        }

        /// <summary>
        /// Plain clicks create nothing; they only show the hint.
        /// </summary>
        public override void LeftMouseClick(Point p, LatLon c)
        {
            OnError(StartupHint);
        }


        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Shift))
            {
                this.Create(c);
            }
            else
            {
                OnError(StartupHint);
            }
        }
    }
}
