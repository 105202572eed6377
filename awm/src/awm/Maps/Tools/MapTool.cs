/*
 * Base class for map interaction tools, holding a display name, owner, tag, help page, startup
 * hint and a click radius for hit tests. The mouse and render hooks are empty virtual methods, so
 * a tool overrides only the input it reacts to. The events inherited from MapToolEventProvider,
 * together with Deactivated, BestViewRequested and PropertyChanged, are how tools report back to
 * the map host.
 */
using Zalnetec.Library.Controllers;
using zalnetec.awm.Configuration;
using System;
using System.ComponentModel;
using Zennetia.SyraLor;
using System.Windows.Forms;
using Zalnetec.Library;
using System.Windows.Forms.Integration;

namespace zalnetec.awm.Maps.Tools
{
    public abstract class MapTool : MapToolEventProvider, IMapMouseHandler, INotifyPropertyChanged, IDisposable
    {
        private int clickRadius;

        public MapTool(string name)
        {
            this.Name = name;
            // Without an explicit radius the configured search click radius is used; the other
            // constructor takes the radius directly.
            this.ClickRadius = PrisatraLibraryConfiguration.Instance.Search.ClickRadius;
        }

        public MapTool(string name, int clickRadius)
        {
            this.Name = name;
            this.ClickRadius = clickRadius;
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        public object Tag { get; set; }

        public string HelpPage { get; set; }
        /// <summary>
        /// Gets or sets the owner of this map tool.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public object Owner { get; set; }

        public event EventHandler Deactivated;

        protected void OnDeactivated()
        {
            if (Deactivated != null)
            {
                Deactivated(this, EventArgs.Empty);
            }
        }

        public void Deactivate()
        {
            // Only raises Deactivated; the tool keeps its state and does not dispose itself.
            OnDeactivated();
        }

        /// <summary>
        /// Gets or sets the click radius.
        /// </summary>
        /// <value>
        /// The click radius.
        /// </value>
        public int ClickRadius
        {
            get
            {
                return this.clickRadius;
            }

            set
            {
                this.clickRadius = value;
            }
        }

        public string StartupHint { get; set; }

        public event DataEventHandler<BoundingBox> BestViewRequested;

        public void RequestBestViewForBounds(BoundingBox bounds)
        {
            // Without a subscriber the request is dropped.
            if (BestViewRequested != null)
                BestViewRequested(this, bounds);
        }

        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }

        public bool IsKeyPressed(System.Windows.Forms.Keys pressedKeys, System.Windows.Forms.Keys searchedKey)
        {
            // True when every bit of searchedKey is set in pressedKeys, so extra modifiers don't
            // matter: Shift|Control masked with Shift gives Shift, which equals Shift, so the
            // result is true.
            return (pressedKeys & searchedKey) == searchedKey;
        }

        public virtual void Render(System.Drawing.Graphics graphics, RenderContext rc)
        {
        }

        public virtual void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
        }

        public virtual void RightMouseClick(System.Drawing.Point p, LatLon c)
        {
        }

        public virtual void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
        }

        public virtual void KeyRightMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
        }

        public virtual void MouseMove(System.Drawing.Point p, LatLon c)
        {
        }

        public virtual void Dispose()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
