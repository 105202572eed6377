/*
 * Map tool that sets or clears the pickup coordinate of collection points. A plain click selects a
 * point through the base class. Ctrl+click stores the clicked coordinate as the selected point's
 * pickup point, and Alt+click clears the pickup point of the nearest point. Other modified clicks
 * do nothing.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Waste.CollectionPoints
{
    public class SetPickupPointTool : SelectPointObjectTool<CollectionPoint>
    {
        public SetPickupPointTool(ResourceManager resources) : base("Abholpunkt festlegen", resources)
        {
            HelpPage = "Sammelstellen#Abholpunkt_festlegen";
            StartupHint = "Mit einem Klick eine Sammelstelle auswählen, mit Strg + Klick den Abholpunkt festlegen, mit Alt + Klick Abholpunkt löschen";
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Control))
            {
                if (selectedObject == null)
                {
                    OnError("Wählen Sie zuerst eine Sammelstelle mit einem Klick aus!");
                    return;
                }
                
                // The raw click coordinate is stored without snapping to the road network, and no
                // message is shown.
                selectedObject.PickupPoint = c;
            }
            else if (IsKeyPressed(k, Keys.Alt))
            {
                // Alt acts on the nearest point to the click, which need not be the selected one.
                var colPoint = GetNearestPoint(c);
                if (colPoint != null)
                {
                    // LatLon.Empty marks the pickup point as unset.
                    colPoint.PickupPoint = LatLon.Empty;
                    OnMessage("Abholpunkt wurde entfernt");    
                } else
                {
                    // The radius in the message comes from the configuration rather than from the
                    // tool's ClickRadius.
                    OnError("Es wurde keine Sammelstelle im Umkreis von {0} Metern gefunden", PrisatraLibraryConfiguration.Instance.Search.ClickRadius);
                }
            }
        }
    }
}
