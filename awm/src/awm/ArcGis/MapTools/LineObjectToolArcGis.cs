/*
 * Map tool for line objects that routes a click by e.Modifiers: none selects, Shift creates, Ctrl
 * changes and Alt deletes. Each action is gated first by its enable flag and then by its
 * permission flag. Select and delete take the nearest entry of Candidates within ClickRadius via
 * ArcGisHelper.GetNearestLine. OnSelected, OnCreated and OnChanged replace selectedObjects and
 * redraw the highlight through RenderingService before raising their event, so overriding
 * implementations should finish through them. Create and change throw unless a subclass overrides
 * them.
 */
using Zalnetec.Library.Controllers;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Input;

namespace zalnetec.awm.ArcGis.MapTools
{
    public abstract class LineObjectToolArcGis<T> : AbstractMapToolArcGis where T : LineObject
    {
        public event DataEventHandler<ICollection<T>> Selected;
        public event DataEventHandler<T> Created;
        public event DataEventHandler<T> Changed;
        public event GenericBooleanEventHandler<ICollection<T>> DeleteRequested;

        /// <summary>
        /// Für sonstige Iterationen zugriff auf Objekte, die das Tool bereitstellt
        /// </summary>
        public IList<T> Candidates = new List<T>();
        /// <summary>
        /// Highlight colour, red unless the constructor is given another. The same colour is used
        /// to remove the old highlight and to draw the new one.
        /// </summary>
        private protected Color selectedColor = Color.Red;
        /// <summary>
        /// Null becomes an empty list, and OnSelected then stores a copy, so the instance assigned
        /// here is not the one kept.
        /// </summary>
        public LinkedList<T> SelectedObjects
        {
            get => selectedObjects;
            set
            {
                if (value == null) value = new LinkedList<T>();
                selectedObjects = value;
                OnSelected(selectedObjects);
            }
        }
        private protected LinkedList<T> selectedObjects = new LinkedList<T>();

        public bool IsSelectEnabled { get; set; } = false;
        public bool IsCreateEnabled { get; set; } = false;
        public bool IsChangeEnabled { get; set; } = false;
        public bool IsDeleteEnabled { get; set; } = false;
        public bool HasSelectUac { get; set; } = false;
        public bool HasCreateUac { get; set; } = false;
        public bool HasChangeUac { get; set; } = false;
        public bool HasDeleteUac { get; set; } = false;

        protected LineObjectToolArcGis(string name, EsriRenderingService renderingService, int clickRadius, Color? selectedColor = null) :
            base(name, renderingService, clickRadius)
        {
            // A null argument keeps the red default.
            this.selectedColor = selectedColor ?? this.selectedColor;
        }

        // ToolActions............

