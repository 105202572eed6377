using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zennetia.UI
{
	/// <summary>
	/// A button thats sends multiple click events when it is held down.
	/// </summary>
	public class RepeatButton : Control
	{
		protected internal bool bDown = false;
		private Timer tButtonReleased;
		private bool acceleratedRepeat;
		private int tickNumber;
		private Pen p = new Pen(Color.Black);
		public ControlStyle ControlStyle = new Zennetia.UI.GelButtonControlStyle();

		public RepeatButton()
		{
		}

		/// <summary>
		/// The text colour of the button.
		/// </summary>
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
				p = new Pen(value);
			}
		}

		/// <summary>
		/// OnPaint, calls the RenderBox method of the current control style.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			ControlStyle.RenderBox(e.Graphics, 0, 0, Width, Height, bDown ? ControlStyleStatus.Pressed : ControlStyleStatus.Normal);
		}

		private void FireOnClick()
		{
			base.OnClick(new EventArgs());
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// One click is fired at once; the timer then repeats clicks after a 500 ms delay.
			FireOnClick();
			if (tButtonReleased == null)
			{
				tButtonReleased = new Timer();
				tButtonReleased.Tick += new EventHandler(StillPressed);
			}
			tButtonReleased.Interval = 500;
			tButtonReleased.Enabled = true;

			bDown = true;
			Invalidate();
		}

		/// <summary>
		/// If AcceleratedRepeat is true, subsqequent button presses will happen
		/// faster, till a the repeat speed hits 10 times per second.
		/// </summary>
		public bool AcceleratedRepeat
		{
			get
			{
				return acceleratedRepeat;
			}
			set
			{
				acceleratedRepeat = value;
			}
		}


		/// <summary>
		/// The interval drops from 500 to 250 after the first repeat. With AcceleratedRepeat, after
		/// about ten more ticks at 250 ms it switches to 100 ms.
		/// </summary>
		private void StillPressed(object sender, EventArgs e)
		{
			FireOnClick();
			if (tButtonReleased.Interval > 250)
			{
				tickNumber = 1;
				tButtonReleased.Interval -= 250;
			}
			else if (AcceleratedRepeat && tButtonReleased.Interval == 250)
			{
				tickNumber++;

				if (tickNumber >= 10)
					tButtonReleased.Interval = 100;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// This assumes a mouse-down came first, because that is what creates the timer.
			tButtonReleased.Enabled = false;
			bDown = false;

			Invalidate();
		}

		/// <summary>
		/// Clicks come only from the mouse-down and timer handlers, which call base.OnClick
		/// directly.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			//disable normal click evenst.
		}
	}
}
