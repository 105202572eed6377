/*
 * Draws a thin separator as a WinForms control by filling its area with solid-colour bands. The
 * properties hold the colours, orientation and bevel flag, and OnPaint reads them on each repaint.
 * LineWidth gives the thickness across the line, taken from Height or Width by orientation.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
namespace NativeInterop
{
	// Acá arranca el usercontrol línea.
	internal class SeparatorLine : System.Windows.Forms.Control 
	{
		private System.Windows.Forms.Orientation orientation=Orientation.Horizontal;
		private System.Drawing.Color highlight=Color.FromKnownColor(KnownColor.ControlLightLight);
		private System.Drawing.Color shadow=Color.FromKnownColor(KnownColor.ControlDark);
		private bool beveled=true;

		public SeparatorLine()
		{
			// Repaints the whole control on resize, so the band split is worked out again for the
			// new size.
			ResizeRedraw=true;
			// A default thickness of 2 gives a 1-pixel shadow band and a 1-pixel highlight band
			// when beveled.
			this.Height=2;
			this.Width=100;
		}
		[Category("Appearance"),
		Description("Indicates if the line should be drawn with a " +
			" beveled look. If false, only the Highlight color is used.")]
		public bool Beveled
		{
			get{return beveled;}
			set{beveled=value;}
		}

		[Category("Appearance"),
		Description("The highlight color")]
		public System.Drawing.Color Highlight
		{
			get{return highlight;}
			set{highlight=value;}
		}

		[Category("Appearance"),
		Description("The shadow color")]
		public System.Drawing.Color Shadow
		{
			get{return shadow;}
			set{shadow=value;}
		}
		
		[Category("Appearance"), 
		Description("The orientation of the line.")]		
		public System.Windows.Forms.Orientation Orientation
		{
			get{return orientation;}
			set{orientation=value;}
		}

		[Category("Appearance"), 
		Description("The width of the line."),
		Browsable(false)]
		public int LineWidth
		{
			get
			{
				if(Orientation==Orientation.Horizontal)
					return this.Height;
				else 
					return this.Width;
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			Graphics graphics = pe.Graphics;
			
			Brush h=null, s=null;

			if(Beveled)
			{
				h=new SolidBrush(this.Highlight);
				s=new SolidBrush(this.Shadow);

				if(Orientation==Orientation.Horizontal)
				{
					// Each band is LineWidth/2 thick by integer division: with a thickness of 5,
					// the bands cover rows 0–1 and 2–3, and row 4 keeps the background.
					graphics.FillRectangle(s, 0, 0, Width, LineWidth/2);
					graphics.FillRectangle(h, 0, LineWidth/2, Width, LineWidth/2);	
				}
				else
				{
					graphics.FillRectangle(s, 0, 0, LineWidth/2, Height);
					graphics.FillRectangle(h, LineWidth/2, 0, LineWidth/2, Height);
				}
			}
			else
			{
				h=new SolidBrush(this.Highlight);
				if(Orientation==Orientation.Horizontal)
					graphics.FillRectangle(h, 0, 0, Width, LineWidth);
				else
					graphics.FillRectangle(h, 0, 0, LineWidth, Height);
	
			}

			// The brushes hold GDI resources and are released after drawing; s stays null in the
			// flat branch.
			if(h!=null)
				h.Dispose();
			if(s!=null)
				s.Dispose();
		}
	}
}
