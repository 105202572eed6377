using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zennetia.SyraLor.ShapeUI.State
{
	/// <summary>
	/// What every shape layer state shares: no handling of input unless a state overrides it,
	/// drawing of the layer's shapes, and conversion between screen and map positions.
	/// </summary>
	public abstract class BaseState : IState
	{
		protected readonly ShapeLayer m_layer;

		protected BaseState(ShapeLayer layer)
		{
			m_layer = layer;
		}

		public virtual bool OnMouseMove(object sender, MouseEventArgs e) { return false; }
		public virtual bool OnMouseUp(object sender, MouseEventArgs e) { return false; }
		public virtual bool OnMouseDown(object sender, MouseEventArgs e) { return false; }
		public virtual bool OnMouseClick(object sender, MouseEventArgs e) { return false; }
		public virtual bool OnMouseLeave(object sender, EventArgs e) { return false; }
		public virtual void Begin() { }
		public virtual void End() { }
		public virtual void Apply() { }

		public virtual void Render(Graphics graphics, RenderContext rc)
		{
			RenderShapes(graphics, rc);
		}

		/// <summary>
		/// Draws the shapes in view, lowest priority first.
		/// </summary>
		protected List<ShapeEntity> RenderShapes(Graphics graphics, RenderContext rc)
		{
			return RenderShapesExcept(graphics, rc, shape => false);
		}

		/// <summary>
		/// Draws the shapes in view that are not excluded; returns all shapes in view.
		/// </summary>
		protected List<ShapeEntity> RenderShapesExcept(Graphics graphics, RenderContext rc, Predicate<ShapeEntity> excluded)
		{
			var inView = m_layer.QueryShapes(m_layer.Map.GetBoundingBox());
			inView.Sort((a, b) => a.Priority.CompareTo(b.Priority));
			foreach (var shape in inView)
			{
				if (!excluded(shape)) shape.Render(graphics, rc);
			}
			return inView;
		}

		protected LatLon Unproject(Point point)
		{
			return m_layer.Map.XYtoLatLon(point.X, point.Y);
		}

		protected Point Project(LatLon location)
		{
			int x, y;
			m_layer.Map.LatLontoXY(out x, out y, location);
			return new Point(x, y);
		}
	}
}
