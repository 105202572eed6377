using System.Windows.Forms;
using System.Drawing;

namespace Zennetia.UI
{
	/// <summary>
	/// A Freeform panel, controls may be added into this panel and they will
	/// displayed in the order that sizes are specified in.
	/// </summary>
	public class StackPanel : ControlBase
	{
		private PanelType alignment;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public StackPanel()
		{
		}

		/// <summary>
		/// The Alignment of the controls in this panel, it can be either 
		/// PanelType.Vertical or PanelType.Horizontal
		/// </summary>
		public PanelType Alignment
		{
			get
			{
				return alignment;
			}
			set
			{
				alignment = value;
			}
		}
		/// <summary>
		/// Controls are placed one after another in Controls order; a -1 in the info keeps the
		/// control's current value for that field.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout (e);

			if(Alignment == PanelType.Columns)
			{
				// Each column starts where the previous one ended, plus this control's left
				// margin. For example, widths 50 and 30 with left margins of 5 place the columns
				// at 5 and 60.
				int columnPos = 0;
				foreach(Control control in Controls)
				{
					ControlInfo info = GetInfo(control);

					int top = (info.Top == -1) ? control.Top : info.Top;
					int left = columnPos + info.LeftMargin;
					int width = (info.Width == -1) ? control.Width : info.Width;
					int height = (info.Height == -1) ? control.Height : info.Height;

					control.Location = new Point(left, top);
					control.Size = new Size(width, height);

					columnPos = left + width;
				}
			}
			else
			{
				int rowPos = 0;
				foreach(Control control in Controls)
				{
					ControlInfo info = GetInfo(control);

					int top = rowPos + info.TopMargin;
					int left = (info.Left == -1) ? control.Left : info.Left;
					// In row mode a -1 width stretches the control to the full width of this
					// panel, while in column mode it keeps the control's own width.
					int width = (info.Width == -1) ? Width : info.Width;
					int height = (info.Height == -1) ? control.Height : info.Height;

					control.Location = new Point(left, top);
					control.Size = new Size(width, height);

					rowPos = top + height;
				}
			}
		}
	}
}
