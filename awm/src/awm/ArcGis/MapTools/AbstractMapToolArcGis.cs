using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Maps.Tools;
using System;

namespace zalnetec.awm.ArcGis.MapTools
{
    /// <summary>
    /// Base for map click tools; subclasses handle the clicks, and messages and errors go through
    /// the event provider.
    /// </summary>
    public abstract class AbstractMapToolArcGis : MapToolEventProvider
    {
        /// <summary>
        /// Used as the highlight owner in derived tools when it is set; otherwise the tool itself
        /// is the owner.
        /// </summary>
        public object Owner { get; set; }
        public string Name { get; set; }
        public string HelpPage { get; set; }
        private protected string startupHint = string.Empty;
        protected int ClickRadius { get; set; }
        protected EsriRenderingService RenderingService { get; set; }
        /// <summary>
        /// Eingabehilfe, die beim Aktivieren der Map-Tool angezeigt wird.
        /// </summary>
        public string StartupHint
        {
            // An explicitly set hint takes priority; an empty or null hint falls back to GetHint,
            // which derived tools build from their enabled actions.
            get => string.IsNullOrEmpty(startupHint) ? GetHint() : startupHint;
            set => startupHint = value;
        }

        public event EventHandler Deactivated;

        protected AbstractMapToolArcGis(string name, EsriRenderingService renderingService, int clickRadius)
        {
            Name = name;
            RenderingService = renderingService;
            ClickRadius = clickRadius;
        }

        /// <summary>
        /// This method is called if the tool is activated
        /// </summary>
        public virtual void Activate() { }

        /// <summary>
        /// This method is called if the tool is deactivated (another tool is chosen or map changeds)
        /// </summary>
        public virtual void Deactivate()
        {
            // Derived tools should call this base method so that listeners learn the tool was
            // switched off.
            Deactivated?.Invoke(this, EventArgs.Empty);
        }

        public void ShowHint()
        {
            OnMessage(StartupHint);
        }

        public abstract void MapClick(GeoViewTappedEventArgs e);

        /// <summary>
        /// The base version only returns the stored hint, which StartupHint has already found empty
        /// when it gets here.
        /// </summary>
        protected virtual string GetHint()
        {
            return startupHint;
        }
    }
}
