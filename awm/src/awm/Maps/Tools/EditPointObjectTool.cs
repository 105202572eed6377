/*
 * Extends point selection with create, move and delete actions, chosen by the modifier key held
 * during a left click. The tool itself does not store or remove objects: it reports each action
 * through Created, Moved or DeleteRequested, and subscribers must persist the change. Each action
 * checks its enable flag and throws when it is off; the two constructors that take resources or
 * candidates turn all three on, while the name-only one leaves them off. Move works on the object
 * selected earlier through the base class and clears that selection afterwards.
 */
using zalnetec.awm.Gis;
using Zalnetec.Library.Controllers;
using Zennetia.SyraLor;
using Zalnetec.Library.Data;
using System;

namespace zalnetec.awm.Maps.Tools
{
    public class EditPointObjectTool<T> : SelectPointObjectTool<T> where T : PointObject
    {
        public EditPointObjectTool(ResourceManager resources)
            : base(string.Format("{0} bearbeiten", typeof(T).GetFriendlyName()), resources)
        {
            this.IsCreateEnabled = this.IsDeleteEnabled = this.IsMoveEnabled = true;
        }

        public EditPointObjectTool(System.Collections.Generic.IList<T> candidates)
            : base(string.Format("{0} bearbeiten", typeof(T).GetFriendlyName()), candidates)
        {
            this.IsCreateEnabled = this.IsDeleteEnabled = this.IsMoveEnabled = true;
        }

        public EditPointObjectTool(string name)
            : base(name)
        { }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            // The checks run in this order, so a click with Shift and Control together creates
            // rather than moves; a click with none of the three keys reports an error.
            if (IsKeyPressed(k, System.Windows.Forms.Keys.Shift))
            {
                Create(c);
            }
            else if (IsKeyPressed(k, System.Windows.Forms.Keys.Control))
            {
                Move(c);
            }
            else if (IsKeyPressed(k, System.Windows.Forms.Keys.Alt))
            {
                Delete(c);
            }
            else
            {
                OnError("Für die Tastenkombination '{0}' ist keine Aktion verfügbar!", k.ToString());
            }
        }

        #region Create

        public bool IsCreateEnabled { get; set; }

        public event DataEventHandler<T> Created;

        protected void OnCreated(T item)
        {
            if (Created != null)
                Created(this, item);
        }

        protected void Create(LatLon c)
        {
            if (IsCreateEnabled == false)
                throw new Exception("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Erstellen'.");

            CreateImplementation(c);
        }

        protected virtual void CreateImplementation(LatLon c)
        {
            // T needs a public parameterless constructor, and the new object only gets the clicked
            // position before being handed to Created subscribers.
            var item = Activator.CreateInstance<T>();
            item.Position = c;
            OnCreated(item);
        }

        #endregion

        #region Move

        public bool IsMoveEnabled { get; set; }

        public event DataEventHandler<T> Moved;

        protected void OnMoved(T item)
        {
            if (Moved != null)
                Moved(this, item);
        }

        protected void Move(LatLon newCoordinate)
        {
            if (IsMoveEnabled == false)
                throw new Exception("Sie haben keine ausreichende Berechtigung um die Funktion 'Verschieben' zu verwenden!");

            MoveImplementation(newCoordinate);
        }

        protected virtual void MoveImplementation(LatLon c)
        {
            // Requires an object selected beforehand; otherwise the exception propagates to the
            // caller.
            if (selectedObject == null)
                throw new Exception("Wählen Sie zuerst mit einem Klick einen Punkt aus!");

            selectedObject.Position = c;

            // The startup hint is shown again once the move is done.
            OnMessage(StartupHint);
            // Raised while selectedObject still refers to the moved item; afterwards the selection
            // is cleared and Selected is raised with null so listeners drop it too.
            OnMoved(selectedObject);
            selectedObject = null;
            OnSelected(null);
        }

        #endregion

        #region Delete

        public bool IsDeleteEnabled { get; set; }

        public event DataEventHandler<T> DeleteRequested;

        protected void OnDeleteRequested(T item)
        {
            if (DeleteRequested != null)
                DeleteRequested(this, item);
        }

        protected void Delete(LatLon c)
        {
            if (IsDeleteEnabled == false)
                throw new Exception("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Löschen'.");

            DeleteImplementation(c);
        }

        protected virtual void DeleteImplementation(LatLon c)
        {
            // Searches within ClickRadius of the click, and the error message reports that radius
            // in meters.
            var nearest = this.GetNearestPoint(c);

            if (nearest != null)
            {
                OnDeleteRequested(nearest);
            }
            else
            {
                OnError("Es wurde kein Punkt im Umkreis von {0} Metern gefunden", this.ClickRadius);
            }
        }

        #endregion
    }
}
