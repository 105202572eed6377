/*
 * Highlights the shape under the mouse and selects it on a left click. Each move hit-tests the
 * shapes at the pointer and highlights the smallest by area. Render draws that shape with a
 * temporary thick outline. A click on a highlighted shape replaces the layer's state with a new
 * SelectState holding it. Leaving the control clears the highlight.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zennetia.SyraLor.ShapeUI;

namespace Zennetia.SyraLor.ShapeUI.State
{
	public class SelectState: BaseState, ISelectState
	{
		private ShapeEntity m_selected = null;
		private ShapeEntity m_hover = null;
	
		public SelectState(ShapeLayer layer, ShapeEntity optSelection) : base(layer)
		{
			Selection = optSelection;
		}

		public ShapeEntity Highlight
		{
			get
			{
				return m_hover as ShapeEntity;
			}
			set
			{
				// The old shape's flag is cleared before the new one is set, so this state leaves
				// at most one shape flagged.
				if (m_hover != null)
				{
					m_hover.IsHighlighted = false;
				}
				m_hover = value;
				if (m_hover != null)
				{
					m_hover.IsHighlighted = true;
				}
			}
		}

		public ShapeEntity Selection
		{
			get
			{
				return m_selected;
			}
			protected set
			{
				m_selected = value;
			}
		}

		public override void Render(Graphics graphics, RenderContext rc)
		{
			// The outline is swapped only for this render, then restored.
			Pen oldOutline = null;
			if (Highlight != null)
			{
				oldOutline = Highlight.Outline;
				Highlight.Outline = new Pen(Color.DarkMagenta, 7);
				Highlight.Outline.LineJoin = LineJoin.Round;
			}
			RenderShapes(graphics, rc);
			if (Highlight != null)
			{
				Highlight.Outline = oldOutline;
			}
		}

		public override bool OnMouseMove(object sender, MouseEventArgs e)
		{
			var pos = Unproject(e.Location);
			// A one-point bounding box narrows the candidates, then HitTest keeps the exact hits.
			var hit = m_layer.QueryShapes(new BoundingBox(new LatLon[] { pos })).FindAll( x => x.HitTest(pos) );
			var old = Highlight;
			if (hit.Count == 0)
			{
				Highlight = null;
			}
			else
			{
				// Smallest area first, so a small shape inside a larger one wins; on equal area
				// the higher Priority comes first, so priority 3 sorts before priority 1.
				hit.Sort(
					delegate(ShapeEntity a, ShapeEntity b)
					{
					 int r = a.GetArea().CompareTo(b.GetArea());
					 if (r != 0)  return r;					  
					 return -a.Priority.CompareTo(b.Priority);
					});
				Highlight = hit[0];
					
			}
			// Reference comparison: the layer redraws only when a different shape is highlighted.
			if ((Object)old != (Object)Highlight)
			{
				m_layer.LayerDirty();
			}
			return Highlight != null;
		}

		public override bool OnMouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (Highlight != null)
				{
					m_layer.State = new SelectState(m_layer, Highlight);
					return true;
				}
			}
			return false;
		}

		public override bool OnMouseLeave(object sender, System.EventArgs e)
		{
			Highlight = null;
			m_layer.LayerDirty();
			return true;
		}
	}
}
