using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor.Indexes;
using Zennetia.SyraLor.ShapeUI.State;

namespace Zennetia.SyraLor.ShapeUI
{
	/// <summary>
	/// The shapes drawn on one map, indexed by their bounds. The current state decides how the
	/// shapes are drawn and how mouse input edits them; a new SelectState is the default.
	/// </summary>
	public class ShapeLayer : IMapRenderer
	{
		readonly RTree shapes = new RTree();
		IState state;
		ShapeEntity selection;

		public ShapeLayer(IMap map)
		{
			Map = map;
			state = new SelectState(this, null);
		}

		public IMap Map { get; private set; }

		/// <summary>
		/// The state in charge; the old one is ended and the new one begun.
		/// </summary>
		public IState State
		{
			get { return state; }
			set
			{
				if (state != null) state.End();
				state = value;
				if (state != null) state.Begin();
				LayerDirty();
			}
		}

		public ShapeEntity Selection
		{
			get { return selection; }
			set
			{
				selection = value;
				LayerDirty();
			}
		}

		/// <summary>
		/// The shape last left in an invalid form by an edit.
		/// </summary>
		public ShapeEntity InvalidShape { get; set; }

		public RenderMode RequiredRendermodes
		{
			get { return RenderMode.PostLabelling; }
		}

		public void Add(ShapeEntity shape)
		{
			shapes.Insert(shape);
			LayerDirty();
		}

		/// <summary>
		/// All shapes, or those whose bounds meet the box.
		/// </summary>
		public List<ShapeEntity> QueryShapes(BoundingBox box)
		{
			var result = new List<ShapeEntity>();
			foreach (IRTreeItem item in box == null ? shapes.Query() : shapes.Query(new RTreeRect(box)))
			{
				result.Add((ShapeEntity)item);
			}
			return result;
		}

		/// <summary>
		/// Selects the shape and goes back to selecting.
		/// </summary>
		public void Select(ShapeEntity shape)
		{
			State = new SelectState(this, shape);
			Selection = shape;
		}

		/// <summary>
		/// Asks the map to draw again.
		/// </summary>
		public void LayerDirty()
		{
			var control = Map as Control;
			if (control != null) control.Invalidate();
		}

		public void Render(Graphics graphics, RenderContext rc)
		{
			if (state != null) state.Render(graphics, rc);
		}
	}
}
