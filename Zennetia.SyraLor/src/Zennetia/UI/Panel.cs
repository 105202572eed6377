using System;
using System.Windows.Forms;

namespace Zennetia.UI
{
	/// <summary>
	/// A Container panel is a repesentation of a GelBase format.
	/// This basically shows how the windows should be split up, how large the margins should
	/// be for example and so on.
	/// A container panel may be set on a form and there are in built classes for the various
	/// container panels known to Gel.
	/// </summary>
	public class Panel : ControlBase
	{
		/// <summary>
		/// Shared by every Panel so each new instance gets a distinct default name; the counter is
		/// not synchronised across threads.
		/// </summary>
		static int nextNameNumber = 0;
		
		/// <summary>
		/// The Splits which split out the entire panel up into various spaces where other gui
		/// components can be placed into.
		/// </summary>
		internal Splits SplitRoot;

		/// <summary>
		/// When true, horizontally laid out splits are arranged from right to left.
		/// </summary>
		public bool ReverseHorizontalControlOrder;

		/// <summary>
		/// Default Constructor, this is just like any other ordinary control.
		/// </summary>
		public Panel()
		{
			// The first panel is named "Panel0", the next "Panel1", and so on.
			Name = "Panel" + nextNameNumber++;
		}

		private PanelType format = PanelType.Columns;
		/// <summary>
		/// What kind of format the splits should be expressed in.
		/// </summary>
		public PanelType Format
		{
			get
			{
				return format;
			}
			set
			{
				format = value;
			}
		}

		/// <summary>
		/// An easy way to generate Splits for the Panel when 
		/// created in codebehind.
		/// </summary>
		public double[] Splits
		{
			set
			{
				// Each value becomes one Split: a value strictly between 0 and 1 is a fraction of
				// the panel, 0 or more is a pixel count, and a negative value makes an expander.
				// For example {0.25, 120, -1} gives a quarter, 120 pixels, then the rest.
				Splits splitsObj = new Splits();
				for(int i = 0; i < value.Length; i++)
				{
					Split thisSplit = new Split();
					double size = value[i];
					if(size > 0 && size < 1)
						thisSplit.Percent = size;
					else if(size >= 0)
						thisSplit.Pixels = (int)size;
					else
						thisSplit.Expander = true;

					splitsObj.AddChild(thisSplit, new ControlInfo());
				}

				// Goes through AddChild, so assigning this a second time throws because SplitRoot
				// is already set.
				AddChild(splitsObj, new ControlInfo());
			}
		}

		/// <summary>
		/// How may splits this panel has
		/// </summary>
		public int NumOfSplits
		{
			get { 
				return SplitRoot.SplitItems.Count; 
			}
		}

		/// <summary>
		/// Returns a specific split within this panel.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public Split GetSplit(int index)
		{
			return SplitRoot.GetSplit(index);
		}

		/// <summary>
		/// Overriden method, forces Splits in the panel.
		/// </summary>
		public override void AddChild(Control child, ControlInfo info)
		{
			// Only one Splits object may be attached; every other control is passed on to
			// SplitRoot, so SplitRoot must be set before any ordinary child is added.
			if(child is Splits)
			{
				if(SplitRoot != null)
					throw new GBXMLException("Splits already set, can't set again");
				SplitRoot = (Splits)child;
				Register(child, info);
				SplitRoot.OwnerPanel = this;
			}
			else
				SplitRoot.AddChild(child, info);
		}

		/// <summary>
		/// Lets a Split put its children straight into this panel's own control collection,
		/// skipping the redirect in AddChild.
		/// </summary>
		internal void AddBaseChild(Control child, ControlInfo info)
		{
			base.AddChild(child, info);
		}

		/// <summary>
		/// Find a child control of this panel.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override Control FindChild(string name)
		{
			if(SplitRoot == null)
				return base.FindChild(name);

			// Searches the split tree first and only then this panel's own children.
			Control child = SplitRoot.FindChild(name);
			if(child == null)
				return base.FindChild(name);

			return child;
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);

			if(SplitRoot != null)
			{
				// When the bounds already match, the root is only re-laid out; otherwise it is
				// arranged to fill this panel's full area.
				if(Bounds.Equals(SplitRoot.Bounds))
					SplitRoot.ReLayout();
				else
				{
					ControlInfo info = GetInfo(SplitRoot);
					ControlBase.ArrangeChild(SplitRoot, info, Left, Top, Width, Height);
				}
			}

			// Registered children are positioned within the rectangle of the split named by their
			// info.Split index, which must be a valid index into SplitItems.
			for(int i = 0; i < Controls.Count; i++)
			{
				Control ctrl = Controls[i];
				if(IsRegistered(ctrl))
				{
					ControlInfo info = GetInfo(ctrl);
					Split split = SplitRoot.SplitItems[info.Split];
					ControlBase.ArrangeChild(ctrl, info, split.Location.X, split.Location.Y, split.Width, split.Height);
				}
			}
		}

		/// <summary>
		/// Dispose of this panel, this also disposes of all the splits in this panel.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			// Only the splits are disposed explicitly here; SplitRoot is cleared so later layout
			// passes skip the split tree.
			if(disposing && SplitRoot != null)
			{
				foreach(Split split in SplitRoot.SplitItems)
					split.Dispose();
				
				SplitRoot = null;
			}
		}
	}
}
