/*
 * A generic base map tool that turns modifier-clicks on the map into select, create, move and
 * delete actions on points of type T, or, in draw mode, into adding, removing and closing a chain
 * of points. MapClick picks the action from the modifier key and the enabled flags. Each action
 * first checks its permission flag, then calls a virtual ...Implementation that subclasses can
 * replace, and finishes in an On... method that updates selectedObjects, redraws highlights
 * through the rendering service and raises the matching event. Candidates is the shared pool that
 * nearest-point searches run over and that create, add, remove and delete change. While
 * ListenOnLayer is on, layer events keep it in step with the layer's active objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Esri.ArcGISRuntime.UI.Controls;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.ArcGis.MapTools
{
    /// <summary>
    /// Provides functionality to work with <see cref="PointObject"/>.
    /// </summary>
    public abstract class PointObjectToolArcGis<T> : AbstractMapToolArcGis where T : PointObject
    {
        /// <summary>
        /// Only records the flag; the property setter is what attaches or detaches the layer
        /// handlers.
        /// </summary>
        private bool listenOnLayer;

        /// <inheritdoc />
        public bool ListenOnLayer
        {
            get => listenOnLayer;
            set
            {
                listenOnLayer = value;

                // The layer for T is looked up on each set. If it is null nothing is attached or
                // detached, and any exception is swallowed, so the flag keeps its new value either
                // way.
                if (listenOnLayer)
                {
                    try
                    {
                        var layer = Impl.Instance.Resources.GetILayer<T>();
                        if (layer != null)
                        {
                            layer.ItemsAdded += Layer_ItemsAdded;
                            layer.ItemsRemoved += Layer_ItemsRemoved;
                            layer.ItemsIsActiveChanged += Layer_ItemsIsActiveChanged;
                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        var layer = Impl.Instance.Resources.GetILayer<T>();
                        if (layer != null)
                        {
                            layer.ItemsAdded -= Layer_ItemsAdded;
                            layer.ItemsRemoved -= Layer_ItemsRemoved;
                            layer.ItemsIsActiveChanged -= Layer_ItemsIsActiveChanged;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <inheritdoc />
        public LinkedList<T> SelectedObjects
        {
            get => selectedObjects;
            set
            {
                // A null selection is stored as an empty list, and OnSelected then copies it
                // again, so every assignment re-highlights and raises Selected.
                if (value == null)
                    value = new LinkedList<T>();
                selectedObjects = value;
                OnSelected(selectedObjects);
            }
        }
        
        private bool isSelectEnabled;
        
        /// <inheritdoc />
        public bool IsSelectEnabled
        {
            get => isSelectEnabled;
            set
            {
                // Setting any of the four action flags, even to false, switches draw mode off. The
                // field is written directly, so no hint is refreshed.
                isSelectEnabled = value;
                isDrawEnabled = false;
            }
        }
        
        private bool isCreateEnabled;
        
        /// <inheritdoc />
        public bool IsCreateEnabled
        {
            get => isCreateEnabled;
            set
            {
                isCreateEnabled = value;
                isDrawEnabled = false;
            }
        }
        
        private bool isMoveEnabled;
        
        /// <inheritdoc />
        public bool IsMoveEnabled
        {
            get => isMoveEnabled;
            set
            {
                isMoveEnabled = value;
                isDrawEnabled = false;
            }
        }
        
        private bool isDeleteEnabled;

        /// <inheritdoc />
        public bool IsDeleteEnabled
        {
            get => isDeleteEnabled;
            set
            {
                isDeleteEnabled = value;
                isDrawEnabled = false;
            }
        }
        
        private bool isDrawEnabled;

        /// <inheritdoc />
        public bool IsDrawEnabled
        {
            get => isDrawEnabled;
            set
            {
                isDrawEnabled = value;
                // Turning draw mode on clears the four action flags, and setting any of them
                // clears draw mode, so draw mode is never on together with select, create, move or
                // delete.
                if (isDrawEnabled)
                {
                    isSelectEnabled = false;
                    isCreateEnabled = false;
                    isMoveEnabled = false;
                    isDeleteEnabled = false;
                }
            }
        }

        /// <summary>
        /// Permission flags checked by the action wrappers before any Implementation runs. They
        /// default to false, so each action reports a permission error until granted. Add, Remove
        /// and Close all share HasDrawUac.
        /// </summary>
        public bool HasSelectUac { get; set; }
        public bool HasCreateUac { get; set; }
        public bool HasMoveUac { get; set; }
        public bool HasDeleteUac { get; set; }
        public bool HasDrawUac { get; set; }
        
        /// <inheritdoc />
        public event DataEventHandler<ICollection<T>> Selected;

        /// <inheritdoc />
        public event DataEventHandler<T> Created;

        /// <inheritdoc />
        public event DataEventHandler<ICollection<T>> Moved;

        /// <inheritdoc />
        public event GenericBooleanEventHandler<T> DeleteRequested;

        /// <inheritdoc />
        public event DataEventHandler<T> Added;

        /// <inheritdoc />
        public event DataEventHandler<T> Removed;

        /// <inheritdoc />
        public event DataEventHandler<ICollection<T>> Closed;
        
        /// <summary>
        /// Point pool searched by select, delete and remove. UpdateCandidates may replace the list
        /// object, so a reference kept elsewhere can go stale.
        /// </summary>
        public IList<T> Candidates = new List<T>();

        private protected System.Drawing.Color selectedColor = System.Drawing.Color.Black;
        /// <summary>
        /// Current selection; the On... methods replace it with a fresh list rather than editing it
        /// in place.
        /// </summary>
        private protected LinkedList<T> selectedObjects = new LinkedList<T>();

        /// <inheritdoc cref="AbstractMapTool"/>
        protected PointObjectToolArcGis(string name, EsriRenderingService renderingService, int clickRadius, System.Drawing.Color? selectedColor = null)
            : base(name, renderingService, clickRadius)
        {
            // A null argument keeps the black default.
            this.selectedColor = selectedColor ?? this.selectedColor;
        }

        /// <inheritdoc />
        public override void MapClick(GeoViewTappedEventArgs e)
        {
            // The hint is refreshed on every click, whether or not a branch below runs.
            ShowHint();

            // Modifiers are compared with ==, so a combination such as Ctrl+Shift matches no
            // branch. Plain, Shift and Alt clicks each appear twice, once for the action flags and
            // once for draw mode, and the two sets cannot both be on. Ctrl has no draw-mode
            // meaning.
            if (e.Modifiers == ModifierKeys.None && IsSelectEnabled)
            {
                Select(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Shift && IsCreateEnabled)
            {
                Create(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Control && IsMoveEnabled)
            {
                Move(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Alt && IsDeleteEnabled)
            {
                Delete(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.None && IsDrawEnabled)
            {
                Add(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Shift && IsDrawEnabled)
            {
                Close(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Alt && IsDrawEnabled)
            {
                Remove(e.Location);
            }
        }

        /// <inheritdoc />
        public override void Deactivate()
        {
            // Only highlights registered under this tool are cleared here; those set under Owner
            // are left to subclasses.
            RenderingService.ClearHighlightedPoints(this);

            if(ListenOnLayer)
                ListenOnLayer = false;

            base.Deactivate();
        }
        
        protected virtual void OnSelected(ICollection<T> items)
        {
            // Copies items, so later changes to the caller's collection do not alter the
            // selection. Old highlights in selectedColor are removed before the new set is drawn.
            selectedObjects = new LinkedList<T>(items);
            RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
            // Highlights are removed and set under Owner when there is one.
            RenderingService.SetHighlightedPoints(Owner ?? this, SelectedObjects, selectedColor);
            // Subscribers receive the caller's collection, not the copy.
            Selected?.Invoke(this, items);
        }
        
        protected void Select(MapPoint p)
        {
            if (!HasSelectUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Selektieren'.");
                return;
            }

            // The base search runs over Candidates, but an override of SelectImplementation may
            // search another list.
            SelectImplementation(p, Candidates);
        }

        protected virtual void SelectImplementation(MapPoint p, IList<T> candidates)
        {
            // A null result is treated as no point within ClickRadius. The selection is then
            // cleared through the setter, which raises Selected with an empty list before the
            // error is reported.
            var (obj, _, _) = ArcGisHelper.GetNearestPoint(p, candidates, ClickRadius);

            if (obj == null)
            {
                SelectedObjects = null;
                OnError($"Es wurde kein Punkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // A hit replaces the whole selection with that one object.
            OnSelected(new List<T>{ obj });
        }
        
        protected void OnCreated(T item)
        {
            // The created item becomes the sole selection and is highlighted, without raising
            // Selected.
            selectedObjects = new LinkedList<T>(new List<T>{ item });
            RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
            RenderingService.SetHighlightedPoints(Owner ?? this, SelectedObjects, selectedColor);
            Created?.Invoke(this, item);
        }
        
        protected void Create(MapPoint p)
        {
            if (!HasCreateUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Erstellen'.");
                return;
            }

            CreateImplementation(p);
        }

        protected virtual void CreateImplementation(MapPoint p)
        {
            // T needs a public parameterless constructor, since Activator.CreateInstance<T> throws
            // MissingMethodException otherwise.
            var obj = Activator.CreateInstance<T>();
            // The position comes from PointObject's own MapPoint conversion, as in
            // AddImplementation.
            obj.Position = new PointObject(p).Position;
            // The new object joins Candidates at once, so a later plain click can select it.
            Candidates.Add(obj);
            OnCreated(obj);
        }
        
        protected void OnMoved(ICollection<T> items)
        {
            selectedObjects = new LinkedList<T>(items);
            RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
            RenderingService.SetHighlightedPoints(Owner ?? this, SelectedObjects, selectedColor);
            Moved?.Invoke(this, items);
        }

        protected void Move(MapPoint p)
        {
            if (!HasMoveUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Verschieben'.");
                return;
            }

            MoveImplementation(p);
        }

        protected virtual void MoveImplementation(MapPoint p)
        {
            // Moving needs a prior selection, normally made by a plain click.
            if (!SelectedObjects.Any())
            {
                OnError("Wählen Sie zuerst einen Punkt zum Verschieben aus!");
                return;
            }

            // Every selected object gets the same clicked position, so moving several places them
            // on one spot.
            SelectedObjects.ForEach(obj => { obj.Position = new PointObject(p).Position; });
            OnMoved(SelectedObjects);
        }

        protected virtual bool OnDeleteRequested(T item)
        {
            // With no subscriber the request is refused and nothing is deleted. With several
            // subscribers, the result of the last handler invoked decides.
            return DeleteRequested != null && DeleteRequested(this, item);
        }

        protected void Delete(MapPoint p)
        {
            if (!HasDeleteUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Löschen'.");
                return;
            }

            DeleteImplementation(p, Candidates);
        }

        protected virtual void DeleteImplementation(MapPoint p, IList<T> candidates)
        {
            var (obj, _, _) = ArcGisHelper.GetNearestPoint(p, candidates, ClickRadius);

            if (obj == null)
            {
                OnError($"Es wurde kein Punkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // Only an approved deletion removes the object and clears the selection and
            // highlights, and no further event follows. A refusal changes nothing.
            if (OnDeleteRequested(obj))
            {
                candidates.Remove(obj);
                selectedObjects = new LinkedList<T>();
                RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
            }
        }
        
        protected void OnAdded(T item)
        {
            // Adding in draw mode drops any selection and its highlights. The added point itself
            // is not highlighted.
            selectedObjects = new LinkedList<T>();
            RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
            Added?.Invoke(this, item);
        }

        protected void Add(MapPoint p)
        {
            if (!HasDrawUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Erstellen'.");
                return;
            }

            AddImplementation(p);
        }

        protected virtual void AddImplementation(MapPoint p)
        {
            var obj = Activator.CreateInstance<T>();
            // The position comes from PointObject's own MapPoint conversion, as in
            // CreateImplementation.
            obj.Position = new PointObject(p).Position;
            Candidates.Add(obj);
            OnAdded(obj);
        }
        
        protected void OnRemoved(T item)
        {
            selectedObjects = new LinkedList<T>();
            RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
            Removed?.Invoke(this, item);
        }

        protected void Remove(MapPoint p)
        {
            if (!HasDrawUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Erstellen'.");
                return;
            }

            RemoveImplementation(p);
        }

        protected virtual void RemoveImplementation(MapPoint p)
        {
            // Removal in draw mode deletes the nearest candidate without raising DeleteRequested,
            // unlike Delete.
            var (obj, _, _) = ArcGisHelper.GetNearestPoint(p, Candidates, ClickRadius);

            if (obj == null)
            {
                OnError($"Es wurde kein Punkt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            Candidates.Remove(obj);
            OnRemoved(obj);
        }
        
        protected void OnClosed(IList<T> items)
        {
            Closed?.Invoke(this, items);
        }

        protected void Close(MapPoint p)
        {
            if (!HasDrawUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Erstellen'.");
                return;
            }

            CloseImplementation(p);
        }

        protected virtual void CloseImplementation(MapPoint p)
        {
            // The check counts points before the closing click, which adds one more. For example,
            // with two points placed, Shift+click adds a third and Closed receives all three.
            if (Candidates.Count < 2)
            {
                OnError("Es müssen mindestens zwei Punkte vorhanden sein, um den Bereich abzuschließen.");
                return;
            }

            // AddImplementation raises Added for the closing point before Closed is raised with
            // the live Candidates list.
            AddImplementation(p);
            OnClosed(Candidates);
        }

        protected override string GetHint()
        {
            // A non-empty startupHint takes precedence over the generated text.
            if (!string.IsNullOrEmpty(startupHint))
                return startupHint;

            var hint = string.Empty;

            // Each enabled mode appends a phrase. The first phrase starts with "Mit" and each
            // later one with " und mit".
            if (IsSelectEnabled)
            {
                hint += (hint == string.Empty ? "Mit" : " und mit") + " Klick selektieren" ;
            }

            if (IsCreateEnabled)
            {
                hint += (hint == string.Empty ? "Mit" : " und mit") + " Shift + Klick hinzufügen" ;
            }

            if (IsMoveEnabled)
            {
                hint += (hint == string.Empty ? "Mit" : " und mit") + " Strg + Klick verschieben" ;
            }

            if (IsDeleteEnabled)
            {
                hint += (hint == string.Empty ? "Mit" : " und mit") + " Alt + Klick löschen";
            }

            if (IsDrawEnabled)
            {
                hint += (hint == string.Empty ? "Mit" : " und mit") + " Klick erstellen und mit Alt + Klick löschen und mit Shift + Klick abschließen";
            }

            if (!string.IsNullOrEmpty(hint))
            {
                // Every " und" before the last "und" becomes a comma. With select, create and
                // delete on, "Mit Klick selektieren und mit Shift + Klick hinzufügen und mit Alt +
                // Klick löschen" becomes "Mit Klick selektieren, mit Shift + Klick hinzufügen und
                // mit Alt + Klick löschen". The draw phrase contains two "und" itself, so the
                // split falls inside it.
                int lastAndIndex = hint.LastIndexOf("und", StringComparison.Ordinal);

                if (lastAndIndex >= 0)
                {
                    hint = hint.Substring(0, lastAndIndex).Replace(" und", ",") + hint.Substring(lastAndIndex);
                }
            }

            return hint;
        }

        private void Layer_ItemsAdded(object sender, IEnumerable<LayerObject> itemsAdded)
        {
            // Added items go through the same IsActive test as activity changes, so an inactive
            // object that is added does not become a candidate.
            UpdateCandidates(itemsAdded);
        }

        private void Layer_ItemsRemoved(object sender, IEnumerable<LayerObject> itemsRemoved)
        {
            // Removed layer objects that are not T are skipped. ToList takes a snapshot before
            // Candidates is changed.
            foreach (var item in itemsRemoved.OfType<T>().ToList())
                Candidates.Remove(item);
        }

        private void Layer_ItemsIsActiveChanged(IEnumerable<LayerObject> objects)
        {
            UpdateCandidates(objects);
        }

        private void UpdateCandidates(IEnumerable<LayerObject> objects)
        {
            // A snapshot keyed by T's default equality lets the parallel loop test membership
            // without touching the list. Candidates must hold no duplicates, since ToDictionary
            // throws on a repeated key.
            var currentItems = new ConcurrentDictionary<T, byte>(Candidates.ToDictionary(c => c, c => (byte)0));
            var added = new ConcurrentBag<T>();
            var removed = new ConcurrentBag<T>();


            // Each object is sorted in parallel: an active object that is not yet a candidate goes
            // to added, an inactive candidate goes to removed, and any other object is left alone.
            // Every object must be a T, or the cast throws, and Parallel.ForEach surfaces that as
            // an AggregateException.
            Parallel.ForEach(objects, layerObject =>
            {
                var exists = currentItems.ContainsKey((T)(object)layerObject);

                if (layerObject.IsActive)
                {
                    if (!exists)
                        added.Add((T)(object)layerObject);
                }
                else
                {
                    if (exists)
                        removed.Add((T)(object)layerObject);
                }

            });

            // Additions come first, so the count check below compares against the grown list.
            Candidates.AddRange(added);
            
            // When the removal count equals the list size, a new empty list replaces it. For
            // example, with Candidates {a, b}, both a and b inactive and nothing added, 2 == 2 and
            // Candidates becomes empty.
            if (Candidates.Count == removed.Count)
            {
                Candidates = new List<T>();
            }
            else
            {
                Candidates.RemoveRange(removed);
            }
        }
    }
}
