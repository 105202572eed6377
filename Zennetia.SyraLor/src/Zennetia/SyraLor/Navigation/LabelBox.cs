/*
 * Draws a rounded box holding two horizontally centered text lines, the major line above the minor
 * one. It renders either as an ordinary WinForms control through its Paint event or as a map
 * overlay through Render, which the map calls in a pre-labelling pass and a post-labelling pass.
 * The measured text sizes are cached and reset to zero whenever the text, a font or the control
 * size changes, so the next render measures again. On a map, HitTest claims points inside the
 * bounds, and MapMouseEventsHandler forwards map mouse events into the control's own events. Those
 * events drive the same pressed-state handlers the standalone control uses.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Zennetia.UI;

namespace Zennetia.SyraLor.Navigation
{
    using Rectangle = System.Drawing.Rectangle;

    [DesignerCategory("Common Device Controls")]
    public class LabelBox : UserControl, IMapRenderer, IMapMouseHandler
	{
		private System.ComponentModel.Container components;
		/// <summary>
		/// Set on mouse down and cleared on mouse up. While set, the box is drawn in the Pressed
		/// style.
		/// </summary>
		private bool isMouseDown = false;

		public ControlStyle ControlStyle;

		public Brush MajorBrush;
		public Brush MinorBrush;

        private StringFormat stringFormat;
        private MapMouseEventsHandler eventsHandler;

        string strMajorText = "";
		string strMinorText = "";

		private Font majorFont = defaultMajorFont;
        private Font minorFont = defaultMinorFont;

		public Color AliasColor = Color.Navy;
		/// <summary>
		/// Inset in pixels applied on every side. For example, a 100x40 control with Buffer 6 draws
		/// an 88x28 box starting at (6,6).
		/// </summary>
		public int Buffer = 6;

		/// <summary>
		/// Cached measured text sizes. A height of 0 means the text has not been measured yet, so
		/// the next render measures it.
		/// </summary>
		private SizeF strMajorSize = new SizeF(0, 0);
		private SizeF strMinorSize = new SizeF(0, 0);

		public LabelBox()
		{
			InitializeComponent();
            ControlStyle = new FlatRoundControlStyle();

			this.MajorBrush = Brushes.Black;
			this.MinorBrush = Brushes.Black;

			this.MouseDown += new MouseEventHandler(LabelBox_MouseDown); 
			this.MouseUp += new MouseEventHandler(LabelBox_MouseUp);
			this.Resize += new EventHandler(LabelBox_Resize);
		}

		private static Font defaultMajorFont = new Font("Tahoma", 10f, FontStyle.Bold);
		private static Font defaultMinorFont = new Font("Tahoma", 8f, FontStyle.Regular);

		/// <summary>
		/// Measurement wraps to the control's inner width, so cached sizes become stale when the
		/// control is resized.
		/// </summary>
		void LabelBox_Resize(object sender, EventArgs e)
		{
			strMajorSize = new SizeF(0, 0);
			strMinorSize = new SizeF(0, 0);
		}

		/// <summary>
		/// Text is routed to MajorText, so setting Text changes the upper line.
		/// </summary>
		public override string Text
		{
			get { return this.MajorText; }
			set { this.MajorText = value; }
		}

		void LabelBox_MouseUp(object sender, MouseEventArgs e)
		{
			// Repaints only if the control was pressed, so a stray mouse-up does not trigger a
			// redraw.
			if (this.isMouseDown == true)
			{
				this.isMouseDown = false;
				this.Invalidate();
			}
		}

		void LabelBox_MouseDown(object sender, MouseEventArgs e)
		{
			this.isMouseDown = true;
			this.Invalidate();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//	
			// LabelBox
			//	
			this.Name = "LabelBox";
			this.Paint += new PaintEventHandler(OnPaint);
		}
		#endregion

		public string MajorText
		{
            get { return this.strMajorText; }
			set
			{
                // Assigning an equal value keeps the cached size and skips the repaint.
                if (value != this.strMajorText)
				{
					this.strMajorSize = new SizeF(0, 0);
                    this.strMajorText = value;
					this.Invalidate();
				}
			}
		}

		public string MinorText
		{
			get { return this.strMinorText; }
			set
			{
				if (value != this.strMinorText)
				{
					this.strMinorSize = new SizeF(0, 0);
					this.strMinorText = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Font is routed to MajorFont, so setting Font changes the font of the upper line only.
		/// </summary>
		public override Font Font
		{
			get { return this.MajorFont; }
			set
			{
				this.strMajorSize = new SizeF(0, 0);
				this.MajorFont = value;
			}
		}

		public Font MajorFont
		{
			get { return majorFont; }
			set
			{
				this.strMajorSize = new SizeF(0, 0);
				majorFont = value;
			}
		}

		public Font MinorFont
		{
			get { return minorFont; }
			set
			{
				this.strMinorSize = new SizeF(0, 0);
				minorFont = value;
			}
		}

        private void OnPaint(object sender, PaintEventArgs e)
        {
            // The control paints on its own surface, so the origin is 0,0. Because no
            // RenderContext is passed, checkFit and shouldPlace must stay false.
            RenderThis(null, e.Graphics, 0, 0, false, true, false);
        }

		/// <summary>
		/// The box is drawn on every call, whatever the flags. checkFit tests both text rectangles
		/// against rc before acting, shouldRender draws the text, and shouldPlace records the
		/// rectangles in rc. rc must be non-null whenever checkFit or shouldPlace is true.
		/// </summary>
		private void RenderThis(RenderContext rc, Graphics graphics, int x, int y, bool checkFit, bool shouldRender, bool shouldPlace)
		{
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            ControlStyle.RenderBox(graphics, x + Buffer, y + Buffer, this.Width - Buffer * 2, this.Height - Buffer * 2, isMouseDown ? ControlStyleStatus.Pressed : ControlStyleStatus.Normal);

			// Created once on first render and reused afterwards. It centers the text
			// horizontally.
			if (this.stringFormat == null)
			{
				this.stringFormat = new StringFormat();
				this.stringFormat.Alignment = StringAlignment.Center;
            }

			// Get the size of our box.

			SizeF drawSize = new SizeF((float)(this.Width - Buffer * 2), (float)(this.Height - Buffer * 2));

			// Measure the strings.

			if (this.strMajorSize.Height == 0 && !String.IsNullOrEmpty(MajorText))
			{
				// Empty text is never measured, so its height stays 0 and it adds no height to the
				// stack.
				this.strMajorSize = graphics.MeasureString(this.MajorText, this.majorFont, drawSize);
			}

			if (this.strMinorSize.Height == 0 && !String.IsNullOrEmpty(MinorText))
			{
				this.strMinorSize = graphics.MeasureString(this.MinorText, this.minorFont, drawSize);
			}

			// The combined height centers the two-line stack vertically within the full control
			// height. For example, with Height 60, major 16 and minor 13, the total is 29, the
			// major line starts at y+15.5 and the minor line at y+31.5.
			float centeryHeight = this.strMajorSize.Height + this.strMinorSize.Height;

			// Determine the middle anchor point for the text.

			RectangleF majorPos = new RectangleF(
				(float)(x + Buffer),
				(float)(y + (((float)this.Height - centeryHeight) / 2)),
				(float)(this.Width - Buffer * 2),
				(float)(this.strMajorSize.Height));

			RectangleF minorPos = new RectangleF(
				(float)(x + Buffer),
				(float)((y + (((float)this.Height - centeryHeight) / 2)) + this.strMajorSize.Height),
				(float)(this.Width - Buffer * 2),
				(float)(this.strMinorSize.Height));

            // The float rectangles are truncated to integers for the RenderContext calls.
            Rectangle majorRect = new Rectangle((int)majorPos.X, (int)majorPos.Y, (int)majorPos.Width, (int)majorPos.Height);
            Rectangle minorRect = new Rectangle((int)minorPos.X, (int)minorPos.Y, (int)minorPos.Width, (int)minorPos.Height);

            // With checkFit false the condition short-circuits, so rc.Test is never called.
            if (!checkFit || (rc.Test(majorRect, 0, 0.0) && rc.Test(minorRect, 0, 0.0)))
            {
                if (shouldRender)
                {
                    graphics.DrawString(this.MajorText, this.majorFont, this.MajorBrush, majorPos, stringFormat);
                    graphics.DrawString(this.MinorText, this.minorFont, this.MinorBrush, minorPos, stringFormat);
                }
                if (shouldPlace)
                {
                    rc.Place(majorRect, 0, 0.0);
                    rc.Place(minorRect, 0, 0.0);
                }
            }
		}

        /// <summary>
        /// Asks the map for both the pre-labelling and the post-labelling pass.
        /// </summary>
        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PreLabelling | RenderMode.PostLabelling; }
        }

        public void Render(System.Drawing.Graphics graphics, RenderContext rc)
		{
			if (!this.Visible)
			{
				return;
			}

            // The pre-labelling pass draws the box and places the text rectangles in rc without
            // drawing text. The post-labelling pass draws the box and text without placing
            // anything.
            if (rc.Mode == RenderMode.PreLabelling)
            {
                RenderThis(rc, graphics, Left, Top, false, false, true);
            }
            if (rc.Mode == RenderMode.PostLabelling)
            {
                RenderThis(rc, graphics, Left, Top, false, true, false);
            }
        }

        public IMapMouseHandler HitTest(int x, int y, IMap aMap)
        {
            if (!Visible)
                return null;
            // Uses Left and Top, so x and y must be in the parent's coordinate space. The
            // comparisons are strict, so points on the edges miss.
            if (x > this.Left && x < this.Left + this.Width && y > this.Top && y < this.Top + this.Height)
                return this;
            return null;
        }

        /// <summary>
        /// Created lazily on first access, so the four subscriptions are attached only once.
        /// </summary>
        public MapMouseEventsHandler MapMouseEventsHandler
        {
            get
            {
                if (this.eventsHandler == null)
                {
                    this.eventsHandler = new MapMouseEventsHandler();
                    this.eventsHandler.Click += new EventHandler(OnMouseClick);
                    this.eventsHandler.MouseDown += new MouseEventHandler(OnMouseDown);
                    this.eventsHandler.MouseUp += new MouseEventHandler(OnMouseUp);
                    this.eventsHandler.MouseMove += new MouseEventHandler(OnMouseMove);
                }

                return this.eventsHandler;
            }
        }

        /// <summary>
        /// Raising the control's own events lets the map's mouse input reach the same handlers as
        /// direct input.
        /// </summary>
        private void OnMouseClick(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            this.OnMouseMove(e);
        }
    }
}
