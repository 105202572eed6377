using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zennetia.SyraLor.ImageUtils
{
	/// <summary>
	/// The zoom box dragged on the map. Drawn on a control it is an inverted frame, so drawing
	/// the same rectangle again erases it.
	/// </summary>
	public class RubberbandRectangle
	{
		static System.Drawing.Rectangle Normalize(int x1, int y1, int x2, int y2)
		{
			return System.Drawing.Rectangle.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
		}

		/// <summary>
		/// Draws the box as a dashed outline into graphics.
		/// </summary>
		public void DrawXORRectangle(Graphics graphics, int x1, int y1, int x2, int y2)
		{
			using (var pen = new Pen(Color.Black) { DashStyle = DashStyle.Dash })
			{
				graphics.DrawRectangle(pen, Normalize(x1, y1, x2, y2));
			}
		}

		/// <summary>
		/// Inverts the frame of the box on the control's screen area.
		/// </summary>
		public void DrawXORRectangle(Control owner, int x1, int y1, int x2, int y2)
		{
			ControlPaint.DrawReversibleFrame(owner.RectangleToScreen(Normalize(x1, y1, x2, y2)), Color.Black, FrameStyle.Dashed);
		}
	}
}
