/*
 * Base UI Automation peer for a GeoView; derived peers call BeginInteracting before driving
 * navigation, and Complete clears the view's interacting flag afterwards.
 */
namespace Esri.ArcGISRuntime.UI.Controls
{
    using System.ComponentModel;
    using System.Windows.Automation.Peers;
    using Esri.ArcGISRuntime.UI;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class GeoViewAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly GeoView _geoView;

        internal GeoViewAutomationPeer(GeoView owner)
            : base(owner)
        {
            _geoView = owner;
        }

        internal void BeginInteracting()
        {
            _geoView.SetIsInteracting(true, true);
        }

        public void Complete()
        {
            _geoView.SetIsInteracting(false, false);
        }
    }
}