        public override void MapClick(GeoViewTappedEventArgs e)
        {
            ShowHint();

            // The match is exact, so combinations such as Ctrl+Shift trigger no action.
            if (e.Modifiers == ModifierKeys.None && IsSelectEnabled)
            {
                Select(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Shift && IsCreateEnabled)
            {
                Create(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Control && IsChangeEnabled)
            {
                Change(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Alt && IsDeleteEnabled)
            {
                Delete(e.Location);
            }
        }

        public override void Deactivate()
        {
            // Clears this tool's line highlights before Deactivated is raised; selectedObjects
            // itself is not reset here.
            RenderingService.ClearHighlightedLines(this);
            base.Deactivate();
        }

        // SELECT.............

        /// <summary>
        /// Use this method to fire the Selection event.
        /// </summary>
        protected void OnSelected(ICollection<T> items)
        {
            // Copies the items into a new LinkedList, so later changes to the caller's collection
            // do not affect the stored selection.
            selectedObjects = new LinkedList<T>(items);
            // The old highlight in selectedColor is removed before the new selection is drawn for
            // Owner, or for the tool itself when no Owner is set.
            RenderingService.RemoveHighlightedLines(this, selectedColor);
            RenderingService.SetHighlightedLines(Owner ?? this, SelectedObjects, selectedColor, null, true);

            // Subscribers receive the collection passed in, not the internal copy.
            Selected?.Invoke(this, items);
        }

        protected void Select(MapPoint p)
        {
            if (!HasSelectUac)
            {
                OnError($"Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Selektieren'.");
                return;
            }

            SelectImplementation(p);
        }
        protected virtual void SelectImplementation(MapPoint p)
        {
            // Only the line from the helper's result tuple is used; ClickRadius is in metres, as
            // the error message states.
            LineObject selectedLine = ArcGisHelper.GetNearestLine<T>(p, Candidates, ClickRadius).Item1;

            if (selectedLine == null)
            {
                OnError($"Es wurde kein Abschnitt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            OnSelected(new List<T>() { selectedLine as T });
        }


        // MODIFY.............

        /// <summary>
        /// Use this method to fire the Created event.
        /// </summary>
        protected void OnCreated(T item)
        {
            // A created line becomes the only selected and highlighted object.
            selectedObjects = new LinkedList<T>(new List<T>() { item });
            RenderingService.RemoveHighlightedLines(this, selectedColor);
            RenderingService.SetHighlightedLines(Owner ?? this, SelectedObjects, selectedColor, null, true);

            Created?.Invoke(this, item);
        }

        protected void Create(MapPoint p)
        {
            if (!HasCreateUac)
            {
                OnError($"Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Erstellen'.");
                return;
            }

            CreateImplementation(p);
        }
        protected virtual void CreateImplementation(MapPoint p)
        {
            // MapClick does not catch this, so a Shift click reaches the caller as an exception
            // unless a subclass overrides this method.
            throw new NotImplementedException("Diese Funtion steht derzeit nicht zur Verfügung!");
        }

        protected void OnChanged(T item)
        {
            // After a change the selection is emptied and an empty highlight set is drawn, so the
            // changed line is shown without highlight.
            selectedObjects = new LinkedList<T>();
            RenderingService.RemoveHighlightedLines(this, selectedColor);
            RenderingService.SetHighlightedLines(Owner ?? this, SelectedObjects, selectedColor, null, true);

            Changed?.Invoke(this, item);
        }

        protected void Change(MapPoint p)
        {
            if (!HasChangeUac)
            {
                OnError($"Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Ändern'.");
                return;
            }

            ChangeImplementation(p);
        }
        protected virtual void ChangeImplementation(MapPoint p)
        {
            // A Ctrl click throws to the caller of MapClick unless a subclass overrides this
            // method.
            throw new NotImplementedException("Diese Funtion steht derzeit nicht zur Verfügung!");
        }

        // DELETE.............

        protected bool OnDeleteRequested(IList<T> items)
        {
            // With no subscriber this returns false and nothing is deleted; with several
            // subscribers the last handler's result counts.
            return DeleteRequested != null && DeleteRequested(this, items);
        }

        protected void Delete(MapPoint p)
        {
            if (!HasDeleteUac)
            {
                OnError($"Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Löschen'.");
                return;
            }

            DeleteImplementation(p);
        }
        protected virtual void DeleteImplementation(MapPoint p)
        {
            // Unlike select, finding no line within ClickRadius shows no error; the click does
            // nothing.
            LineObject deleteLine = ArcGisHelper.GetNearestLine<T>(p, Candidates, ClickRadius).Item1;

            if (deleteLine != null)
            {
                if (OnDeleteRequested(new List<T>() { deleteLine as T }))
                {
                    // Only an approved line is removed from Candidates, after which the selection
                    // is cleared.
                    Candidates.Remove(deleteLine as T);
                    selectedObjects = new LinkedList<T>();
                    RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
                }
            }
        }

        // HELP.............

        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;

            string hint = string.Empty;

            if (IsSelectEnabled)
            {
                // Actions are listed in the order select, change, create, delete, joined by " und
                // mit".
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Klick selektieren";
            }
            if (IsChangeEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Strg + Klick ändern";
            }
            if (IsCreateEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Shift + Klick hinzufügen";
            }
            if (IsDeleteEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Alt + Klick löschen";
            }

            if (!string.IsNullOrEmpty(hint))
            {
                // Every " und" before the last one becomes a comma. For select, change and delete,
                // "Mit Klick selektieren und mit Strg + Klick ändern und mit Alt + Klick löschen"
                // becomes "Mit Klick selektieren, mit Strg + Klick ändern und mit Alt + Klick
                // löschen".
                int pos = hint.LastIndexOf("und", StringComparison.Ordinal);

                if (pos >= 0)
                    hint = hint.Substring(0, pos).Replace(" und", ",") + hint.Substring(pos);
            }

            return hint;
        }
    }
}
