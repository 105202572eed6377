using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>Encapsulates stats for HttpServiceDB data</summary>
	public class StatsTable
	{
		private readonly List<StatView> m_Views;
		private readonly List<StatBlock> m_Blocks;

		/// <summary>
		/// Internal Constructor
		/// </summary>
		/// <param name="views">m_Views</param>
		/// <param name="blocks">m_Blocks</param>
		internal StatsTable(List<StatView> views, List<StatBlock> blocks)
		{
			// The lists are kept by reference, so later changes by the caller appear in Render.
			m_Views = views;
			m_Blocks = blocks;
		}

		/// <summary>Perform the rendering and return the CSS/HTML</summary>
		public string Render()
		{
			// Each call builds the report anew from the current lists.
			return new HtmlStatFormatter().BuildStatReport(m_Views, m_Blocks);
		}
	}
}
