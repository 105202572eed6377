using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace zalnetec.awm.Maps.Tools
{
    /// <summary>
    /// Map tool that picks the nearest candidate point within ClickRadius of a left click and
    /// raises Selected; subclasses override SelectImplementation to change what a click does.
    /// </summary>
    public class SelectPointObjectTool<T> : MapTool where T : PointObject
    {
        /// <summary>
        /// The ResourceManager containing all ILayers.
        /// </summary>
        protected ResourceManager resources;
        /// <summary>
        /// The object which is selected by the tool.
        /// </summary>
        protected T selectedObject;
        /// <summary>
        /// <see cref="IMapRenderer"/> which is used if <see cref="RenderSelected"/> is <c>true</c>.
        /// </summary>
        protected SelectedPointRenderer renderer = new SelectedPointRenderer();

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectPointObjectTool{T}"/> class with the name <paramref name="name"/> and the data of <paramref name="resources"/>.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="resources"></param>
        public SelectPointObjectTool(string name, ResourceManager resources) : base(name)
        {
            this.resources = resources;
            // The layer handlers keep Candidates in step with the active items of the layer;
            // Dispose unhooks them, so a tool that is not disposed stays reachable from the layer.
            resources.GetILayer<T>().ItemsChanged += Layer_ItemsChanged;
            resources.GetILayer<T>().ItemsIsActiveChanged += Layer_ItemsIsActiveChanged;
            // Only active objects are selectable; inactive ones are filtered out here and again on
            // every layer change.
            Candidates = resources.GetAllActive<T>();
            StartupHint = "Wählen Sie mit einem Klick einen Punkt auf der Karte aus";
            IsSelectEnabled = true;
            RenderSelected = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectPointObjectTool{T}"/> class with the name <paramref name="name"/> and the candidates <paramref name="candidates"/> as possible selections.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="candidates"></param>
        public SelectPointObjectTool(string name, IEnumerable<T> candidates) : base(name)
        {
            // Candidates is taken as given and never refreshed, because resources stays null and
            // no layer events are hooked in this constructor.
            Candidates = candidates;
            StartupHint = "Wählen Sie mit einem Klick einen Punkt auf der Karte aus";
            IsSelectEnabled = true;
            RenderSelected = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectPointObjectTool{T}"/> class with the name <paramref name="name"/> as possible selections.
        /// </summary>
        /// <param name="name">Initializes a new instance of the <see cref="SelectPointObjectTool{T}"/> class with the name <paramref name="name"/> as possible selections.</param>
        public SelectPointObjectTool(string name) : base(name)
        {
            // Candidates stays null until a caller or subclass sets it, so GetNearestPoint must
            // not run before then.
            StartupHint = "Wählen Sie mit einem Klick einen Punkt auf der Karte aus";
            IsSelectEnabled = true;
            RenderSelected = true;
        }

        /// <summary>
        /// Releases all resources used by <see cref="SelectPointObjectTool{T}"/> and its child nodes.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Only the ResourceManager constructor subscribes to layer events, so only that path
            // has handlers to remove.
            if (resources != null)
            {
                resources.GetILayer<T>().ItemsChanged -= Layer_ItemsChanged;
                resources.GetILayer<T>().ItemsIsActiveChanged -= Layer_ItemsIsActiveChanged;
            }
        }

        private void Layer_ItemsChanged(ILayer sender)
        {
            // Any change to the layer rebuilds the full candidate set rather than patching it.
            Candidates = resources.GetAllActive<T>();
        }

        private void Layer_ItemsIsActiveChanged(IEnumerable<LayerObject> objects)
        {
            Candidates = resources.GetAllActive<T>();
        }

        /// <summary>
        /// Gets or sets the objects which can be selected.
        /// </summary>
        public virtual IEnumerable<T> Candidates
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a bool indicating if the selected objects should be rendered to the map.
        /// </summary>
        public bool RenderSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a bool indicating if the select function is allowed or enabled.
        /// </summary>
        public bool IsSelectEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the selected object.
        /// </summary>
        public T SelectedObject
        {
            get { return selectedObject; }
            set { selectedObject = value; }
        }

        /// <summary>
        /// Occurs if the user selected an object.
        /// </summary>
        public event DataEventHandler<T> Selected;

        /// <summary>
        /// Raises <see cref="Selected"/>.
        /// </summary>
        /// <param name="item"></param>
        protected void OnSelected(T item)
        {
            Selected?.Invoke(this, item);
        }

        /// <summary>
        /// Occurs if more than one <see cref="PointObject"/> is neighbour to the selected location.
        /// </summary>
        public event DataEventHandler<IEnumerable<T>> GotMultipleSelectCandidates;

        /// <summary>
        /// Raises <see cref="GotMultipleSelectCandidates"/>.
        /// </summary>
        /// <param name="items"></param>
        protected void RaiseGotMultipleSelectCandidates(IEnumerable<T> items)
        {
            GotMultipleSelectCandidates?.Invoke(this, items);
        }

        /// <summary>
        /// Executes the implementation of a select action.
        /// </summary>
        /// <param name="clickPoint"></param>
        protected void Select(Zennetia.SyraLor.LatLon clickPoint)
        {
            // The permission check lives here so that every subclass override of
            // SelectImplementation is guarded by it.
            if (!IsSelectEnabled)
                throw new Exception("Sie haben keine ausreichende Berechtigung um die Funktion 'Suchen bzw. Auswählen' zu verwenden!");

            SelectImplementation(clickPoint);
        }

        /// <summary>
        /// Implements the specified action once a select action was performed.
        /// </summary>
        /// <param name="clickPoint"></param>
        protected virtual void SelectImplementation(Zennetia.SyraLor.LatLon clickPoint)
        {
            // The previous selection is overwritten even when nothing is found, so a miss clears
            // the rendered selection.
            selectedObject = GetNearestPoint(clickPoint);
            if (selectedObject != null)
            {
                OnSelected(selectedObject);
                OnMessage("{0} wurde ausgewählt.", selectedObject.ToString());
            }
            else
                OnError("Es konnte kein Punkt im Umkreis von {0} Metern gefunden werden", ClickRadius);
        }

        /// <summary>
        /// Searches for a point which is neighbour to <paramref name="c"/> with the maximum distance of <see cref="MapTool.ClickRadius"/>.
        /// The <c>null</c> reference is returned if no point was found.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        protected T GetNearestPoint(Zennetia.SyraLor.LatLon c)
        {
            // Candidates is passed in explicitly, so overriding Candidates in a subclass changes
            // the search set.
            return KDTreeController.Instance.GetNearestNeighbour<T>(c, ClickRadius, Candidates);
        }

        /// <summary>
        /// Handles <see cref="MapTool"/> mouse actions.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        public override void LeftMouseClick(System.Drawing.Point p, Zennetia.SyraLor.LatLon c)
        {
            Select(c);
        }

        /// <summary>
        /// Renders the selected element to the map if <see cref="RenderSelected"/> is <c>true</c>.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="rc"></param>
        public override void Render(System.Drawing.Graphics graphics, Zennetia.SyraLor.RenderContext rc)
        {
            if (RenderSelected)
                renderer.Render(selectedObject, graphics, rc);
        }
    }
}
