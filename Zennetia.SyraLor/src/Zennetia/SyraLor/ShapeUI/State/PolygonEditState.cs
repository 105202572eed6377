/*
 * Lets the user reshape one polygon with the mouse. Mouse moves with no button pressed run a hover
 * test that marks a vertex within 10 screen units or an edge within 5. A left press then either
 * starts dragging the hovered vertex or inserts a new vertex after the hovered edge and drags
 * that. A right click deletes the hovered vertex or calls Apply. Begin turns off the map control's
 * UI and End restores it, then flags the polygon on the layer if validation fails.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zennetia.SyraLor.ShapeUI;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.ShapeUI.State
{
	public class PolygonEditState : BaseState, IEditState, ISelectState
	{
		private PolygonEntity m_poly;
		private bool m_oldUiEnable;
		/// <summary>
		/// Starts at -1, so a left press before any hover inserts at index -1 + 1 = 0.
		/// </summary>
		private int m_vertexHover = -1;

		private enum HoverState
		{
			None,
			Vertex,
			Edge,
			DragVertex
		}
		HoverState m_state = HoverState.None;

		public PolygonEditState(ShapeLayer layer, PolygonEntity entity) : base(layer)
		{
			m_poly = entity;
			m_state = HoverState.None;
		}

		public static Brush HighlightFill = Brushes.DarkRed;
		public static Pen HighlightOutline = new Pen(Color.Red, 3) { LineJoin = LineJoin.Round };

		public ShapeEntity Selection
		{
			get
			{
				return m_poly;
			}
		}

		public override void Render(Graphics graphics, RenderContext rc)
		{
			// The polygon is drawn here only if the returned collection includes it, followed by
			// the highlight for the hovered edge or vertex.
			var notThis = RenderShapesExcept(graphics, rc,
				delegate(ShapeEntity e) {return e == m_poly;});
			
			if (notThis.Contains(m_poly))
			{
				m_poly.Render(graphics, rc);
				if (m_state == HoverState.Edge)
				{
					m_poly.RenderEdge(graphics, rc, m_vertexHover);
				}
				else if (m_state == HoverState.Vertex)
				{
					m_poly.RenderVertex(graphics, rc, m_vertexHover);
				}
				else if (m_state == HoverState.DragVertex)
				{
					m_poly.RenderVertex(graphics, rc, m_vertexHover);
				}
			}
		}

		public override void Begin()
		{
			var mapCtrl = m_layer.Map as MapCtrl;
			if (mapCtrl != null)
			{
				// Saved so End can put back whatever setting was active before editing.
				m_oldUiEnable = mapCtrl.UiEnable;
				mapCtrl.UiEnable = false;
			}
		}

		public override void End()
		{
			var mapCtrl = m_layer.Map as MapCtrl;
			if (mapCtrl != null)
			{
				mapCtrl.UiEnable = m_oldUiEnable;
			}
			// Validation runs after the UI is restored, and an invalid polygon is only reported to
			// the layer; it is not rejected here.
			if (!m_poly.ValidateShape())
			{
				m_layer.InvalidShape = m_poly;
			}
		}

		public override bool OnMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.None)
			{
				HoverTest(sender, e);
			}
			else if (e.Button == MouseButtons.Left && m_state == HoverState.DragVertex)
			{
				// The vertex follows the pointer, converted back from screen to map coordinates.
				m_poly.MoveVertex(m_vertexHover, Unproject(e.Location));
				m_layer.LayerDirty();
			}
			return true;
		}

		public override bool OnMouseUp(object sender, MouseEventArgs e)
		{
			if ((e.Button == MouseButtons.None))
			{
				HoverTest(sender, e);
			}
			return true;
		}

		public override bool OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// From Edge or None the new vertex goes in at m_vertexHover + 1; for example,
				// hovering edge 2 (points 2 to 3) inserts at index 3.
				if (m_state == HoverState.Vertex)
				{
					//begin mode: move vertex
					m_state = HoverState.DragVertex;
				}
				else if (m_state == HoverState.Edge || m_state == HoverState.None)
				{
					//begin mode: new vertex
					int vertex = m_poly.InsertVertex(m_vertexHover + 1, Unproject(e.Location));
					// Update current hover state
					SetHover(HoverState.DragVertex, vertex);
				}
			}
			return true;
		}

		public override bool OnMouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				if (m_state == HoverState.Vertex)
				{
					m_poly.DeleteVertex(m_vertexHover);
					// Decrementing keeps the index on the preceding vertex; deleting vertex 0
					// leaves -1, so a later insertion goes back to index 0.
					m_vertexHover--;
					HoverTest(sender, e);
				}
				else
				{
					Apply();
				}
			}
			return true;
		}

		public override void Apply()
		{
			m_layer.Select(m_poly);
		}

		private void SetHover(HoverState newState, int vertex)
		{
			// Redraws only when the state or index actually changes.
			if (m_state != newState || m_vertexHover != vertex)
			{
				m_state = newState;
				m_vertexHover = vertex;
				m_layer.LayerDirty();
			}
		}

		private void HoverTest(object sender, MouseEventArgs e)
		{
			// Vertices are projected to screen coordinates so distances compare directly with the
			// mouse location.
			var polyPoints = m_poly.GetPoints().ConvertAll( v => Project(v)  );
			if (polyPoints.Count > 0)
			{
				var indices = new List<int>();
				for (int index = 0; index < polyPoints.Count; index++)
				{
					indices.Add(index);
				}

				// The first entry's Value is compared with the distance limit and its Rank is used
				// as the vertex index.
				var near = ArrayUtils.SortBy(indices,
											 delegate(int i) {return MathUtil.Distance(polyPoints[i], e.Location);});

				// check for coincidence with vertices
				if (near[0].Value <= 10.0)
				{
					SetHover(HoverState.Vertex, near[0].Rank);
					return;
				}

				// Edge i runs from point i to point (i+1) % Count, so the last edge closes the
				// ring; with 4 points, edge 3 joins points 3 and 0.
				var go = ArrayUtils.SortBy(indices,
											 i => MathUtil.DistanceFrom(e.Location, polyPoints[i], polyPoints[(i+1)%polyPoints.Count]));
				
				// check for coincidence with segments
				if (go[0].Value <= 5.0)
				{
					SetHover(HoverState.Edge, go[0].Rank);
					return;
				}

			}

			// The previous index is kept, so a left press with nothing hovered inserts just after
			// it.
			SetHover(HoverState.None, m_vertexHover);
		}
	}
}
