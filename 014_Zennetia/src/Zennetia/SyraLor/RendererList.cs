using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Renderers drawn in list order as one; each is asked to draw only in the modes it needs.
	/// </summary>
	public class RendererList : List<IMapRenderer>, IMapRenderer
	{
		public void Render(Graphics graphics, RenderContext rc)
		{
			foreach (IMapRenderer renderer in ToArray())
			{
				if (renderer != null && (renderer.RequiredRendermodes & rc.Mode) != 0)
					renderer.Render(graphics, rc);
			}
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
