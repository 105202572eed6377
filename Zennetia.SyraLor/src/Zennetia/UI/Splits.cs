using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zennetia.UI
{
	/// <summary>
	/// This is an interal class used to keep a colleciton of split objects
	/// </summary>
	public class Splits : ControlBase
	{
		internal Panel OwnerPanel;
		private List<Split> splits = new List<Split>();

		/// <summary>
		/// Default Constructor
		/// </summary>
		public Splits()
		{
		}

		/// <summary>
		/// Access to the panel on which this Split or Splits resides.
		/// </summary>
		public Panel ContainerPanel
		{
			get
			{
				return OwnerPanel;
			}
		}

		/// <summary>
		/// Returns the format of this written in this splits object.
		/// </summary>
		public PanelType Format
		{
			get
			{
				return OwnerPanel.Format;
			}
		}

		/// <summary>
		/// The splits held in this collection
		/// </summary>
		internal List<Split> SplitItems
		{
			get
			{
				return splits;
			}
		}

		/// <summary>
		/// Returns a specific split
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public Split GetSplit(int index)
		{
			return splits[index];
		}

		/// <summary>
		/// This is an overriden method which adds control into this component,
		/// depending on what is added.
		/// </summary>
		/// <param name="child"></param>
		/// <param name="info"></param>
		public override void AddChild(Control child, ControlInfo info)
		{
			if(child is Split)
			{
				base.AddChild (child, info);

				Split split = ((Split)child);
				split.OwnerSplits = this;
				splits.Add(split);
			}
			else
			{
				// A split index past the end falls back to the first split; this throws if there
				// are no splits yet.
				int panel = info.Split;
				if(panel >= splits.Count)
					panel = 0;
				splits[panel].AddChild(child, info);
			}
		}

		/// <summary>
		/// Overriden OnLayout method, this splits out the panel into various
		/// formats depending on the format set in this object.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout (e);
			if(OwnerPanel == null)
				return;

			int length = 0;
			bool horizontal = true;
			switch(Format)
			{
				case PanelType.Columns:
					horizontal = true; break;
				case PanelType.Rows:
					horizontal = false; break;
				case PanelType.Auto:
					// Auto lays the splits out side by side only when the shape is wide.
					horizontal = ControlShape == ContainerShape.Wide; break;
			}

			int[] sizes = new int[splits.Count];
			
			//If a split is not visible, cause all splits, to possibly 
			//be hidden.
			int expanders = 0;
			for (int i = 0; i < splits.Count; i++)
			{
				Split split = splits[i];
				SplitVisibility visibility = split.AutoVisibility;
				// With any setting other than Always, this split is shown only when the current
				// container shape matches its setting.
				if (visibility != SplitVisibility.Always)
				{
					bool visible = false;
					ContainerShape shape = ControlShape;
					switch (visibility)
					{
						case SplitVisibility.High:
							if (shape == ContainerShape.High)
								visible = true;
							break;
						case SplitVisibility.Wide:
							if (shape == ContainerShape.Wide)
								visible = true;
							break;
						case SplitVisibility.Square:
							if (shape == ContainerShape.Square)
								visible = true;
							break;
						case SplitVisibility.HighOrSquare:
							if (shape == ContainerShape.Square || shape == ContainerShape.High)
								visible = true;
							break;
						case SplitVisibility.WideOrSquare:
							if (shape == ContainerShape.Square || shape == ContainerShape.Wide)
								visible = true;
							break;
					}

					splits[i].Visible = visible;
				}
			}

			//Sort out the sizes for each child.
			for(int i = 0; i < splits.Count; i++)
			{
				Split split = splits[i];

				if (split.Visible)
				{
					if (split.Expander)
					{
						// -1 marks an expander until the space left over is known; fixed sizes are
						// summed first.
						sizes[i] = -1;
						expanders++;
					}
					else
					{
						ControlInfo info = GetInfo(split);

						// Get the number of pixels set or the number of pixels calculated from the percentage this
						// split wants.
						int pixels = horizontal ? split.ColumnPixels : split.RowPixels;
						// A nonzero pixel size wins over a percent. Margins are added on top, so
						// with 100 pixels and left and right margins of 5 in columns the size
						// is 110.
						if (pixels != 0)
						{
							// Then these size come from the user specifying pixels directly
							sizes[i] = pixels;

							// if there are margins, include them
							if (horizontal)
								sizes[i] += info.LeftMargin + info.RightMargin;
							else
								sizes[i] += info.TopMargin + info.BottomMargin;
						}
						else
						{
							int thisLength = horizontal ? Width : Height;

							// A percent is taken of the whole width or height. For example, 0.3 of
							// 500 gives 150.
							thisLength = (int)(thisLength * (horizontal ? split.ColumnPercent : split.RowPercent));

							sizes[i] = thisLength;
						}


						length += sizes[i];
					}
				}
				else
					sizes[i] = 0;
			}

			if (expanders != 0)
			{
				int expanderSpace = horizontal ? Width : Height;
				expanderSpace -= length;

				// Integer division splits the leftover evenly and drops the remainder. For
				// example, (500 - 210) / 2 gives 145 each. If the fixed sizes exceed the space,
				// this goes negative.
				expanderSpace /= expanders;

				for (int i = 0; i < sizes.Length; i++)
					if (sizes[i] == -1)
						sizes[i] = expanderSpace;
			}

			int lastSplit = 0;
			Split[] orderedSplits = this.splits.ToArray();

			if (horizontal && OwnerPanel.ReverseHorizontalControlOrder)
			{
				Array.Reverse(orderedSplits);
				// Both arrays are reversed together so each size stays paired with its split.
				Array.Reverse(sizes);
			}
			
			for (int i = 0; i < orderedSplits.Length; i++)
			{
				Split split = orderedSplits[i];
				if (split.Visible)
				{
					ControlInfo info = GetInfo(split);
					if (horizontal)
						ArrangeChild(split, info, lastSplit, 0, sizes[i], Height);
					else
						ArrangeChild(split, info, 0, lastSplit, Width, sizes[i]);

					// Hidden splits take up no room, so the visible ones are packed one after
					// another.
					lastSplit += sizes[i];
				}
			}
		}

		/// <summary>
		/// Dispose of this Splits.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					// Works on a copy so the list can be cleared before the splits are disposed.
					List<Split> removing = new List<Split>(splits);
					splits.Clear();
					foreach (Control control in removing)
						control.Dispose();
				}
				base.Dispose(disposing);
			}
		}
	}
}
