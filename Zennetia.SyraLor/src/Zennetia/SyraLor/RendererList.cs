using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Renderers drawn in list order as one; each is asked to draw only in the modes it needs.
	/// </summary>
	public class RendererList : List<IMapRenderer>, IMapRenderer, IMapMouseHandler
	{
		public void Render(Graphics graphics, RenderContext rc)
		{
			foreach (IMapRenderer renderer in ToArray())
			{
				if (renderer != null && (renderer.RequiredRendermodes & rc.Mode) != 0)
					renderer.Render(graphics, rc);
			}
		}

		/// <summary>
		/// The handler of the topmost renderer that handles the mouse at (x, y); the renderers
		/// drawn last are asked first.
		/// </summary>
		public IMapMouseHandler HitTest(int x, int y, IMap aMap)
		{
			var renderers = ToArray();
			for (int i = renderers.Length - 1; i >= 0; i--)
			{
				var handler = renderers[i] as IMapMouseHandler;
				if (handler == null) continue;
				var hit = handler.HitTest(x, y, aMap);
				if (hit != null) return hit;
			}
			return null;
		}

		/// <summary>
		/// The list itself takes no mouse events; the renderers it finds do.
		/// </summary>
		public MapMouseEventsHandler MapMouseEventsHandler
		{
			get { return null; }
		}

		public RenderMode RequiredRendermodes
		{
			get
			{
				RenderMode modes = RenderMode.None;
				foreach (IMapRenderer renderer in this)
					if (renderer != null) modes |= renderer.RequiredRendermodes;
				return modes;
			}
		}
	}
}
