using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Provides methods used to draw various types of timezone horizon onto your map.
	/// <para/><b>Note:</b> Calling Render() when your MapStyle has the parameter "night_mode" set to non-zero will draw using NightColor instead of Color.
	/// </summary>
	public class HorizonRenderer : IMapRenderer
	{
		private LinearGradientBrush m_boxBrush;
		private int m_lastBoxHeight;
		private int m_lastBoxHorizonSize;
		private HorizonRenderType m_renderType;
		private int m_size = 4;
		private Color m_color = Color.SkyBlue;
		private Color m_nightcolor = Color.DimGray;
		private Brush m_brush = new SolidBrush(Color.SkyBlue);
		private Brush m_nightbrush = new SolidBrush(Color.DimGray);
		private object m_syncObj = new object();

		/// <summary>
		/// Constructs an instance of the HorizonRenderer using Faded render mode.
		/// </summary>
		public HorizonRenderer()
		{
			m_renderType = HorizonRenderType.Faded;
			SetupDefaultFields();
		}

		/// <summary>
		/// Constructs an instance of the HorizonRenderer using the specified render mode.
		/// </summary>
		/// <param name="mode">The mode to render the horizon with.</param>
		public HorizonRenderer(HorizonRenderType mode)
		{
			m_renderType = mode;
			SetupDefaultFields();
		}

		/// <summary>
		/// Constructs an instance of the HorizonRenderer using the specified render mode and size.
		/// </summary>
		/// <param name="mode">The mode to render the horizon with.</param>
		/// <param name="size">The height of the horizon as a percent of the map height.</param>
		public HorizonRenderer(HorizonRenderType mode, int size)
		{
			m_renderType = mode;
			m_size = size;
		}

		private void SetupDefaultFields()
		{
			Color = Color.SkyBlue;
			NightColor = Color.DimGray;
		}

		/// <summary>
		/// This returns the render modes that are required for this to be rendered.
		/// </summary>
		public RenderMode RequiredRendermodes
		{
			get { return Zennetia.SyraLor.RenderMode.PostLabelling; }
		}


		/// <summary>
		/// Gets or sets the render style of the horizon.
		/// </summary>
		public HorizonRenderType RenderType
		{
			get { return m_renderType; }
			set { m_renderType = value; }
		}

		/// <summary>
		/// Gets or sets the height to draw the horizon at (percent of the map height.)
		/// </summary>
		public int Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		/// <summary>
		/// Gets or sets the color to render the horizon.
		/// </summary>
		public Color Color
		{
			get { return m_color; }
			set { SetColorAndBrush(ref m_color, ref m_brush, value); }
		}

		/// <summary>
		/// Gets or sets the color to render the horizon when in night-mode.
		/// </summary>
		public Color NightColor
		{
			get { return m_nightcolor; }
			set { SetColorAndBrush(ref m_nightcolor, ref m_nightbrush, value); }
		}

		void SetColorAndBrush(ref Color colour, ref Brush brush, Color newColour)
		{
			// Returning early on an unchanged color keeps the existing brush instead of disposing
			// and recreating it.
			if (colour == newColour) return;

			// The lock stops Render from drawing with a brush that is being disposed here.
			lock (m_syncObj)
			{
				if (brush != null) brush.Dispose();
				colour = newColour;
				brush = new SolidBrush(newColour);
			}
		}

		/// <summary>
		/// Renders the horizon layer.
		/// </summary>
		public void Render(Graphics graphics, RenderContext rc)
		{
			// Brushes are picked and used under the same lock that guards their replacement.
			lock (m_syncObj)
			{
				Brush brush;
				Color col;
				// Night mode applies only when the style defines the parameter and its value is
				// non-zero.
				if (rc.Map.Style.HasParameter("night_mode") && (rc.Map.Style.GetParameterValue("night_mode") != 0.0f))
				{
					brush = m_nightbrush;
					col = m_nightcolor;
				}
				else
				{
					brush = m_brush;
					col = m_color;
				}


				// Render types other than Faded and SolidBox draw nothing.
				switch (m_renderType)
				{
					case HorizonRenderType.Faded:
						RenderFadedStyle(graphics, rc, brush, col);
						break;
					case HorizonRenderType.SolidBox:
						RenderBoxStyle(graphics, rc, brush);
						break;
				}
			}
		}

		void RenderFadedStyle(Graphics graphics, RenderContext mm, Brush brush, Color col)
		{
			// The gradient brush is cached and rebuilt only when the map height or the horizon
			// size changes, because its end points depend on both.
			if (m_boxBrush == null || mm.Map.Size.Height != m_lastBoxHeight || m_size != m_lastBoxHorizonSize)
			{
				// The old gradient brush is disposed before being replaced so its GDI+ handle is
				// not leaked.
				if (m_boxBrush != null) m_boxBrush.Dispose();

				// The gradient starts 2 pixels above the solid band's lower edge and fades to
				// transparent at twice the band height; for a 600 pixel map at size 4 it runs from
				// y=22 to y=48.
				m_boxBrush = new LinearGradientBrush(new Point(0, mm.Map.Size.Height * m_size / 100 - 2), new Point(0, mm.Map.Size.Height * m_size / 50), col, Color.FromArgb(0, Color.White));

				m_lastBoxHeight = mm.Map.Size.Height;
				m_lastBoxHorizonSize = m_size;
			}

			// The horizon is drawn only on 2.5D maps; on other perspectives the call only
			// refreshes the cached brush.
			if (mm.Map.Perspective == MapPerspective.TwoPointFiveD)
			{
				// The solid band starts at y=-1 so no unpainted line is left along the top edge.
				graphics.FillRectangle(brush, 0, -1, mm.Map.Size.Width, mm.Map.Size.Height * m_size / 100);
				graphics.FillRectangle(m_boxBrush, 0, 0, mm.Map.Size.Width, mm.Map.Size.Height * m_size / 50 - 1);
			}
		}

		void RenderBoxStyle(Graphics graphics, RenderContext mm, Brush brush)
		{
			if (mm.Map.Perspective == MapPerspective.TwoPointFiveD)
			{
				graphics.FillRectangle(brush, 0, -1, mm.Map.Size.Width, mm.Map.Size.Height * m_size / 100);
			}
		}
	}
}
