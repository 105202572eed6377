using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zennetia.UI
{
	/// <summary>
	/// This class represents a panel which can contain multiple children
	/// </summary>
	public class Split : ControlBase
	{
		internal Splits OwnerSplits;
		private SplitVisibility visibility;
		private int rowPixel = 0, colPixel = 0;
		private double rowPercent = 0, colPercent = 0;

		/// <summary>
		/// Default constructor
		/// </summary>
		public Split()
		{
			 VisibleChanged += new EventHandler(Split_VisibleChanged);
		}

		void Split_VisibleChanged(object sender, EventArgs e)
		{
			// Posted with BeginInvoke so the children are shown or hidden after the current
			// visibility change has finished; this needs the window handle to exist.
			bool visible = Handle != IntPtr.Zero;

			BeginInvoke(new Action(InvokeVisible));
		}

		private void InvokeVisible()
		{
			foreach (Control control in controls)
			{
				control.Visible = Visible;
			} 
		}

		/// <summary>
		/// Children added to this split; they are really parented to the container panel, and this
		/// list only records ownership.
		/// </summary>
		private List<Control> controls = new List<Control>();

		/// <summary>
		/// Starts as an expander until a pixel or percent size is set.
		/// </summary>
		bool lockedToParent = true;

		/// <summary>
		/// Locate a child in this component, named with the specific child name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override Control FindChild(string name)
		{
			foreach(Control control in controls)
			{
				if(control.Name == name) 
					return control;
	
				if(control is ControlBase)
				{
					Control foundControl = (control as ControlBase).FindChild(name);
					if (foundControl != null)
						return foundControl;
				}
			}
			return base.FindChild(name);
		}

		/// <summary>
		/// This is the Container Panel object this control exists on.
		/// </summary>
		public Panel ContainerPanel
		{
			get
			{
				// Throws if the parent is not a Splits.
				return (Parent as Splits).ContainerPanel;
			}
		}

		/// <summary>
		/// This is an overriden method which forces all controls into this
		/// component no matter how deeply nested the child is.
		/// </summary>
		/// <param name="child"></param>
		/// <param name="info"></param>
		public override void AddChild(Control child, ControlInfo info)
		{
			// The child is registered here for its layout info, but its actual parent is the
			// container panel, so its position is in the panel's coordinates.
			controls.Add(child);

			Register(child, info);
			ContainerPanel.AddBaseChild(child, info);
		}

		/// <summary>
		/// The format that this splits object is expressed in.
		/// </summary>
		public PanelType Format
		{
			get
			{
				return OwnerSplits.Format;
			}
		}

		/// <summary>
		/// The number of pixels this row would like for its top edge.
		/// </summary>
		public int RowPixels
		{
			get
			{
				return rowPixel;
			}
			set
			{
				// Each sizing setter turns off expanding and clears the other kind of size for the
				// same axis, so only one of pixels or percent applies.
				rowPixel = value;
				lockedToParent = false;
				rowPercent = 0;
			}
		}

		/// <summary>
		/// The number of pixels this column would like for its left edge.
		/// </summary>
		public int ColumnPixels
		{
			get
			{
				return colPixel;
			}
			set
			{
				colPixel = value;
				lockedToParent = false;
				colPercent = 0;
			}
		}

		/// <summary>
		/// The percentage amount that this row would like to have of the whole panel
		/// </summary>
		public double RowPercent
		{
			get
			{
				return rowPercent;
			}
			set
			{
				rowPercent = value;
				lockedToParent = false;
				rowPixel = 0;
			}
		}

		/// <summary>
		/// The percentage amount that this column would like to have of the whole panel.
		/// </summary>
		public double ColumnPercent
		{
			get
			{
				return colPercent;
			}
			set
			{
				colPercent = value;
				lockedToParent = false;
				colPixel = 0;
			}
		}

		/// <summary>
		/// Indicated that this specific Split should treated as one 
		/// that can expand to fit controls. 
		/// </summary>
		public bool Expander
		{
			get { return lockedToParent; }
			set
			{ 
				lockedToParent = value;
				if (value) 
				{
					rowPixel = colPixel = 0;
					rowPercent = colPercent = 0;
				}
			}
		}

		/// <summary>
		/// The percent of the space on the panel that this split wants.
		/// </summary>
		public double Percent
		{
			// Reads only the row value; it equals the column value only when it was set through
			// this property.
			get
			{ 
				return rowPercent;
			}
			set 
			{
				rowPercent = colPercent = value;
				lockedToParent = false;
				rowPixel = colPixel = 0;
			}
		}

		/// <summary>
		/// The number of pixels the width and the height of this split wants.
		/// (depending on the panel in which it resides.)
		/// </summary>
		public int Pixels
		{
			get
			{ 
				return rowPixel;
			}
			set 
			{ 
				rowPixel = colPixel = value;
				lockedToParent = false;
				rowPercent = colPercent = 0;		
			}
		}

		/// <summary>
		/// This mode controls how this split will be autoamtically hidden or
		/// within the parent panel. If its SplitVisibility.Always then it will
		/// not be effected in the layout of the others. For example if its hidden
		/// the other panels will expand or contract to fit the full maps.
		/// </summary>
		public SplitVisibility AutoVisibility
		{
			get
			{
				return visibility;
			}
			set
			{
				visibility = value;
			}
		}

		/// <summary>
		/// Overriden OnLayout method, this does not call the base method as its
		/// not required due to the children on this panel already being sized
		/// explictly, as they can only utilise the space made by their parent, 
		/// menaing a layout is never required.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLayout(LayoutEventArgs e)
		{
		}

		/// <summary>
		/// Nudging the panel height down and back up forces a full relayout, so the other splits
		/// resize to fill the space this one gave up or took back.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if (Parent == null)
				return;

			Panel panel = (Parent as Splits).ContainerPanel;

			if (panel == null)
				return;

			panel.SuspendLayout();
			panel.Height--;
			panel.Height++;
			panel.ResumeLayout(true);
		}

		/// <summary>
		/// Gets the list of children which are 'foster' children of this panel.
		/// These children do not exist in the gel control collection, but rather in
		/// the .NET control collection and so to delete them one needs to explictly
		/// grab them list and remove them manually.
		/// </summary>
		public List<Control> FosterChildren
		{
			get
			{
				return controls;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Works on a copy so that disposing children cannot change the list while it
					// is being walked.
					List<Control> removing = new List<Control>(controls);
					controls.Clear();
					foreach (Control control in removing)
						control.Dispose();
				}
				base.Dispose(disposing);
			}
			
		}
	}
}
