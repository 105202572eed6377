using System;
using System.Windows.Forms;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// The mouse events of one object on the map. The map control fires them on the object under
	/// the mouse; sender is the control or the SenderObjects naming the control and the object.
	/// </summary>
	public class MapMouseEventsHandler
	{
		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseMove;
		public event MouseEventHandler MouseUp;
		public event EventHandler Click;
		public event EventHandler DoubleClick;
		public event EventHandler MouseEnter;
		public event EventHandler MouseLeave;

		public void FireMouseDown(object sender, MouseEventArgs e)
		{
			var handler = MouseDown;
			if (handler != null) handler(sender, e);
		}

		public void FireMouseMove(object sender, MouseEventArgs e)
		{
			var handler = MouseMove;
			if (handler != null) handler(sender, e);
		}

		public void FireMouseUp(object sender, MouseEventArgs e)
		{
			var handler = MouseUp;
			if (handler != null) handler(sender, e);
		}

		public void FireClick(object sender, EventArgs e)
		{
			var handler = Click;
			if (handler != null) handler(sender, e);
		}

		public void FireDoubleClick(object sender, EventArgs e)
		{
			var handler = DoubleClick;
			if (handler != null) handler(sender, e);
		}

		public void FireOnMouseEnter(object sender, EventArgs e)
		{
			var handler = MouseEnter;
			if (handler != null) handler(sender, e);
		}

		public void FireOnMouseLeave(object sender, EventArgs e)
		{
			var handler = MouseLeave;
			if (handler != null) handler(sender, e);
		}
	}
}
